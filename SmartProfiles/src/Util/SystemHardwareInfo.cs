/*
 * Reads board, processor and system properties through WMI queries and keeps each non-empty answer
 * in an in-memory dictionary, which is rewritten to cache/mobo.json under the application folder
 * whenever a new value arrives. Every property getter goes through GetString, which tries the
 * dictionary first, then runs the query and takes the first non-empty value. LoadFromCache must be
 * called explicitly to seed the dictionary from the file; otherwise each property is queried on
 * first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.Json;

namespace SybeTix.Util
{
    public static class SystemHardwareInfo
    {
        private static readonly string cacheFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cache");
        private const string cacheFileName = "mobo.json";
        private static readonly object syncLock = new();
        /// <summary>
        /// Keys are "&lt;query&gt;-&lt;property&gt;", e.g. "BaseBoard-Manufacturer"; LoadFromCache
        /// replaces the whole dictionary.
        /// </summary>
        private static Dictionary<string, string> infoCache = new();

        static SystemHardwareInfo()
        {
            if (!Directory.Exists(cacheFolderPath))
                Directory.CreateDirectory(cacheFolderPath);
        }

        /// <summary>
        /// Searchers are built once; the collection slot stays null because GetString deconstructs
        /// the tuple into locals, so each uncached lookup runs its query afresh.
        /// </summary>
        private static readonly Dictionary<string, (ManagementObjectSearcher Searcher, ManagementObjectCollection? Collection)> queryMap = new()
        {
            ["BaseBoard"] = (new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BaseBoard"), null),
            ["Motherboard"] = (new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_MotherboardDevice"), null),
            ["Processor"] = (new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor"), null),
            ["Display"] = (new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DisplayConfiguration"), null),
            ["Video"] = (new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_VideoController"), null),
            ["System"] = (new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystem"), null)
        };

        private static readonly JsonSerializerOptions jsonOptions = new() { WriteIndented = true };

        public static string Manufacturer => GetString("BaseBoard", "Manufacturer");
        public static string ProductName => GetString("BaseBoard", "Product");
        public static string CpuName => GetString("Processor", "Name").TrimEnd();
        public static string CpuId => GetString("Processor", "ProcessorID").TrimEnd();
        public static string CpuVendor => GetString("Processor", "Manufacturer").TrimEnd();
        /// <summary>
        /// Returns 0 when the property is missing or not a whole number.
        /// </summary>
        public static int CoreCount => int.TryParse(GetString("Processor", "NumberOfCores"), out int cores) ? cores : 0;
        public static string SystemModel => GetString("System", "Model");
        public static string BoardVersion => GetString("BaseBoard", "Version");
        public static string HostName => GetString("Motherboard", "SystemName");

        private static string GetString(string key, string property)
        {
            string cacheKey = $"{key}-{property}";

            // 1. Check in-memory cache first
            if (infoCache.TryGetValue(cacheKey, out var cachedValue) && !string.IsNullOrEmpty(cachedValue))
                return cachedValue;

            // 2. Query Hardware
            var (searcher, collection) = queryMap[key];
            collection ??= searcher.Get();

            string result;
            // Select is lazy, so objects are read and disposed one by one and reading stops at the
            // first non-empty value; no rows, or only empty ones, give string.Empty.
            using (collection)
                result = collection.Cast<ManagementObject>()
                                   .Select(m => { using (m) return m[property]?.ToString(); })
                                   .FirstOrDefault(v => !string.IsNullOrEmpty(v)) ?? string.Empty;

            // 3. Update cache and persist ONLY if a valid value was found
            if (!string.IsNullOrEmpty(result))
            {
                // Empty results are not stored, so a property WMI cannot supply is queried again
                // on every access.
                infoCache[cacheKey] = result;
                SaveCache();
            }

            return result;
        }

        /// <summary>
        /// Returns false when the file is missing, deserializes to null, or is not valid JSON;
        /// other I/O errors propagate to the caller.
        /// </summary>
        public static bool LoadFromCache()
        {
            lock (syncLock)
            {
                var path = Path.Combine(cacheFolderPath, cacheFileName);
                if (!File.Exists(path)) return false;

                try
                {
                    var json = File.ReadAllText(path);
                    var loaded = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
                    if (loaded != null)
                    {
                        // Replaces any values gathered earlier in this run.
                        infoCache = loaded;
                        return true;
                    }
                }
                catch (JsonException)
                {
                    // Corrupt cache, ignore and re-fetch later
                }
                return false;
            }
        }

        private static void SaveCache()
        {
            lock (syncLock)
            {
                var path = Path.Combine(cacheFolderPath, cacheFileName);
                var json = JsonSerializer.Serialize(infoCache, jsonOptions);
                // Serializes the whole dictionary, indented, and overwrites the file each time.
                File.WriteAllText(path, json);
            }
        }
    }
}
