/*
 * Alert action that plays a sound by passing SoundFile to a callback the caller supplies, rather
 * than playing anything itself. Start, PerformAction and PerformTestAlert each check that
 * HandleSoundCallback is set and then invoke it with SoundFile, while Stop does nothing.
 */
using System;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
    public class PlaySound : AlertAction
    {
        public PlaySound() {}

        public override string TypeID => "PlaySound";

        public override string TypeName => "Play Sound";

        [Setting("buzzer.mp3", ProductOS.NotSpecified, true)]
        public string SoundFile { get; set; }

        public delegate void HandleSoundCallbackDelegate(string soundFilePath);

        /// <summary>
        /// Excluded from settings UI metadata, and it must be assigned before any play path runs,
        /// otherwise CheckHandlerSet throws.
        /// </summary>
        [MetaUI.MetaSettingIgnore]
        public HandleSoundCallbackDelegate HandleSoundCallback { get; set; }

        void CheckHandlerSet()
        {
            if(HandleSoundCallback == null)
                throw new Exception("MUST SET HandleSoundCallback");
        }

        protected override void PerformStart()
        {
            CheckHandlerSet();
            HandleSoundCallback(SoundFile);
        }

        public override void PerformAction(IxdaRex.FileDictionary state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            // Set before playing, so the description stays recorded even when the callback is
            // missing and DoPlay throws.
            LastPerformResultDescription = $"Playing Sound file {SoundFile}";
            DoPlay();
        }

        void DoPlay()
        {
            CheckHandlerSet();
            HandleSoundCallback(SoundFile);
        }

        public override string PerformTestAlert()
        {
            DoPlay();
            return null;
        }

        protected override void PerformStop() {}
    }
}
