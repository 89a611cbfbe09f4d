/*
 * Stores per-game configuration steps as indented JSON files under the app's save folder, and
 * backs up, exports and applies game settings kept in files or in the Windows registry. Registry
 * exports and imports run the external reg executable and wait for it; normalized values are
 * instead written directly through the registry API. ApplyConfSettings switches display resolution
 * and TDP for a game's config, and RestoreConfSettings returns both to the profile's values, so
 * the two are meant to be called as a pair around a game session. Paths may hold environment
 * variables and a Steam root marker, which ExpandVariables resolves before file checks.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Win32;
using BRITEZA.PlatformControl.Hardware.Display;
using BRITEZA.PlatformControl.Hardware.GPU;
using BRITEZA.PlatformControl.Logging;
using BRITEZA.PlatformControl.Native.Structs;
using BRITEZA.PlatformControl.Managers;
using BRITEZA.PlatformControl.Models;
using BRITEZA.PlatformControl.Performance;
using BRITEZA.PlatformControl.Settings.Profiles;      // ProfileRuntime（GPU 性能等）
using BRITEZA.PlatformControl.Steam; // SteamPathTemplate

namespace BRITEZA.PlatformControl.AutoPilot
{
    public static class AutoPilotPlusManager
    {
        /// <summary>
        /// Prefix put in square brackets at the start of every log line written by this class.
        /// </summary>
        private static string sourceName = "AutoPilotPlus";
        private static bool syncAutoMode = false;

        static AutoPilotPlusManager() { 
        }

        /// <summary>
        /// Every method that writes into the save folder calls this first, so writing or exporting
        /// never fails only because the folder is absent.
        /// </summary>
        private static void CheckAutoPilotPlusDir()
        {
            var dir = Path.Combine(AppStatusManager.AppBaseSavePath, FileDirc.AutoPilot);
            if (!Directory.Exists(dir)) { Directory.CreateDirectory(dir); }
        }


        /// <summary>
        /// Serializes the config with indentation and overwrites any existing file of the same
        /// name. An unset base path is only logged, not rejected, so the write still goes ahead
        /// with whatever path Path.Combine builds.
        /// </summary>
        public static void SaveConfig(string fileName, ConfigSteps configs)
        {
            if (string.IsNullOrEmpty(AppStatusManager.AppBaseSavePath))
            {
                PlatformLog.Log($"[{sourceName}]   AppStatusManager.AppBaseSavePath环境目录未设置！");
            }
            CheckAutoPilotPlusDir();
            var filePath = Path.Combine(AppStatusManager.AppBaseSavePath, FileDirc.AutoPilot, fileName);

            // 3. 序列化为 JSON（增加格式化参数便于阅读）
            var options = new JsonSerializerOptions { WriteIndented = true };
            var jsonString = JsonSerializer.Serialize(configs, options);

            // 4. 写入文件
            File.WriteAllText(filePath, jsonString);
        }

        /// <summary>
        /// Returns null when the file does not exist. A file that exists but holds invalid JSON
        /// makes Deserialize throw rather than return null.
        /// </summary>
        public static ConfigSteps? GetConfig(string fileName)
        {
            if (string.IsNullOrEmpty(AppStatusManager.AppBaseSavePath))
            {
                PlatformLog.Log($"[{sourceName}]   AppStatusManager.AppBaseSavePath环境目录未设置！进入Debug！");
            }
            CheckAutoPilotPlusDir();
            var filePath  = Path.Combine(AppStatusManager.AppBaseSavePath, FileDirc.AutoPilot, fileName);

            // A missing file is an expected case (no config saved yet for this name), so it is
            // logged and reported as null.
            if (File.Exists(filePath))
            {
                var jsonString = File.ReadAllText(filePath);
                var options = new JsonSerializerOptions { WriteIndented = true };
                return JsonSerializer.Deserialize<ConfigSteps>(jsonString, options);
            }
            else {
                PlatformLog.Log($"[{sourceName}]   找不到配置文件！被调用文件名:{filePath}没有创建过,我们找不到匹配的配置文件。");
                return null;
            }
        }

        /// <summary>
        /// Copies the original file only when no backup exists yet, so repeated tweaks keep the
        /// very first untouched copy instead of a previously tweaked one. File.Copy throws if
        /// expandedPath itself is missing.
        /// </summary>
        public static void BackupConf_File(string expandedPath)
        {
            // 备份原始文件（不存在时）
            var orgPath = expandedPath + AppConstants.ConfOriginalExt;
            if (!File.Exists(orgPath))
            {
                PlatformLog.Log($"[{sourceName}]   备份配置文件，文件路径不存在！{orgPath}");
                File.Copy(expandedPath, orgPath);
            }
        }
        /// <summary>
        /// Exports the key to a per-game backup .reg file. Because of /y the export overwrites an
        /// earlier backup each call, unlike BackupConf_File.
        /// </summary>
        public static void BackupConf_Registry(string regPath, string igdbid) {
            string gamePath = Path.Combine(AppStatusManager.AppBaseSavePath, FileDirc.AutoPilot, $"{igdbid}{AppConstants.ConfOriginalExt}.reg");
            CheckAutoPilotPlusDir();
            var psi = new ProcessStartInfo { FileName = AppConstants.RegExePath };
            psi.ArgumentList.Add("export");
            psi.ArgumentList.Add(regPath);
            psi.ArgumentList.Add(gamePath);
            psi.ArgumentList.Add("/y");
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            // Process.Start can return null, in which case there is nothing to wait for; otherwise
            // the export is finished before this method returns.
            Process.Start(psi)?.WaitForExit();
        }

        /// <summary>
        /// Same export as the registry backup, but to a caller-chosen file name, returning the full
        /// path so the caller can read and delete it (see GetProfileString).
        /// </summary>
        public static string SaveRegistryToFile(string regPath, string tempFile)
        {
            string gamePath = Path.Combine(AppStatusManager.AppBaseSavePath, FileDirc.AutoPilot, tempFile);
            CheckAutoPilotPlusDir();
            var psi = new ProcessStartInfo { FileName = AppConstants.RegExePath };
            psi.ArgumentList.Add("export");
            psi.ArgumentList.Add(regPath);
            psi.ArgumentList.Add(gamePath);
            psi.ArgumentList.Add("/y");
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            Process.Start(psi)?.WaitForExit();
            return gamePath;
        }

        /// <summary>
        /// Writes the supplied .reg text to a per-game tweaked file and imports it with reg import,
        /// blocking until the import exits. The written file is left in place afterwards.
        /// </summary>
        public static void ApplyConf_Registry(string regPath, string igdbid, string regContent)
        {
            //注册表应用：生成临时文件并导入
            string gamePath = Path.Combine(AppStatusManager.AppBaseSavePath, FileDirc.AutoPilot, $"{igdbid}{AppConstants.ConfTweakedExt}.reg");
            CheckAutoPilotPlusDir();
            File.WriteAllText(gamePath, regContent);
            var psi = new ProcessStartInfo();
            psi.FileName = AppConstants.RegExePath;
            psi.ArgumentList.Add("import");
            psi.ArgumentList.Add(gamePath);
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            Process.Start(psi)?.WaitForExit();
        }
        /// <summary>
        /// Expects a JSON object whose property names are value names, each holding an object with
        /// "type" and "data", e.g. {"Fps":{"type":"dword","data":60}} sets Fps as a DWORD 60. The
        /// key is created if absent.
        /// </summary>
        public static void ApplyConf_NormalizedRegistry(string regPath, string igdbid, string valuesJson)
        {
            var (hive, subKeyPath) = ParseRegPath(regPath);

            using var document = JsonDocument.Parse(valuesJson);

            using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default);
            using var key = baseKey.CreateSubKey(subKeyPath, writable: true)
                            ?? throw new InvalidOperationException($"无法创建注册表项：{subKeyPath}");

            // Values are written one at a time, so an exception midway (missing "type" or "data",
            // wrong JSON kind, bad Base64) leaves the earlier values already written.
            foreach (var property in document.RootElement.EnumerateObject())
            {
                // 第一层键名
                string valueName = property.Name;
                var typeString = property.Value.GetProperty("type").GetString() ?? AppConstants.EmptyFallback;
                var data = property.Value.GetProperty("data");

                switch (typeString)
                {
                    case "dword":
                        key.SetValue(valueName, data.GetInt32(), RegistryValueKind.DWord);
                        break;
                    case "qword":
                        key.SetValue(valueName, data.GetInt64(), RegistryValueKind.QWord);
                        break;
                    case "string":
                        key.SetValue(valueName, data.GetString() ?? AppConstants.EmptyFallback, RegistryValueKind.String);
                        break;
                    case "binary":
                        // Binary data travels in the JSON as a Base64 string.
                        byte[] bytes = Convert.FromBase64String(data.GetString() ?? AppConstants.EmptyFallback);
                        key.SetValue(valueName, bytes, RegistryValueKind.Binary);
                        break;
                    case "multi_sz":
                        string[] strings = data.EnumerateArray()
                                               .Select(e => e.GetString() ?? AppConstants.EmptyFallback)
                                               .ToArray();
                        key.SetValue(valueName, strings, RegistryValueKind.MultiString);
                        break;
                    // Unknown types are logged and skipped; the remaining values are still
                    // applied.
                    default:
                        PlatformLog.LogError($"[{sourceName}]   不支持的注册表类型 \"{typeString}\"");
                        break;

                }
                
            }
        }

        /// <summary>
        /// Accepts only the current-user and local-machine roots, in short or long form and with
        /// either slash style; anything else throws. Example: "HKCU/Software/Game" becomes
        /// (CurrentUser, "Software\Game").
        /// </summary>
        private static (RegistryHive hive, string subPath) ParseRegPath(string regPath)
        {
            // 统一替换为反斜杠
            string normalized = regPath.Replace('/', '\\').Trim();

            // 匹配根项
            if (normalized.StartsWith("HKCU\\", StringComparison.OrdinalIgnoreCase))
                return (RegistryHive.CurrentUser, normalized.Substring(5));

            if (normalized.StartsWith("HKEY_CURRENT_USER\\", StringComparison.OrdinalIgnoreCase))
                return (RegistryHive.CurrentUser, normalized.Substring("HKEY_CURRENT_USER\\".Length));

            if (normalized.StartsWith("HKLM\\", StringComparison.OrdinalIgnoreCase))
                return (RegistryHive.LocalMachine, normalized.Substring(5));

            if (normalized.StartsWith("HKEY_LOCAL_MACHINE\\", StringComparison.OrdinalIgnoreCase))
                return (RegistryHive.LocalMachine, normalized.Substring("HKEY_LOCAL_MACHINE\\".Length));

            throw new ArgumentException($"无法识别的注册表路径：{regPath}");
        }
        /// <summary>
        /// 综合应用所有设置（分辨率、GPU等）
        /// </summary>
        public static void ApplyConfSettings(ConfigSteps? conf)
        {
            // conf may be null; the GPU options call below still runs in that case, but resolution
            // and TDP are only changed for a non-null conf.
            PlatformLog.Log($"[{sourceName}]   ApplyConfSettings.conf:{conf?.title},id:{conf?.id}");
            // 分辨率切换（如果配置有指定）
            ProfileRuntime.ApplyGPUOptionsByAPPConf(conf);
            
            if (conf != null) {
                var nativeDisplayMode = GPUManager.GetCurrentResolutionObj();
                // Without a current mode there is nothing to compare against, so the resolution
                // and TDP steps are both skipped.
                if (nativeDisplayMode == null) return;
                
                var availableModes = GPUManager.GetAvailableResolutions();
                var bestRes = PickDisplayResolutionForGame(
	                availableModes, nativeDisplayMode.Value,
	                conf.res_width,   // 游戏宽
	                conf.res_height   // 游戏高
                );
                // Null means the current desktop already fits the game (or no mode was picked), so
                // the resolution is left alone.
                if (bestRes != null)
                {
                    var currentResolution = ProfileRuntime.Effective.SelectedResolution;
                    // Compared as a "WxH" string against the profile's selected resolution; the
                    // switch keeps the profile's refresh rate.
                    if (currentResolution != $"{bestRes.Width}x{bestRes.Height}")
                    {
                        PlatformLog.Log($"[{sourceName}]     正在切换分辨率 从{bestRes.Width}x{bestRes.Height}到 {conf.res_width}x{conf.res_height}...");
                        GPUManager.ChangeResolutionAndRefreshRate(
                            $"{bestRes.Width}x{bestRes.Height}",
                            ProfileRuntime.Effective.SelectedRefreshRate);
                    }
                }
                // GPU 性能
                PlatformLog.Log($"[{sourceName}]   setGPU,conf.powergpu is :{conf.powergpu} and tdp by profile is {ProfileRuntime.Effective.TDPMode}");
                // A config with powergpu 0 forces the designer TDP mode unless the profile already
                // uses it; RestoreConfSettings clears this forced mode.
                if (conf.powergpu == 0 && ProfileRuntime.Effective.TDPMode != GPUPowerMode.DesignerModeName) {
                    ProfileRuntime.ForceTDPMode(GPUPowerMode.DesignerModeName);
                    PerformanceManager.SetTDPByProfile();
                }
            }
        }

        /// <summary>
        /// 恢复应用前的设置（游戏退出）
        /// </summary>
        public static void RestoreConfSettings()
        {
            // Restores from the profile's stored resolution and refresh rate rather than from a
            // value saved at apply time.
            PlatformLog.Log($"[{sourceName}]   正在恢复游戏前的分辨率设成{ProfileRuntime.Effective.SelectedResolution}");
            GPUManager.ChangeResolutionAndRefreshRate(
                ProfileRuntime.Effective.SelectedResolution,
                ProfileRuntime.Effective.SelectedRefreshRate
            );
            // Passing null drops the mode forced in ApplyConfSettings so SetTDPByProfile falls
            // back to the profile's own TDP mode.
            ProfileRuntime.ForceTDPMode(null);// 重置TDP设置
            PerformanceManager.SetTDPByProfile();
        }

        /// <summary>
        /// 为游戏挑选目标显示分辨率：
        /// 当前桌面已能容纳游戏分辨率时不变更（返回 null）；
        /// 否则在与面积最大模式宽高比一致的候选中，取能容纳游戏分辨率且面积最小的；
        /// 若不存在，则取候选中面积最大的（候选为空时返回 null）。
        /// </summary>
        /// <param name="available">所有可用分辨率（含所有刷新率）</param>
        /// <param name="currentDisplay">当前桌面模式</param>
        /// <param name="gameW">游戏渲染宽</param>
        /// <param name="gameH">游戏渲染高</param>
        /// <param name="aspectTolerance">宽高比容差（默认 1%）</param>
        public static VideoMode? PickDisplayResolutionForGame(
            IReadOnlyList<VideoMode> available,
            NativeDisplayMode currentDisplay,
            int gameW, int gameH,
            double aspectTolerance = 0.01)
        {
	        // 0️⃣ 当前桌面已足够大 → 不变更（游戏会自行 fit）
	        if (gameW <= currentDisplay.Width && gameH <= currentDisplay.Height)
		        return null;

	        // 1️⃣ 取面积最大的模式
	        var maxMode = available.OrderByDescending(m => (long)m.Width * m.Height).First();

	        // 2️⃣ 以最大模式的宽高比作为目标宽高比
	        double targetRatio = (double)maxMode.Width / maxMode.Height;

	        // 3️⃣ 满足宽高比的候选
	        var candidatesRatio = available
		        .Where(m => Math.Abs((double)m.Width / m.Height - targetRatio) <= aspectTolerance)
		        .ToList();

	        // 4️⃣ 在候选集中找“既满足宽又满足高” → 面积最小
	        var pick = candidatesRatio
		        .Where(m => m.Width >= gameW && m.Height >= gameH)
		        .OrderBy(m => m.Width * m.Height)
		        .FirstOrDefault();

	        // Example: desktop 1280x800, game 1920x1080, modes 1920x1200, 1680x1050, 1920x1080,
	        // 1280x800. Largest is 1920x1200 (ratio 1.6); 1920x1080 (1.78) is dropped as
	        // off-ratio; only 1920x1200 fits both sides, so it is returned. The largest mode
	        // always matches its own ratio, so the fallback below returns at least that mode.
	        if (pick is { Width: > 0 })
		        return pick;

	        // 5️⃣ 无完全满足的 → 回退到“候选集中面积最大的”
	        return candidatesRatio
		        .OrderByDescending(m => m.Width * m.Height)
		        .FirstOrDefault();
        }

        // -------------------------------------------  以下是其他功能 -------------------------//
        private static string GetSteamPath()
        {
            // Used whenever the registry key or value is missing or not a string.
            string fallbackPath = AppConstants.DefaultSteamRootPath;
            using (RegistryKey key =
                           Registry.CurrentUser.OpenSubKey(AppConstants.StorageSteamRootPath))
            {
                if (key == null){
                    PlatformLog.Log($"[{sourceName}]   SteamRootPath registry key not found!");
                }

                if (key?.GetValue(AppConstants.ValueSteamRootPath) is string steamPath)
                {
                    // Registry values may use forward slashes; they are normalized so the root can
                    // be joined with backslash paths.
                    fallbackPath = steamPath.Replace('/', '\\');
                    PlatformLog.Log($"[{sourceName}]   SteamRootPath registry key is found: {steamPath}");
                    if (fallbackPath.EndsWith("\\"))
                    {
                        // TrimEnd strips every trailing backslash, so the returned root never ends
                        // in a separator.
                        return fallbackPath.TrimEnd('\\');
                    }
                    return fallbackPath;
                }
            }
            return fallbackPath;
        }


        /// <summary>
        /// Environment variables are expanded first; the Steam root marker is only replaced when
        /// present and gameId is positive, otherwise it stays in the returned text.
        /// </summary>
        public static string ExpandVariables(string orgPath, long gameId)
        {
            string expanded = Environment.ExpandEnvironmentVariables(orgPath.Trim());
            if (expanded.Contains(AppConstants.SteamRoot) && gameId > 0)
            {
                string steamRoot = GetSteamPath();
                expanded = SteamPathTemplate.Expand(expanded, steamRoot, gameId);
                // If the template cannot be expanded, the fallback value is returned instead of
                // null so callers can still use the result as a string.
                if (expanded == null){
                    PlatformLog.Log($"[{sourceName}]   路径中存在STEAM_ROOT字段但是未能正确转化!");
                    expanded = AppConstants.EmptyFallback;
                }
            }
            return expanded;
        }

        /// <summary>
        /// 检查游戏进程是否已启动
        /// </summary>
        public static bool CheckGameLaunched(string displayPath, long gameId = 0)
        {
            bool gameLaunched = false;
            string expandedPath = ExpandVariables(displayPath.Trim(), gameId);
            PlatformLog.Log($"[{sourceName}]   退出检测路径:{expandedPath}");

            // The registry marker is checked on the raw displayPath, while the file branch uses
            // the expanded path.
            if (displayPath.Contains(AppConstants.RegistryMarker)){
                PlatformLog.Log($"[{sourceName}]   进入注册表检测路径");
                string regPath = displayPath.Replace(AppConstants.RegistryMarker, AppConstants.EmptyFallback);
                RegistryKey key = null;
                // Only paths with the current-user prefix are opened; any other registry path
                // leaves key null and the result false.
                if (regPath.StartsWith(AppConstants.RegistryHKCUPrefix)){
                    key = Registry.CurrentUser.OpenSubKey(
                        regPath.Replace(AppConstants.RegistryHKCUPrefix, AppConstants.EmptyFallback));
                }
                // The result is whether the key exists, not whether any value is present.
                gameLaunched = (key != null);
                key?.Dispose();
            }
            else {
                PlatformLog.Log($"[{sourceName}]   进入文件检测路径");
                // For file paths the result is simply whether the expanded path exists.
                if (File.Exists(expandedPath)){
                    gameLaunched = true;
                }
            }
            return gameLaunched;
        }

        /// <summary>
        /// Returns the current settings text: a reg export for registry paths, or the file contents
        /// otherwise, and null when the file is missing or reading fails.
        /// </summary>
        public static async Task<string?> GetProfileString(string expandedPath){
            // 若是注册表路径
            if (expandedPath.Contains(AppConstants.RegistryMarker)){
                PlatformLog.Log($"[{sourceName}]   执行注册表导出操作");
                string regPath = expandedPath.Replace(AppConstants.RegistryMarker, AppConstants.EmptyFallback);
                // The export goes to a fixed temporary name, so concurrent calls would share and
                // overwrite the same file.
                string tempFile = SaveRegistryToFile(regPath, AppConstants.TempExportFile);
                try {
                    string data = await File.ReadAllTextAsync(tempFile);
                    // The temp file is deleted only after a successful read; if reading throws,
                    // the catch returns null and the file is left behind.
                    File.Delete(tempFile);
                    return data;
                }catch (Exception ex){
                    PlatformLog.LogError($"[{sourceName}]   读取注册表出错: {ex.Message}\n{ex.StackTrace}");
                    return null;
                }
            }
            else {
                PlatformLog.Log($"[{sourceName}]   逻辑路径,读取文件");
                if (File.Exists(expandedPath)){
                    try {
                        return await File.ReadAllTextAsync(expandedPath);
                    }
                    catch (Exception ex){
                        PlatformLog.LogError($"[{sourceName}]   读取文件出错: {ex.Message}\n{ex.StackTrace}");
                        return null;
                    }
                }
                else {
                    return null;
                }
            }
        }
    }
}
