/*
 * Wraps the three HTTP calls the deep-link flow makes: fetching a profile by public id and store,
 * posting analytics events, and incrementing a profile's usage count. All three share one
 * HttpClient and one base URL, which the SMARTPROFILES_API_URL environment variable can override.
 * HTTP failures and exceptions inside the request blocks become a logged null or false instead of
 * propagating. Device details come from the device manager on each call.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using System.Text;
using System;
using SmartProfiles.Util;
using System.Collections.Generic;
using SybeTix.Devices;
using BRITEZA.PlatformControl.Models;
namespace SmartProfiles
{
    public static class SmartProfilesApiClient
    {
        /// <summary>
        /// Must end with a slash, since every request appends a relative path directly.
        /// </summary>
        private static readonly string ApiUrl = Environment.GetEnvironmentVariable("SMARTPROFILES_API_URL") ?? "https://api.smartprofiles.example/";
        /// <summary>
        /// A single instance is reused for every request.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();
        private static string _tag = "SmartProfilesApiClient";
        private static readonly string _deviceId;

        /// <summary>
        /// Reads the device unique id once, on first use of the class.
        /// </summary>
        static SmartProfilesApiClient()
        {
            _deviceId = DeviceManager.Instance.GetDeviceUniqueId();
            Logger.Instance.Log("["+ _tag+ "] initialized");
        }

        /// <summary>
        /// Gets a single Smart Profile from the API by its public ID.
        /// </summary>
        public static async Task<SmartProfileResponse?> GetProfileByPublicId(string publicId, string store)
        {
            try
            {
                var url = ApiUrl + $"smart-profiles/{publicId}/config?store={store}";
                // GetStringAsync throws on a non-success status, and the catch turns that into
                // null.
                string responseBody = await _httpClient.GetStringAsync(url);
                if (string.IsNullOrEmpty(responseBody))
                {
                    Logger.Instance.LogError("[" + _tag + "] GetProfileByPublicId: response is null or empty");
                    return null;
                }
                
                var options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };
                // The profile sits in the Config property of a wrapper object, and property names
                // match case-insensitively.
                var wrapper = System.Text.Json.JsonSerializer.Deserialize<SmartProfileApiResponse>(
                    responseBody, options);
                return wrapper != null ? wrapper.Config : null;
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError("[" + _tag + "] GetProfileByPublicId: " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Sends an event to the API
        /// </summary>
        public static async Task<bool> SendEventAsync(string eventName, int objectId=0, string? errorCode = null, string? errorDetail = null)
        {
            // Blank or whitespace names are rejected before any request is built.
            if (string.IsNullOrWhiteSpace(eventName))
            {
                Logger.Instance.LogError("Error: Event name cannot be empty.");
                return false;
            }

            

            // The device id and detected device are read afresh for each event; objectId defaults
            // to 0 when no profile id is known.
            var eventData = new Dictionary<string, object>
            {
                { "event", eventName },
                { "deviceId", DeviceManager.Instance.GetDeviceUniqueId() },
                { "objectId", objectId },
                { "device", DeviceManager.Instance.GetDetectedDevice()}
            };
            // Error fields appear in the JSON only when given; for example, the profile-not-found
            // event adds errorCode PROFILE_NOT_FOUND.
            if (errorCode != null) eventData["errorCode"] = errorCode;
            if (errorDetail != null) eventData["errorDetail"] = errorDetail;
            string json = System.Text.Json.JsonSerializer.Serialize(eventData);
            Logger.Instance.Log("Sending event: " + json);
           
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            try
            {
                HttpResponseMessage response = await _httpClient.PostAsync(ApiUrl + "events", content);
                // Any non-success status counts as failure, and the response body is not read.
                if (!response.IsSuccessStatusCode)
                {
                    Logger.Instance.LogError($"Error sending event '{eventName}': {response.StatusCode} - {response.ReasonPhrase}");
                    return false;
                }
                Logger.Instance.Log($"Event '{eventName}' sent successfully.");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError($"Error sending event: {ex.Message}");
                return false;
            }
        }

        public static async Task<bool> SetUsageByProfileId(int id)
        {
            // Zero is treated as no id, and no request is sent.
            if(id == 0)
            {
                Logger.Instance.LogError("[" + _tag + "] - SetUsageByProfileId - Error setting usage counter for Smart Profile config: ID is NULL");
                return false;
            }
            Logger.Instance.Log($"[{_tag}] - SetUsageByProfileId - Increasing usage count for Smart Profile id: {id}");

            try
            {
                // A GET whose path carries the profile id and the detected device, with the device
                // unique id in the query.
                var request = new HttpRequestMessage(HttpMethod.Get, ApiUrl + $"autopilot-plus/profile/usage/{id}/device/{DeviceManager.Instance.GetDetectedDevice()}?deviceid={DeviceManager.Instance.GetDeviceUniqueId()}");
                string _bearerToken = "";
                if (!string.IsNullOrWhiteSpace(_bearerToken))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _bearerToken);
                }

                HttpResponseMessage response = await _httpClient.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                {
                    Logger.Instance.LogError($"[{_tag}] - SetUsageByProfileId - Error setting usage counter: {response.StatusCode}");
                    return false;
                }

                var responseString = await response.Content.ReadAsStringAsync();
                if (string.IsNullOrEmpty(responseString))
                {
                    Logger.Instance.LogError("[" + _tag + "] - SetUsageByProfileId - Error setting usage counter for Smart Profile config: response null");
                    return false;
                }
                var options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                };
                ApiResponseUsage? res = System.Text.Json.JsonSerializer.Deserialize<ApiResponseUsage>(responseString, options); ;
                if (res == null)
                {
                    return false;
                    
                }
                // Returns true only when update is exactly 1; any other value, an empty body or
                // null JSON gives false.
                return (res.update==1)?true:false;


            }
            catch (Exception ex)
            {
                Logger.Instance.LogError($"[{_tag}] - SetUsageByProfileId - Error setting usage counter for Smart Profile exception: {ex.Message} Stack: {ex.StackTrace}");
                return false;

            }
        }

    }
}
