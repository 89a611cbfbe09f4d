using BRITEZA.PlatformControl.AutoPilot;
using BRITEZA.PlatformControl.Devices;
using BRITEZA.PlatformControl.Performance;
using BRITEZA.PlatformControl.Settings.Profiles;

namespace SmartProfiles.Tests;

[Collection("AutoPilot")]
public class AutoPilotTests
{
    [Fact]
    public void Calculate_ClampsStapmAndFastToDeviceLimits()
    {
        // TDP_MIN and TDP_MAX are only meaningful after the limits are calculated.
        PerformanceManager.CalculateTDPLimits();
        float min = PerformanceManager.TDP_MIN, max = PerformanceManager.TDP_MAX;

        // The 0.9 STAPM factor is lifted back to min, while Fast keeps its 1.25 factor. For
        // example, min 5 gives Stapm 5 and Fast 6.25.
        var low = PerformanceManager.Calculate(min, 0.9f, 1.25f);
        Assert.Equal(min, low.Stapm);
        Assert.Equal(min * 1.25f, low.Fast);

        // Above max, Slow clamps to max, Stapm is 0.9 × max and Fast is capped at max. For
        // example, max 30 gives 30, 27 and 30 instead of 37.5.
        var high = PerformanceManager.Calculate(max + 10, 0.9f, 1.25f);
        Assert.Equal(max, high.Slow);
        Assert.Equal(max * 0.9f, high.Stapm);
        Assert.Equal(max, high.Fast);
    }

    [Fact]
    public void RecommendedRefreshRate_IsClosest_AndAtMost60HzWhenSaving()
    {
        // With 40/60/90/120 Hz, 85 is closest to 90, power saving caps 85 at 60, and 44 stays at
        // 40 (4 away versus 16).
        AutoPilotManager.SetRefreshFrequencies(new List<int> { 40, 60, 90, 120 });

        Assert.Equal(90, AutoPilotManager.GetRecommendedRefreshRate(85));
        Assert.Equal(60, AutoPilotManager.GetRecommendedRefreshRate(85, powerSavingMode: true));
        Assert.Equal(40, AutoPilotManager.GetRecommendedRefreshRate(44, powerSavingMode: true));
    }

    [Fact]
    public void Scoring_SteadyBeatsStuttering_AndLetterFollowsBands()
    {
        // Steady and stutter share the same 60 average fps. They differ only in lows, tail frame
        // times and shares of slow frames, so the score must depend on those values.
        var steady = AutoPilotScoring.Compute(new AutoPilotScoring.Capture
        {
            AvgFps = 60, Fps1PercentLow = 55, AvgFrameTimeMs = 16.7, P99FrameTimeMs = 18, P999FrameTimeMs = 20
        }, AutoPilotScoring.DeviceClass.B);
        var stutter = AutoPilotScoring.Compute(new AutoPilotScoring.Capture
        {
            AvgFps = 60, Fps1PercentLow = 20, AvgFrameTimeMs = 16.7, P99FrameTimeMs = 50, P999FrameTimeMs = 120,
            PctFramesOver33_33ms = 10, PctFramesOver50ms = 4
        }, AutoPilotScoring.DeviceClass.B);
        // Steady frame times at 35 fps on class B must still rate F.
        var slow = AutoPilotScoring.Compute(new AutoPilotScoring.Capture
        {
            AvgFps = 35, Fps1PercentLow = 33, AvgFrameTimeMs = 28.6, P99FrameTimeMs = 30, P999FrameTimeMs = 32
        }, AutoPilotScoring.DeviceClass.B);

        Assert.True(steady.StabilityScore > stutter.StabilityScore);
        Assert.True(steady.AutoPilotRating > stutter.AutoPilotRating);
        Assert.Equal("S", steady.AutoPilotRatingLetter);
        Assert.Equal("C", stutter.AutoPilotRatingLetter);
        Assert.Equal("F", slow.AutoPilotRatingLetter);
    }

    [Fact]
    public void Savings_NothingBefore20SamplesAtTarget_ThenGrowWithLowerLivePower()
    {
        var savings = new AutoPilotSavings { FpsTarget = 60 };
        // The 2 ms sleep gives consecutive samples a non-zero time between them.
        void Feed(int count, double tdp, double apu, int fps)
        {
            for (int i = 0; i < count; i++)
            {
                Thread.Sleep(2);
                savings.Update(tdp, apu, fps, null);
            }
        }

        // The 26 samples at 30 fps are below the 60 target. The 19 at target that follow are one
        // short of 20, so nothing may be saved yet.
        Feed(26, 20, 20, 30);
        Feed(19, 20, 20, 60);
        Assert.Equal(0, savings.GetWhSaved());

        double wh = 0, minutes = 0;
        for (int i = 0; i < 5; i++)
        {
            // Once past 20 samples at target, each sample at 10 W TDP and 8 W APU must increase
            // both the Wh and the minutes.
            Feed(1, 10, 8, 60);
            Assert.True(savings.GetWhSaved() > wh);
            Assert.True(savings.GetMinutesGained() > minutes);
            wh = savings.GetWhSaved();
            minutes = savings.GetMinutesGained()!.Value;
        }
        // The fixed-TDP reference stays at the 20 W of the earlier samples, not the later 10 W.
        Assert.Equal(20.0, savings.LastFixedTdpW);
    }

    [Fact]
    public void Evaluator_DecidesNothingWhileSettling()
    {
        // A one-hour settling period keeps every tick inside it, both before and after a TDP
        // change.
        var evaluator = new SimpleTdpEvaluator { Settling = TimeSpan.FromHours(1) };
        Assert.Equal(SimpleTdpEvaluator.DecisionResult.None, evaluator.TickUpdate(60));

        evaluator.OnTdpChanged();
        Assert.Equal(SimpleTdpEvaluator.DecisionResult.None, evaluator.TickUpdate(30));
    }

    [Theory]
    [InlineData(60, SimpleTdpEvaluator.DecisionResult.Success)]
    [InlineData(50, SimpleTdpEvaluator.DecisionResult.Failure)]
    public void Evaluator_JudgesTheChangeOverTheDecisionWindow(double fpsAfter, SimpleTdpEvaluator.DecisionResult expected)
    {
        // Settling is zero and the window is 20 ms, so the 30 ms sleep puts the next tick past the
        // window. Before the change the fps was 55: reaching the 60 target counts as success, and
        // 50 counts as failure.
        var evaluator = new SimpleTdpEvaluator(1.0) { TargetFps = 60, Settling = TimeSpan.Zero, DecisionWindow = TimeSpan.FromMilliseconds(20) };
        evaluator.TickUpdate(55);
        evaluator.OnTdpChanged();
        Thread.Sleep(30);

        Assert.Equal(expected, evaluator.TickUpdate(fpsAfter));
        // A change is judged once; the tick after the verdict gives None.
        Assert.Equal(SimpleTdpEvaluator.DecisionResult.None, evaluator.TickUpdate(fpsAfter));
    }
}

[Collection("Settings")]
public class AutoPilotProfileTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("autopilot").FullName;

    public AutoPilotProfileTests()
    {
        ProfilesStore.SetAppName(_dir);
        // TDPVal 12 is the value expected for custom mode below, and it must also lie within the
        // device limits.
        ZDAppSettings.SetSettings(new AppSettings { TDPVal = 12 });
        ProfileRuntime.InitializeFromExisting();
    }

    public void Dispose()
    {
        // The forced mode is reset so it does not carry into later tests that share these statics.
        ProfileRuntime.ForceTDPMode(null!);
        Directory.Delete(_dir, true);
    }

    [Theory]
    [InlineData(ZDConstant.TDP_SILENT)]
    [InlineData(ZDConstant.TDP_BALANCED)]
    [InlineData(ZDConstant.TDP_PERFORMANCE)]
    [InlineData(ZDConstant.TDP_AUTOMATIC)]
    [InlineData(ZDConstant.TDP_CUSTOM)]
    public void SetTDPByProfile_SetsTheModesTdpWithinDeviceLimits(string mode)
    {
        PerformanceManager.CalculateTDPLimits();
        ProfileRuntime.ForceTDPMode(mode);

        PerformanceManager.SetTDPByProfile();

        float min = PerformanceManager.TDP_MIN, max = PerformanceManager.TDP_MAX;
        // Automatic expects TDP_MID. Custom expects the settings' TDPVal unclamped.
        float expected = mode switch
        {
            ZDConstant.TDP_SILENT => Math.Clamp(PerformanceManager.TDP_S_SILENT, min, max),
            ZDConstant.TDP_BALANCED => Math.Clamp(PerformanceManager.TDP_S_BALANCED, min, max),
            ZDConstant.TDP_PERFORMANCE => Math.Clamp(PerformanceManager.TDP_S_PERFORMANCE, min, max),
            ZDConstant.TDP_AUTOMATIC => Math.Clamp(PerformanceManager.TDP_MID, min, max),
            _ => 12
        };
        Assert.Equal(expected, PerformanceManager.currentTDP);
        Assert.InRange(PerformanceManager.currentTDP, min, max);
    }
}
