/*
 * Keeps the user-facing English texts in a fixed key-to-text table and looks them up by key.
 */
using System.Collections.Generic;

namespace SmartProfiles.Resources
{
    public static class StringResources
    {
        private static readonly Dictionary<string, string> Strings = new()
        {
            ["visit_website"] = "Find, apply and manage Smart Profiles for your games on the Smart Profiles website: smartprofiles.example",
            ["toast_error_title"] = "Smart Profiles",
            ["toast_error_body"] = "Something went wrong while applying the Smart Profile. Please try again.",
            ["toast_not_found_title"] = "Smart Profile not found",
            ["toast_not_found_body"] = "This Smart Profile is no longer available.",
            ["toast_launch_first_title"] = "Launch the game first",
            ["toast_launch_first_body"] = "Start the game once so it creates its settings, then apply the Smart Profile again.",
            ["toast_applied_title"] = "Smart Profile applied",
            ["toast_applied_body"] = "The Smart Profile for {0} is applied. Enjoy your game!",
        };

        /// <summary>
        /// An unknown key comes back unchanged, so a missing entry shows its key instead of
        /// failing, and a null key makes TryGetValue throw. Keys compare case-sensitively, and a
        /// {0} in a text is returned as is, for the caller to fill.
        /// </summary>
        public static string Get(string key) => Strings.TryGetValue(key, out var value) ? value : key;
    }
}
