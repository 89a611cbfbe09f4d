/*
 * Defines the JSON payload records and a coordinator that turns an external login into a stored
 * session. SignInAsync hands the login to the IExternalAuthClient, writes the tokens into the
 * shared SessionManager, then fetches the user profile with them. RefreshAsync swaps in a new
 * token pair using the stored refresh token. Both HTTP calls log and return false on a non-success
 * status.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using BRITEZA.PlatformControl.Interface;
using BRITEZA.PlatformControl.Logging;
using BRITEZA.Protection;

namespace BRITEZA.PlatformControl.Auth {
    public sealed record MeResponse(string SteamId64, string DisplayName, string AvatarUrl, string Provider);
    public sealed record RefreshResponse(string AccessToken, string RefreshToken, int ExpiresIn);
    public sealed record AuthStartRequest(string Client, string Provider, string? ReturnUrl);

    public sealed class AuthCoordinator {
        private readonly IExternalAuthClient _external;
        private readonly HttpClient _http;
        private readonly SessionManager _session;

        public AuthCoordinator(IExternalAuthClient external, HttpClient http, SessionManager session) { _external = external; _http = http; _session = session; }

        public async Task<AuthResult> SignInAsync(string provider, string? reason, CancellationToken ct) {
            var result = await _external.LoginAsync(provider, reason, ct);
            if (result.Kind != AuthResultKind.Success || result.Session is null)
                return result;
            // Tokens must be stored first, because LoadUserAsync reads the access token from the
            // session for its Bearer header.
            _session.SetSession(result.Session.AccessToken, result.Session.RefreshToken);
            // Its false result is ignored, so sign-in still reports Success when the profile fails
            // to load.
            await LoadUserAsync(ct);
            return result;
        }

        public async Task<bool> LoadUserAsync(CancellationToken ct) {
            using var req = new HttpRequestMessage(HttpMethod.Get, K.c);
            // Sends whatever access token the session holds at call time.
            req.Headers.Authorization = new("Bearer", _session.AccessToken);
            using var res = await _http.SendAsync(req, ct);
            if (!res.IsSuccessStatusCode) {
                PlatformLog.LogError($"AuthCoordinator: loading the user failed with {K.y}{(int)res.StatusCode}");
                return false;
            }
            var me = await res.Content.ReadFromJsonAsync<MeResponse>(ct);
            _session.SetUserProfile(me.SteamId64, me.DisplayName, me.Provider, me.AvatarUrl);
            return true;
        }

        public async Task<bool> RefreshAsync(CancellationToken ct) {
            using var res = await _http.PostAsJsonAsync(K.d, new { refreshToken = _session.RefreshToken }, ct);
            if (!res.IsSuccessStatusCode) {
                PlatformLog.LogError($"AuthCoordinator: refresh failed with {K.y}{(int)res.StatusCode}");
                return false;
            }
            var refreshed = await res.Content.ReadFromJsonAsync<RefreshResponse>(ct);
            // The new pair goes through SetSession, the same path that sign-in uses.
            _session.SetSession(refreshed.AccessToken, refreshed.RefreshToken);
            return true;
        }
    }
}
