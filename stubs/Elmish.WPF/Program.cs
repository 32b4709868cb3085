// Stand-in for the Elmish.WPF library, which no registry serves: building an Elmish program whose
// view is a list of bindings, and running it on a WPF element (ElmConfig, Program.mkProgramWpf,
// Program.startElmishLoop). Written from its callers.
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Elmish.WPF
{
    /// <summary>How the loop reports: messages and models to the console or to Trace, and view model
    /// updates that take at least measureLimitMs when measure is on.</summary>
    public sealed class ElmConfig
    {
        public ElmConfig(bool logConsole, bool logTrace, bool measure, int measureLimitMs)
        {
            LogConsole = logConsole;
            LogTrace = logTrace;
            Measure = measure;
            MeasureLimitMs = measureLimitMs;
        }

        public bool LogConsole { get; }
        public bool LogTrace { get; }
        public bool Measure { get; }
        public int MeasureLimitMs { get; }
    }

    public static class Program
    {
        /// <summary>An Elmish program whose view is the binding list.</summary>
        public static global::Elmish.Program<Unit, M, Msg, FSharpList<Binding<M, Msg>>> mkProgramWpf<M, Msg>(
            FSharpFunc<Unit, Tuple<M, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>> init,
            FSharpFunc<Msg, FSharpFunc<M, Tuple<M, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>>> update,
            FSharpFunc<Unit, FSharpList<Binding<M, Msg>>> bindings) =>
            ProgramModule.mkProgram(init, update,
                FuncConvert.FromFunc((M model, FSharpFunc<Msg, Unit> dispatch) => bindings.Invoke(null)));

        /// <summary>Runs the program on the element's dispatcher: the first model builds the view
        /// model that becomes the element's DataContext, later models update it. Messages from
        /// other threads are handed to the dispatcher, so the loop runs on the UI thread alone.
        /// Call on the element's thread.</summary>
        public static void startElmishLoop<M, Msg>(ElmConfig config, FrameworkElement element,
            global::Elmish.Program<Unit, M, Msg, FSharpList<Binding<M, Msg>>> program)
        {
            var dispatcher = element.Dispatcher;
            var view = ProgramModule.view(program);
            ElmishViewModel root = null;
            var withView = ProgramModule.withSetState(FuncConvert.FromAction((M model, FSharpFunc<Msg, Unit> dispatch) =>
            {
                var watch = config.Measure ? Stopwatch.StartNew() : null;
                if (root == null)
                {
                    var bindings = view.Invoke(model).Invoke(dispatch);
                    root = new ElmishViewModel(model, bindings.Select(b => b.Spec), msg => dispatch.Invoke((Msg)msg), element);
                    element.DataContext = root;
                }
                else root.Update(model);
                if (watch != null && watch.ElapsedMilliseconds >= config.MeasureLimitMs)
                    Trace.WriteLine($"Elmish.WPF: updating the view model took {watch.ElapsedMilliseconds} ms");
            }), program);
            var onUiThread = ProgramModule.withSyncDispatch(FuncConvert.FromFunc((FSharpFunc<Msg, Unit> dispatch) =>
                FuncConvert.FromAction((Msg msg) =>
                {
                    if (dispatcher.CheckAccess()) dispatch.Invoke(msg);
                    else dispatcher.BeginInvoke(new Action(() => dispatch.Invoke(msg)));
                })), withView);
            if (config.LogConsole) onUiThread = ProgramModule.withConsoleTrace(onUiThread);
            if (config.LogTrace)
                onUiThread = ProgramModule.withTrace(FuncConvert.FromAction((Msg msg, M model) =>
                    Trace.WriteLine($"Elmish.WPF: message {msg}")), onUiThread);
            ProgramModule.run(onUiThread);
        }
    }
}
