using System.Windows.Forms;
using BRITEZA.PlatformControl.Hardware.Display;
using BRITEZA.PlatformControl.Logging;
using BRITEZA.PlatformControl.Native;
using BRITEZA.PlatformControl.Native.Structs;

namespace BRITEZA.PlatformControl.Hardware.Display;

/// <summary>
/// Service for world widely accessing and obtaining all screen related information such as DISPLAY path, name etc,.
/// Additionally the screen supported and current Video modes (resolution, bit depth, refresh rate etc) can be checked and changed with DisplayModeManager class.
/// </summary>
public class DisplayMonitorService
{
    private string _logName = "DisplayService";

    /// <summary>
    /// List of all  (connected) screens world wide.
    /// </summary>
    public IReadOnlyList<ScreenDevice> ConnectedScreens { get; private set; } = Array.Empty<ScreenDevice>();

    /// <summary>
    /// Screen instance, which is the primary screen.
    /// </summary>
    public ScreenDevice? Primary { get; private set; } = null;
    /// <summary>
    /// Action event triggerable by any screen changes in count, purpose or content. For example if a new screen is connected to a PC, or removed.
    /// </summary>
    public event Action? Updated;
    /// <summary>
    /// Action event, triggerable by a change of the primary source property. For example if a new screen was set as primary or removed.
    /// Can be used to trigger reposition of the system cursor (SetCursorPos) or drag and dropped window formsmoved from one screen (monitor) to another screen.
    /// </summary>
    public event Action<ScreenDevice>? PrimaryChanged;
    /// <summary>
    /// Action event, triggerable by a change connection event of a screen. For example if a screen was just connected to PC via a hardware puff or docking station or just plugged into the power plug.
    /// </summary>
    public event Action<ScreenDevice>? ScreenConnected;
    /// <summary>
    /// Action event, triggerable by a change disconnection event of a screen. For example if a screen was just disconnected from PC via a hardware puff or docking station or unplugged from power plug.
    /// </summary>
    public event Action<ScreenDevice>? ScreenDisconnected;

    private Dictionary<string, ScreenDevice> _cache = new();
    private string? _lastPrimaryPath = null;

    /// <summary>
    /// Detects all connected screen changes in count, purpose, properites and calls the appropriate events (Action events).
    /// </summary>
    public void DetectChanges()
    {
        // Map pro aktuellem Zustand
        var currentMap = new Dictionary<string, ScreenDevice>();

        foreach (var winScreen in Screen.AllScreens)
        {
            if (string.IsNullOrWhiteSpace(winScreen.DeviceName)) continue;

            var mode = DisplayModeManager.GetCurrentMode(winScreen.DeviceName);
            if (mode is null) continue;

            var ds = new ScreenDevice(winScreen, mode.Value, winScreen.DeviceName);
            // The key is DisplayPath. If two screens share a key, the later one overwrites the
            // earlier.
            currentMap[ds.DisplayPath] = ds; // key = DISPLAY path
        }

        // Neu erschienen
        foreach (var kv in currentMap)
        {
            // The cache starts empty, so on the first call every screen raises ScreenConnected.
            if (!_cache.ContainsKey(kv.Key))
            {
                PlatformLog.Log("[" + _logName + "]Screen connected → " + kv.Value.SystemName);
                ScreenConnected?.Invoke(kv.Value);
            }
        }

        // Verschwunden
        foreach (var kv in _cache)
        {
            // Screens skipped above because they have no name or no readable mode also count as
            // disconnected here.
            if (!currentMap.ContainsKey(kv.Key))
                ScreenDisconnected?.Invoke(kv.Value);
        }

        // Cache aktualisieren
        ConnectedScreens = currentMap.Values.ToList();

        // Primary immer neu bestimmen
        Primary = currentMap.Values.FirstOrDefault(s => s.IsPrimary);

        // Primary geändert?
        if (Primary?.DisplayPath != _lastPrimaryPath && Primary != null)
        {
            // Fires only for a non-null primary whose path differs from the last one. If the
            // primary disappears, no event fires, but the stored path becomes null. The next
            // primary then raises the event again.
            PrimaryChanged?.Invoke(Primary);
        }
        if (Primary!=null)
        {
            PlatformLog.Log("[" + _logName + "]Primary screen detected.");
        }        
        // During ScreenConnected and ScreenDisconnected, ConnectedScreens and Primary still hold
        // the previous snapshot. They are replaced only after those events.
        _cache = currentMap;
        _lastPrimaryPath = Primary?.DisplayPath;

        // Fires on every call, even when nothing changed.
        Updated?.Invoke();
    }

    /// <summary>
    /// Does the same as DetectChanges(), but used for easy refresh checks.
    /// </summary>
    public void Refresh() => DetectChanges();
}
