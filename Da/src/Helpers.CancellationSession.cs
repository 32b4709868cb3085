using System.Threading;

namespace Da
{
    public static partial class Helpers
    {
        /// <summary>
        /// One cancellable piece of work at a time: a new session cancels the one before, and the
        /// current one can be cancelled from elsewhere (a Cancel button, a closing window).
        /// </summary>
        public sealed class CancellationSessionManager
        {
            internal CancellationTokenSource current;

            /// <summary>Starts a session, cancelling the one before; the new session's token.</summary>
            public CancellationToken StartSession()
            {
                lock (this)
                {
                    current?.Cancel();
                    current = new CancellationTokenSource();
                    return current.Token;
                }
            }

            /// <summary>Cancels the current session; false when there is none.</summary>
            public bool TryCancelCurrentSession()
            {
                lock (this)
                {
                    if (current == null)
                        return false;
                    current.Cancel();
                    current = null;
                    return true;
                }
            }
        }
    }
}
