// Stand-in for the Elmish.WPF library, which no registry serves: the binding declarations that
// Da makes (Binding.*, WindowState, Extensions.CmdC), with the signatures its calls imply.
// F# optional arguments are trailing FSharpOption parameters. Written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Elmish.WPF
{
    /// <summary>One named binding of a view model whose model is TModel and whose messages are TMsg.</summary>
    public sealed class Binding<TModel, TMsg>
    {
        internal readonly Spec Spec;

        internal Binding(Spec spec) { Spec = spec; }
    }

    /// <summary>A binding without its types: what it does, and how the view model's model and
    /// messages reach it (mapModel and mapMsg compose ModelOf and MsgOf).</summary>
    internal sealed class Spec
    {
        internal static readonly Func<object, object> Same = x => x;
        internal readonly string Name;
        internal readonly Data Data;
        internal readonly Func<object, object> ModelOf;
        internal readonly Func<object, object> MsgOf;

        internal Spec(string name, Data data, Func<object, object> modelOf, Func<object, object> msgOf)
        {
            Name = name;
            Data = data;
            ModelOf = modelOf;
            MsgOf = msgOf;
        }
    }

    /// <summary>State of a window bound with subModelWin.</summary>
    public abstract class WindowState<T>
    {
        public abstract int Tag { get; }

        public static WindowState<T> Closed { get; } = new _Closed();

        public static WindowState<T> NewHidden(T item) => new Hidden(item);

        public static WindowState<T> NewVisible(T item) => new Visible(item);

        sealed class _Closed : WindowState<T>
        {
            public override int Tag => 0;
        }

        public sealed class Hidden : WindowState<T>
        {
            public Hidden(T item) { Item = item; }
            public T Item { get; }
            public override int Tag => 1;
        }

        public sealed class Visible : WindowState<T>
        {
            public Visible(T item) { Item = item; }
            public T Item { get; }
            public override int Tag => 2;
        }
    }

    public static class Binding
    {
        static FSharpFunc<string, Binding<M, Msg>> named<M, Msg>(Data data) =>
            FuncConvert.FromFunc((string name) => new Binding<M, Msg>(new Spec(name, data, Spec.Same, Spec.Same)));

        static Func<Action<object>, Action<object>> wrapOf<Msg>(
            FSharpOption<FSharpFunc<FSharpFunc<Msg, Unit>, FSharpFunc<Msg, Unit>>> wrapDispatch)
        {
            if (!FSharpOption<FSharpFunc<FSharpFunc<Msg, Unit>, FSharpFunc<Msg, Unit>>>.get_IsSome(wrapDispatch)) return null;
            return dispatch =>
            {
                var wrapped = wrapDispatch.Value.Invoke(FuncConvert.FromAction((Msg msg) => dispatch(msg)));
                return msg => wrapped.Invoke((Msg)msg);
            };
        }

        static bool isTrue(FSharpOption<bool> flag) => FSharpOption<bool>.get_IsSome(flag) && flag.Value;

        /// <summary>The property type of an optional value, which is null when there is none.</summary>
        static Type optType<A>() =>
            typeof(A).IsValueType && Nullable.GetUnderlyingType(typeof(A)) == null
                ? typeof(Nullable<>).MakeGenericType(typeof(A))
                : typeof(A);

        static Func<IEnumerable<Spec>> specs<M, Msg>(FSharpFunc<Unit, FSharpList<Binding<M, Msg>>> bindings) =>
            () => bindings.Invoke(null).Select(b => b.Spec);

        public static FSharpFunc<string, Binding<M, Msg>> oneWay<M, A, Msg>(FSharpFunc<M, A> get) =>
            named<M, Msg>(new ValueData { Type = typeof(A), Get = m => get.Invoke((M)m) });

        /// <summary>The property is null while the value is ValueNone.</summary>
        public static FSharpFunc<string, Binding<M, Msg>> oneWayOpt<M, A, Msg>(FSharpFunc<M, FSharpValueOption<A>> get) =>
            named<M, Msg>(new ValueData
            {
                Type = optType<A>(),
                Get = m => get.Invoke((M)m) is { IsSome: true } v ? v.Value : null,
            });

        /// <summary>The property is null while the value is None.</summary>
        public static FSharpFunc<string, Binding<M, Msg>> oneWayOpt<M, A, Msg>(FSharpFunc<M, FSharpOption<A>> get) =>
            oneWayOpt<M, A, Msg>(FuncConvert.FromFunc((M m) => OptionModule.ToValueOption(get.Invoke(m))));

        /// <summary>Setting the property dispatches set(value, model).</summary>
        public static FSharpFunc<string, Binding<M, Msg>> twoWay<M, A, Msg>(
            FSharpFunc<M, A> get, FSharpFunc<A, FSharpFunc<M, Msg>> set,
            FSharpOption<FSharpFunc<FSharpFunc<Msg, Unit>, FSharpFunc<Msg, Unit>>> wrapDispatch = null) =>
            named<M, Msg>(new ValueData
            {
                Type = typeof(A),
                Get = m => get.Invoke((M)m),
                Set = (v, m) => FSharpFunc<A, M>.InvokeFast(set, (A)v, (M)m),
                Wrap = wrapOf(wrapDispatch),
            });

        /// <summary>Null on either side stands for ValueNone.</summary>
        public static FSharpFunc<string, Binding<M, Msg>> twoWayOpt<M, A, Msg>(
            FSharpFunc<M, FSharpValueOption<A>> get, FSharpFunc<FSharpValueOption<A>, FSharpFunc<M, Msg>> set,
            FSharpOption<FSharpFunc<FSharpFunc<Msg, Unit>, FSharpFunc<Msg, Unit>>> wrapDispatch = null) =>
            named<M, Msg>(new ValueData
            {
                Type = optType<A>(),
                Get = m => get.Invoke((M)m) is { IsSome: true } v ? v.Value : null,
                Set = (v, m) => FSharpFunc<FSharpValueOption<A>, M>.InvokeFast(set,
                    v == null ? FSharpValueOption<A>.ValueNone : FSharpValueOption<A>.NewValueSome((A)v), (M)m),
                Wrap = wrapOf(wrapDispatch),
            });

        /// <summary>A command that can always run and dispatches exec(model).</summary>
        public static FSharpFunc<string, Binding<M, Msg>> cmd<M, Msg>(
            FSharpFunc<M, Msg> exec,
            FSharpOption<FSharpFunc<FSharpFunc<Msg, Unit>, FSharpFunc<Msg, Unit>>> wrapDispatch = null) =>
            named<M, Msg>(new CmdData { Exec = (p, m) => exec.Invoke((M)m), CanAlways = true, Wrap = wrapOf(wrapDispatch) });

        /// <summary>A command that can always run and dispatches exec(parameter, model).</summary>
        public static FSharpFunc<string, Binding<M, Msg>> cmdParam<M, Msg>(
            FSharpFunc<object, FSharpFunc<M, Msg>> exec,
            FSharpOption<FSharpFunc<FSharpFunc<Msg, Unit>, FSharpFunc<Msg, Unit>>> wrapDispatch = null) =>
            named<M, Msg>(new CmdData
            {
                Exec = (p, m) => FSharpFunc<object, M>.InvokeFast(exec, p, (M)m),
                CanAlways = true,
                Wrap = wrapOf(wrapDispatch),
            });

        /// <summary>A command that can run while exec(parameter, model) gives a message. With
        /// uiBoundCmdParam true, CanExecute is also asked again whenever WPF suggests it, for a
        /// parameter that changes in the view alone.</summary>
        public static FSharpFunc<string, Binding<M, Msg>> cmdParamIf<M, Msg>(
            FSharpFunc<object, FSharpFunc<M, FSharpValueOption<Msg>>> exec,
            FSharpOption<bool> uiBoundCmdParam = null,
            FSharpOption<FSharpFunc<FSharpFunc<Msg, Unit>, FSharpFunc<Msg, Unit>>> wrapDispatch = null) =>
            named<M, Msg>(new CmdData
            {
                Exec = (p, m) => FSharpFunc<object, M>.InvokeFast(exec, p, (M)m) is { IsSome: true } msg ? msg.Value : Data.NoMsg,
                RequeryOnUi = isTrue(uiBoundCmdParam),
                Wrap = wrapOf(wrapDispatch),
            });

        public static FSharpFunc<string, Binding<M, Msg>> cmdParamIf<M, Msg>(
            FSharpFunc<object, FSharpFunc<M, FSharpOption<Msg>>> exec,
            FSharpOption<bool> uiBoundCmdParam = null,
            FSharpOption<FSharpFunc<FSharpFunc<Msg, Unit>, FSharpFunc<Msg, Unit>>> wrapDispatch = null) =>
            cmdParamIf(FuncConvert.FromFunc((object p, M m) => OptionModule.ToValueOption(FSharpFunc<object, M>.InvokeFast(exec, p, m))),
                uiBoundCmdParam, wrapDispatch);

        /// <summary>A child view model over (model, get(model)); its messages go out unchanged.</summary>
        public static FSharpFunc<string, Binding<M, Msg>> subModel<M, S, Msg>(
            FSharpFunc<M, S> get, FSharpFunc<Unit, FSharpList<Binding<Tuple<M, S>, Msg>>> bindings) =>
            named<M, Msg>(new SubModelData { Get = m => Tuple.Create((M)m, get.Invoke((M)m)), Bindings = specs(bindings) });

        /// <summary>As subModel; the property is null while get gives ValueNone, or keeps the last
        /// child view model when sticky is true.</summary>
        public static FSharpFunc<string, Binding<M, Msg>> subModelOpt<M, S, Msg>(
            FSharpFunc<M, FSharpValueOption<S>> get, FSharpFunc<Unit, FSharpList<Binding<Tuple<M, S>, Msg>>> bindings,
            FSharpOption<bool> sticky = null) =>
            named<M, Msg>(new SubModelData
            {
                Get = m => get.Invoke((M)m) is { IsSome: true } sub ? Tuple.Create((M)m, sub.Value) : null,
                Bindings = specs(bindings),
                Sticky = isTrue(sticky),
            });

        /// <summary>A collection of child view models over (model, item), one per id; the ids must
        /// be distinct. Their messages go out unchanged.</summary>
        public static FSharpFunc<string, Binding<M, Msg>> subModelSeq<M, SS, S, Id, Msg>(
            FSharpFunc<M, SS> getSubModels, FSharpFunc<S, Id> getId,
            FSharpFunc<Unit, FSharpList<Binding<Tuple<M, S>, Msg>>> bindings) where SS : IEnumerable<S> =>
            named<M, Msg>(new SubModelSeqData
            {
                Get = m => getSubModels.Invoke((M)m).Select(s => Tuple.Create((M)m, s)),
                GetId = bm => getId.Invoke(((Tuple<M, S>)bm).Item2),
                ToMsg = (id, msg) => msg,
                Bindings = specs(bindings),
            });

        /// <summary>A collection of child view models over toBindingModel(model, item), one per id;
        /// a child's message goes out as toMsg(id, message).</summary>
        public static FSharpFunc<string, Binding<M, Msg>> subModelSeq<M, SS, S, BM, Id, SubMsg, Msg>(
            FSharpFunc<M, SS> getSubModels, FSharpFunc<Tuple<M, S>, BM> toBindingModel, FSharpFunc<BM, Id> getId,
            FSharpFunc<Tuple<Id, SubMsg>, Msg> toMsg, FSharpFunc<Unit, FSharpList<Binding<BM, SubMsg>>> bindings)
            where SS : IEnumerable<S> =>
            named<M, Msg>(new SubModelSeqData
            {
                Get = m => getSubModels.Invoke((M)m).Select(s => toBindingModel.Invoke(Tuple.Create((M)m, s))),
                GetId = bm => getId.Invoke((BM)bm),
                ToMsg = (id, msg) => toMsg.Invoke(Tuple.Create((Id)id, (SubMsg)msg)),
                Bindings = specs(bindings),
            });

        /// <summary>A window from getWindow whose DataContext is a child view model over
        /// (model, state item): shown while the state is Visible (with ShowDialog when isModal),
        /// hidden while Hidden, closed when Closed. Closing it by hand is cancelled and dispatches
        /// onCloseRequested, so the model decides.</summary>
        public static FSharpFunc<string, Binding<M, Msg>> subModelWin<M, S, SubMsg, Msg, W>(
            FSharpFunc<M, WindowState<S>> getState, FSharpFunc<SubMsg, Msg> toMsg,
            FSharpFunc<Unit, FSharpList<Binding<Tuple<M, S>, SubMsg>>> bindings, FSharpFunc<Unit, W> getWindow,
            FSharpOption<Msg> onCloseRequested = null, FSharpOption<bool> isModal = null) where W : Window =>
            named<M, Msg>(new SubModelWinData
            {
                Get = m => getState.Invoke((M)m) switch
                {
                    WindowState<S>.Visible v => (Tuple.Create((M)m, v.Item), true),
                    WindowState<S>.Hidden h => (Tuple.Create((M)m, h.Item), false),
                    _ => (null, false),
                },
                ToMsg = msg => toMsg.Invoke((SubMsg)msg),
                Bindings = specs(bindings),
                GetWindow = () => getWindow.Invoke(null),
                OnCloseRequested = FSharpOption<Msg>.get_IsSome(onCloseRequested) ? onCloseRequested.Value : Data.NoMsg,
                IsModal = isTrue(isModal),
            });

        /// <summary>The binding over a model from which f gives the binding's own model.</summary>
        public static Binding<M2, Msg> mapModel<M1, M2, Msg>(FSharpFunc<M2, M1> f, Binding<M1, Msg> binding)
        {
            var s = binding.Spec;
            return new Binding<M2, Msg>(new Spec(s.Name, s.Data, m => s.ModelOf(f.Invoke((M2)m)), s.MsgOf));
        }

        /// <summary>The binding whose messages go out through f.</summary>
        public static Binding<M, Msg2> mapMsg<M, Msg1, Msg2>(FSharpFunc<Msg1, Msg2> f, Binding<M, Msg1> binding)
        {
            var s = binding.Spec;
            return new Binding<M, Msg2>(new Spec(s.Name, s.Data, s.ModelOf, msg => f.Invoke((Msg1)s.MsgOf(msg))));
        }
    }

    public static class Extensions
    {
        /// <summary>A command that always dispatches msg.</summary>
        public static FSharpFunc<string, Binding<Model, Msg>> CmdC<Msg, Model>(
            Msg msg, FSharpOption<FSharpFunc<FSharpFunc<Msg, Unit>, FSharpFunc<Msg, Unit>>> wrapDispatch) =>
            Binding.cmd(FuncConvert.FromFunc((Model m) => msg), wrapDispatch);

        /// <summary>A command that dispatches msg while canExecute(model) holds.</summary>
        public static FSharpFunc<string, Binding<Model, Msg>> CmdC<Msg, Model>(
            Msg msg, FSharpFunc<Model, bool> canExecute,
            FSharpOption<FSharpFunc<FSharpFunc<Msg, Unit>, FSharpFunc<Msg, Unit>>> wrapDispatch) =>
            Binding.cmdParamIf(FuncConvert.FromFunc((object p, Model m) =>
                canExecute.Invoke(m) ? FSharpValueOption<Msg>.NewValueSome(msg) : FSharpValueOption<Msg>.ValueNone),
                null, wrapDispatch);
    }
}
