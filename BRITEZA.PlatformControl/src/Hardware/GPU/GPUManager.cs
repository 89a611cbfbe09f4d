/*
 * Finds the system's Direct3D9 display adapters, wraps each one whose description contains "AMD"
 * in a GpuDevice, and switches the active GPU to the adapter driving the primary screen. It also
 * exposes refresh-rate and resolution queries and changes for the primary display through
 * DisplayModeManager. Initialization creates the DisplayMonitorService, subscribes to its screen
 * events, maps adapters by device identifier, then builds the devices. Each ready device pushes
 * the primary screen's frequencies to AutoPilotManager and re-runs the screen-to-GPU match.
 * StartAsync waits on Ready from InitializeAsync, and Stop undoes the started state. Most display
 * methods dereference _monitorService directly, so they need initialization first.
 */
using System.Collections.Concurrent;
using BRITEZA.PlatformControl.Logging;
using BRITEZA.PlatformControl.AutoPilot;
using BRITEZA.PlatformControl.Hardware.Display;
using BRITEZA.PlatformControl.Native.Structs;

namespace BRITEZA.PlatformControl.Hardware.GPU
{
	public static class GPUManager
	{
		/// <summary>
		/// Only Start and StartAsync raise this, and always with (false, false).
		/// </summary>
		public static event Action<bool, bool>? OnInitialized;
		public static event Action<GpuDevice>? OnGPUConnected;
		public static event Action<GpuDevice>? OnGPUDisconnected;

		/// <summary>
		/// Holds only adapters whose device was created and reported IsReady. Failed adapters are
		/// left out and are tried again on the next pass.
		/// </summary>
		private static readonly ConcurrentDictionary<SharpDX.Direct3D9.AdapterInformation, GpuDevice> _adapterToGpu = new();		// AdapterInformation -> GpuDevice 映射
		/// <summary>
		/// Rebuilt by InitializeAdapterCollection. If two adapters share a DeviceIdentifier, the
		/// later one overwrites the earlier entry.
		/// </summary>
		private static readonly Dictionary<Guid, SharpDX.Direct3D9.AdapterInformation> _deviceIdentifierToAdapter = [];			// DeviceIdentifier -> AdapterInformation 反向查找表
		private static readonly SemaphoreSlim _initLock = new(1, 1);														// 初始化信号量
		/// <summary>
		/// Completed by the first successful InitializeAsync, or faulted by its exception. Neither
		/// Stop nor the synchronous Initialize touches it. Continuations run asynchronously so
		/// awaiters do not resume inline while _initLock is held.
		/// </summary>
		private static readonly TaskCompletionSource _readyTcs = new(TaskCreationOptions.RunContinuationsAsynchronously);   // 就绪任务
		/// <summary>
		/// Null until Initialize or InitializeAsync runs.
		/// </summary>
		public static DisplayMonitorService? _monitorService;

		private static string _tag = "GPUManager";

		public static bool IsInitialized { get; private set; }

		/// <summary>
		/// Set only by InitializeAsync and cleared by Stop. The synchronous Initialize ignores it.
		/// </summary>
		private static volatile bool _metaInitDone = false;									// 元数据初始化标志
		/// <summary>
		/// Checked only by StartAsync; Start relies on IsInitialized alone.
		/// </summary>
		private static volatile bool _runtimeInitDone = false;


		/// <summary>
		/// Assigned only in StartGpu, and never cleared, even by Stop.
		/// </summary>
		private static GpuDevice? _currentGPU;

		public static GpuDevice? GetCurrentGPU()
		{
			return _currentGPU;
		}


		public static Task Ready => _readyTcs.Task;

		/// <summary>
		/// 异步安全初始化（防重复调用）
		/// 多次调用：只执行一次
		/// 线程安全：多线程同时调用安全
		/// 支持取消：CancellationToken
		/// </summary>
		public static async Task InitializeAsync(CancellationToken ct = default)
		{
			// The token only cancels this wait; once the lock is held, the rest of initialization
			// ignores it.
			await _initLock.WaitAsync(ct).ConfigureAwait(false);
			try
			{
				// 已完成则直接返回
				if (_metaInitDone) return;

				PlatformLog.Log($"[{_tag}] InitializeAsync -> 创建显示服务");
				// A new service replaces any previous one; the old one keeps its OnScreenConnected
				// subscription.
				_monitorService = new DisplayMonitorService();		// 创建显示服务

				// The handler is attached before any devices exist. A ScreenConnected handled
				// during this Refresh can only match adapters already in _adapterToGpu, so
				// HandleGraphicsAdapter later re-runs the primary-screen match.
				SetupMetadataHandlers();    // 设置初始化事件处理器
				InitializeAdapterCollection();    // 初始化显卡适配器集合
				CreateGpuDevices();    // 尝试连接所有GPU

				// The flag is set and Ready completed only after every step succeeds; an exception
				// leaves the flag false.
				_metaInitDone = true;
				_readyTcs.TrySetResult();
			}
			catch (Exception ex)
			{
				// Once faulted, Ready stays faulted, because a later TrySetResult returns false.
				// StartAsync then rethrows this exception.
				_readyTcs.TrySetException(ex);
				throw;
			}
			finally
			{
				_initLock.Release();
			}
		}

		/// <summary>
		/// 异步初始化（启动运行时）
		/// </summary>
		public static async Task StartAsync(CancellationToken ct = default)
		{
			// Only InitializeAsync completes Ready, so after just the synchronous Initialize this
			// await never finishes.
			await Ready.ConfigureAwait(false);
			// After the first call, later StartAsync calls return immediately until Stop clears
			// the flag.
			if (_runtimeInitDone) return;
			_runtimeInitDone = true;

			PlatformLog.Log($"[{_tag}] Start");
			// Also returns early if the synchronous Start already ran.
			if (IsInitialized) return;
			// If no screen matched a GPU, _currentGPU is null and nothing is started, but the
			// manager is still marked initialized.
			_currentGPU?.Start();
			IsInitialized = true;                   // 标记为已初始化
			PlatformLog.Log($"[{_tag}] 初始化完成");
			OnInitialized?.Invoke(false, false);    // 触发回调
		}


		/// <summary>
		/// Same steps as InitializeAsync, but without the lock, the _metaInitDone guard or Ready.
		/// Each call creates another service and subscribes again.
		/// </summary>
		public static void Initialize()
		{
			PlatformLog.Log($"[{_tag}] InitializeAsync -> 创建显示服务");
			_monitorService = new DisplayMonitorService();		// 创建显示服务

			SetupMetadataHandlers();    // 设置初始化事件处理器
			InitializeAdapterCollection();    // 初始化显卡适配器集合
			CreateGpuDevices();    // 尝试连接所有GPU
		}

		/// <summary>
		/// 同步初始化（启动运行时）
		/// </summary>
		public static void Start()
		{
			PlatformLog.Log($"[{_tag}] Start");
			if (IsInitialized) return;
			_currentGPU?.Start();
			IsInitialized = true;                   // 标记为已初始化
			PlatformLog.Log($"[{_tag}] 初始化完成");
			OnInitialized?.Invoke(false, false);    // 触发回调
		}

		public static void Stop()
		{
			// Does nothing unless Start or StartAsync has set IsInitialized.
			if (!IsInitialized)
				return;

			// 停止屏幕监控
			_monitorService.ScreenConnected -= OnScreenConnected;

			// 停止所有活跃的GPU
			foreach (var device in _adapterToGpu.Values)
			{
				// Stops every tracked device, not just the current one. _adapterToGpu and
				// _currentGPU keep their contents.
				device.Stop();
			}


			// 标记为未初始化
			IsInitialized = false;
			// Clearing both flags lets InitializeAsync and StartAsync run their bodies again,
			// while Ready stays in its completed state.
			_metaInitDone = false;
			_runtimeInitDone = false;
			PlatformLog.Log("PlatformControll 被停止");
		}

		#region --- 设置事件处理器 ---


		private static void SetupMetadataHandlers()
		{
			_monitorService.ScreenConnected += OnScreenConnected;
			_monitorService.Refresh();
		}

		/// <summary>
		/// 屏幕连接时更新GPU
		/// </summary>
		private static void OnScreenConnected(ScreenDevice screen)
		{
			// When no tracked adapter matches, the current GPU stays as it is.
			if (TryGetGpuForScreen(screen, out var newGpu))
			{
				UpdateCurrentGpu(newGpu);
			}
			else
			{
				PlatformLog.LogError($"[{_tag}] 无法获取屏幕 {screen} 对应的GPU");
			}
		}
		#endregion

		#region --- 系统显卡相关 ---
		/// <summary>
		/// 顶级方法：获取所有系统显卡适配器
		/// </summary>
		private static void InitializeAdapterCollection()
		{
			PlatformLog.Log($"[{_tag}] 枚举系统上的显卡适配器");
			// 初始化SharpDX Direct3D9
			var direct3D = new SharpDX.Direct3D9.Direct3D();

			// 获取系统上的适配器列表
			var adapters = direct3D.Adapters;

			// 初始化映射集合
			_deviceIdentifierToAdapter.Clear();

			foreach (var adapter in adapters)
			{
				// Keyed by DeviceIdentifier, so the map holds at most one adapter per identifier.
				_deviceIdentifierToAdapter[adapter.Details.DeviceIdentifier] = adapter;
			}
		}
		private static void CreateGpuDevices()
		{
			// 遍历所有显卡适配器
			PlatformLog.Log($"[{_tag}] 开始连接显卡");
			foreach (var adapter in _deviceIdentifierToAdapter.Values)
			{
				// Iterates the identifier map, so an adapter overwritten in
				// InitializeAdapterCollection is never handled.
				HandleGraphicsAdapter(adapter);
			}
		}
		/// <summary>
		/// 顶级方法：处理图形适配器
		/// </summary>
		private static void HandleGraphicsAdapter(SharpDX.Direct3D9.AdapterInformation adapter)
		{
			PlatformLog.Log($"[{_tag}] HandleGraphicsAdapter");
			// 如果已经处理过，直接返回
			if (_adapterToGpu.ContainsKey(adapter))
				return;

			// 根据显卡厂商创建相应的GPU设备
			var gpuDevice = CreateGpuDevice(adapter);

			// A null result covers every adapter that is not AMD; a device that is not ready is
			// discarded rather than stored.
			if (gpuDevice is null || !gpuDevice.IsReady)
			{
				PlatformLog.LogError($"[{_tag}] 连接显卡失败：" + adapter.Details.Description);
				return;
			}

			PlatformLog.Log($"[{_tag}] 显卡连接成功：" + adapter.Details.Description);

			_adapterToGpu.TryAdd(adapter, gpuDevice);
			PlatformLog.Log($"[{_tag}] 设置WPF显示主屏统刷新率 -> 显卡{adapter.Details.Description}");

			// 如果存在主显示器，立即应用刷新率
			if (_monitorService.Primary is not null)
			{
				// Runs each time a device is added, sending the frequencies valid for the current
				// width, height and bit depth to AutoPilotManager.
				var currentMode = DisplayModeManager.GetCurrentMode(_monitorService.Primary.SystemName);
				if (currentMode is not null)
				{
					var frequencies = DisplayModeManager.GetFrequenciesForResolution(
						_monitorService.Primary.SystemName,
						currentMode.Value.Width,
						currentMode.Value.Height,
						currentMode.Value.BitsPerPixel);
					AutoPilotManager.SetRefreshFrequencies(frequencies);
				}
				// Runs even when the current mode is null, so the primary screen is re-matched
				// against the now larger adapter map.
				OnScreenConnected(_monitorService.Primary);
			}
		}

		private static GpuDevice? CreateGpuDevice(SharpDX.Direct3D9.AdapterInformation adapter)
		{
			PlatformLog.Log($"[{_tag}] 创建GPU设备 -> " +	adapter.Details.Description);
			// 检查是否为AMD显卡
			if (adapter.Details.Description.Contains("AMD"))
			{
				// Matches on a case-sensitive substring of the description; every other adapter
				// yields null and is never tracked.
				return new AMDGraphics(adapter);
			}
			return null;
		}

		private static bool TryGetGpuForScreen(ScreenDevice screen, out GpuDevice gpu)
		{
			// 1. 根据屏幕系统名找到对应的适配器
			var adapter = _adapterToGpu.Keys.FirstOrDefault(a => a.Details.DeviceName == screen.SystemName);

			if (adapter is null)
			{
				gpu = null;
				return false;
			}

			// 2. 根据适配器找到GPU设备
			return _adapterToGpu.TryGetValue(adapter, out gpu);
		}

		/// <summary>
		/// When the GPU changes, the old one is stopped before the new one starts, so
		/// OnGPUDisconnected fires before OnGPUConnected.
		/// </summary>
		private static void UpdateCurrentGpu(GpuDevice newGpu)
		{
			// 如果新GPU和当前GPU相同，就不需要更新了
			if (_currentGPU == newGpu)
				return;

			// 停止当前GPU（如果有的话）
			if (_currentGPU is not null)
				StopGpu(_currentGPU);

			// 启动新GPU
			StartGpu(newGpu);
		}
		private static void StartGpu(GpuDevice newGpu)
		{
			PlatformLog.Log($"[{_tag}] 启动GPU -> 是否已初始化: {newGpu.IsReady}");

			// Set before Start, so the device stays recorded as current even if Start throws.
			_currentGPU = newGpu;

			PlatformLog.Log($"[{_tag}] 启动GPU -> 设置 currentGPU: {_currentGPU == null}");

			newGpu.Start();
			// 触发回调
			OnGPUConnected?.Invoke(newGpu);
		}
		private static void StopGpu(GpuDevice gpuToStop)
		{
			PlatformLog.Log($"[{_tag}] 停止GPU: {gpuToStop}");

			// 触发回调
			OnGPUDisconnected?.Invoke(gpuToStop);
			// 停止GPU
			gpuToStop.Stop();
		}
		#endregion

		#region --- 显示刷新率相关 ---

		/// <summary>
		/// 改变显示器刷新率
		/// </summary>
		/// <param name="targetHz">目标刷新率（Hz）</param>
		/// <returns>是否成功</returns>
		public static bool ChangeRefreshRate(int targetHz)
		{
			// Keeps the current width, height and bit depth. For example, at 1920x1080 32bpp, a
			// request for 144 succeeds only if 144 is in that mode's frequency list.
			if (_monitorService.Primary is null)
				return false;

			// 获取当前主显示器的分辨率和比特率
			var currentMode = DisplayModeManager.GetCurrentMode(_monitorService.Primary.SystemName);
			if (currentMode is null)
				return false;


			// 检查目标刷新率是否在支持的列表中
			var supportedFrequencies = DisplayModeManager.GetFrequenciesForResolution(
				_monitorService.Primary.SystemName,
				currentMode.Value.Width,
				currentMode.Value.Height,
				currentMode.Value.BitsPerPixel);

			if (!supportedFrequencies.Contains(targetHz))
			{
				PlatformLog.Log($"[{_tag}] 刷新率 {targetHz}Hz 不在支持列表中 (当前分辨率{currentMode.Value.Width}x{currentMode.Value.Height})");
				return false;
			}

			// 应用新刷新率
			var newMode = new VideoMode(
				currentMode.Value.Width,
				currentMode.Value.Height,
				currentMode.Value.BitsPerPixel,
				targetHz);

			bool success = DisplayModeManager.ApplyDisplayMode(
				_monitorService.Primary.SystemName,
				newMode);

			if (!success)
			{
				PlatformLog.Log($"[{_tag}] 调用Windows ChangeDisplaySettings失败");
			}

			return success;
		}
		/// <summary>
		/// 修改分辨率和刷新率
		/// </summary>
		public static bool ChangeResolutionAndRefreshRate(string res, int targetHz)
		{
			// "2560x1440" splits into "2560" and "1440". Split is case-sensitive, so "2560X1440"
			// gives one part and returns false. A non-numeric part such as "2560xabc" makes
			// int.Parse throw.
			string[] parts = res.Split('x');

			if (parts.Length != 2)
			{
				PlatformLog.LogError($"[{_tag}] 分辨率格式错误: {res}");
				return false;
			}

			if (_monitorService.Primary is null)
				return false;

			// 获取当前主显示器的分辨率和比特率
			var currentMode = DisplayModeManager.GetCurrentMode(_monitorService.Primary.SystemName);

			if (currentMode is null)
				return false;


			// 检查目标刷新率是否在支持的列表中
			var supportedFrequencies = DisplayModeManager.GetFrequenciesForResolution(
				_monitorService.Primary.SystemName,
				int.Parse(parts[0]),
				int.Parse(parts[1]),
				currentMode.Value.BitsPerPixel);

			if (!supportedFrequencies.Contains(targetHz))
			{
				PlatformLog.LogError($"[{_tag}] 刷新率 {targetHz}Hz 不在支持列表中 (当前分辨率{int.Parse(parts[0])}x{int.Parse(parts[1])})");
				return false;
			}

			// 应用新刷新率
			var newMode = new VideoMode(
				int.Parse(parts[0]),
				int.Parse(parts[1]),
				currentMode.Value.BitsPerPixel,
				targetHz);

			var success = DisplayModeManager.ApplyDisplayMode(
			   _monitorService.Primary.SystemName,
			   newMode);

			if (!success)
			{
				PlatformLog.Log($"[{_tag}] 调用Windows ChangeDisplaySettings失败");
			}

			return success;
		}

		/// <summary>
		/// 获取当前显示器刷新率
		/// </summary>
		public static int GetCurrentRefreshRate()
		{
			// 0 means there is no primary screen or no readable mode.
			if (_monitorService.Primary is null)
				return 0;

			var currentMode = DisplayModeManager.GetCurrentMode(_monitorService.Primary.SystemName);
			if (currentMode is null)
				return 0;

			return currentMode.Value.RefreshRate;
		}

		public static List<int> GetAvailableRefreshRates()
		{
			// 检查是否有主显示器、获取当前刷新率失败的情况
			if (_monitorService.Primary is null)
			{
				PlatformLog.Log($" [{_tag}] 获取可用刷新率失败: 主屏幕为 null");
				return [];
			}

			var currentMode = DisplayModeManager.GetCurrentMode(_monitorService.Primary.SystemName);
			if (currentMode is null)
			{
				PlatformLog.Log($" [{_tag}] 获取可用刷新率失败: 当前显示模式为 null");
				return [];
			}

			return DisplayModeManager.GetFrequenciesForResolution(_monitorService.Primary.SystemName, currentMode.Value.Width, currentMode.Value.Height, currentMode.Value.BitsPerPixel);
		}

		/// <summary>
		/// 获取当前显示器分辨率字符串（如 "1920x1080"）
		/// 用于需要字符串格式的场景
		/// </summary>
		/// <returns>分辨率字符串，获取失败返回空字符串</returns>

		public static string GetCurrentResolution()
		{
			// Returns an empty string when there is no primary screen or mode.
			var screen = _monitorService.Primary;
			if (screen is null)
				return "";

			var mode = DisplayModeManager.GetCurrentMode(screen.SystemName);
			if (mode is null)
				return "";

			return $"{mode.Value.Width}x{mode.Value.Height}";
		}

		/// <summary>
		/// 获取当前显示器分辨率对象（包含刷新率和比特深度）
		/// 用于需要完整模式信息的场景
		/// </summary>
		/// <returns>当前显示模式对象，获取失败返回null</returns>
		public static NativeDisplayMode? GetCurrentResolutionObj()
		{
			var screen = _monitorService.Primary;
			if (screen is null)
				return null;

			return DisplayModeManager.GetCurrentMode(screen.SystemName);
		}

		/// <summary>
		/// 获取可用分辨率列表
		/// </summary>
		/// <returns>可用分辨率列表，获取失败返回空列表</returns>
		public static List<VideoMode> GetAvailableResolutions()
		{
			var screen = _monitorService.Primary;
			if (screen is null)
				return [];

			return DisplayModeManager.GetAvailableModes(screen.SystemName);
		}

		/// <summary>
		/// 改变显示分辨率（不改变刷新率）
		/// </summary>
		/// <param name="res"> 分辨率字符串 </param>
		/// <returns>成功返回true，失败返回false</returns>
		public static bool ChangeResolution(string res)
		{
			// The && short-circuits, so int.Parse runs only when there are exactly two parts.
			string[] parts = res.Split('x');
			return parts.Length == 2 && ChangeResolution(int.Parse(parts[0]), int.Parse(parts[1]));
		}
		/// <summary>
		/// 改变显示分辨率（不改变刷新率）
		/// </summary>
		/// <param name="targetWidth">目标宽度</param>
		/// <param name="targetHeight">目标高度</param>
		/// <returns>成功返回true，失败返回false</returns>
		public static bool ChangeResolution(int targetWidth, int targetHeight)
		{
			// Orders the values so width is the larger one: a request for 1080x1920 becomes
			// 1920x1080.
			if (targetWidth < targetHeight)
			{
				var temp = targetHeight;
				targetHeight = targetWidth;
				targetWidth = temp;
			}


			// Unlike the other display methods, this one tolerates a null _monitorService.
			if (_monitorService?.Primary is null)
				return false;

			string screenName = _monitorService.Primary.SystemName;

			// 1. 获取所有可用模式
			List<VideoMode> availableModes = DisplayModeManager.GetAvailableModes(screenName);

			var current = DisplayModeManager.GetCurrentMode(screenName);

			// 2. 过滤出分辨率匹配的模式
			var matchingModes = availableModes
				.Where(m => m.Width == targetWidth && m.Height == targetHeight)
				.ToList();

			// A non-empty list gives First() below a candidate. If any matching mode has the
			// current refresh rate, the one with the highest bpp among those wins; otherwise the
			// highest refresh rate wins, then the highest bpp. Example: current 60Hz with modes
			// 60/32, 60/16 and 144/32 selects 60Hz 32bpp, while current 75Hz selects 144Hz 32bpp.
			if (matchingModes.Count == 0)
			{
				PlatformLog.Log(
					$"[{_tag}] 分辨率失败: {targetWidth}x{targetHeight} 当前显示器不支持此分辨率，");
				return false;
			}

			// 3. 选择模式（优先当前刷新率，否则取最高刷新率）
			var targetMode = current != null
				? matchingModes.Any(m => m.RefreshRate == current.Value.RefreshRate)
					? matchingModes.Where(m => m.RefreshRate == current.Value.RefreshRate)
						.OrderByDescending(m => m.BitsPerPixel)
						.First()
					: matchingModes.OrderByDescending(m => m.RefreshRate)
						.ThenByDescending(m => m.BitsPerPixel)
						.First()
				: matchingModes.OrderByDescending(m => m.RefreshRate)
					.ThenByDescending(m => m.BitsPerPixel)
					.First();




			if (targetMode is null)
			{
				string currentInfo = current != null
				? $"，当前: {current.Value.RefreshRate}Hz {current.Value.BitsPerPixel}bpp"
				: "";

				PlatformLog.Log(
					$"[{_tag}] 分辨率失败: {targetWidth}x{targetHeight}" +
					currentInfo +
					$" 当前显示器不支持此分辨率");
				return false;
			}

			// 4. 应用模式
			bool success = DisplayModeManager.ApplyDisplayMode(screenName, targetMode);
			// ApplyDisplayMode's result is passed straight back to the caller; a failure is
			// logged.
			if (!success)
			{
				PlatformLog.LogError($"[{_tag}] 调用Windows ChangeDisplaySettings失败");
			}
			return success;

		}
		/// <summary>
		/// 刷新屏幕列表
		/// </summary>
		public static void RefreshScreens()
		{
			// Does nothing before initialization has created the monitor service.
			if (_monitorService == null)
				return;

			_monitorService.Refresh();
		}

		#endregion
	}
}
