/*
 * Returns fixed strings for a WMI-based device controller: the namespace, query, method and
 * parameter names, and log message pieces for feature writes and TDP changes.
 */
namespace BRITEZA.PlatformControl.Resources;

public static class LegionGoController
{
    public static string HM() => "root\\WMI";
    public static string Hm() => "SELECT * FROM LENOVO_OTHER_METHOD";
    public static string HN() => "SetFeatureValue";
    public static string Hn() => "IDs";
    public static string Ea() => "value";
    public static string HL() => "LegionGoController - > SetFeatureValue ";
    /// <summary>
    /// Hl and HP return the same text.
    /// </summary>
    public static string Hl() => " = ";
    public static string HO() => "LegionGoController - > SetFeatureValue failed: ";
    public static string Ho() => " | feature ";
    public static string HP() => " = ";
    public static string fW() => "LegionGoController - > SetTDP min/max: ";
    public static string fw() => "LegionGoController - > SetTDP stapm/slow/fast: ";
    public static string eE() => "/";
}
