/*
 * Applies a profile named by a deep link. It reads the link from the pending file, takes the id
 * and store query values, fetches the profile through SmartProfilesApiClient and checks that the
 * game has been launched. It then writes the profile's steps either to a registry location or to a
 * config file after backing that file up. Each failure ends the flow with a log entry and a toast,
 * and the not-found, not-launched and missing-file cases also send an event; success saves a local
 * copy, bumps the usage count and sends an apply event.
 */
using SmartProfiles.Resources;
using SmartProfiles.Util;
using System;
using System.Collections.Generic;
using System.IO;
using SybeTix.Devices;
using System.Linq;
using System.Windows;
using System.Net.Http.Headers;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using BRITEZA.PlatformControl.AutoPilot;
using BRITEZA.PlatformControl.Managers;
using BRITEZA.PlatformControl.Models;
using System.Text.Json;

namespace SmartProfiles
{
    public class DeepLinkHandler
    {
        /// <summary>
        /// This local app data folder becomes the platform save path and is created before any
        /// config is saved.
        /// </summary>
        private static readonly string AppDataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SmartProfiles");

        public async Task HandleAsync(string pendingFilePath)
        {
            Logger.Instance.Log("[DeepLinkHandler] Starting deep link flow");
            // detect the device as soon as possible
            DeviceManager.Instance.StartDetection();
            // Detection is started first so the device is known for this log and for every event
            // sent later.
            string device = DeviceManager.Instance.GetDetectedDevice();
            Logger.Instance.Log("[DeepLinkHandler] Detected device: " + device);

            AppStatusManager.AppBaseSavePath = AppDataPath;
            Directory.CreateDirectory(AppDataPath);

            string rawUrl;
            try
            {
                // The file is deleted right after reading, so a later start opens the main window
                // instead of repeating this link. If reading or deleting fails, the flow stops
                // with an error toast.
                rawUrl = File.ReadAllText(pendingFilePath).Trim();
                File.Delete(pendingFilePath);
                Logger.Instance.Log("[DeepLinkHandler] URL: " + rawUrl);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError("[DeepLinkHandler] Failed to read pending file: " + ex.Message);
                ShowErrorToast();
                return;
            }

            // Double quotes are stripped, so a link saved wrapped in quotes still parses as an
            // absolute URI.
            rawUrl = rawUrl.Replace("\"", "");
            if (!Uri.TryCreate(rawUrl, UriKind.Absolute, out var uri))
            {
                Logger.Instance.LogError("[DeepLinkHandler] Invalid URI: " + rawUrl);
                ShowErrorToast();
                return;
            }

            var queryParams = ParseQueryString(uri.Query);

            // Both id and store must be present and non-empty; keys match case-insensitively, so
            // "ID" is accepted as well.
            if (!queryParams.TryGetValue("id", out var publicId) || string.IsNullOrEmpty(publicId))
            {
                Logger.Instance.LogError("[DeepLinkHandler] Missing 'id' parameter in deep link");
                ShowErrorToast();
                return;
            }

            if (!queryParams.TryGetValue("store", out var store) || string.IsNullOrEmpty(store))
            {
                Logger.Instance.LogError("[DeepLinkHandler] Missing 'store' parameter in deep link");
                ShowErrorToast();
                return;
            }

            await SmartProfilesApiClient.SendEventAsync("sp:dl_launch:" + publicId + "-" + store, 0);
            Logger.Instance.Log($"[DeepLinkHandler] publicId={publicId} store={store}");

            // Null covers a missing profile as well as any HTTP or parse failure inside the
            // client.
            var response = await SmartProfilesApiClient.GetProfileByPublicId(publicId, store);

            if (response == null)
            {
                Logger.Instance.LogError("[DeepLinkHandler] Profile not found from API");
                await SmartProfilesApiClient.SendEventAsync("sp:ap+:dl:p_not_found:" + publicId, 0, "PROFILE_NOT_FOUND", "[DeepLink] Smart Profile not found: id=" + publicId);
                ToastHelper.Show(StringResources.Get("toast_not_found_title"),
                                StringResources.Get("toast_not_found_body"));
                await Task.Delay(2500);
                return;
            }
            Logger.Instance.Log($"[DeepLinkHandler] Profile id={response.id} configPath={response.DisplayConfigPath}");

            // Only Steam links get a numeric game id. For example, GameId "570" gives 570, while a
            // non-numeric value or any other store leaves 0.
            long gameId = 0;
            if (store.Equals("steam", StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrEmpty(response.GameId))
                long.TryParse(response.GameId, out gameId);

            // The launch check and ExpandVariables both receive the trimmed path and the same game
            // id.
            if (!AutoPilotPlusManager.CheckGameLaunched(response.DisplayConfigPath.Trim(), gameId))
            {
                Logger.Instance.Log("[DeepLinkHandler] Game not launched yet");
                await SmartProfilesApiClient.SendEventAsync(
                    "sp:ap+:dl:not_launched:" + publicId + ":" + response.id.ToString(), response.WhId, "GAME_NOT_LAUNCHED",
                    "[DeepLink] Game not launched yet, cannot apply profile");
                ToastHelper.Show(StringResources.Get("toast_launch_first_title"),
                                StringResources.Get("toast_launch_first_body"));
                await Task.Delay(2500);
                return;
            }

            var configPath = AutoPilotPlusManager.ExpandVariables(
                response.DisplayConfigPath.Trim(), gameId);
            Logger.Instance.Log("[DeepLinkHandler] Expanded path: " + configPath);

            
            // Snapshot of the profile fields that is saved locally once the apply succeeds.
            ConfigSteps conf = new ConfigSteps();
            conf.id = response.id;
            conf.igdbid = response.igdbid;
            conf.upscaling=response.upscaling;
            conf.framegen = response.framegen;
            conf.raytrace = response.raytrace;
            conf.powergpu=response.powergpu;
            conf.device_snapshot=response.device_snapshot;
            conf.title=response.title;
            conf.afmf_ready=response.afmf_ready;
            conf.rsr_ready=response.rsr_ready;
            conf.fsr=response.fsr;
            conf.file_replace=response.file_replace;
            conf.changes=response.changes;
            conf.steps=response.steps;
            conf.res_width=response.res_width;
            conf.res_height=response.res_height;

            bool applied = false;
            try
            {
                // A WinReg: prefix sends the steps to the registry. The prefix is removed, and the
                // rest of the path is passed on untrimmed and unexpanded; this branch does no
                // existence check or backup.
                if (response.DisplayConfigPath.Contains("WinReg:")){
                    string regPath = response.DisplayConfigPath.Replace("WinReg:","");
                    Logger.Instance.Log("[DeepLink] Smart Profiles, Reg key path: " + regPath);
                    Logger.Instance.Log("[DeepLink] Smart Profiles, Applying normalized registry to: " + regPath);
                    AutoPilotPlusManager.ApplyConf_NormalizedRegistry(regPath,response.igdbid.ToString(), response.steps);
                    Logger.Instance.Log("[DeepLink] Smart Profiles, Applied profile to: " + regPath);
                    applied = true;
                }
                else
                {
                    Logger.Instance.Log($"[DeepLinkHandler] File config, path={configPath}");
                    // File configs must already exist, which is why the toast here is the same one
                    // that asks the user to launch the game first.
                    if (!File.Exists(configPath))
                    {
                        Logger.Instance.LogError($"[DeepLinkHandler] Config file not found: {configPath}");
                        await SmartProfilesApiClient.SendEventAsync("sp:ap+:dl:not_found:" + publicId + ":" + response.id.ToString(), response.WhId, "CONFIG_FILE_NOT_FOUND", $"[DeepLink] Config file not found at: {configPath}");
                        ToastHelper.Show(StringResources.Get("toast_launch_first_title"),
                                        StringResources.Get("toast_launch_first_body"));
                        await Task.Delay(2500);
                        return;
                    }
                    // backup the config before overwriting
                    AutoPilotPlusManager.BackupConf_File(configPath);

                    // The whole file is replaced by the profile's steps text.
                    File.WriteAllText(configPath, response.steps);
                    applied = true;
                }
            }
            catch (Exception ex)
            {
                // An exception in either branch leaves applied false, so nothing is saved locally
                // or reported as applied.
                Logger.Instance.LogError("[DeepLinkHandler] Error applying config: " + ex.Message + " Stack:" + ex.StackTrace);
                ShowErrorToast();
            }
            if (applied)
            {
                Logger.Instance.Log("[DeepLinkHandler] Config applied successfully");
                // The local copy is saved under a name built from igdbid followed by .json.
                AutoPilotPlusManager.SaveConfig(conf.igdbid + ".json", conf);
                ToastHelper.Show(StringResources.Get("toast_applied_title"),
                    string.Format(StringResources.Get("toast_applied_body"), response.title));
                // The results of the usage and apply calls are not checked; their failures show
                // only in the log.
                await SmartProfilesApiClient.SetUsageByProfileId(response.id);
                await SmartProfilesApiClient.SendEventAsync("sp:ap+:apply:" + publicId + ":" + response.id.ToString(), response.WhId);
                await Task.Delay(2500);

            }
        }

        /// <summary>
        /// Blocks the calling thread for 2.5 seconds after the toast so it is shown before control
        /// returns to App, which then shuts down.
        /// </summary>
        private static void ShowErrorToast()
        {
            ToastHelper.Show(StringResources.Get("toast_error_title"),
                            StringResources.Get("toast_error_body"));
            Task.Delay(2500).Wait();
        }

        /// <summary>
        /// Splits on &amp; and then on the first =, unescaping both sides. For example,
        /// "?id=a%20b&amp;store=steam&amp;x" gives id "a b" and store "steam", and "x" is dropped
        /// because it has no value. A repeated key makes ToDictionary throw, which App catches.
        /// </summary>
        private static Dictionary<string, string> ParseQueryString(string query) =>
            query.TrimStart('?')
                .Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2))
                .Where(p => p.Length == 2)
                .ToDictionary(
                    p => Uri.UnescapeDataString(p[0]),
                    p => Uri.UnescapeDataString(p[1]),
                    StringComparer.OrdinalIgnoreCase);
    }
}
