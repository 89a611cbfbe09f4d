/*
 * Returns fixed strings: three names, a prefix for failure messages, and a newline.
 */
namespace BRITEZA.PlatformControl.Resources;

public static class TaskSchedulerService
{
    public static string aw() => "timer";
    public static string aX() => "action";
    public static string ax() => "intervalTicks";
    public static string aY() => "Scheduled action failed: ";
    public static string l() => "\n";
}
