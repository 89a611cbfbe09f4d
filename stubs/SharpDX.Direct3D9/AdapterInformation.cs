// Stand-in for SharpDX.Direct3D9's AdapterInformation: one display adapter and its details.
namespace SharpDX.Direct3D9;

public class AdapterInformation
{
    public AdapterInformation(AdapterDetails details)
    {
        Details = details;
    }

    public AdapterDetails Details { get; }
}
