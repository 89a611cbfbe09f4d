/*
 * Holds process-wide app state in static members: the game state, device mode, game id, an overlay
 * flag, an update-available flag and several app strings set when the class is first used. The
 * Update* methods only assign the matching property. DeviceSleep, DeviceAwake and DeviceClose just
 * raise their events with true for any subscribers. Nothing here reacts to state changes or checks
 * which changes are allowed.
 */
using System;
using Microsoft.Win32;
using ha;

namespace BRITEZA.PlatformControl.Managers;

public static class AppStatusManager
{
    public enum GameState
    {
        NotPlaying, 
        WaitingForStore, 
        Playing
    }

    /// <summary>
    /// Starts as NotPlaying and changes only through the property setter or UpdateStatusMode; any
    /// state may follow any other.
    /// </summary>
    private static GameState _appStatus = GameState.NotPlaying;
    public static GameState AppStatus
    {
        get => _appStatus;
        set => _appStatus = value;
    }
    
    /// <summary>
    /// These string fields are filled during type initialization; later assignments replace them
    /// without raising any event.
    /// </summary>
    public static string AppVer = ir.cw();
    
    public static string UWPAppId = ir.cX();
    public static string AppName = ir.aW();
    public static string AppRoot = ir.aW();
    public static string AppBaseSavePath = ir.aW();

    private static string _deviceMode = ir.cx();
    public static string DeviceMode
    {
        get => _deviceMode;
        set => _deviceMode = value;
    }

    private static int _gameId = 0;

    public static int GameId
    {
        get => _gameId;
        set => _gameId = value;
    }
    
    private static bool _WHOverlay = false;

    public static bool WHOverlay
    {
        get => _WHOverlay;
        set => _WHOverlay = value;
    }
    
    private static bool _appUpdateAvailable = false;
    public static bool AppUpdateAvailable
    {
        get => _appUpdateAvailable;
        set
        {
            // Raises OnUpdateAvailableChanged on every assignment, even when the value is
            // unchanged, so setting true twice notifies subscribers twice.
            _appUpdateAvailable = value;
            OnUpdateAvailableChanged?.Invoke(value);
        }
    }

    public static event Action<bool>? OnDeviceSleep;
    public static event Action<bool>? OnDeviceAwake;
    public static event Action<bool>? OnAppClose;
    public static event Action<bool>? OnUpdateAvailableChanged;
    
    public static void UpdateStatusMode(GameState status)
    {
        AppStatus = status;
    }

    public static void UpdateDeviceMode(string mode)
    {
        DeviceMode = mode;
    }

    public static void UpdateGameId(int gameId)
    {
        GameId = gameId;
    }
    
    public static void UpdateAvailable(bool updateAvailable)
    {
        AppUpdateAvailable = updateAvailable;
    }
    
    public static void DeviceSleep()
    {
        OnDeviceSleep?.Invoke(true);
    }

    public static void DeviceAwake()
    {
        OnDeviceAwake?.Invoke(true);
    }

    public static void DeviceClose()
    {
        OnAppClose?.Invoke(true);
    }
}
