/*
 * Data shapes for a polled login: the start reply gives a state, URL, expiry and poll delay, the
 * status reply carries tokens or an error, and the final result pairs an outcome kind with an
 * optional session.
 */
using System;

namespace BRITEZA.PlatformControl.Auth
{
    public sealed record AuthStartResponse(string State, string AuthUrl, DateTime ExpiresAtUtc, int PollAfterMs);
    public sealed record AuthStatusResponse(string AuthStatus, string? AccessToken, string? RefreshToken, string? Error);

    public enum AuthResultKind
    {
        Success,
        Expired,
        Denied,
        Error,
        TimedOut,
        Cancelled
    }

    /// <summary>
    /// Session, Error and Status default to null, so a result can be built from its kind alone.
    /// </summary>
    public sealed record AuthResult(
        AuthResultKind Kind,
        AuthSession? Session = null,
        string? Error = null,
        string? Status = null
    );

    public sealed record AuthUser(
        string Id,
        string? DisplayName,
        string? Provider,
        string? ProviderUserId);

    /// <summary>
    /// Options that control polling behavior.
    /// </summary>
    public sealed record AuthClientOptions(
        TimeSpan MaxWait,
        int MinPollMs = 400,
        int MaxPollMs = 2000);

    /// <summary>
    /// Successful login session.
    /// </summary>
    public sealed record AuthSession(
        string AccessToken,
        string RefreshToken,
        AuthUser User);
}
