/*
 * Holds the sign-in service settings as static read-only strings: two base addresses, each read
 * from an environment variable with a built-in fallback, plus endpoint paths, a client name,
 * provider and status words, and pieces of error text.
 */
namespace BRITEZA.Protection;

public static class K
{
    /// <summary>
    /// Read once, when the type is first used, so setting the environment variable after that point
    /// has no effect.
    /// </summary>
    public static readonly string D = Environment.GetEnvironmentVariable("SMARTPROFILES_AUTH_URL") ?? "https://auth.smartprofiles.example/";
    public static readonly string E = Environment.GetEnvironmentVariable("PLATFORMCONTROL_AUTH_URL") ?? "https://auth.platformcontrol.example/";
    public static readonly string b = "smartprofiles";
    public static readonly string a = "1.0.0";
    public static readonly string H = "AuthServices: sign-in server ";

    public static readonly string v = "auth/start";
    /// <summary>
    /// Ends in a slash so that an identifier can be appended to it directly.
    /// </summary>
    public static readonly string A = "auth/status/";
    public static readonly string c = "auth/me";
    public static readonly string d = "auth/refresh";
    public static readonly string w = "smartprofiles-desktop";
    public static readonly string x = "steam";

    public static readonly string s = "pending";
    public static readonly string f = "success";
    public static readonly string j = "failed";
    public static readonly string o = "expired";

    /// <summary>
    /// The message pieces carry their own spaces and punctuation, so they can be joined without
    /// adding separators.
    /// </summary>
    public static readonly string y = "HTTP ";
    public static readonly string z = " ";
    public static readonly string C = ": ";
    public static readonly string AA = "Sign-in start answered nothing";
    public static readonly string PendingTimeoutMessage = "Sign-in was not completed before it expired";
    public static readonly string Q = "Unreadable sign-in status: ";
    public static readonly string R = " - ";
    public static readonly string S = "Sign-in succeeded without both tokens";
    public static readonly string V = "Sign-in cancelled";
    public static readonly string Y = "Unreadable sign-in start: ";
    public static readonly string Z = ".";
}
