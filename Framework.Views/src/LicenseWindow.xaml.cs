/*
 * WPF window code-behind that only builds its layout from the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Framework.Views;

public partial class LicenseWindow : Window
{
    public LicenseWindow()
    {
        InitializeComponent();
    }
}
