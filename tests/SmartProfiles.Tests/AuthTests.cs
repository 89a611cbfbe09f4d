using System.Text;
using BRITEZA.PlatformControl.Auth;
using BRITEZA.PlatformControl.Settings.Profiles;

namespace SmartProfiles.Tests;

[Collection("Server")]
public class AuthTests
{
    private readonly ServerFixture _server;

    public AuthTests(ServerFixture server) => _server = server;

    /// <summary>
    /// With openPage the sign-in page is requested over the test's own HttpClient instead of a
    /// browser. Without it nothing ever requests the page, so the login can only run out its
    /// expiry.
    /// </summary>
    private static ExternalAuthClient Client(HttpClient http, bool openPage) =>
        new(http, new SystemBrowser()) { UrlOpener = url => openPage ? http.GetAsync(url) : Task.CompletedTask };

    [Fact]
    public async Task LoginAsync_SucceedsWithBothTokens_WhenPageOpened()
    {
        using var http = new HttpClient { BaseAddress = new Uri(_server.BaseUrl) };
        var result = await Client(http, openPage: true).LoginAsync("steam", null, CancellationToken.None);

        Assert.Equal(AuthResultKind.Success, result.Kind);
        Assert.False(string.IsNullOrEmpty(result.Session!.RefreshToken));
        Assert.True(new SessionManager().GetJwtExpiry(result.Session.AccessToken) > DateTime.UtcNow);
    }

    [Fact]
    public async Task LoginAsync_TimesOut_WhenPageNeverOpenedBeforeExpiry()
    {
        using var http = new HttpClient { BaseAddress = new Uri(_server.BaseUrl) };
        var result = await Client(http, openPage: false).LoginAsync("steam", null, CancellationToken.None);

        Assert.Equal(AuthResultKind.TimedOut, result.Kind);
    }

    [Fact]
    public async Task LoginAsync_ReportsHttpStatus_WhenAddressServesNoSignIn()
    {
        using var http = new HttpClient { BaseAddress = new Uri(_server.BaseUrl + "no-sign-in/") };
        var result = await Client(http, openPage: true).LoginAsync("steam", null, CancellationToken.None);

        Assert.Equal(AuthResultKind.Error, result.Kind);
        Assert.Contains("404", result.Error);
    }

    [Fact]
    public void GetJwtExpiry_ReadsExp_ThrowsWithoutThreeParts()
    {
        // Base64url as JWT segments use it: padding removed, '+' becomes '-' and '/' becomes '_'.
        static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        var token = B64("{\"alg\":\"none\"}") + "." + B64("{\"sub\":\"1\",\"exp\":1700000000}") + ".sig";
        var sessions = new SessionManager();

        // exp is in seconds since the Unix epoch, so 1700000000 must come back as that UTC
        // instant.
        Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1700000000).UtcDateTime, sessions.GetJwtExpiry(token));
        // Two dot-separated parts instead of three must throw, not give a default date.
        Assert.Throws<FormatException>(() => sessions.GetJwtExpiry("header.payload"));
    }
}

/// <summary>
/// These tests reset the static ProfilesStore and ZDAppSettings, so they share a collection and
/// never run in parallel with each other.
/// </summary>
[Collection("Settings")]
public class SignOutTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("signout").FullName;

    public SignOutTests()
    {
        // The store is pointed at the temp folder before the runtime is initialised, so the
        // runtime starts from this test's folder.
        ProfilesStore.SetAppName(_dir);
        ZDAppSettings.SetSettings(new AppSettings());
        ProfileRuntime.InitializeFromExisting();
    }

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void Clear_AfterSteamSignIn_LeavesNoSteamUser()
    {
        var sessions = new SessionManager();
        sessions.SetUserProfile("76561197960265729", "Player", "steam", "https://example.invalid/avatar.png");
        Assert.True(sessions.IsSteam);

        // includingDisk false clears only the in-memory session and writes nothing to disk.
        sessions.Clear(includingDisk: false);

        Assert.False(sessions.IsSteam);
        Assert.Null(sessions.Provider);
        Assert.Null(sessions.AvatarUrl);
    }
}
