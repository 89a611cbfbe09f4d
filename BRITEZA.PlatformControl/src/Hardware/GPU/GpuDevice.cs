/*
 * Defines the contract for a GPU backend: Start and Stop for the connection, a readiness flag,
 * five float readings, and an image-sharpening switch whose setter reports success.
 */
namespace BRITEZA.PlatformControl.Hardware.GPU
{
	public abstract class GpuDevice
	{
		public abstract bool IsReady { get; }

		public abstract void Start();

		public abstract void Stop();

		public abstract float GetLoad();

		public abstract float GetTemperature();

		public abstract float GetClockSpeed();

		public abstract float GetPowerUsage();

		public abstract float GetVramUsage();

		public abstract bool GetSharpening();

		public abstract bool SetSharpening(bool enabled);
	}
}
