/*
 * Holds the fixed tables the device code relies on: a debounce interval, a report ID, and a map
 * from model name to the vendor and product ID pairs that identify it. It also holds byte-coded
 * enums for the Msi-prefixed command, mode, key function and WMI event values. DeviceManager walks
 * the model map to match HID devices and masks WMI event values down to the event enum.
 */
using System.Collections.Generic;

namespace SybeTix.Devices.Config;

public static class DeviceConstants
{
    /// <summary>
    /// Minimum gap in milliseconds between two HID reports that DeviceManager processes; reports
    /// arriving sooner are dropped.
    /// </summary>
    public const int DefaultDebounceMs = 100;
    public const byte MsiInputHidId = 0x01;

    /// <summary>
    /// Each tuple is (vendor ID, product ID); DeviceManager enumerates HID devices for every pair
    /// in dictionary order, and a later match overwrites an earlier one.
    /// </summary>
    public static readonly Dictionary<string, List<(int vid, int pid)>> SupportedDevices = new()
    {
        { "LegionGo", new List<(int, int)> { (6127, 24964), (6127, 24962), (6127, 24965), (6127, 24963) } },
        { "LegionGo2", new List<(int, int)> { (6127, 25067), (6127, 25068), (6127, 25069), (6127, 25070) } },
        { "LegionGoS", new List<(int, int)> { (6790, 58128) } },
        { "ROGAlly", new List<(int, int)> { (2821, 6846) } },
        { "ROGAllyX", new List<(int, int)> { (2821, 6988) } },
        { "SteamDeck", new List<(int, int)> { (10462, 4613) } },
        { "OnexflyF1Pro", new List<(int, int)> { (6700, 45057) } },
        { "MSIClaw", new List<(int, int)> { (3504, 6401) } },
        { "AntecCoreHS", new List<(int, int)> { (7247, 124) } },
        { "GPDWinMini", new List<(int, int)> { (12068, 309) } }
    };

    public enum MsiCommandType : byte
    {
        EnterProfileConfig = 0x01, ExitProfileConfig = 0x02, WriteProfile = 0x03, ReadProfile = 0x04,
        ReadProfileAck = 0x05, Ack = 0x06, SwitchProfile = 0x07, WriteProfileToEEPRom = 0x08,
        ReadFirmwareVersion = 0x09, ReadRGBStatusAck = 0x0A, ReadCurrentProfile = 0x0B,
        ReadCurrentProfileAck = 0x0C, ReadRGBStatus = 0x0D, SyncToROM = 0x22, RestoreFromROM = 0x23,
        SwitchMode = 0x24, ReadGamepadMode = 0x26, GamepadModeAck = 0x27, ResetDevice = 0x28,
        RGBControl = 0xE0, CalibrationControl = 0xFD, CalibrationAck = 0xFE
    }

    public enum MsiGamepadMode : byte
    {
        Offline = 0x00, XInput = 0x01, DInput = 0x02, MSI = 0x03, Desktop = 0x04, BIOS = 0x05, TESTING = 0x06
    }

    public enum MsiMKeysFunction : byte
    {
        Macro = 0x00, Combination = 0x01
    }

    public enum MsiWmiEventCode
    {
        LaunchMcxMainUI = 0x29, LaunchMcxOSD = 0x58
    }
}
