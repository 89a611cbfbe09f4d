/*
 * Chooses at startup between a headless deep-link run and the normal window. If a pending file
 * exists in the temp folder, DeepLinkHandler handles its link and the app then shuts itself down.
 * Otherwise MainWindow opens, and closing it ends the app.
 */
using BRITEZA.PlatformControl.Devices;
using BRITEZA.PlatformControl.Logging;
using SmartProfiles.Resources;
using SmartProfiles.Util;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using SybeTix.Devices;

namespace SmartProfiles
{
    public partial class App : Application
    {
        public static string AppVersion { get; } = "1.0.14";

        /// <summary>
        /// The mere presence of this file selects the deep-link path; DeepLinkHandler reads and
        /// deletes it.
        /// </summary>
        private static readonly string PendingFilePath = Path.Combine(
            Path.GetTempPath(), "zdprofile_pending.txt");

        private bool _startupHandled;

        protected override async void OnStartup(StartupEventArgs e)
        {
            PlatformLog.SetLogger(Logger.Instance);
            ZDDeviceManager.SetDeviceManager(DeviceManager.Instance);
            // The logger and device manager are registered before this guard, so a repeated call
            // sets them again, but the rest runs at most once per instance.
            if (_startupHandled) return;
            _startupHandled = true;

            if (File.Exists(PendingFilePath))
            {
                // No window is opened on this path, so shutdown must be explicit; Shutdown below
                // runs after the flow finishes or fails.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                try
                {
                    await new DeepLinkHandler().HandleAsync(PendingFilePath);
                }
                catch (Exception ex)
                {
                    Logger.Instance.LogError("[App] Unhandled exception in deep link flow: " + ex.Message);
                    ToastHelper.Show(StringResources.Get("toast_error_title"),
                                    StringResources.Get("toast_error_body"));
                    // Keeps the process alive for 2.5 seconds after the error toast before
                    // Shutdown runs.
                    await Task.Delay(2500);
                }
                Shutdown();
            }
            else
            {
                ShutdownMode = ShutdownMode.OnMainWindowClose;
                var w = new MainWindow();
                MainWindow = w;
                w.Show();
            }

            base.OnStartup(e);
        }
    }
}
