/*
 * Holds the AutoPilot folder-name constant.
 */
namespace BRITEZA.PlatformControl.Managers;

public static class FileDirc
{
    public const string AutoPilot = "AutoPilot";
}
