using KeyLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Framework;

/// <summary>
/// Base of the dialog view-models: property-changed notification for the bound properties and
/// the commands the views bind to.
/// </summary>
internal abstract class ViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    // Raises PropertyChanged only when the value really changes.
    protected void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) { return; }
        field = value;
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected DelegateCommand Command(Action<object> execute) => new DelegateCommand(execute);
}
