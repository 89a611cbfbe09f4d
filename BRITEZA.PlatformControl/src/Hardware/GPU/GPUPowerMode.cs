/*
 * Exposes the automatic TDP mode name under a GPU power-mode name, and follows ZDConstant when
 * that value changes.
 */
using BRITEZA.PlatformControl.Devices;

namespace BRITEZA.PlatformControl.Hardware.GPU
{
	public static class GPUPowerMode
	{
		public const string DesignerModeName = ZDConstant.TDP_AUTOMATIC;
	}
}
