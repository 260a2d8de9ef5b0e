/*
 * Starts the WPF application. Before base startup runs, it hooks the app domain's
 * unhandled-exception event so that the full text of each uncaught exception is shown in a message
 * box.
 */
using System;
using System.Windows;

namespace VeltaLix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            base.OnStartup(e);
        }

        protected void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.ExceptionObject.ToString());
        }
    }
}
