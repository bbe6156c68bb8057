/*
 * Holds timestamped summary figures for a host: latency average, minimum and maximum, jitter, sent
 * and lost counts and two flags, with the received count derived.
 */
using System;

namespace IxdaRex
{
    public sealed class MenuItemTable : MenuEditor
    {
        // Properties
        public bool HasNonParticipating { get; set; }

        public bool HasStartStop { get; set; }

        public float Jitter { get; set; }

        public float LatencyAverage { get; set; } = -1f;

        public float LatencyMaximum { get; set; } = -1f;

        public float LatencyMinimum { get; set; } = -1f;

        public int LostCount { get; set; }

        public int SentCount { get; set; }

        /// <summary>
        /// Derived, not stored: 10 sent with 3 lost gives 7.
        /// </summary>
        public int ReceivedCount { get { return SentCount - LostCount; } }

        public int HostDbId { get; set; }

        // Methods
        public override string ToString()
        {
            // Minimum, maximum, received count and HostDbId are left out of this text.
            return $"{{ Timestamp = {this.Timestamp}, HasNonParticipating = {this.HasNonParticipating}, HasStartStop = {this.HasStartStop}, Jitter = {this.Jitter}, LatencyAverage = {this.LatencyAverage}, SentCount = {this.SentCount}, LostCount = {this.LostCount} }}";
        }

        public DateTime Timestamp { get; set; }

    }
}
