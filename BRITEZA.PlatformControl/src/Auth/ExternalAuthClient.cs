/*
 * Runs a browser-based sign-in by polling. It posts a start request, shows the returned
 * authorization URL, then repeatedly queries a status endpoint keyed by the returned state until
 * it sees a final status, expiry or cancellation. Tokens from a successful status come back inside
 * an AuthResult, and this client keeps no session state of its own. All requests go through the
 * injected HttpClient.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using BRITEZA.PlatformControl.Interface;
using BRITEZA.PlatformControl.Logging;
using BRITEZA.Protection;

namespace BRITEZA.PlatformControl.Auth {
    public sealed class ExternalAuthClient : IExternalAuthClient {
        private readonly HttpClient _http;
        private readonly ISystemBrowser _browser;
        /// <summary>
        /// When set, this is awaited instead of the system browser to show the authorization URL.
        /// </summary>
        public Func<string, Task>? UrlOpener { get; set; }

        public ExternalAuthClient(HttpClient http, ISystemBrowser browser) { _http = http; _browser = browser; }

        public async Task<AuthResult> LoginAsync(string provider, string? reason, CancellationToken ct) {
            // 1) старт
            var startRes = await _http.PostAsJsonAsync(K.v, new AuthStartRequest(K.w, K.x, null), ct);
            var startRaw = await startRes.Content.ReadAsStringAsync(ct);
            if (!startRes.IsSuccessStatusCode)
                return new AuthResult(AuthResultKind.Error, null, $"{K.y}{(int)startRes.StatusCode}{K.z}{startRes.ReasonPhrase}");
            try {
                // Malformed start JSON is caught by the outer handler and becomes an Error result
                // rather than an exception.
                var start = JsonSerializer.Deserialize<AuthStartResponse>(startRaw, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                if (start is null)
                    return new AuthResult(AuthResultKind.Error, null, K.AA);
                var authUrl = start.AuthUrl;
                if (UrlOpener != null)
                    await UrlOpener(authUrl);
                else
                    _browser.Open(authUrl);
                // 2) опрос по state
                var wait = TimeSpan.FromMilliseconds(Math.Clamp(start.PollAfterMs, 400, 2000));
                // The server's poll hint is clamped to 400–2000 ms. For example, a PollAfterMs of
                // 100 waits 400 ms, and 5000 waits 2000 ms.
                while (!ct.IsCancellationRequested) {
                    // Expiry is checked before each wait, so one more poll can still run if the
                    // deadline passes during the delay.
                    if (DateTime.UtcNow > start.ExpiresAtUtc)
                        return new AuthResult(AuthResultKind.TimedOut, null, K.PendingTimeoutMessage);
                    await Task.Delay(wait, ct);
                    var st = await _http.GetAsync(K.A + Uri.EscapeDataString(start.State), ct);
                    var text = await st.Content.ReadAsStringAsync(ct);
                    // A failing status response throws InvalidOperationException. It is not a
                    // JsonException, so it escapes to the caller instead of becoming an
                    // AuthResult.
                    if (!st.IsSuccessStatusCode)
                        throw new InvalidOperationException($"{K.y}{(int)st.StatusCode}{K.z}{st.ReasonPhrase}{K.C}{text}");
                    AuthStatusResponse? res = null;
                    try {
                        res = JsonSerializer.Deserialize<AuthStatusResponse>(text, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    }
                    catch (JsonException ex) {
                        // An unparseable status body is logged, and the loop polls again instead
                        // of failing.
                        PlatformLog.LogError(K.Q + text + K.R + ex.Message);
                        continue;
                    }
                    // A null body, or a status equal to K.s, means the login has not finished, so
                    // polling continues.
                    if (res is null || res.AuthStatus.Equals(K.s, StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (res.AuthStatus.Equals(K.f, StringComparison.OrdinalIgnoreCase)) {
                        // Success needs both tokens. If either is blank, the result is Error and
                        // carries the status.
                        if (string.IsNullOrWhiteSpace(res.AccessToken) || string.IsNullOrWhiteSpace(res.RefreshToken))
                            return new AuthResult(AuthResultKind.Error, null, K.S, res.AuthStatus);
                        return new AuthResult(AuthResultKind.Success, new AuthSession(res.AccessToken, res.RefreshToken, null));
                    }
                    if (res.AuthStatus.Equals(K.j, StringComparison.OrdinalIgnoreCase))
                        return new AuthResult(AuthResultKind.Error, null, res.Error, res.AuthStatus);
                    if (res.AuthStatus.Equals(K.o, StringComparison.OrdinalIgnoreCase))
                        return new AuthResult(AuthResultKind.Expired, null, res.Error, res.AuthStatus);
                    // Any status not matched above ends the sign-in as an Error.
                    return new AuthResult(AuthResultKind.Error, null, res.Error, res.AuthStatus);
                }
                // Reached only when cancellation is seen at the loop check. Cancellation during
                // Task.Delay or a request throws instead.
                return new AuthResult(AuthResultKind.Error, null, K.V);
            }
            catch (JsonException jex) {
                return new AuthResult(AuthResultKind.Error, null, K.Y + jex.Message + K.Z);
            }
        }
    }
}
