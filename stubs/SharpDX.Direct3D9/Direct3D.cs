// Stand-in for SharpDX.Direct3D9's Direct3D: lists the machine's Direct3D 9 adapters (a machine without Direct3D has none).
namespace SharpDX.Direct3D9;

public class Direct3D
{
    public List<AdapterInformation> Adapters { get; } = [];
}
