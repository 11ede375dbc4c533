/*
 * The host's part, and nothing more: creates the WPF Application, gets the handler on its UI
 * thread, marks the host ready, queues the display scan, turns snapping on and runs the message
 * loop that the WinEvent hooks and the band need. Ctrl+C in its console ends it.
 */
using SnapWpfLibrary.AppWindowSnap;
using SnapWpfLibrary.AppWindowSnap.MVVM.DefinedEnum;
using System.Windows;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        // No window of the library is ever the main one, so closing one must not end the program.
        Application app = new Application() { ShutdownMode = ShutdownMode.OnExplicitShutdown };

        AppWindowSnapHandler handler = AppWindowSnapHandler.GetInstance();
        handler.SetCurrentDDMStatus(1);
        handler.DoJob(new object[] { SnapJob.UpdateDisplaysInfo });
        handler.SetIsSnapEnabled(true);

        app.Run();
    }
}
