/*
 * Shows a two-line Windows toast notification with a title and message, escaping both into the
 * toast XML. Failures are logged and swallowed, so callers carry on.
 */
using System;
using SmartProfiles.Util;
using Windows.UI.Notifications;
using Windows.Data.Xml.Dom;

namespace SmartProfiles
{
    public static class ToastHelper
    {
        private const string AppId = "SmartProfiles";

        public static void Show(string title, string message)
        {
            try
            {
                var xml = new XmlDocument();
                xml.LoadXml($@"
<toast>
    <visual>
        <binding template='ToastGeneric'>
            <text>{EscapeXml(title)}</text>
            <text>{EscapeXml(message)}</text>
        </binding>
    </visual>
</toast>");
                var toast = new ToastNotification(xml);
                ToastNotificationManager.CreateToastNotifier(AppId).Show(toast);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError("[ToastHelper] Failed to show toast: " + ex.Message);
            }
        }

        /// <summary>
        /// &amp; is replaced first so the entities added by the later replacements are not escaped
        /// again; for example, A&lt;B&amp;C becomes A&amp;lt;B&amp;amp;C.
        /// </summary>
        private static string EscapeXml(string text) =>
            text.Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;")
                .Replace("'", "&apos;");
    }
}
