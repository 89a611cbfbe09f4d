/*
 * Saves and loads the access and refresh token pair as one per-user file under
 * LocalApplicationData, encrypted with DPAPI for the current Windows user. Init must run first
 * because it sets the directory and file path the other methods use. The tokens are stored as one
 * UTF-8 string joined by a newline, and Load splits it again on the first newline.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using BRITEZA.PlatformControl.Logging;

namespace BRITEZA.PlatformControl.Auth
{
    public static class TokenStore
    {
        /// <summary>
        /// These are set only by Init and are null until it runs.
        /// </summary>
        private static string _dir = null!, _file = null!, _vault = null!;

        public static void Init(string app)
        {
            _vault = app;
            _dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _vault);
            _file = Path.Combine(_dir, "tokens.dat");

            PlatformLog.Log("TokenStore: _file is " + _file);
        }

        public static void Save(string accessToken, string refreshToken)
        {
            PlatformLog.Log("TokenStore: Saving tokens to disk");

            // Creates the folder if it is absent, and does nothing if it already exists.
            Directory.CreateDirectory(_dir);
            // For example, tokens "a" and "b" are stored as "a\nb".
            var plain = accessToken + "\n" + refreshToken;
            // CurrentUser scope ties decryption to the same Windows account; no extra entropy is
            // supplied.
            var bytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(plain), null, DataProtectionScope.CurrentUser);

            File.WriteAllBytes(_file, bytes);
        }

        public static (string accessToken, string refreshToken)? Load()
        {
            PlatformLog.Log("TokenStore: Loading tokens from disk at " + _file);

            if (!File.Exists(_file))
            {
                PlatformLog.LogError("TokenStore: No token file found at " + _file);
                return null;
            }

            var encrypted = File.ReadAllBytes(_file);
            // Unprotect throws on data it cannot decrypt, and the exception reaches the caller
            // uncaught.
            var decrypted = ProtectedData.Unprotect(encrypted, null, DataProtectionScope.CurrentUser);
            // A count of 2 keeps any later newlines inside the refresh token part.
            var parts = Encoding.UTF8.GetString(decrypted).Split('\n', 2);

            // Text without a newline yields a single part, which is treated as an invalid file.
            if (parts.Length < 2)
            {
                PlatformLog.LogError("TokenStore: Invalid token file format");
                return null;
            }

            PlatformLog.Log("TokenStore: Tokens loaded from disk");
            return (parts[0], parts[1]);
        }

        public static void Clear()
        {
            // Does nothing when the file is already gone.
            if (File.Exists(_file)) File.Delete(_file);
        }
    }
}
