using System;
using System.Net.Http;
using BRITEZA.PlatformControl.Logging;
using BRITEZA.Protection;

namespace BRITEZA.PlatformControl.Auth {
    public static class AuthServices {
        /// <summary>
        /// Собираем минимум для авторизации.
        /// В этой версии:
        /// - по app выбираем базовый URL,
        /// - регистрируем app в хранилище токенов,
        /// - создаём ExternalAuthClient и возвращаем AuthCoordinator и SessionManager.
        /// </summary>
        public static (AuthCoordinator coordinator, SessionManager sessionManager) Build(string app, Func<string, System.Threading.Tasks.Task>? urlOpener = null) {
            // Same selection as the next line, so keep both in sync. Any app other than K.b
            // (compared lowercased) uses K.E, and a null app throws here.
            PlatformLog.Log(K.H + (app.ToLower() == K.b ? K.D : K.E));
            var http = new HttpClient { BaseAddress = new Uri(app.ToLower() == K.b ? K.D : K.E) };
            TokenStore.Init(app);
            var browser = new SystemBrowser();
            var external = new ExternalAuthClient(http, browser);
            if (urlOpener != null)
                external.UrlOpener = urlOpener;
            var session = new SessionManager();
            // The coordinator and the returned tuple share one SessionManager instance.
            var coord = new AuthCoordinator(external, http, session);
            return (coord, session);
        }
    }
}
