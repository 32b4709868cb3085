// Stand-in for the Elmish.WPF library, which no registry serves: the view model that a WPF
// DataContext binds to by the binding names. It follows each new model, raising PropertyChanged
// for the values that changed, and turns property sets and commands into dispatched messages.
// Written from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Elmish.WPF
{
    /// <summary>A view model over one model: one property per binding, found by WPF through the
    /// type descriptor.</summary>
    public sealed class ElmishViewModel : CustomTypeDescriptor, INotifyPropertyChanged
    {
        readonly List<Slot> slots = new List<Slot>();
        readonly Dictionary<string, Slot> byName = new Dictionary<string, Slot>();
        readonly PropertyDescriptorCollection properties;
        internal readonly Action<object> Dispatch;
        /// <summary>The element the loop started on; windows opened from here are its window's children.</summary>
        internal readonly FrameworkElement Root;

        internal ElmishViewModel(object model, IEnumerable<Spec> bindings, Action<object> dispatch, FrameworkElement root)
        {
            Model = model;
            Dispatch = dispatch;
            Root = root;
            foreach (var spec in bindings)
            {
                var slot = spec.Data.CreateSlot(this, spec);
                byName.Add(spec.Name, slot);
                slots.Add(slot);
            }
            properties = new PropertyDescriptorCollection(
                slots.Select(s => (PropertyDescriptor)new SlotProperty(s)).ToArray(), true);
        }

        internal object Model { get; private set; }

        internal Slot this[string name] => byName[name];

        public event PropertyChangedEventHandler PropertyChanged;

        internal void Update(object model)
        {
            Model = model;
            foreach (var slot in slots)
                if (slot.Update()) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(slot.Name));
        }

        public override PropertyDescriptorCollection GetProperties() => properties;

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes) => properties;

        public override object GetPropertyOwner(PropertyDescriptor pd) => this;
    }

    sealed class SlotProperty : PropertyDescriptor
    {
        readonly Slot slot;

        internal SlotProperty(Slot slot) : base(slot.Name, null) { this.slot = slot; }

        public override Type ComponentType => typeof(ElmishViewModel);
        public override Type PropertyType => slot.Type;
        public override bool IsReadOnly => !slot.CanSet;
        public override object GetValue(object component) => ((ElmishViewModel)component)[Name].Value;
        public override void SetValue(object component, object value) => ((ElmishViewModel)component)[Name].Set(value);
        public override bool CanResetValue(object component) => false;
        public override void ResetValue(object component) { }
        public override bool ShouldSerializeValue(object component) => false;
    }

    /// <summary>What a binding does, with its types erased.</summary>
    internal abstract class Data
    {
        /// <summary>Stands for "no message": the command can't run.</summary>
        internal static readonly object NoMsg = new object();
        internal Func<Action<object>, Action<object>> Wrap;

        internal abstract Slot CreateSlot(ElmishViewModel owner, Spec spec);
    }

    /// <summary>One binding in one view model.</summary>
    internal abstract class Slot
    {
        internal readonly ElmishViewModel Owner;
        readonly Spec spec;
        internal readonly Action<object> Dispatch;

        protected Slot(ElmishViewModel owner, Spec spec)
        {
            Owner = owner;
            this.spec = spec;
            Action<object> dispatch = msg => owner.Dispatch(spec.MsgOf(msg));
            Dispatch = spec.Data.Wrap == null ? dispatch : spec.Data.Wrap(dispatch);
        }

        internal string Name => spec.Name;
        /// <summary>The binding's own model, from the owner's current one.</summary>
        protected object Model => spec.ModelOf(Owner.Model);
        internal abstract Type Type { get; }
        internal abstract object Value { get; }
        internal virtual bool CanSet => false;
        internal virtual void Set(object value) { }

        /// <summary>Follows the owner's new model; true when Value changed.</summary>
        internal abstract bool Update();
    }

    internal sealed class ValueData : Data
    {
        internal Type Type;
        internal Func<object, object> Get;
        /// <summary>(value, model) to message; null for a one-way binding.</summary>
        internal Func<object, object, object> Set;

        internal override Slot CreateSlot(ElmishViewModel owner, Spec spec) => new ValueSlot(owner, spec, this);
    }

    sealed class ValueSlot : Slot
    {
        readonly ValueData data;
        object value;

        internal ValueSlot(ElmishViewModel owner, Spec spec, ValueData data) : base(owner, spec)
        {
            this.data = data;
            value = data.Get(Model);
        }

        internal override Type Type => data.Type;
        internal override object Value => value;
        internal override bool CanSet => data.Set != null;
        internal override void Set(object v) => Dispatch(data.Set(v, Model));

        internal override bool Update()
        {
            var v = data.Get(Model);
            if (ReferenceEquals(v, value) || Equals(v, value)) return false;
            value = v;
            return true;
        }
    }

    internal sealed class CmdData : Data
    {
        /// <summary>(parameter, model) to message, or NoMsg when the command can't run.</summary>
        internal Func<object, object, object> Exec;
        internal bool CanAlways;
        internal bool RequeryOnUi;

        internal override Slot CreateSlot(ElmishViewModel owner, Spec spec) => new CmdSlot(owner, spec, this);
    }

    sealed class CmdSlot : Slot, ICommand
    {
        readonly CmdData data;
        // CommandManager holds its handlers weakly, so the slot keeps this one.
        readonly EventHandler requery;

        internal CmdSlot(ElmishViewModel owner, Spec spec, CmdData data) : base(owner, spec)
        {
            this.data = data;
            if (data.RequeryOnUi)
            {
                requery = (s, e) => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                CommandManager.RequerySuggested += requery;
            }
        }

        internal override Type Type => typeof(ICommand);
        internal override object Value => this;

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) =>
            data.CanAlways || !ReferenceEquals(data.Exec(parameter, Model), Data.NoMsg);

        public void Execute(object parameter)
        {
            var msg = data.Exec(parameter, Model);
            if (!ReferenceEquals(msg, Data.NoMsg)) Dispatch(msg);
        }

        internal override bool Update()
        {
            if (!data.CanAlways) CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            return false;
        }
    }

    internal sealed class SubModelData : Data
    {
        /// <summary>Model to the child's model, or null when there is none.</summary>
        internal Func<object, object> Get;
        internal Func<IEnumerable<Spec>> Bindings;
        internal bool Sticky;

        internal override Slot CreateSlot(ElmishViewModel owner, Spec spec) => new SubModelSlot(owner, spec, this);
    }

    sealed class SubModelSlot : Slot
    {
        readonly SubModelData data;
        ElmishViewModel child;

        internal SubModelSlot(ElmishViewModel owner, Spec spec, SubModelData data) : base(owner, spec)
        {
            this.data = data;
            Update();
        }

        internal override Type Type => typeof(ElmishViewModel);
        internal override object Value => child;

        internal override bool Update()
        {
            var m = data.Get(Model);
            if (m == null)
            {
                if (child == null || data.Sticky) return false;
                child = null;
                return true;
            }
            if (child != null)
            {
                child.Update(m);
                return false;
            }
            child = new ElmishViewModel(m, data.Bindings(), Dispatch, Owner.Root);
            return true;
        }
    }

    internal sealed class SubModelSeqData : Data
    {
        /// <summary>Model to the children's models.</summary>
        internal Func<object, IEnumerable> Get;
        internal Func<object, object> GetId;
        /// <summary>(id, child's message) to message.</summary>
        internal Func<object, object, object> ToMsg;
        internal Func<IEnumerable<Spec>> Bindings;

        internal override Slot CreateSlot(ElmishViewModel owner, Spec spec) => new SubModelSeqSlot(owner, spec, this);
    }

    /// <summary>Keeps one child view model per id, updated in place, in the order of the model.</summary>
    sealed class SubModelSeqSlot : Slot
    {
        readonly SubModelSeqData data;
        readonly ObservableCollection<ElmishViewModel> items = new ObservableCollection<ElmishViewModel>();
        Dictionary<object, ElmishViewModel> byId = new Dictionary<object, ElmishViewModel>();

        internal SubModelSeqSlot(ElmishViewModel owner, Spec spec, SubModelSeqData data) : base(owner, spec)
        {
            this.data = data;
            Update();
        }

        internal override Type Type => typeof(ObservableCollection<ElmishViewModel>);
        internal override object Value => items;

        internal override bool Update()
        {
            var next = new Dictionary<object, ElmishViewModel>();
            var order = new List<ElmishViewModel>();
            foreach (var childModel in data.Get(Model))
            {
                var id = data.GetId(childModel);
                if (byId.TryGetValue(id, out var child)) child.Update(childModel);
                else child = new ElmishViewModel(childModel, data.Bindings(), msg => Dispatch(data.ToMsg(id, msg)), Owner.Root);
                next.Add(id, child);
                order.Add(child);
            }
            var kept = new HashSet<ElmishViewModel>(order);
            for (var i = items.Count - 1; i >= 0; i--)
                if (!kept.Contains(items[i])) items.RemoveAt(i);
            for (var i = 0; i < order.Count; i++)
            {
                if (i < items.Count && items[i] == order[i]) continue;
                var at = items.IndexOf(order[i]);
                if (at >= 0) items.Move(at, i);
                else items.Insert(i, order[i]);
            }
            byId = next;
            return false;
        }
    }

    internal sealed class SubModelWinData : Data
    {
        /// <summary>Model to the child's model (null when the window is closed) and whether it is visible.</summary>
        internal Func<object, (object, bool)> Get;
        internal Func<object, object> ToMsg;
        internal Func<IEnumerable<Spec>> Bindings;
        internal Func<Window> GetWindow;
        internal object OnCloseRequested;
        internal bool IsModal;

        internal override Slot CreateSlot(ElmishViewModel owner, Spec spec) => new SubModelWinSlot(owner, spec, this);
    }

    sealed class SubModelWinSlot : Slot
    {
        readonly SubModelWinData data;
        ElmishViewModel child;
        Window window;
        bool closing;

        internal SubModelWinSlot(ElmishViewModel owner, Spec spec, SubModelWinData data) : base(owner, spec)
        {
            this.data = data;
            Update();
        }

        internal override Type Type => typeof(ElmishViewModel);
        internal override object Value => child;

        internal override bool Update()
        {
            var (m, visible) = data.Get(Model);
            if (m == null)
            {
                if (window != null)
                {
                    closing = true;
                    try { window.Close(); }
                    finally { closing = false; window = null; }
                }
                if (child == null) return false;
                child = null;
                return true;
            }
            var changed = child == null;
            if (changed) child = new ElmishViewModel(m, data.Bindings(), msg => Dispatch(data.ToMsg(msg)), Owner.Root);
            else child.Update(m);
            if (window == null)
            {
                window = data.GetWindow();
                window.DataContext = child;
                window.Closing += onClosing;
                var ownerWindow = Window.GetWindow(Owner.Root);
                if (ownerWindow != null && ownerWindow != window && ownerWindow.IsVisible) window.Owner = ownerWindow;
            }
            if (visible) show(window);
            else if (window.IsVisible) window.Hide();
            return changed;
        }

        void show(Window w)
        {
            if (w.IsVisible) return;
            if (!data.IsModal)
            {
                w.Show();
                return;
            }
            // ShowDialog runs its own message loop until the window closes or hides; it starts
            // after this update, so the Elmish loop is not held inside it.
            w.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (window == w && !w.IsVisible) w.ShowDialog();
            }));
        }

        /// <summary>The model decides whether the window closes: a close from the user is cancelled
        /// and reported with onCloseRequested.</summary>
        void onClosing(object sender, CancelEventArgs e)
        {
            if (closing) return;
            e.Cancel = true;
            if (!ReferenceEquals(data.OnCloseRequested, Data.NoMsg)) Dispatch(data.OnCloseRequested);
        }
    }
}
