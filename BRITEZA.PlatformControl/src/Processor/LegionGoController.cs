/*
 * Implements ICPUController by sending power-limit writes through WmiService instead of reading
 * hardware. Frequency reads return a constant and frequency writes do nothing. Each TDP call logs
 * its arguments, then makes three WMI writes in a fixed order through InvokeMethodAsync, which
 * logs any failure and swallows it.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading.Tasks;

using BRITEZA.PlatformControl.Interface;
using BRITEZA.PlatformControl.Logging;
using BRITEZA.PlatformControl.Util;

namespace BRITEZA.PlatformControl.Processor;

public class LegionGoController : ICPUController
{
    public float GetFrequency()
    {
        // This value is fixed and does not come from the device.
        return 2900;
    }

    public void SetFrequency(float frecuencia) { }

    /// <summary>
    /// These codes are sent as the integer first argument of the WMI call; this class uses only
    /// PL2Control, PL1Control and PL2.
    /// </summary>
    private enum HardwareType
    {
        DeviceThermalModes = 0x10000,
        DeviceThermalMode = 0x30000,
        FactoryMode = 0x40000,
        FanAutoTuning1 = 0x50001,
        FanAutoTuning2 = 0x50002,
        FanFullSpeed = 0x70000,
        FanSpeed = 0x90000,
        SmartFanMode = 0xF0000,
        PL2Control = 0x0101FF00,
        PL2 = 0x0102FF00,
        PL1Control = 0x0103FF00,
        CPUSetting4 = 0x0104FF00,
        CPUSetting5 = 0x0105FF00,
        CPUSetting6 = 0x0106FF00,
        CPUSetting7 = 0x0107FF00,
        GPUSetting1 = 0x0201FF00,
        GPUSetting2 = 0x0202FF00,
        GPUSetting3 = 0x0203FF00,
        GPUSetting4 = 0x0204FF00,
        GPUSetting7 = 0x02070000,
        GPUSetting9 = 0x02090000,
        FanSetting1 = 0x03010001,
        FanSetting2 = 0x03010002,
        SystemSetting2 = 0x04020000,
        SystemSetting3A = 0x04030001,
        SystemSetting3B = 0x04030002,
        MiscSetting4 = 0x05040000,
        MiscSetting5 = 0x05050000,
    }

    /// <summary>
    /// Logs the code and value, then calls the WMI method with two named arguments: the code cast
    /// to int and the value. An exception is logged with the code and value and is not rethrown, so
    /// callers cannot tell a failed write from a successful one.
    /// </summary>
    private async Task InvokeMethodAsync(HardwareType hardwareType, int value)
    {
        PlatformLog.Log($"{Resources.LegionGoController.HL()}{hardwareType}{Resources.LegionGoController.Hl()}{value}");

        try
        {
            await WmiService.InvokeMethodAsync(
                Resources.LegionGoController.HM(),
                $"{Resources.LegionGoController.Hm()}",
                Resources.LegionGoController.HN(),
                new Dictionary<string, object>
                {
                    { Resources.LegionGoController.Hn(), (int)hardwareType },
                    { Resources.LegionGoController.Ea(), value }
                });
        }
        catch (Exception ex)
        {
            PlatformLog.LogError($"{Resources.LegionGoController.HO()}{ex.Message}{Resources.LegionGoController.Ho()}{hardwareType}{Resources.LegionGoController.HP()}{value}");
        }
    }

    public void SetTDP(int min, int max)
    {
        PlatformLog.Log($"{Resources.LegionGoController.fW()}{min}{Resources.LegionGoController.eE()}{max}");

        // Each write blocks for at most 250 ms, and the bool returned by Wait is not checked, so
        // the next write starts even if this one has not finished.
        InvokeMethodAsync(HardwareType.PL2Control, min).Wait(250);
        InvokeMethodAsync(HardwareType.PL1Control, max).Wait(250);
        InvokeMethodAsync(HardwareType.PL2, min).Wait(250);
    }

    public void SetTDP(int stapm, int slow, int fast)
    {
        PlatformLog.Log($"{Resources.LegionGoController.fw()}{stapm}{Resources.LegionGoController.eE()}{slow}{Resources.LegionGoController.eE()}{fast}");

        InvokeMethodAsync(HardwareType.PL2Control, stapm).Wait(250);
        // These are the same three codes in the same order as in the two-argument overload: stapm
        // goes to PL2Control, fast to PL1Control and slow to PL2.
        InvokeMethodAsync(HardwareType.PL1Control, fast).Wait(250);
        InvokeMethodAsync(HardwareType.PL2, slow).Wait(250);
    }
}
