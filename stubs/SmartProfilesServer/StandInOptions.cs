// Stand-in for the maker's servers: the settings the stand-in is given.
namespace SmartProfilesServer;

public sealed class StandInOptions
{
    public TimeSpan SignInExpiry { get; init; } = TimeSpan.FromMinutes(5);
    public TimeSpan TokenLifetime { get; init; } = TimeSpan.FromHours(1);
    public string ProfilesFile { get; init; } = Path.Combine(AppContext.BaseDirectory, "profiles.json");
}
