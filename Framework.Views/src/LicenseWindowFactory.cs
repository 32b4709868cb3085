using System;
using System.Windows;

namespace Framework.Views;

/// <summary>
/// Factory class to handle license window creation.
/// </summary>
public class LicenseWindowFactory
{
    /// <summary>
    /// The one open window, whichever kind it is. While it is set, all three Show methods return
    /// without showing anything. Window_Closed clears it.
    /// </summary>
    private Window? window;
    private readonly object sync = new object();

    /// <summary>
    /// Show license prompt dialog if not displayed yet.
    /// </summary>
    public void Show(object viewModel, object? ownerWindow = null)
    {
        lock (sync)
        {
            if (window != null)
            {
                return;  // if a window already exists, do nothing and return
            }
        }

        window = new LicenseWindow { DataContext = viewModel };
        // Without this handler the field is never cleared, and no later window could be shown.
        window.Closed += Window_Closed;

        // Set the owner and window startup location
        if (ownerWindow is Window ownerWindowInstance)
        {
            window.Owner = ownerWindowInstance;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        else
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        window.Show();
    }


    /// <summary>
    /// Show license prompt dialog if not displayed yet.
    /// </summary>
    public void ShowDialog(object viewModel, object? ownerWindow = null)
    {
        lock (sync)
        {
            if (window != null)
            {
                return;  // if a window already exists, do nothing and return
            }
        }

        window = new LicenseWindow { DataContext = viewModel };
        window.Closed += Window_Closed;

        // Set the owner and window startup location
        if (ownerWindow is Window ownerWindowInstance)
        {
            window.Owner = ownerWindowInstance;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        else
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        // Blocks until the window closes. By then Window_Closed has already cleared the field.
        window.ShowDialog();
    }


    /// <summary>
    /// Show FlexInfo dialog if not displayed yet.
    /// </summary>
    public void ShowFlexInfoDialog(object viewModel, object? ownerWindow = null)
    {
        lock (sync)
        {
            if (window != null)
            {
                return;  // if a window already exists, do nothing and return
            }
        }

        // Shares the field with the license window, so only one of the two can be open at a time.
        window = new FlexVerificationResultWindow { DataContext = viewModel };
        window.Closed += Window_Closed;

        // Set the owner and window startup location
        if (ownerWindow is Window ownerWindowInstance)
        {
            window.Owner = ownerWindowInstance;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        else
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        window.ShowDialog();
    }

    /// <summary>
    /// Window closed event handler.
    /// </summary>
    private void Window_Closed(object? sender, EventArgs e)
    {
        lock (sync)
        {
            window = null;
        }
    }

    /// <summary>
    /// Close window if it exists.
    /// </summary>
    public void Close()
    {
        // The field is read under the lock. Close then raises Closed, and Window_Closed clears the
        // field.
        Window? w;
        lock (sync)
        {
            w = window;
        }
        // Does nothing when no window is open.
        if (w != null)
        {
            w.Close();
        }
    }
}
