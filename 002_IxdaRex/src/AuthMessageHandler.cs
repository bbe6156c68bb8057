using System;
using Foundation;
using ObjCRuntime;
using IxdaRex;

namespace IxdaRex
{
	///<summary>
	/// Handle custom URI Scheme handling.
	///</summary>
	public sealed class AssemblyService : NSObject
	{
		//Singleton
		private static AssemblyService instance;
		/// <summary>
		/// The selector must match the Export name on the handler method, or events never arrive.
		/// </summary>
		private AssemblyService ()
		{
			Selector aAction = new Selector (ContextTree.ReplaceRegistry (5485));
			NSAppleEventManager.SharedAppleEventManager.SetEventHandler (this, aAction, AEEventClass.Internet, (AEEventID)AEEventClass.Internet);
		}

		///<summary>
		/// Handler for when a plugin URL is opened
		///</summary>
		static public event Action<Uri> PowerupUrlOpened;

		///<summary>
		/// If no handler is registered yet, this will hold onto the Url passed in
		/// from the launch event.
		///</summary>
		static public Uri PendingPowerupUrl { get; set; }

		///<summary>
		/// Here, we register with the Apple OS to notify us when a URL with our URI scheme is
		/// used to launch the application.
		///</summary>
		static public void ReplaceRegistry ()
		{
			//Register the single instance class to recieves URL calls from the launcher
			if (instance == null)
				instance = new AssemblyService ();
		}

		[Export ("handleGetURLEvent:withReplyEvent:")]
		void HandleGetUrlEvent (NSAppleEventDescriptor aCommand, NSAppleEventDescriptor aResult)
		{
			// An unparsable URL makes the Uri constructor throw here; URLs with other hosts are
			// ignored.
			string anUrl = aCommand.ParamDescriptorForKeyword (757935405).StringValue;
			var aUrl = new Uri (anUrl);
			if (aUrl.Host == ContextTree.ReplaceRegistry (5474)) {
				if (PowerupUrlOpened != null) {
					PowerupUrlOpened (aUrl);
				} else {
					// Kept until a subscriber appears; a later URL replaces an earlier one not yet
					// taken.
					PendingPowerupUrl = aUrl;
				}
			}
		}
	}

	///<summary>
	/// This gets passed into the JavaScript to be used to help normalize things a bit.
	///</summary>
	public sealed class ViewType : VectorLayout
	{
		System.Collections.Generic.Queue<DateTime> clickTimes = new System.Collections.Generic.Queue<DateTime> ();

		private ViewType (NetworkHelper aController) : base (aController)
		{
			// The controller sends command clicks here so the special URL can be caught.
			aController.CommandClick = this.OnCommandClick;
		}

		protected static VectorLayout sharedInstance = null;

		protected override VectorLayout BuildDomain { get { return sharedInstance; } set { sharedInstance = value; } }

		public static ViewType RebuildDatabase ()
		{
			var htmlController = new NetworkHelper (false,
				                     ContextTree.ReplaceRegistry (5662), SelectionStream.addressHandle);

			ViewType aPlot = new ViewType (htmlController);
			aPlot.ExitOptions ();
			return aPlot;
		}

		///<summary>
		/// This callback is invoked by the CommandClick method when the user opens a URL,
		/// and this method is checked to see if its the special URL we setup make this
		/// function invoke.
		///</summary>
		private bool OnCommandClick (string aURLString)
		{
			if (aURLString != null) {
				if (aURLString == ContextTree.ReplaceRegistry (5673)) {
					// Returning true marks the special URL as handled.
					CheckForInfoRequest ();
					return true;
				}
			}
			return false;
		}

		///<summary>
		/// This is a helper function that invokes a dialog box that shows information about the environment
		/// when the user opens the URL 4 times within 1.5 seconds.
		///</summary>
		private void CheckForInfoRequest ()
		{
			// Holds the last three click times. The fourth click compares against the oldest: four
			// clicks within 1.5 seconds show the info, and a slower one only drops the oldest.
			clickTimes.Enqueue (DateTime.UtcNow);
			if (clickTimes.Count < 4) {
				return;
			}

			DateTime aPreTime = clickTimes.Dequeue ();
			if (PathTable.ReplaceRegistry (DateTime.UtcNow, aPreTime) < TimeSpan.FromSeconds (1.5)) {
				//User is trying to get the info out.
				string anInfoString = string.Empty;
				anInfoString = MenuProvider.ReplaceRegistry (ContextTree.ReplaceRegistry (3058), IconToken.ReduceProject ());
				anInfoString = MenuProvider.ReplaceRegistry (anInfoString, ContextTree.ReplaceRegistry (5696));
				anInfoString = MenuProvider.ReplaceRegistry (anInfoString, string.Join (Environment.NewLine, DatabaseResolver.LicenseService.GetDebugInfo (true, true)));
				char[] anEquals = DriveResolver.ReplaceRegistry (2);
				anEquals [0] = '=';
				anEquals [1] = '\n';
				// Removes any leading or trailing '=' and newline characters from the combined
				// text.
				anInfoString = anInfoString.Trim (anEquals);

				DiskQueue.ReplaceRegistry (ContextTree.ReplaceRegistry (3101), anInfoString, NSAlertStyle.Informational);
			}
		}
	}
}
