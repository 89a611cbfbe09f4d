/*
 * Sends a snapshot of game and hardware telemetry to a remote HTTP endpoint and returns the action
 * string the server replies with. GetAITDPAsync takes raw readings and reads the current TDP from
 * PerformanceManager. It derives ratios and headroom values, replaces non-finite ones with fixed
 * fallbacks, serializes the result as an AutopilotRequest and posts it through one shared
 * HttpClient. The reply is read into an AutopilotResponse and its Action is returned, while an
 * HTTP failure or an implausible FPS reading returns a fixed string instead. Request and response
 * bodies are both written to PlatformLog.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using BRITEZA.PlatformControl.Logging;
using BRITEZA.PlatformControl.Performance;

namespace BRITEZA.PlatformControl.AutoPilot
{
    public static class AutopilotClient
    {
        /// <summary>
        /// One client is created for the process and reused by every call, so connections are
        /// pooled rather than opened per request.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();
        /// <summary>
        /// Resolved once when the class is first used, so every request goes to this same URL.
        /// </summary>
        private static readonly string apiUrl = ha.ir.Dz();
        public static bool gameCantReachFPS = false;

        /// <summary>
        /// Shape of the server reply. Fields are matched case-insensitively through jsonOptions,
        /// and any field absent from the reply keeps the default from ha.ir.aW().
        /// </summary>
        internal sealed class AutopilotResponse
        {
            [System.Text.Json.Serialization.JsonPropertyName("status")]
            public string Status { get; init; } = ha.ir.aW();

            [System.Text.Json.Serialization.JsonPropertyName("action")]
            public string Action { get; init; } = ha.ir.aW();

            [System.Text.Json.Serialization.JsonPropertyName("model")]
            public string Model { get; init; } = ha.ir.aW();
        }

        /// <summary>
        /// Outgoing body. Each property is written under the snake_case name in its
        /// JsonPropertyName attribute, so renaming a C# property leaves the wire format unchanged,
        /// but editing an attribute changes it.
        /// </summary>
        internal sealed class AutopilotRequest
        {
            [System.Text.Json.Serialization.JsonPropertyName("target_fps")]
            public int TargetFps { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("fps")]
            public double Fps { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("perceived_fps")]
            public double PerceivedFps { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("target_frametime")]
            public double TargetFrametime { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("frametime_ms")]
            public double FrametimeMs { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("fps_ratio")]
            public double FpsRatio { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("frametime_ratio")]
            public double FrametimeRatio { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("tdp_normalizado")]
            public double TdpNormalizado { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("gpu_usage")]
            public int GpuUsage { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("gpu_clock")]
            public int GpuClock { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("gpu_temp")]
            public int GpuTemp { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("cpu_usage")]
            public double CpuUsage { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("cpu_clock")]
            public double CpuClock { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("cpu_temp")]
            public double CpuTemp { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("res_width")]
            public int ResWidth { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("res_height")]
            public int ResHeight { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("refresh_rate")]
            public int RefreshRate { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("gpu_headroom")]
            public double GpuHeadroom { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("tdp_headroom")]
            public double TdpHeadroom { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("fps_deficit")]
            public double FpsDeficit { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("gpu_fps_efficiency")]
            public double GpuFpsEfficiency { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("fps_delta")]
            public double FpsDelta { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("tdp_delta")]
            public double TdpDelta { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("fps_per_watt")]
            public double FpsPerWatt { get; init; }
            [System.Text.Json.Serialization.JsonPropertyName("marginal_efficiency")]
            public double MarginalEfficiency { get; init; }
        }

        /// <summary>
        /// Case-insensitive matching only affects reading replies, because request names come from
        /// the attributes.
        /// </summary>
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        /// <summary>
        /// Builds and sends one request per call. TDP_MIN and TDP_MAX are only the bounds used for
        /// normalizing; the TDP actually normalized is PerformanceManager.currentTDP, not a
        /// parameter.
        /// </summary>
        public static async Task<string> GetAITDPAsync(
            int target_fps, double frametime_ms, double fps, double perceived_fps,
            int gpu_usage, int gpu_clock, int gpu_temp,
            double cpu_usage, double cpu_clock, double cpu_temp,
            int res_width, int res_height, int refresh_rate, double TDP_MIN, double TDP_MAX, double fps_delta, double tdp_delta, double fps_per_watt, double marginal_efficiency
        )
        {
            // Perceived FPS above 400 returns the ha.ir.dq() value without contacting the server
            // or computing anything.
            if (perceived_fps > 400)
                return ha.ir.dq();
            
            // Read at call time, so the request reflects whatever TDP PerformanceManager holds at
            // that moment.
            double TDP_MAX_DINAMIC = PerformanceManager.currentTDP;

            // DERIVED FEATURES ----------------------------------
            double fps_ratio = perceived_fps / target_fps;
            double fps_deficit = Math.Pow(1 - fps_ratio, 2); // cresce quanto mais FPS atrasado

            // Example: a target of 60 gives 16.67 ms, and a measured 20 ms then gives a
            // frametime_ratio of 1.2, where a value above 1 means frames are slower than the
            // target.
            double target_frametime = 1000.0 / target_fps;
            double frametime_ratio = frametime_ms / target_frametime;

            // Position of the current TDP inside the min–max range, and it is not clamped. With
            // min 10, max 30 and current 20 it is 0.5, so tdp_headroom is also 0.5. A TDP outside
            // the range gives a value below 0 or above 1. Equal bounds divide by zero, which is
            // caught below.
            double tdp_normalizado = (TDP_MAX_DINAMIC - TDP_MIN) / (TDP_MAX - TDP_MIN);

            // A target_fps of zero makes this ratio infinite, or NaN when perceived_fps is also
            // zero, and it then falls back to 0. The GPU efficiency computed later uses the reset
            // value. Example: 45 of 60 FPS at 80% GPU gives 0.75 / 0.8 = 0.9375, and at 0% GPU the
            // 0.01 floor gives 75.
            if (double.IsNaN(fps_ratio) || double.IsInfinity(fps_ratio))
            {
                PlatformLog.Log(ha.ir.Gw());
                fps_ratio = 0;
            }

            // Checked on its own because it was computed from fps_ratio before that ratio could be
            // reset.
            if (double.IsNaN(fps_deficit) || double.IsInfinity(fps_deficit))
            {
                PlatformLog.Log(ha.ir.GX());
                fps_deficit = 0;
            }

            // Fallbacks differ by value: the two FPS-based values reset to 0, while
            // frametime_ratio and tdp_normalizado reset to 0.001.
            if (double.IsNaN(frametime_ratio) || double.IsInfinity(frametime_ratio))
            {
                PlatformLog.Log(ha.ir.Gx());
                frametime_ratio = 0.001;
            }
            
            if (double.IsNaN(tdp_normalizado) || double.IsInfinity(tdp_normalizado))
            {
                PlatformLog.Log(ha.ir.GY());
                tdp_normalizado = 0.001;
            }

            // gpu_headroom deve ser 1 quando GPU usage = 0%
            // e chegar a 0 quando GPU usage = 100%
            double gpu_headroom = ((100.0 - gpu_usage) / 100.0);

            // tdp_headroom deve ser 1 quando tdp_normalizado = 0 (TDP mínimo)
            // e chegar a 0 quando tdp_normalizado = 1 (TDP máximo)
            double tdp_headroom = 1 - tdp_normalizado;

            // fps_deficit deve ser 0 quando fps_ratio = 1 (meta atingida)
            // e crescer quando fps_ratio < 1 (jogo abaixo da meta)
            // usamos max(1 - fps_ratio, 0) para não contar overshoot
            double fps_deficit2 = Math.Max(0, 1 - fps_ratio);

            // gpu_fps_efficiency mede quanto FPS o jogo entrega por unidade de GPU usage.
            // Numeradordeve crescer com o FPS.
            // Denominador é GPU usage normalizado: cresce quando a GPU está usando mais recurso.
            // Valor alto = jogo eficiente (entrega FPS com pouca carga de GPU)
            // Valor baixo = jogo pesado (usa muita GPU para pouco FPS)
            double gpu_fps_efficiency = fps_ratio / Math.Max(gpu_usage / 100.0, 0.01);

            // JSON -------------------------------------------------
            string payload = JsonSerializer.Serialize(new AutopilotRequest
            {
                TargetFps = target_fps,
                Fps = fps,
                PerceivedFps = perceived_fps,
                TargetFrametime = target_frametime,
                FrametimeMs = frametime_ms,
                FpsRatio = fps_ratio,
                FrametimeRatio = frametime_ratio,
                TdpNormalizado = tdp_normalizado,
                GpuUsage = gpu_usage,
                GpuClock = gpu_clock,
                GpuTemp = gpu_temp,
                CpuUsage = cpu_usage,
                CpuClock = cpu_clock,
                CpuTemp = cpu_temp,
                ResWidth = res_width,
                ResHeight = res_height,
                RefreshRate = refresh_rate,
                GpuHeadroom = gpu_headroom,
                TdpHeadroom = tdp_headroom,
                FpsDeficit = fps_deficit2,
                GpuFpsEfficiency = gpu_fps_efficiency,
                FpsDelta = fps_delta,
                TdpDelta = tdp_delta,
                FpsPerWatt = fps_per_watt,
                MarginalEfficiency = marginal_efficiency
            }, jsonOptions);
            
            // The third argument sets the media type of the Content-Type header sent with the
            // body.
            var content = new StringContent(payload, Encoding.UTF8, ha.ir.Gy());
            // The full payload is logged before sending, so each request appears in the log even
            // when the post fails.
            PlatformLog.Log(ha.ir.GZ() + payload);
            
            // Only HttpRequestException is handled here; other exceptions from the post or from
            // parsing reach the caller.
            try
            {
                var response = await client.PostAsync(apiUrl, content);
                // Any non-success status throws HttpRequestException at this point, which lands in
                // the catch below.
                response.EnsureSuccessStatusCode();

                string json = await response.Content.ReadAsStringAsync();
                // The raw reply is logged before parsing, so a malformed body is still visible in
                // the log.
                PlatformLog.Log(ha.ir.Gz() + json);

                var result = JsonSerializer.Deserialize<AutopilotResponse>(json, jsonOptions);
                PlatformLog.Log($"{ha.ir.gA()}{result?.Action}{ha.ir.ga()}{result?.Status}{ha.ir.H()}");
                return result.Action;
            }
            catch (HttpRequestException ex)
            {
                // Network failures and error statuses are logged with the exception message and
                // answered with the ha.ir.gb() value, so the caller receives a string instead of
                // this exception.
                PlatformLog.LogError(ha.ir.gB() + ex.Message);
                return ha.ir.gb();
            }
        }
    }
}
