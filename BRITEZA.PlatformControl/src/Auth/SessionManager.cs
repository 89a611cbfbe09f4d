/*
 * Holds the signed-in user's tokens and profile fields and raises PropertyChanged when they
 * change. Tokens arrive either from TokenStore through LoadFromDisk or from SetSession after
 * sign-in, which also saves them, and Clear undoes both. Each of these three paths also sets the
 * global profile's Authenticated flag through ProfileRuntime.MutateGlobal. Profile fields are
 * filled separately by SetUserProfile. TokenStore.Init has to run before the disk paths here,
 * because it sets the file location they use.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json;
using BRITEZA.PlatformControl.Logging;
using BRITEZA.PlatformControl.Settings.Profiles;

namespace BRITEZA.PlatformControl.Auth
{
    public sealed class SessionManager : INotifyPropertyChanged
    {
        /// <summary>
        /// MinValue makes IsTokenExpired report true until SetSession parses an expiry from a JWT.
        /// </summary>
        private DateTime _tokenExpiry = DateTime.MinValue;

        private string _accessToken;
        private string _refreshToken = default!;
        private string _steamId64;
        private string _avatarUrl;
        private string _provider;
        private string _displayName;

        public bool IsTokenExpired => DateTime.UtcNow >= _tokenExpiry;

        public string AccessToken
        {
            get => _accessToken;
            set
            {
                // Equal values return early so no events fire; otherwise IsAuthenticated is raised
                // too, since it is derived from this token.
                if (_accessToken == value) return;
                _accessToken = value;
                OnPropertyChanged(nameof(AccessToken));
                OnPropertyChanged(nameof(IsAuthenticated));
            }
        }
        public string RefreshToken
        {
            get => _refreshToken;
            private set => _refreshToken = value;
        }
        public string SteamId64
        {
            get => _steamId64;
            private set => _steamId64 = value;
        }
        public string AvatarUrl
        {
            get => _avatarUrl;
            private set
            {
                if (_avatarUrl == value) return;
                _avatarUrl = value;
                OnPropertyChanged(nameof(AvatarUrl));
            }
        }
        public string Provider
        {
            get => _provider;
            private set
            {
                if (_provider == value) return;
                _provider = value;
                OnPropertyChanged(nameof(Provider));
            }
        }
        /// <summary>
        /// Null, empty or whitespace-only tokens all count as signed out.
        /// </summary>
        public bool IsAuthenticated => !string.IsNullOrWhiteSpace(AccessToken);

        private string[] _linkedProviders = Array.Empty<string>();
        /// <summary>
        /// The match ignores case, so "steam" and "STEAM" both count; an empty array gives false.
        /// </summary>
        public bool HasSteam => _linkedProviders.Any(p => p.Equals("STEAM", StringComparison.OrdinalIgnoreCase));
        /// <summary>
        /// True only while a non-empty SteamId64 is held, which SetUserProfile sets and Clear
        /// nulls.
        /// </summary>
        public bool IsSteam => !string.IsNullOrEmpty(SteamId64);
        public string DisplayName
        {
            get => _displayName;
            private set
            {
                // Unlike the other raising setters, this one raises the event even when the value
                // is unchanged.
                _displayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public void LoadFromDisk()
        {
            // The flag is reset first so a missing or malformed token file leaves the profile
            // marked signed out.
            ProfileRuntime.MutateGlobal(s => s.Authenticated = false);

            var tokens = TokenStore.Load();
            if (tokens == null)
            {
                PlatformLog.LogError("LoadFromDisk: no token found");
                // Passing false wipes only in-memory state and keeps the token file on disk.
                Clear(false);
                return;
            }

            AccessToken = tokens.Value.accessToken;
            RefreshToken = tokens.Value.refreshToken;

            ProfileRuntime.MutateGlobal(s => s.Authenticated = true);

            PlatformLog.Log($"LoadFromDisk: Auth is {IsAuthenticated}");
            // Raised again here because the AccessToken setter stays silent when the loaded token
            // equals the current one.
            OnPropertyChanged(nameof(IsAuthenticated));
            OnPropertyChanged("IsSignedInAsync");
        }

        public void SetSession(string accessToken, string refreshToken)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            // Expiry comes from the JWT exp claim. A token that is not a three-part JWT throws
            // here after both tokens are already assigned, but before anything is saved or
            // flagged.
            _tokenExpiry = GetJwtExpiry(accessToken);

            PlatformLog.Log("SetSession: saved session");

            ProfileRuntime.MutateGlobal(s => s.Authenticated = true);
            TokenStore.Save(accessToken, refreshToken);
            OnPropertyChanged(nameof(IsAuthenticated));
            OnPropertyChanged("IsSignedInAsync");
        }

        public void SetUserProfile(string steamId64, string displayName, string provider, string avatarUrl)
        {
            SteamId64     = steamId64;
            DisplayName   = displayName;
            AvatarUrl     = avatarUrl;
            // The ?. operator keeps a null provider null instead of throwing.
            Provider      = provider?.ToUpper();
        }

        /// <summary>
        /// By default this also deletes the token file; LoadFromDisk passes false to keep it.
        /// </summary>
        public void Clear(bool includingDisk = true)
        {
            PlatformLog.Log($"Clear: Begin includingDisk={includingDisk}");

            AccessToken = null;
            RefreshToken = null;

            ProfileRuntime.MutateGlobal(s => s.Authenticated = false);

            _linkedProviders = Array.Empty<string>();
            DisplayName      = null;
            SteamId64        = null;
            Provider         = null;
            AvatarUrl        = null;
            if (includingDisk)
            {
                TokenStore.Clear();
            }
  
            OnPropertyChanged(nameof(IsAuthenticated));
            OnPropertyChanged("IsSignedInAsync");
        }

        public DateTime GetJwtExpiry(string token)
        {
            // A JWT is header.payload.signature, and only the middle segment is decoded here.
            var parts = token.Split('.');
            if (parts.Length != 3)
                throw new FormatException("Invalid JWT format.");

            // Maps the base64url alphabet to standard base64 so Convert.FromBase64String accepts
            // it.
            var payload = parts[1].Replace('-', '+').Replace('_', '/');

            // Pad base64 string if needed
            payload = payload.PadRight(payload.Length + ((4 - payload.Length % 4) % 4), '=');

            // The padding above rounds the length up to a multiple of 4. A 10-character payload
            // gains (4 - 10 % 4) % 4 = 2 '=' characters, while a 12-character one gains (4 - 0) %
            // 4 = 0.
            var json = Convert.FromBase64String(payload);
            using var doc = JsonDocument.Parse(System.Text.Encoding.UTF8.GetString(json));

            // GetProperty throws when exp is absent; exp is read as whole Unix seconds.
            var expClaim = doc.RootElement.GetProperty("exp");
            var expTime = DateTimeOffset.FromUnixTimeSeconds(expClaim.GetInt64());

            return expTime.UtcDateTime;
        }

        /// <summary>
        /// CallerMemberName would supply the caller's name, but every call in this class passes a
        /// name explicitly.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? n = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}
