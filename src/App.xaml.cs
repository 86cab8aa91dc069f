using System;
using System.Windows;
using System.Windows.Threading;

namespace LanvoTia;

public partial class App : Application
{
    /// <summary>
    /// Only UI-thread dispatcher exceptions reach this handler.
    /// </summary>
    public App()
    {
        // Last-resort message box so unhandled exceptions still surface something
        // to the user instead of silently dying inside the process.
        DispatcherUnhandledException += (_, e) =>
        {
            MessageBox.Show(
                "Something unexpected happened:\n\n" + e.Exception.Message,
                "Seldelio PrivacyShield",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            // Marking it handled keeps the app running; otherwise WPF still shuts the process
            // down.
            e.Handled = true;
        };
    }
}
