/*
 * Holds one shared JsonSerializerOptions built with web defaults (camelCase names,
 * case-insensitive reading) plus a converter for IAppSettings and AppSettings.
 */
using System;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace BRITEZA.PlatformControl.Util
{
	public static class ZDJson
	{
		public static JsonSerializerOptions Options { get; } = new(JsonSerializerDefaults.Web) { Converters = { new InterfaceToConcreteConverter<Settings.Profiles.IAppSettings, Settings.Profiles.AppSettings>() } };
		/// <summary>
		/// This mutates the shared instance, so it has to run before the options are first used,
		/// because System.Text.Json rejects changes after that.
		/// </summary>
		public static void Configure(Action<JsonSerializerOptions> configure)
		{
			configure?.Invoke(Options);
		}
	}
}
