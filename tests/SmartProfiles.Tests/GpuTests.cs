/*
 * Checks AMD feature toggles, the framerate advisor and the resolution picked for a game. The
 * toggle theory takes a feature's read and write calls from the Features table and switches it on,
 * then off, on an AMDGraphics built for one adapter, requiring every set to succeed and every read
 * to match it. The other theories compare pure calculations with fixed expected values.
 */
using BRITEZA.PlatformControl.AutoPilot;
using BRITEZA.PlatformControl.Hardware.Display;
using BRITEZA.PlatformControl.Hardware.GPU;
using BRITEZA.PlatformControl.Native.Structs;
using SharpDX.Direct3D9;

namespace SmartProfiles.Tests;

[Collection("ADLX")]
public class GpuTests
{
    /// <summary>
    /// Maps a feature name to its read and write calls; Sharpening goes through a GpuDevice cast,
    /// which throws InvalidCastException if the AMDGraphics instance is not a GpuDevice.
    /// </summary>
    private static readonly Dictionary<string, (Func<AMDGraphics, bool> Get, Func<AMDGraphics, bool, bool> Set)> Features = new()
    {
        ["RSR"] = (g => g.GetRSR(), (g, on) => g.SetRSR(on)),
        ["AFMF"] = (g => g.GetAFMF(), (g, on) => g.SetAFMF(on)),
        ["AntiLag"] = (g => g.GetAntiLag(), (g, on) => g.SetAntiLag(on)),
        ["Sharpening"] = (g => ((GpuDevice)g).GetSharpening(), (g, on) => ((GpuDevice)g).SetSharpening(on)),
    };

    [Theory]
    [InlineData("RSR")]
    [InlineData("AFMF")]
    [InlineData("AntiLag")]
    [InlineData("Sharpening")]
    public void AmdFeature_TurnsOnThenOff(string feature)
    {
        var amd = new AMDGraphics(new AdapterInformation(new AdapterDetails { Description = "AMD Radeon 780M Graphics", DeviceName = @"\\.\DISPLAY1" }));
        var (get, set) = Features[feature];

        Assert.True(amd.IsReady);
        Assert.True(set(amd, true));
        Assert.True(get(amd));
        Assert.True(set(amd, false));
        Assert.False(get(amd));
    }

    /// <summary>
    /// The expected lists are the refresh rate divided by 1, 2, 3 and so on, kept only when whole
    /// and at least 24: 144/5 = 28.8 is absent, so 144 goes from 36 straight to 144/6 = 24.
    /// </summary>
    [Theory]
    [InlineData(120, new[] { 120, 60, 40, 30, 24 })]
    [InlineData(144, new[] { 144, 72, 48, 36, 24 })]
    public void RecommendTargetFramerates_AreTheDivisorsDownTo24(int refreshRate, int[] expected)
    {
        Assert.Equal(expected, FramerateAdvisor.RecommendTargetFramerates(refreshRate));
    }

    /// <summary>
    /// At 144 Hz the list is 144, 72, 48, 36, 24, and 50 fps lies 2 from 48, nearer than any other
    /// entry; 60 at 120 Hz is an exact entry.
    /// </summary>
    [Theory]
    [InlineData(144, 50, 48)]
    [InlineData(120, 60, 60)]
    public void ClosestMatch_PicksTheNearestRecommendedFramerate(int refreshRate, int targetFps, int expected)
    {
        Assert.Equal(expected, FramerateAdvisor.ClosestMatch(refreshRate, targetFps));
    }

    /// <summary>
    /// With a 1280x800 desktop, a 1280x720 game gets no change, while 1600x900 expects 1680x1050
    /// even though an exact 1600x900 mode is listed, so the choice is not a plain exact-size match.
    /// </summary>
    [Theory]
    [InlineData(1280, 720, null)]
    [InlineData(1600, 900, "1680x1050")]
    [InlineData(2560, 1600, "1920x1200")]
    public void PickDisplayResolutionForGame(int gameW, int gameH, string? expected)
    {
        var available = new List<VideoMode>
        {
            new(1920, 1200, 32, 60), new(1680, 1050, 32, 60), new(1600, 900, 32, 60), new(1280, 800, 32, 60),
        };
        var desktop = new NativeDisplayMode { Width = 1280, Height = 800 };

        var pick = AutoPilotPlusManager.PickDisplayResolutionForGame(available, desktop, gameW, gameH);

        Assert.Equal(expected, pick is null ? null : $"{pick.Width}x{pick.Height}");
    }
}
