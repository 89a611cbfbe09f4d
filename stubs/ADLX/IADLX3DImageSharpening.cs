// Stand-in for AMD's ADLX SWIG C# binding: IADLX3DImageSharpening, Radeon Image Sharpening.
namespace AMD.ADLX;

public class IADLX3DImageSharpening : IADLX3DSharpenable
{
}
