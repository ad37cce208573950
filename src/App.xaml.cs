/*
 * Shows a message box for any exception left unhandled on the UI dispatcher, giving the sender and
 * the exception message. The event is not marked handled.
 */
using System;
using System.Windows;

namespace D5CCeanUpTool
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // Subscribed in the constructor so every later dispatcher exception reaches the
            // handler.
            DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(sender.ToString() + "\n" + e.Exception.Message);
        }
    }
}
