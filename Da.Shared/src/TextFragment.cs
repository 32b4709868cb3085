using System;

namespace Da.Shared
{
    /// <summary>How strongly a run of rich text stands out.</summary>
    public enum TextFragmentEmphasis
    {
        None,
        NoEmph,
        Faded,
        Medium,
        Strong
    }

    /// <summary>A run of rich text: its text and its emphasis.</summary>
    [Serializable]
    public sealed class TextFragment
    {
        public TextFragment(string text, TextFragmentEmphasis emphasis)
        {
            this.text = text;
            this.emphasis = emphasis;
        }

        public string text { get; }
        public TextFragmentEmphasis emphasis { get; }
    }
}
