// Stand-in for SharpDX.Direct3D9's AdapterDetails: what the driver tells of an adapter.
namespace SharpDX.Direct3D9;

public class AdapterDetails
{
    public string Description { get; init; } = "";

    public string DeviceName { get; init; } = "";

    public Guid DeviceIdentifier { get; init; }
}
