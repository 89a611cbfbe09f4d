/*
 * Wraps System.Management for three jobs: checking whether a query matches any object, subscribing
 * to WMI events, and calling a method on the first matching object. Queries arrive as interpolated
 * FormattableStrings and are rendered through InvariantWmiFormatter, which doubles backslashes
 * only in the interpolated arguments. Blocking Get calls are moved to the thread pool with
 * Task.Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;

namespace BRITEZA.PlatformControl.Util
{
	public static class WmiService
	{
		public static async Task<bool> ExistsAsync(string scope, FormattableString query)
		{
			try
			{
				using var searcher = Invariant(scope, query);
				using var results = await Task.Run(() => searcher.Get()).ConfigureAwait(false);
				using var first = results.Cast<ManagementObject>().FirstOrDefault();
				return first != null;
			}
			catch
			{
				// Any failure, including a bad scope or query, is reported as false rather than
				// thrown.
				return false;
			}
		}

		public static IDisposable ListenToEvent(
			string scope,
			FormattableString query,
			Action<PropertyDataCollection> onEvent)
		{
			var wmiQuery = Invariant(query);
			var watcher = new ManagementEventWatcher(scope, wmiQuery);

			// Only the event's property collection reaches the callback; a null callback is
			// ignored.
			watcher.EventArrived += (s, e) => onEvent?.Invoke(e.NewEvent.Properties);
			watcher.Start();

			// The caller owns the returned handle; disposing it stops and disposes the watcher.
			return new Unwatch(() => { watcher.Stop(); watcher.Dispose(); });
		}

		public static async Task InvokeMethodAsync(
			string scope,
			FormattableString query,
			string methodName,
			Dictionary<string, object> parameters)
		{
			try
			{
				using var searcher = Invariant(scope, query);
				using var instance = await Task.Run(() => searcher.Get()).ConfigureAwait(false);
				using var mo = instance.Cast<ManagementObject>().FirstOrDefault();
				// When nothing matches, the method is not called and no error is logged.
				if (mo is null)
					return;

				var inParams = mo.GetMethodParameters(methodName);
				foreach (var (key, value) in parameters)
					inParams[key] = value;

				mo.InvokeMethod(methodName, inParams, new InvokeMethodOptions());
			}
			catch (ManagementException ex)
			{
				// Only ManagementException is caught; other exceptions reach the awaiting caller.
				BRITEZA.PlatformControl.Logging.PlatformLog.LogError($"[WMI METHOD ERROR] {ex.Message} | Scope: {scope} | Query: {query} | Method: {methodName}");
			}
		}

		private static ManagementObjectSearcher Invariant(string scope, FormattableString query) =>
			new ManagementObjectSearcher(scope, Invariant(query));

		private static string Invariant(FormattableString query) =>
			query.ToString(InvariantWmiFormatter.Instance);

		private class InvariantWmiFormatter : IFormatProvider, ICustomFormatter
		{
			public static readonly InvariantWmiFormatter Instance = new();
			/// <summary>
			/// Only ICustomFormatter is supported; asking for any other format type throws.
			/// </summary>
			public object GetFormat(Type formatType) =>
				formatType == typeof(ICustomFormatter) ? this
				: throw new InvalidOperationException("Unsupported format type.");

			/// <summary>
			/// The format specifier is ignored. For example, the argument C:\Temp becomes C:\\Temp,
			/// and null becomes an empty string.
			/// </summary>
			public string Format(string format, object arg, IFormatProvider formatProvider) =>
				arg?.ToString()?.Replace("\\", @"\\") ?? string.Empty;
		}

		private class Unwatch : IDisposable
		{
			private readonly Action _cleanup;
			public Unwatch(Action cleanup) { _cleanup = cleanup; }
			public void Dispose() => _cleanup();
		}
	}
}
