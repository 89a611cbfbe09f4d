/*
 * Passes JSON data between this process and a widget through a per-app file in the local
 * application data folder, keyed by AppStatusManager.UWPAppId. The constructor fixes the data file
 * path and creates an empty marker lock file if none exists. SendToWidget serializes a value and
 * overwrites the data file, logging failures instead of throwing. ReadFromWidget acts only when a
 * ".lock" file sits beside the data file. It renames the data file to a ".reading" copy, parses
 * that copy with retries, and always deletes the lock marker at the end.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using System.Threading;
using BRITEZA.PlatformControl.Logging;
using BRITEZA.PlatformControl.Managers;

namespace BRITEZA.PlatformControl.Util
{
	public class WidgetMessenger
	{
		private readonly string _filePath;
		/// <summary>
		/// Only used as a log prefix; nothing in this class ever changes it.
		/// </summary>
		private readonly string _consumerName = "Unknown";
		private DateTime _lastModificationTime = DateTime.MinValue;

		public WidgetMessenger()
		{
			PlatformLog.Log($"[{_consumerName}] creating shared file message bus for {AppStatusManager.UWPAppId}");

			string localAppData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
			_filePath = Path.Combine(localAppData, $"zdplatformwidget_{AppStatusManager.UWPAppId}.json");

			string lockFile = Path.Combine(localAppData, $"zdplatformwidget_{AppStatusManager.UWPAppId}.lock");
			Directory.CreateDirectory(Path.GetDirectoryName(lockFile));
			if (!File.Exists(lockFile))
			{
				using (File.Create(lockFile)) { }
			}
		}

		public void SendToWidget<T>(T data)
		{
			PlatformLog.Log($"[{_consumerName}] sending - using shared file bus");

			try
			{
				string json = JsonSerializer.Serialize(data);
				File.WriteAllText(Path.Combine($"{_filePath.Replace("\\", "\\\\")}"), json);
				PlatformLog.Log($"[{_consumerName}] done sending");

			}
			catch (IOException ex)
			{
				PlatformLog.LogError($"[{_consumerName}] failed to send to shared file bus: {ex.Message}\n{ex.StackTrace}");
			}
			catch (Exception ex)
			{
				PlatformLog.LogError($"[{_consumerName}] failed to send to shared file bus: {ex.Message}\n{ex.StackTrace}");
			}
		}

		public T ReadFromWidget<T>()
		{
			string filePath = _filePath;
			string lockPath = filePath + ".lock";
			string renamedPath = lockPath + ".reading";

			// With no lock marker there is nothing to read, so the caller gets default(T).
			if (!File.Exists(lockPath))
				return default;

			try
			{
				// overwrite: true replaces a ".reading" copy left by an earlier call; a missing or
				// in-use data file throws an IOException and skips this poll.
				File.Move(filePath, renamedPath, overwrite: true); // overwrite in case existing stale file
			}
			catch (IOException)
			{
				// File held open by another process — writer still has it, skip this poll cycle
				return default;
			}

			try
			{
				// Up to five attempts; after each failed parse or read it sleeps 20, 40, 80, 160,
				// then 320 ms, which is about 620 ms in total before giving up with default(T).
				for (int attempt = 0; attempt < 5; attempt++)
				{
					try
					{
						using var fs = new FileStream(renamedPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 4096, FileOptions.SequentialScan);
						{
							// An empty file returns default(T) at once, without retrying.
							if (fs.Length == 0) return default;
							using var reader = new StreamReader(fs, Encoding.UTF8, true);
							return JsonSerializer.Deserialize<T>(reader.ReadToEnd());
						}
					}
					catch (System.Text.Json.JsonException)
					{
						Thread.Sleep(20 * (int)Math.Pow(2, attempt));
					}
					catch (IOException)
					{
						Thread.Sleep(20 * (int)Math.Pow(2, attempt));
					}
				}

				return default;
			}
			finally
			{
				// Runs on every path, so the next call returns default until a new marker exists;
				// the ".reading" copy is not deleted here.
				try { File.Delete(lockPath); } catch { }
			}
		}
	}
}
