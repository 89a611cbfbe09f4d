/*
 * Groups fixed strings: the performance-counter category, counter and instance for total processor
 * time, a device name, and the sensor names that the metric readers match against.
 */
namespace BRITEZA.PlatformControl.Engine;

public static class ROGConstants
{
    public const string CPU_COUNTER_CATEGORY = "Processor";
    public const string CPU_COUNTER_NAME = "% Processor Time";
    public const string CPU_COUNTER_INSTANCE = "_Total";

    public const string DEVICE_LEGIONGO = "LegionGo";

    public const string SENSOR_CLOCK_NAME_START = "Core #";
    public const string SENSOR_GPU_LOAD_NAME = "GPU Core";
}
