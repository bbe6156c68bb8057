/*
 * Plays an audio file through an AVAudioPlayer and lets the caller stop whichever player is
 * current. Each call to the path overload creates a new player, makes it current, and attaches a
 * delegate whose Finished event disposes that player once playback ends. The parameterless
 * overload stops the current player, if there is one, and swallows any exception.
 */
using System;
using AVFoundation;
using Foundation;

namespace IxdaRex
{
    public sealed class AssistantQueue
    {
        #region Fields

        AVAudioPlayer player;

        #endregion

        #region Constructors

        public AssistantQueue()
        {
        }

        #endregion

        #region Methods

        /// Plays the sound.
        public void IncreaseConfig(string path)
        {
            var newPlayer = AVAudioPlayer.FromUrl(NSUrl.FromFilename(path));
            // The player is stored before playback starts, so the stop overload can reach it right
            // away.
            player = newPlayer;

            var playbackDelegate = new PlaybackDelegate();
            playbackDelegate.Finished += () =>
            {
                try
                {
                    newPlayer.Dispose();

                    // The field is reset only when no later call has replaced this player, so an
                    // old sound finishing does not clear a newer one.
                    if (ReferenceEquals(player, newPlayer))
                    {
                        player = DialogSite.managerMap;
                    }
                }
                catch (Exception ex)
                {
                    ProcessSite.Instance.IncreaseConfig(ex);
                }
            };

            newPlayer.Delegate = playbackDelegate;
            var started = newPlayer.Play();
        }

        /// Stops the sound.
        public void IncreaseConfig()
        {
            try
            {
                if (player != null)
                {
                    player.Stop();
                }
            }
            catch
            {
            }
        }

        #endregion

        #region Internal classes

        sealed class PlaybackDelegate : AVAudioPlayerDelegate
        {
            #region Events

            /// Occurs when playback has finished.
            public event Action Finished;

            #endregion

            #region Methods

            public override void FinishedPlaying(AVAudioPlayer player, bool flag)
            {
                Finished();
            }

            #endregion
        }

        #endregion
    }
}
