/*
 * WPF window code-behind whose constructor only loads the XAML-declared content.
 */
using System.Windows;

namespace Framework.Views;

public partial class FlexVerificationResultWindow : Window
{
    public FlexVerificationResultWindow()
    {
        InitializeComponent();
    }
}
