/*
 * Exercises SmartProfilesApiClient and AutopilotClient against a local server from
 * StandInServer.Create, shared by every test in the Server collection. ServerFixture starts it,
 * reads back its bound address and publishes it through the two environment variables the clients
 * use, so it has to run before the clients are first touched. The tests cover known and unknown
 * profile lookups, usage reporting, event sending and the autopilot TDP answer.
 */
using BRITEZA.PlatformControl.AutoPilot;
using BRITEZA.PlatformControl.Performance;
using Microsoft.AspNetCore.Builder;
using SmartProfiles;
using SmartProfilesServer;

namespace SmartProfiles.Tests;

// The stand-in server on a free 127.0.0.1 port, with the clients' addresses pointed at it before they are first touched.
public sealed class ServerFixture : IAsyncLifetime
{
    private WebApplication _app = null!;
    public string BaseUrl { get; private set; } = "";

    public async Task InitializeAsync()
    {
        // Port 0 makes the OS pick a free port, so the real address is read from _app.Urls only
        // after StartAsync.
        _app = StandInServer.Create(["--urls", "http://127.0.0.1:0"], new StandInOptions { SignInExpiry = TimeSpan.FromSeconds(2) });
        await _app.StartAsync();
        // The trailing slash is normalised so appending autopilot/decision gives a well-formed
        // path.
        BaseUrl = _app.Urls.First().TrimEnd('/') + "/";
        Environment.SetEnvironmentVariable("SMARTPROFILES_API_URL", BaseUrl);
        Environment.SetEnvironmentVariable("SMARTPROFILES_AUTOPILOT_URL", BaseUrl + "autopilot/decision");
    }

    public async Task DisposeAsync() => await _app.DisposeAsync();
}

[CollectionDefinition("Server")]
public sealed class ServerCollection : ICollectionFixture<ServerFixture> { }

[Collection("Server")]
public class ServerApiTests
{
    /// <summary>
    /// The unused fixture parameter makes xUnit create the shared server, and so set the
    /// environment variables, before any test here runs.
    /// </summary>
    public ServerApiTests(ServerFixture server) { }

    [Fact]
    public async Task GetProfileByPublicId_ReturnsKnownProfile_NullForUnknown()
    {
        var profile = await SmartProfilesApiClient.GetProfileByPublicId("drg-deck-720p", "steam");
        Assert.NotNull(profile);
        Assert.Equal(501, profile.id);
        Assert.Equal("548430", profile.GameId);
        Assert.Contains("STEAM_ROOT", profile.DisplayConfigPath);

        Assert.Null(await SmartProfilesApiClient.GetProfileByPublicId("no-such-profile", "steam"));
    }

    [Fact]
    public async Task SetUsageByProfileId_TrueForKnownId_FalseForZeroAndUnknown()
    {
        Assert.True(await SmartProfilesApiClient.SetUsageByProfileId(501));
        // Id 0 and the unknown 999 both give false, while 501 is the profile the lookup test
        // finds.
        Assert.False(await SmartProfilesApiClient.SetUsageByProfileId(0));
        Assert.False(await SmartProfilesApiClient.SetUsageByProfileId(999));
    }

    [Fact]
    public async Task SendEventAsync_SendsNamedEvent_RejectsEmptyName()
    {
        Assert.True(await SmartProfilesApiClient.SendEventAsync("sp:test:event", 11));
        // An empty event name is refused with false.
        Assert.False(await SmartProfilesApiClient.SendEventAsync(""));
    }

    [Fact]
    public async Task GetAITDPAsync_ServerLowersTdpWhenFarOverTarget_KeepsWithoutServerOver400()
    {
        // currentTDP is set by the Settings collection's tests: put the range so the current TDP sits at its top.
        double tdp = PerformanceManager.currentTDP;
        Task<string> Ask(double perceived) => AutopilotClient.GetAITDPAsync(60, 10, perceived, perceived,
            50, 1800, 70, 30, 3000, 70, 1280, 800, 60, tdp - 100, tdp + 1, 0, 0, 4, 1);

        // Only the two perceived arguments differ between the calls, 100 and then 500, so a
        // different answer comes from them alone.
        Assert.Equal(ha.ir.dp(), await Ask(100));
        Assert.Equal(ha.ir.dq(), await Ask(500));
    }
}
