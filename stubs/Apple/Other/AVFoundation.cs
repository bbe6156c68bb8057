// Stand-in for Apple's AVFoundation audio player (AVAudioPlayer, AVAudioPlayerDelegate) as
// Xamarin.Mac binds it (host; draws nothing). There is no sound output here: a player keeps the
// URL of the file it was given, and playing starts nothing (Play answers false), so it never
// finishes.
using System;
using System.IO;
using Foundation;

namespace AVFoundation
{
	public class AVAudioPlayerDelegate : NSObject
	{
		public virtual void FinishedPlaying (AVAudioPlayer player, bool flag) { }
	}

	public class AVAudioPlayer : NSObject
	{
		AVAudioPlayer (NSUrl url) { Url = url; }

		// Null when there is no such file.
		public static AVAudioPlayer FromUrl (NSUrl url) => File.Exists (url.Path) ? new AVAudioPlayer (url) : null;

		public NSUrl Url { get; }
		public AVAudioPlayerDelegate Delegate { get; set; }

		public bool Play () => false;

		public void Stop () { }
	}
}
