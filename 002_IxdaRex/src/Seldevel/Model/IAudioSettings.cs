/*
 * Declares read-write audio alert settings: an on-off switch, a volume and a file for each alert
 * kind, and stream, pitch, latency and vibration values.
 */
namespace Seldevel.Model
{
    /// <summary>
    /// Settings for audio alerts.
    /// </summary>
    public interface IAudioSettings
    {
        bool PlayAudioAlerts          { get; set; }
        float VolumeLostPacket        { get; set; }
        float VolumeGoodLatency       { get; set; }
        float VolumeWarningLatency    { get; set; }
        float VolumeCriticalLatency   { get; set; }
        string AudioFileGood          { get; set; }
        string AudioFileWarning       { get; set; }
        string AudioFileCritical      { get; set; }
        string AudioFileLostPacket    { get; set; }
        string AudioStreamUrl         { get; set; }
        float PitchShiftSensitivity   { get; set; }
        /// <summary>
        /// Held as a whole number, unlike the float volumes and pitch sensitivity; no unit is
        /// declared.
        /// </summary>
        int ExpectedLatency           { get; set; }
        bool VibrateLostPacket        { get; set; }
    }
}
