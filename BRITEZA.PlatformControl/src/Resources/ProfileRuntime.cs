/*
 * Returns fixed log and match strings for entering and leaving a game and for applying per-app GPU
 * settings. Each piece carries its own spacing and brackets, so pieces join without separators.
 */
namespace BRITEZA.PlatformControl.Resources;

public static class ProfileRuntime
{
    public static string aS() => "ProfileRuntime";
    /// <summary>
    /// aH and ah return the same extension.
    /// </summary>
    public static string aH() => ".exe";
    public static string ah() => ".exe";
    public static string aI() => "EnterGame: executable path reduced to ";
    public static string ai() => ", game id ";
    public static string aJ() => "EnterGame: ";
    public static string aj() => ", per-game profiles enabled: ";
    public static string aK() => "ExitGame";
    /// <summary>
    /// Opens the bracket that the pieces starting with a closing bracket finish.
    /// </summary>
    public static string G() => "[";
    public static string ak() => "] AFMF set to ";
    public static string aL() => ", Anti-Lag on";
    public static string al() => ", Anti-Lag off";
    public static string aM() => "] app config: rsr_ready ";
    public static string am() => ", afmf_ready ";
    public static string aN() => ", fsr ";
    public static string an() => ", resolution ";
    public static string aO() => "x";
    public static string ao() => "] app config: turning RSR off";
    public static string aP() => "] app config: frame generation, afmf_ready ";
    public static string ap() => ", AFMF ";
    public static string aQ() => ", Anti-Lag ";
    public static string aq() => "] app config: turning AFMF and Anti-Lag off";
    public static string aR() => "] app config: turning Image Sharpening off";
    public static string ar() => "] no GPU to apply the app config to";
}
