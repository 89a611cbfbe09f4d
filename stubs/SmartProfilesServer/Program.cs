// Stand-in for the maker's servers (Smart Profiles API, AutoPilot decision, sign-in): starts StandInServer with the command line (--urls, settings).
namespace SmartProfilesServer;

public static class Program
{
    public static Task Main(string[] args) => StandInServer.Create(args).RunAsync();
}
