namespace BRITEZA.PlatformControl.Models
{
    /// <summary>
    /// Video enhancement settings for Lossless Scaling
    /// </summary>
    public class LosslessScalingSettings
    {
        // Status
        /// <summary>
        /// Whether the status of Lossless Scaling is installed
        /// </summary>
        public bool IsInstalled { get; set; } = false;
        
        /// <summary>
        /// Whether the status of Lossless Scaling is running
        /// </summary>
        public bool IsRunning { get; set; } = false;

        /// <summary>
        /// Whether the status of LS Capture Bridge is active
        /// </summary>
        public bool IsBridgeActive { get; set; } = false;

        /// <summary>
        /// Whether the status of Lossless Scaling is active
        /// </summary>
        public bool IsScaling { get; set; } = false;
        
        /// <summary>
        /// Current status description of Lossless Scaler
        /// </summary>
        public string ScalingStatus { get; set; } = "N/A";

        // Frame Generation
        /// <summary>
        /// Which version of Lossless Scaling is being used
        /// </summary>
        public string FrameGeneration { get; set; } = "N/A";

        /// <summary>
        /// LSFG 3.0 Mode
        /// </summary>
        public string LSFG3Mode { get; set; } = "Adaptive";
        /// <summary>
        /// Defaults are what a fresh instance reports before any real state is read.
        /// </summary>
        public int LSFG3Multiplier { get; set; } = 2;
        public int LSFG3TargetFPS { get; set; } = 60;

        /// <summary>
        /// LSFG 2.3 Mode
        /// </summary>
        public string LSFG2Mode { get; set; } = "X";

        /// <summary>
        /// Starts at 100 and is an integer, unlike the double ScaleFactor.
        /// </summary>
        public int FlowScale { get; set; } = 100;
        public bool IsPerformanceMode { get; set; } = false;

        // Video Enhancement
        public string ScalingType { get; set; } = "N/A";

        /// <summary>
        /// Mode strings default to "Disabled" rather than null.
        /// </summary>
        public string ScalingMode { get; set; } = "Disabled";
        public string ScalingFitMode { get; set; } = "Disabled";
        /// <summary>
        /// This is the only fractional scaling value and defaults to 1.5.
        /// </summary>
        public double ScaleFactor { get; set; } = 1.5;
        /// <summary>
        /// Independent of LS1Sharpness, which defaults to 1.
        /// </summary>
        public int Sharpness { get; set; } = 5;
        public bool ResizeBeforeScaling { get; set; } = false;
        public string FSRType { get; set; } = "StandardFSR";
        public string LS1Type { get; set; } = "Fixed";
        public string Anime4kType { get; set; } = "GAN-CNN";
        public int LS1Sharpness { get; set; } = 1;

        // Misc options
        public string CaptureApi { get; set; } = "WGC";

        /// <summary>
        /// Like the other flags except DrawFps, this starts false.
        /// </summary>
        public bool VRS { get; set; } = false;

        public string SyncMode { get; set; } = "SDR";
        /// <summary>
        /// DrawFps is the only flag that defaults to true.
        /// </summary>
        public bool DrawFps { get; set; } = true;
    }
}
