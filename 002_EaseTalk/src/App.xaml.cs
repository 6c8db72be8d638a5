/*
 * Installs global exception logging at startup, and closes the log when the session ends or the
 * app exits. Unhandled exceptions from any thread are logged. Those raised on the UI dispatcher
 * are also marked handled, so the app keeps running.
 */
using System;
using System.Windows;

namespace EaseTalk;

/// <summary>
///     App.xaml 的交互逻辑
/// </summary>
public partial class App : Application
{
    private void Application_Startup(object sender, StartupEventArgs e)
    {
        // This covers exceptions thrown off the UI dispatcher. Such exceptions are only logged;
        // the process still terminates.
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
    }

    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        if (e.ExceptionObject is Exception ex)
        {
            ErenLib.Log.Error("GlobalUnhandledException", "GlobalUnhandledException");
            ErenLib.Log.Exception(ex, "GlobalUnhandledException");
        }
    }

    private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
    {
        AppLife.CloseAsyncLog("SessionEnding");
    }

    private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        if (e.Exception != null)
        {
            ErenLib.Log.Error("DispatcherUnhandledException");
            ErenLib.Log.Exception(e.Exception);
        }
        // Setting Handled keeps the dispatcher from tearing down the application after the
        // exception is logged.
        e.Handled = true;
    }

    private void Application_Exit(object sender, ExitEventArgs e)
    {
        AppLife.CloseAsyncLog("Exit");
    }
}
