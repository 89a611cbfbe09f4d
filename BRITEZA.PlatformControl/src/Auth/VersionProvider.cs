/*
 * Exposes the application version as the constant K.a, read on each access.
 */
using BRITEZA.Protection;

namespace BRITEZA.PlatformControl.Auth {
    public static class AppVersionProvider {
        public static string Current => K.a;
    }
}
