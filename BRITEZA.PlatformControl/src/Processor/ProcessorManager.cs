/*
 * Chooses and caches the process-wide IProcessor. It reads the CPU name through a WMI query and,
 * when that name contains a resource marker, asks ZDDeviceManager which device is present to pick
 * the controller.
 */
using System;

using BRITEZA.PlatformControl.Interface;
using BRITEZA.PlatformControl.Logging;

namespace BRITEZA.PlatformControl.Processor;

using System.Management;

using BRITEZA.PlatformControl.Devices;

public static class ProcessorManager
{
    private static IProcessor? processor = null!;
    public static IProcessor? GetProcessor()
    {
        // A cached processor is returned without querying again; when no match was made, processor
        // stays null and every call repeats the WMI and device checks.
        if (processor != null) return processor;
        string nombreProcesador = GetCPUName();

        processor = null!;

        PlatformLog.Log($"{(global::BRITEZA.PlatformControl.Resources.ProcessorManager.ay())}{nombreProcesador}{(global::BRITEZA.PlatformControl.Resources.ProcessorManager.H())}");

        if (nombreProcesador.Contains(global::BRITEZA.PlatformControl.Resources.ProcessorManager.aZ(), StringComparison.OrdinalIgnoreCase))
        {
            string resultado = ZDDeviceManager.GetDetectedDevice();
            PlatformLog.Log($"{(global::BRITEZA.PlatformControl.Resources.ProcessorManager.az())}{resultado}{(global::BRITEZA.PlatformControl.Resources.ProcessorManager.H())}");
            // A device id that starts with the resource prefix gets LegionGoController; any other
            // result gets RyzenAdjController.
            if (resultado.StartsWith(global::BRITEZA.PlatformControl.Resources.ProcessorManager.BA()))
                processor = new AMDProcessor(nombreProcesador, new LegionGoController());
            else
                processor = new AMDProcessor(nombreProcesador, new RyzenAdjController());
        }
        return processor;
    }

    public static string GetCPUName()
    {
        // Only the first object the query returns is read and its property value is trimmed; a
        // missing value and an empty result both give the same fallback string.
        using (var searcher = new ManagementObjectSearcher(global::BRITEZA.PlatformControl.Resources.ProcessorManager.Ba()))
        {
            foreach (var obj in searcher.Get())
            {
                return obj[global::BRITEZA.PlatformControl.Resources.ProcessorManager.BB()]?.ToString()?.Trim() ?? global::BRITEZA.PlatformControl.Resources.ProcessorManager.Bb();
            }
            return global::BRITEZA.PlatformControl.Resources.ProcessorManager.Bb();
        }
    }
}
