using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using BRITEZA.PlatformControl.Interface;
using BRITEZA.PlatformControl.Logging;
using BRITEZA.Protection;

namespace BRITEZA.PlatformControl.Auth {
    public sealed record MeResponse(string SteamId64, string DisplayName, string AvatarUrl, string Provider);
    public sealed record RefreshResponse(string AccessToken, string RefreshToken, int ExpiresIn);
}
