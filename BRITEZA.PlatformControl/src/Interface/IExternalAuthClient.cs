/*
 * Runs an external sign-in for a provider asynchronously, with an optional reason and a
 * cancellation token.
 */
using BRITEZA.PlatformControl.Auth;

namespace BRITEZA.PlatformControl.Interface;

public interface IExternalAuthClient
{
    Task<AuthResult> LoginAsync(string provider, string? reason, CancellationToken ct);
}
