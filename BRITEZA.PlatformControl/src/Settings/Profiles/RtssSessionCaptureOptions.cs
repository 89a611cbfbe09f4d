using System;

namespace BRITEZA.PlatformControl.Performance
{
    public sealed class RtssSessionCaptureOptions
    {
        // Muestreo
        public TimeSpan PollInterval { get; init; } = TimeSpan.FromMilliseconds(100);

        // Tiempo total máximo de captura
        public TimeSpan Duration { get; init; } = TimeSpan.FromMinutes(5);

        // Usa AvgFps del frame si es válido; si no, calcula por frame-time
        public bool PreferAvgFpsFromFrameTimes { get; init; } = true;

        // Umbrales para métricas de hitch (ms desde el frame anterior)
        public double StutterMs60Fps { get; init; } = 16.67;
        /// <summary>
        /// Each threshold is 1000 divided by its frame rate, so 1000/30 gives about 33.33 ms.
        /// </summary>
        public double StutterMs30Fps { get; init; } = 33.33;
        public double StutterMs20Fps { get; init; } = 50.0;

        // Validación de tiempos de frame
        public double MinValidFrameTimeMs { get; init; } = 0.1;
        /// <summary>
        /// 1000 ms is one frame per second; 0.1 ms is 10000 fps.
        /// </summary>
        public double MaxValidFrameTimeMs { get; init; } = 1000.0;
    }
}
