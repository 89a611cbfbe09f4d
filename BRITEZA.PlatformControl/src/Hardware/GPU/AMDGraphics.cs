/*
 * Wraps one display adapter through ADLX. The constructor connects at once, fetching the first
 * GPU, the 3D settings service and the performance monitoring service. Readiness needs all three,
 * and while any one is missing every reading or setting returns 0 or false without calling ADLX.
 * Stop drops the three references and terminates the helper. Start reconnects only when the
 * instance is not ready, which is always the case after Stop.
 */
using AMD.ADLX;
using BRITEZA.PlatformControl.Logging;
using SharpDX.Direct3D9;

namespace BRITEZA.PlatformControl.Hardware.GPU
{
	public class AMDGraphics : GpuDevice
	{
		private readonly AdapterInformation _adapter;
		private readonly ADLXHelper _helper = new();
		private IADLXGPU? _gpu;
		private IADLX3DSettingsServices1? _settings;
		private IADLXPerformanceMonitoringServices? _monitoring;

		public AMDGraphics(AdapterInformation adapter)
		{
			_adapter = adapter;
			Connect();
		}

		public override bool IsReady => _gpu != null && _settings != null && _monitoring != null;

		public override void Start()
		{
			if (!IsReady)
				Connect();
		}

		public override void Stop()
		{
			_gpu = null;
			_settings = null;
			_monitoring = null;
			_helper.Terminate();
		}

		private void Connect()
		{
			// On failure the fields stay null, so IsReady is false and callers get default values
			// instead of an exception.
			if (_helper.Initialize() != ADLX_RESULT.ADLX_OK || _helper.GetSystemServices() is not { } system)
			{
				PlatformLog.LogError($"[AMDGraphics] ADLX initialisation failed: {_adapter.Details.Description}");
				return;
			}

			// Out-parameter holders for the native calls; the finally block frees each one whether
			// or not its query succeeded.
			var gpuListP = ADLX.new_gpuListP_Ptr();
			var gpuP = ADLX.new_gpuP_Ptr();
			var settingsP = ADLX.new_threeDSettingsSrvP_Ptr();
			var monitoringP = ADLX.new_perfMonitoringSrvP_Ptr();
			try
			{
				// Only the GPU at index 0 of the list is taken.
				if (system.GetGPUs(gpuListP) == ADLX_RESULT.ADLX_OK && ADLX.gpuListP_Ptr_value(gpuListP).At(0, gpuP) == ADLX_RESULT.ADLX_OK)
					_gpu = ADLX.gpuP_Ptr_value(gpuP);
				if (system.Get3DSettingsServices(settingsP) == ADLX_RESULT.ADLX_OK)
					_settings = ADLX.threeDSettingsSrvP_Ptr_value(settingsP) as IADLX3DSettingsServices1;
				if (system.GetPerformanceMonitoringServices(monitoringP) == ADLX_RESULT.ADLX_OK)
					_monitoring = ADLX.perfMonitoringSrvP_Ptr_value(monitoringP);
			}
			finally
			{
				ADLX.delete_gpuListP_Ptr(gpuListP);
				ADLX.delete_gpuP_Ptr(gpuP);
				ADLX.delete_threeDSettingsSrvP_Ptr(settingsP);
				ADLX.delete_perfMonitoringSrvP_Ptr(monitoringP);
			}

			// Logs the outcome even on partial success; IsReady shows whether all three services
			// were obtained.
			PlatformLog.Log($"[AMDGraphics] {_adapter.Details.Description} -> ADLX ready: {IsReady}");
		}

		/// <summary>
		/// The null-forgiving operators depend on the IsReady check that comes just before them.
		/// </summary>
		public override float GetLoad() => IsReady ? (float)ADLXBinds.GetGPUUsage(_gpu!, _monitoring!) : 0;

		public override float GetTemperature() => IsReady ? (float)ADLXBinds.GetGPUTemperature(_gpu!, _monitoring!) : 0;

		public override float GetClockSpeed() => IsReady ? ADLXBinds.GetGPUClock(_gpu!, _monitoring!) : 0;

		public override float GetPowerUsage() => IsReady ? (float)ADLXBinds.GetGPUTotalPower(_gpu!, _monitoring!) : 0;

		public override float GetVramUsage() => IsReady ? ADLXBinds.GetGPUVRAM(_gpu!, _monitoring!) : 0;

		public override bool GetSharpening() => IsReady && ADLXBinds.GetImageSharpeningEnabled(_gpu!, _settings!);

		public override bool SetSharpening(bool enabled) => IsReady && ADLXBinds.SetImageSharpening(_gpu!, _settings!, enabled);

		public bool GetRSR() => IsReady && ADLXBinds.GetRSR(_settings!);

		public bool SetRSR(bool enabled) => IsReady && ADLXBinds.SetRSR(_settings!, enabled);

		public bool GetAFMF() => IsReady && ADLXBinds.GetAFMF(_settings!);

		public bool SetAFMF(bool enabled) => IsReady && ADLXBinds.SetAFMF(_settings!, enabled);

		public bool GetAntiLag() => IsReady && ADLXBinds.GetAntiLagEnabled(_gpu!, _settings!);

		public bool SetAntiLag(bool enabled) => IsReady && ADLXBinds.SetAntiLag(_gpu!, _settings!, enabled);

		public override string ToString() => _adapter.Details.Description;
	}
}
