/*
 * Opens a URL in the system browser.
 */
namespace BRITEZA.PlatformControl.Interface;

public interface ISystemBrowser
{
    void Open(string url);
}
