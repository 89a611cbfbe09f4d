/*
 * Opens a URL with the operating system's default handler through shell execution.
 */
using System.Diagnostics;
using BRITEZA.PlatformControl.Interface;

namespace BRITEZA.PlatformControl.Auth;

public sealed class SystemBrowser : ISystemBrowser {
    public void Open(string url) {
        var psi = new ProcessStartInfo { FileName = url, UseShellExecute = true };
        Process.Start(psi);
    }
}
