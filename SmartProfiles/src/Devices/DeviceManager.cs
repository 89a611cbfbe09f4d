/*
 * Finds which supported handheld the machine is by matching HID devices against the vendor/product
 * table, then reads that device's input reports on a background thread and turns chosen button
 * bits into ButtonPressed and ButtonReleased events. The single Instance has a call order:
 * StartDetection fills connectedDevices, the selected IDs and the model name, ReadHidReports then
 * opens the matching device and starts the loop, and StopDetection ends it. Feature writes and
 * mode changes go to the first connected device. For MSIClaw, button events come from a WMI
 * watcher that runs between ReadHidReports and StopDetection.
 */
using HidLibrary;
using SmartProfiles.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using BRITEZA.PlatformControl.Interface;
using BRITEZA.PlatformControl.Processor;
using SybeTix.Devices.Config;
using SybeTix.Util;
using static SybeTix.Devices.Config.DeviceConstants;

namespace SybeTix.Devices;

public sealed class DeviceManager : IDeviceManager
{
    /// <summary>
    /// Filled only by DetectDevices with interfaces that passed the per-model check; index 0 is the
    /// target of every write made outside the read loop.
    /// </summary>
    private readonly List<HidDevice> connectedDevices = [];
    private ManagementEventWatcher? msiWatcher;
    private Thread? dataThread;
    /// <summary>
    /// Vendor and product ID of the last table entry that matched during detection; ReadHidReports
    /// uses them to pick which connected device to read.
    /// </summary>
    private int selectedVID;
    private int selectedPID;
    /// <summary>
    /// Written by the caller's thread and polled by the read thread, so volatile keeps the loop
    /// from missing the stop.
    /// </summary>
    private volatile bool isRunning = false;

    private string _tag = "DeviceManager";
    private string detectedDevice = string.Empty;
    private string deviceUniqueId = string.Empty;
    private string deviceMode = "game";
    private string detectedController = string.Empty;
    private string rogHidPath = string.Empty;

    private DateTime lastReportTime;
    private byte previousFrontState;
    private byte previousBackState;
    private bool StoppedServices = false;

    /// <summary>
    /// Per-button edge state: "pressed" or empty, with absent meaning never seen; this and
    /// lastPressTimes are only touched under _prevStatesLock.
    /// </summary>
    private readonly Dictionary<string, string> previousButtonStates = [];
    /// <summary>
    /// Start time of each button's most recent press, kept after release so the next press can log
    /// the gap.
    /// </summary>
    private readonly Dictionary<string, DateTime> lastPressTimes = [];
    private readonly object _prevStatesLock = new();

    /// <summary>
    /// With the private constructor below, this is the only instance.
    /// </summary>
    public static DeviceManager Instance { get; } = new DeviceManager();

    private DeviceManager() { }

    public event Action<string>? DeviceConnected;
    public event Action<string>? DeviceDisconnected;
    public event Action<string>? ButtonPressed;
    public event Action<string>? ButtonReleased;

    public void StartDetection() => DetectDevices();

    /// <summary>
    /// For MSIClaw the payload is written and the WMI watcher stopped before the read loop is told
    /// to stop.
    /// </summary>
    public void StopDetection()
    {
        if (connectedDevices.Count > 0 && detectedDevice == "MSIClaw")
        {
            byte[] payload = new byte[] { 0x0F, 0x00, 0x00, 0x3C, 0x24, 0x04, 0x00 };
            connectedDevices[0].Write(payload);
            MSI_StopWatching();
        }

        isRunning = false;
        if (dataThread != null && dataThread.IsAlive)
        {
            // Gives the read thread one second to see isRunning false; if it is still alive it is
            // interrupted, and the loop catches that and still closes the device.
            if (!dataThread.Join(1000)) dataThread.Interrupt();
        }
        dataThread = null;
    }

    public string GetDetectedDevice() => detectedDevice;
    public string GetDeviceUniqueId() => deviceUniqueId;
    public string GetDetectedController() => detectedController;
    public string GetCurrentMode() => deviceMode;
    public void SetDetectedController(string name) => detectedController = name;

    /// <summary>
    /// Every table entry is checked even after a match, so when several models are present the last
    /// one in dictionary order decides detectedDevice and the selected IDs.
    /// </summary>
    private void DetectDevices()
    {
        deviceUniqueId = DeviceIdentifier.GenerateSecureId();
        Logger.Instance.Log("Device ID: " + deviceUniqueId);

        foreach (var hidDevice in HidDevices.Enumerate().ToList())
        {
            Logger.Instance.Log($"Found HID Device: {hidDevice.Description} | Path: {hidDevice.DevicePath}");
        }
        string manufacturer = SystemHardwareInfo.Manufacturer.ToUpper();
        string productName = SystemHardwareInfo.ProductName;

        foreach (var (name, configs) in DeviceConstants.SupportedDevices)
        {
            foreach (var (vid, pid) in configs)
            {
                var devices = HidDevices.Enumerate(vid, pid).ToList();

                //special cases
                if (name == "SteamDeck" || name == "GPDWinMini" || name == "AntecCoreHS")
                {
                    // These three models count as detected as soon as any HID device with the pair
                    // exists, whether or not one passes the connection check below.
                    if (devices.Count > 0)
                    {
                        selectedVID = vid;
                        selectedPID = pid;
                        detectedDevice = name;
                    }
                }

                // The prefix also matches "LegionGo2" and "LegionGoS"; a matching pair alone sets
                // the model, even when no interface is later added.
                if (name.StartsWith("Onexfly") && devices.Count > 0)
                {
                    selectedVID = vid;
                    selectedPID = pid;
                    detectedDevice = name;
                }
                else if (name.StartsWith("LegionGo") && devices.Count > 0)
                {
                    selectedVID = vid;
                    selectedPID = pid;
                    detectedDevice = name;
                    Logger.Instance.Log($"Device ({name}) has devices: {devices.Count}");
                }

                foreach (var deviceInstance in devices)
                {
                    if (deviceInstance.IsConnected)
                    {
                        bool validSpecialCheck;

                        // Decides whether this interface is the one to use: ROG models need
                        // feature report 0x5A to be readable, LegionGo and MSIClaw need 64-byte
                        // input reports, LegionGoS needs 33, and every other model, LegionGo2
                        // included, accepts any connected interface.
                        switch (name)
                        {
                            case "ROGAlly" or "ROGAllyX":
                                validSpecialCheck = deviceInstance.ReadFeatureData(out _, 0x5A);
                                break;

                            case "LegionGo":
                                validSpecialCheck = deviceInstance.Capabilities.InputReportByteLength == 64;
                                break;

                            case "LegionGoS":
                                validSpecialCheck = deviceInstance.Capabilities.InputReportByteLength == 33;
                                break;

                            case "MSIClaw":
                                validSpecialCheck = deviceInstance.Capabilities.InputReportByteLength == 64;
                                break;

                            default:
                                validSpecialCheck = true; // Generic devices
                                break;
                        }

                        if (validSpecialCheck)
                        {
                            selectedVID = vid;
                            selectedPID = pid;
                            detectedDevice = name;
                            // A model with several passing interfaces adds each one and raises
                            // DeviceConnected once per interface.
                            connectedDevices.Add(deviceInstance);
                            DeviceConnected?.Invoke(name);
                            Logger.Instance.Log($"Device connected: {name} {deviceInstance.DevicePath}");
                        }
                    }
                }
            }
        }

        //fallback
        if (string.IsNullOrEmpty(detectedDevice))
        {
            // Reached only when no table entry matched; Manufacturer was upper-cased above so the
            // vendor test ignores case, while the "AB05" product prefix test does not.
            detectedDevice = "GenericPC";
            bool isAyaDevice = (manufacturer == "AYADEVICE" || manufacturer == "AYANEO");

            if (isAyaDevice && productName.StartsWith("AB05"))
            {
                detectedDevice = "AYANEOAirPlus";
            }

            Logger.Instance.Log($"No specific device detected. Defaulting to: {detectedDevice}");
        }

        // Renames a detected model by exact CPU name, e.g. ROGAllyX with "AMD Ryzen AI Z2 Extreme"
        // becomes ROGXboxAllyX; any other CPU string leaves the name unchanged.
        if ((detectedDevice == "ROGAlly" || detectedDevice == "ROGAllyX" || detectedDevice == "LegionGo"))
        {
            string cpu = ProcessorManager.GetCPUName();
            if (detectedDevice == "ROGAllyX" && cpu == "AMD Ryzen AI Z2 Extreme") detectedDevice = "ROGXboxAllyX";
            if (detectedDevice == "ROGAlly" && cpu == "AMD Ryzen Z2 A") detectedDevice = "ROGXboxAlly";
            if (detectedDevice == "LegionGo" && cpu == "AMD Ryzen Z2 Extreme") detectedDevice = "LegionGo2";
        }
    }

    public void RestartHIDGameController() { }

    /// <summary>
    /// Needs DetectDevices first: it reads the connected interface whose IDs equal the selected
    /// pair, so a model named without a passing interface logs an error and returns.
    /// </summary>
    public void ReadHidReports()
    {
        var device = connectedDevices.FirstOrDefault(d => d.Attributes.VendorId == selectedVID && d.Attributes.ProductId == selectedPID);

        if (device == null)
        {
            Logger.Instance.LogError("Failed to open device for HID read.");
            return;
        }

        isRunning = true;
        Logger.Instance.Log("DeviceManager - ReadHidReports");
        device.OpenDevice();

        if (!device.IsOpen)
        {
            Logger.Instance.LogError("Failed to open device " + device.DevicePath);
            return;
        }

        if (detectedDevice == "ROGAlly" || detectedDevice == "ROGAllyX" || detectedDevice == "ROGXboxAlly" || detectedDevice == "ROGXboxAllyX")
        {
            // The init payloads go out as feature reports to the first connected device, and
            // reading starts only after the one-second pause that follows them.
            foreach (var payload in DevicePayloads.GetROGAllyInitialization())
            {
                SendHidControlWrite(payload);
            }
            Thread.Sleep(1000);
        }
        else if (detectedDevice == "MSIClaw")
        {
            // Differs from the StopDetection payload only in the byte at index 5; after it, the
            // WMI watcher supplies this model's button events.
            byte[] payload = [0x0F, 0x00, 0x00, 0x3C, 0x24, 0x01, 0x00];
            device.Write(payload);
            MSI_StartWatching();
        }

        //Start reading loop
        dataThread = new Thread(() =>
        {
            try
            {
                // Polls until StopDetection clears isRunning: each non-empty report goes to
                // ProcessHidReport with the current model name, then the thread sleeps 10 ms; the
                // device is closed on this thread once the loop exits.
                while (isRunning)
                {
                    HidReport report = device.ReadReport();

                    if (report.Data != null && report.Data.Length > 0)
                    {

                        ProcessHidReport(detectedDevice, report.Data);
                    }
                    Thread.Sleep(10);
                }
            }
            catch (ThreadInterruptedException) { }
            Logger.Instance.Log($"[{_tag}] - DataThread ended.");
            device.CloseDevice();
        })
        { IsBackground = true, Priority = ThreadPriority.Highest };
        dataThread.Start();
    }

    /// <summary>
    /// Turns one bit of a state byte into press and release edges by comparing it with the stored
    /// string state, so repeated reports with the bit unchanged raise nothing.
    /// </summary>
    private void CheckButtonState(string buttonName, byte bitMask, byte previousState, byte currentState)
    {
        bool isPressed = (currentState & bitMask) != 0;
        bool fireEvent = false;
        bool fireReleaseEvent = false;
        double durationMs = 0;

        lock (_prevStatesLock)
        {
            previousButtonStates.TryGetValue(buttonName, out var prevState);
            // No edge, no event: e.g. stored "pressed" and 0x40 set in the byte gives true == true
            // and returns; empty or absent with the bit clear does the same.
            if (string.Equals(prevState, "pressed", StringComparison.Ordinal) == isPressed)
                return;

            if (isPressed)
            {
                // prevState is empty or absent on this path, so this logs the time since the
                // previous press started whenever one was recorded.
                if (string.IsNullOrEmpty(prevState) && lastPressTimes.TryGetValue(buttonName, out var pressStart))
                {
                    TimeSpan duration = DateTime.UtcNow - pressStart;
                    durationMs = duration.TotalMilliseconds;
                    Logger.Instance.Log($"{buttonName} pressed {durationMs:0}ms");
                }

                previousButtonStates[buttonName] = "pressed";
                lastPressTimes[buttonName] = DateTime.UtcNow;
                fireEvent = true;
            }
            else
            {
                // On release the logged figure is how long the button was held, measured from the
                // press time stored above.
                if (lastPressTimes.TryGetValue(buttonName, out var pressStart))
                {
                    TimeSpan duration = DateTime.UtcNow - pressStart;
                    durationMs = duration.TotalMilliseconds;
                    Logger.Instance.Log($"{buttonName} release {durationMs:0}ms");
                }

                previousButtonStates[buttonName] = "";
                fireReleaseEvent = true;
            }
        }

        // Events are raised after the lock is released, so handlers run without holding it.
        if (fireEvent) ButtonPressed?.Invoke(buttonName);
        if (fireReleaseEvent) ButtonReleased?.Invoke(buttonName);
    }

    /// <summary>
    /// Sends a feature report to the first connected device only; with no devices or a disconnected
    /// one the data is dropped without error.
    /// </summary>
    public void SendHidControlWrite(byte[] data)
    {
        HidDevice? device = null;
        if (connectedDevices.Count > 0)
        {
            device = connectedDevices[0];
            if (device != null && device.IsConnected)
                device.WriteFeatureData(data);
        }
    }

    private void ProcessHidReport(string deviceName, byte[] data)
    {
        // Debounce across all buttons: a report under 100 ms after the last processed one is
        // dropped and lastReportTime is not moved, e.g. processed at t=50 ms, new report at t=120
        // ms gives 70 ms and is dropped. A zero Millisecond component, as in the default value,
        // counts as nothing processed yet.
        if (lastReportTime.Millisecond > 0 && (DateTime.UtcNow - lastReportTime).TotalMilliseconds < DefaultDebounceMs) return;

        switch (deviceName)
        {
            case "LegionGo":
            case "LegionGo2":
                // Length tests guard the fixed offsets: byte 17 carries the two front buttons and
                // byte 19 the five back buttons, one bit each.
                if (data.Length > 17)
                {
                    byte legionGoState1 = data[17];
                    CheckButtonState("LegionGo_R", 0x40, previousFrontState, legionGoState1);
                    CheckButtonState("LegionGo_L", 0x80, previousFrontState, legionGoState1);
                    previousFrontState = legionGoState1;
                }
                if (data.Length > 19)
                {
                    byte legionGoState2 = data[19];
                    CheckButtonState("LegionGo_M3", 0x04, previousBackState, legionGoState2);
                    CheckButtonState("LegionGo_M2", 0x08, previousBackState, legionGoState2);
                    CheckButtonState("LegionGo_Y3", 0x20, previousBackState, legionGoState2);
                    CheckButtonState("LegionGo_Y2", 0x40, previousBackState, legionGoState2);
                    CheckButtonState("LegionGo_Y1", 0x80, previousBackState, legionGoState2);
                    previousBackState = legionGoState2;
                }
                break;

            case "LegionGoS":
                    // Reads bits 0x01 and 0x02 of bytes 0 and 2, sharing button names and stored
                    // state with the other Legion models.
                    if (data.Length > 17)
                    {
                        byte fState = data[0];
                        CheckButtonState("LegionGo_R", 0x02, previousFrontState, fState);
                        CheckButtonState("LegionGo_L", 0x01, previousFrontState, fState);
                        previousFrontState = fState;

                        byte bState = data[2];
                        CheckButtonState("LegionGo_Y2", 0x02, previousBackState, bState);
                        CheckButtonState("LegionGo_Y1", 0x01, previousBackState, bState);
                        previousBackState = bState;
                    }
                    break;

            case "ROGAllyX":
            case "ROGAlly":
            case "ROGXboxAlly":
            case "ROGXboxAllyX":
                string currentInput = "";
                // These models signal a button by the whole first byte, not a bit; a press is
                // followed by a synthetic release 200 ms later on the thread pool, bypassing
                // CheckButtonState.
                if (data[0] == 0x38) { currentInput = "RA_AC"; }
                if (data[0] == 0xA6) { currentInput = "RA_CC"; }
                if (currentInput != "")
                {
                    Task.Run(async () =>
                    {
                        ButtonPressed?.Invoke(currentInput);
                        await Task.Delay(200).ConfigureAwait(false);
                        ButtonReleased?.Invoke(currentInput);
                    });
                }
                break;

            case "SteamDeck":
                // Only logged; no event is raised for this model.
                bool steamButtonPressed = (data[10] & 0x10) != 0;
                Logger.Instance.Log($"SteamDeck - Steam Button: {steamButtonPressed}");
                break;

            default:
                // Reached for MSIClaw and any unlisted name, since they have no report decoding
                // here.
                Console.WriteLine("Unknown device: " + deviceName);
                break;
        }

        // Set only for processed reports, which is what the debounce at the top measures from.
        lastReportTime = DateTime.UtcNow;
    }

    private void MSI_StartWatching()
    {
        try
        {
            // Subscribes to MSI_Event in the root\WMI namespace; any failure is only logged and
            // reading continues without WMI buttons.
            var scope = new ManagementScope(@"\\.\root\WMI");
            var query = new WqlEventQuery("SELECT * FROM MSI_Event");
            msiWatcher = new ManagementEventWatcher(scope, query);
            msiWatcher.EventArrived += MSI_onWMIEvent;
            msiWatcher.Start();
        }
        catch (Exception ex)
        {
            Logger.Instance.LogError("DeviceManager - Exception configuring MSI_Event monitor: " + ex.Message);
        }
    }

    private void MSI_StopWatching()
    {
        // Does nothing when no watcher was started; msiWatcher is cleared even if stopping throws.
        if (msiWatcher == null) return;
        try
        {
            msiWatcher.EventArrived -= MSI_onWMIEvent;
            msiWatcher.Stop();
            msiWatcher.Dispose();
        }
        catch (Exception ex)
        {
            Logger.Instance.LogError("DeviceManager - Exception unconfiguring MSI_Event monitor: " + ex.Message);
        }
        msiWatcher = null;
    }

    private void MSI_onWMIEvent(object sender, EventArrivedEventArgs e)
    {
        // Only the low byte of MSIEvt counts: e.g. 0x0158 masks to 0x58, LaunchMcxOSD, reported as
        // "MSI_QS"; every other code is ignored.
        var eventId = (MsiWmiEventCode)(Convert.ToInt32(e.NewEvent.Properties["MSIEvt"].Value) & 0xFF);
        if (eventId != MsiWmiEventCode.LaunchMcxOSD && eventId != MsiWmiEventCode.LaunchMcxMainUI) return;

        string currentInput = "";
        switch (eventId)
        {
            case MsiWmiEventCode.LaunchMcxMainUI: currentInput = "MSI_Claw"; break;
            case MsiWmiEventCode.LaunchMcxOSD: currentInput = "MSI_QS"; break;
        }

        if (currentInput != "")
        {
            // Same synthetic press then release 200 ms later as the ROG report path, raised on a
            // thread-pool thread rather than the WMI callback.
            Task.Run(async () =>
            {
                ButtonPressed?.Invoke(currentInput);
                await Task.Delay(200).ConfigureAwait(false);
                ButtonReleased?.Invoke(currentInput);
            });
        }
    }

    /// <summary>
    /// Acts only for the ROG family: the "mouse" or "game" payload, then flush and four commit
    /// payloads, all to the first connected device. Any other mode string skips the mode payload
    /// but still sends the rest and is stored after the one-second wait; other models keep their
    /// mode.
    /// </summary>
    public async Task ChangeDeviceMode(string mode)
    {
        var device = detectedDevice;
        if (device == "ROGAlly" || device == "ROGAllyX" || device == "ROGXboxAlly" || device == "ROGXboxAllyX")
        {
            if (mode == "mouse")
                SendHidControlWrite(DevicePayloads.ROGAlly_ModeMouse);
            else if (mode == "game")
                SendHidControlWrite(DevicePayloads.ROGAlly_ModeGame);

            SendHidControlWrite(DevicePayloads.ROGAlly_Flush);
            SendHidControlWrite(DevicePayloads.ROGAlly_Commit1);
            SendHidControlWrite(DevicePayloads.ROGAlly_Commit2);
            SendHidControlWrite(DevicePayloads.ROGAlly_Commit3);
            SendHidControlWrite(DevicePayloads.ROGAlly_Commit4);

            await Task.Delay(1000);
            deviceMode = mode;
        }
    }

    public void StopDeviceServices() { }
    public void StartDeviceService() { }
}
