using System;
using AppKit;
using CoreGraphics;
using Seldevel.Persistence;
using System.Collections.Generic;
using Foundation;
using System.Linq;

namespace IxdaRex
{
	/// <summary>
	/// Toolbar controller that owns the trace controls and turns their raw events into its own
	/// public events; all controllers are created in the constructor so LoadView can only attach
	/// their views.
	/// </summary>
	public sealed class MenuItemDictionary : NSViewController
	{
		#region Public Actions & Events

		/// <summary>
		/// Fired when the trace target is changed, with the text of the textbox
		/// </summary>
		public event Action<string> TargetTextChanged;
		/// <summary>
		/// Fired when the run button is clicked to begin tracing
		/// </summary>
		public event Action RunButtonClicked;
		/// <summary>
		/// Fired when the color legend values are changed
		/// </summary>
		public event Action StyleSettingsChanged;
		/// <summary>
		/// Fired when the trace interval is changed
		/// </summary>
		public event Action TraceIntervalChanged;
		/// <summary>
		/// Fired when the selection of the capture combo is changed
		/// </summary>
		public event Action<TextFileList> CaptureSelectionChanged;
		#endregion
		#region Connrolers

		/// <summary>
		/// Run/stop button controller.
		/// </summary>
		/// <value>The run button controller.</value>
		public ClientService PlayButtonController { get; private set; }
		/// <summary>
		/// Reset button controller.
		/// </summary>
		/// <value>The reset controller.</value>
		public PcitureSettings AdhocStateController { get; private set; }
		/// <summary>
		/// Target text box controller.
		/// </summary>
		/// <value>The target text box controller.</value>
		public ProcessManager TargetTextBoxController { get; private set; }
		/// <summary>
		/// Readonly ip textfield controller.
		/// </summary>
		/// <value>The target IP label controller.</value>
		public ServerInvoker TargetIPLabelController { get; private set; }
		/// <summary>
		/// Trace interval combobox controller.
		/// </summary>
		/// <value>The trace interval chooser controller.</value>
		public ActivatorScope TraceIntervalChooserController { get; private set; }
		/// <summary>
		/// The focus time combobox controller.
		/// </summary>
		/// <value>The focus time chooser controller.</value>
		public ActivatorScope FocusTimeChooserController { get; private set; }
		/// <summary>
		/// Gets the capture file combiox chooser controller.
		/// </summary>
		/// <value>The config combo box.</value>
		public PackageStack ConfigComboBox { get; private set; }
		/// <summary>
		/// The latency color legend controller.
		/// </summary>
		/// <value>The latency color legend controller.</value>
		public PcitureScope LatencyColorLegendController { get; private set; }
		/// <summary>
		/// The alert panel visibility controller.
		/// </summary>
		/// <value>The alert panel visibility controller.</value>
		public DomainSite AlertPanelVisibilityController { get; private set; }
		#endregion
		#region Accessing Properties

		/// <summary>
		/// Gets or sets the type of persistence.
		/// </summary>
		/// <value>The type of persistence.</value>
		public Seldevel.Persistence.SessionPersistenceMode PersistenceType
		{
			get	{ return persistenceType; }
			set
			{
				persistenceType = value;
				// The reset controller is told of every persistence change, so set this only after
				// the constructor has run.
				AdhocStateController.UpdatePersistenceMode (value);
			}
		}
		private Seldevel.Persistence.SessionPersistenceMode persistenceType;
		/// <summary>
		/// Gets or sets the display settings.
		/// </summary>
		/// <value>The display settings.</value>
		public MemoryCollection GridType { get; set; }
		/// <summary>
		/// Gets or sets the trace interval.
		/// </summary>
		/// <value>The trace interval.</value>
		public TimeSpan TraceInterval { get; private set; }
		#endregion
		#region State

		private IList<TimeSpan> intervalTimes;
		private IList<string> intervalTexts;
		private IList<TimeSpan> focusTimeValues;
		private IList<string> focusTimeTexts;
		private AddinFactory argsManager;
		private readonly Seldevel.Settings.DisplaySettings styleSettings;
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="T:IxdaRex.MenuItemDictionary"/> class.
		/// </summary>
		/// <param name="displaySettings">Display settings.</param>
		/// <param name="styleSettings">Style settings.</param>
		/// <param name="argsManager">Focus time settings.</param>
		public MenuItemDictionary (MemoryCollection displaySettings, Seldevel.Settings.DisplaySettings styleSettings, AddinFactory argsManager) : base ()
		{
			GridType = displaySettings;
			this.styleSettings = styleSettings;

			this.argsManager = argsManager;

			//
			// Load the views
			//
			this.PlayButtonController = new ClientService ();
			this.PlayButtonController.ToggleClicked += PublishReference;

			this.AdhocStateController = new PcitureSettings ();

			TargetTextBoxController = new ProcessManager ();
			TargetTextBoxController.TargetChosen += IncreaseConfig;
			TargetIPLabelController = new ServerInvoker ();

			// The interval texts and parsed times share one index, so both lists must keep the
			// preset order.
			string[] intervalValues = LocalizationResources.Strings.TraceIntervalPresetValues.Split ('|');
			this.intervalTexts = intervalValues;
			this.intervalTimes = intervalValues.Select (Seldevel.Utils.TimeSpanParser.TimeSpanFromString).ToArray();
			TraceIntervalChooserController = new ActivatorScope(LocalizationResources.Strings.TraceIntervalLabel, LocalizationResources.Strings.TraceIntervalPlaceholder, 
				Seldevel.Utils.TimeSpanParser.TimeSpanToDisplay(this.TraceInterval), intervalValues);
			TraceIntervalChooserController.RowSelected += CheckPlugin;
			TraceIntervalChooserController.FieldModified += RebuildControl;

			// Focus time changes made elsewhere refresh the combo through CheckPlugin, which posts
			// to the main thread.
			argsManager.ModeChanged += CheckPlugin;
			argsManager.FocusChanged += CheckPlugin;

			// The "all" and "auto" entries are appended after the presets, and their values become
			// MaxValue and MinValue below so that both lists keep the same length and index.
			var focusTimes = LocalizationResources.Strings.FocusTimePresetValues.Split ('|').ToList ();
			focusTimes.Add (LocalizationResources.Strings.FocusTimeOptionAll);
			focusTimes.Add (LocalizationResources.Strings.FocusTimeOptionAuto);
			this.focusTimeTexts = focusTimes;
			this.focusTimeValues = focusTimes.Select (Seldevel.Utils.TimeSpanParser.TimeSpanFromString).ToList ();
			// These two sentinels are skipped by the closest-value search, so they are reached
			// only by exact text match.
			focusTimeValues.Add (TimeSpan.MaxValue);
			focusTimeValues.Add (TimeSpan.MinValue);

			FocusTimeChooserController = new ActivatorScope (LocalizationResources.Strings.FocusTimeLabel, LocalizationResources.Strings.FocusTimePlaceholder, 
				FocusTime, focusTimes);
			FocusTimeChooserController.RowSelected += EnableFunction;
			FocusTimeChooserController.FieldModified += CopyResource;

			ConfigComboBox = new PackageStack (ComponentEditor.dn);
			ConfigComboBox.ConfigSelected += IncreaseConfig;

			LatencyColorLegendController = new PcitureScope (styleSettings);
			LatencyColorLegendController.LegendView.latencyGoodView.IncreaseConfig += IncreaseConfig;
			LatencyColorLegendController.LegendView.latencyFairView.IncreaseConfig += RebuildControl;
			LatencyColorLegendController.LegendView.latencyPoorView.IncreaseConfig += CopyResource;

			AlertPanelVisibilityController = new DomainSite ();
		}

		#region Views Properties

		/// <summary>
		/// Gets the dock for my views only.
		/// </summary>
		/// <value>The dock.</value>
		public DomainType Dock 
		{ 
			get { return View as DomainType; }
			set { View = value; }
		}

		#endregion

		/// <summary>
		/// Creates the dock and adds the views of all controllers to it.
		/// </summary>
		public override void LoadView ()
		{
			try
			{
				// The dock is built before any subview is attached; a failure part-way is reported
				// and leaves the dock only partly populated.
				Dock = new DomainType (GridType);
				Dock.WantsLayer = true;

				Dock.PlayButton = PlayButtonController.ButtonView;
				Dock.AddSubview (Dock.PlayButton);

				Dock.ModeIcon = AdhocStateController.View;
				Dock.AddSubview (Dock.ModeIcon);

				Dock.TargetView = TargetTextBoxController.View;
				Dock.AddSubview (Dock.TargetView);

				Dock.TargetStatus = TargetIPLabelController.View;
				Dock.AddSubview (Dock.TargetStatus);

				Dock.IntervalView = TraceIntervalChooserController.TablePanelView;
				Dock.AddSubview (Dock.IntervalView);

				Dock.FocusView = FocusTimeChooserController.TablePanelView;
				Dock.AddSubview (Dock.FocusView);

				Dock.ConfigComboBox = ConfigComboBox;
				Dock.AddSubview (Dock.ConfigComboBox);

				Dock.ConfigTextLabel = new EmulatorDesigner (string.Empty);
				Dock.ConfigTextLabel.TextStorage.SetString (new FileResolver (BuilderResolver.IncreaseConfig (3756)).Alignment (NSTextAlignment.Center).Build ());
				Dock.AddSubview (Dock.ConfigTextLabel);

				Dock.LegendView = LatencyColorLegendController.LegendView;
				Dock.AddSubview (Dock.LegendView);

				Dock.SidebarButton = AlertPanelVisibilityController.IncreaseConfig;
				Dock.AddSubview (Dock.SidebarButton);
			}
			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}

		private void IncreaseConfig(TextFileList list)
		{
			if (CaptureSelectionChanged != null)
				CaptureSelectionChanged (list);
		}

		/// <summary>
		/// Adjusts the spinner of specified style setting.
		/// </summary>
		/// <param name="style">Style.</param>
		/// <param name="amount">Amount.</param>
		private void IncreaseConfig(PluginSite style, int amount)
		{
			bool didChangeStyleSettings = false;
			if (style == PluginSite.managerMap) 
			{
				// Warn is kept at least 1 and at least 2 below critical; with warn 50, critical 53
				// and amount +5 the result is 51.
				int newWarnPercent = Math.Min (Math.Max (1, styleSettings.LatencyLevelWarn + amount), styleSettings.LatencyLevelCritical - 2);
				if (styleSettings.LatencyLevelWarn != newWarnPercent) 
				{
					styleSettings.LatencyLevelWarn = newWarnPercent;
					didChangeStyleSettings = true;
				}
			} 
			else if (style == PluginSite.categoryInstance || style == PluginSite.timerPosition) 
			{
				// Critical is kept at least 2 above warn; with warn 50, critical 53 and amount -5
				// the result is 52.
				int newCriticalPercent = Math.Max (styleSettings.LatencyLevelWarn + 2, styleSettings.LatencyLevelCritical + amount);
				if (styleSettings.LatencyLevelCritical != newCriticalPercent) 
				{
					styleSettings.LatencyLevelCritical = newCriticalPercent;
					didChangeStyleSettings = true;
				}
			}
			// The legend is refreshed even when the clamped value did not change, so it redraws
			// the stored values.
			LatencyColorLegendController.UpdateLatencyLevels ();

			// StyleSettingsChanged is invoked without a null check and throws if nothing has
			// subscribed.
			if (didChangeStyleSettings)
				StyleSettingsChanged.Invoke ();
		}

		/// <summary>
		/// Adjusts the warn color threshold
		/// </summary>
		/// <param name="change">Change.</param>
		private void IncreaseConfig(int change)
		{
			IncreaseConfig (PluginSite.managerMap, change);
		}

		/// <summary>
		/// Adjusts the critical color threshold
		/// </summary>
		/// <param name="change">Change.</param>
		private void RebuildControl(int change)
		{
			IncreaseConfig (PluginSite.categoryInstance, change);
		}

		/// <summary>
		/// Adjusts the critical color threshold
		/// </summary>
		/// <param name="change">Change.</param>
		private void CopyResource(int change)
		{
			IncreaseConfig (PluginSite.timerPosition, change);
		}
			
		public void IncreaseConfig()
		{
			// The result is not used; focus goes to the target text box when this is called.
			bool made = Dock.Window.MakeFirstResponder (Dock.TargetView);
		}

		/// <summary>
		/// Sets the target text displaying in the textbox, and its respective IP
		/// </summary>
		/// <param name="newTarget">New target.</param>
		/// <param name="ip">Ip.</param>
		public void RebuildControl(string newTarget, string ip)
		{
			TargetTextBoxController.Target = newTarget;
			// Goes through the dock's view, so this must not run before LoadView.
			Dock.TargetStatus.IPLabel.Value = ip;
		}

		/// <summary>
		/// Clears the target text displaying in the textbox, and its respective IP
		/// </summary>
		public void CopyResource()
		{
			TargetTextBoxController.Target = string.Empty;
			Dock.TargetStatus.IPLabel.Value = string.Empty;
		}

		/// <summary>
		/// Sets the trace interval to display
		/// </summary>
		/// <param name="interval">Interval.</param>
		public void IncreaseConfig(TimeSpan interval)
		{
			TraceInterval = interval;
			// Only updates the shown text; TraceIntervalChanged is not raised for an interval set
			// from outside.
			EnableFunction ();
		}

		/// <summary>
		/// Enables or disables the controls that need to react to RS begin/end
		/// </summary>
		/// <param name="running">If set to <c>true</c> running.</param>
		public void IncreaseConfig(bool running)
		{
			// The run state picks the image resource; while running, target text editing is
			// disabled.
			string description = running ? BuilderResolver.IncreaseConfig(3773) : (BuilderResolver.IncreaseConfig(3784));
			Dock.PlayButton.SetImage (ComponentEditor.IncreaseConfig (description), Database.IncreaseConfig(0));
				
			TargetTextBoxController.SetEnabled(!running);
		}

		private void IncreaseConfig(string text)
		{
			if (TargetTextChanged != null)
				TargetTextChanged (text);
		}

		/// <summary>
		/// Typed interval text is applied on commit; text the parser returns as zero falls back to
		/// the previous interval.
		/// </summary>
		private void RebuildControl(string text)
		{
			//Get value of typed text, but ignore invalid data
			TimeSpan output = Seldevel.Utils.TimeSpanParser.TimeSpanFromString (text);

			//In the case of invalid data, reset to last valid value
			if (output == TimeSpan.Zero) 
				output = this.TraceInterval;

			TraceInterval = output;
			// Raised before the combo text is rewritten, and without a null check.
			this.TraceIntervalChanged ();
			EnableFunction ();
		}

		private void EnableFunction()
		{
			TimeSpan curInterval = this.TraceInterval;
			string curIntervalDisplay = Seldevel.Utils.TimeSpanParser.TimeSpanToDisplay (curInterval);

			this.TraceIntervalChooserController.SetText (curIntervalDisplay);
		}

		private void CopyResource(string text)
		{
			// Matching uses Contains on lower-cased text, so any text containing the "all" or
			// "auto" label selects that mode.
			string value = text.Trim().ToLowerInvariant();
			//Handle "all" values
			if (value.Contains (LocalizationResources.Strings.FocusTimeOptionAll.ToLowerInvariant())) 
			{
				argsManager.Mode = AddinFactory.RangeMode.AllData;
			} 
			else if (value.Contains (LocalizationResources.Strings.FocusTimeOptionAuto.ToLowerInvariant())) 
			{
				argsManager.Mode = AddinFactory.RangeMode.Custom;
			} 
			else 
			{
				TimeSpan output = Seldevel.Utils.TimeSpanParser.TimeSpanFromString (text);

				// A zero or unparseable duration restores the combo to the current focus time
				// instead of storing it.
				if (ControlTable.IncreaseConfig (output, TimeSpan.Zero)) {
					CheckPlugin ();
					return;
				}

				argsManager.Mode = AddinFactory.RangeMode.Fixed;
				argsManager.FocusPeriod = output;

				//If the ad hoc setting doesn't already have explicit changes to what was 
				//loaded from persistence, assume these were adjusted in this session (i.e., the user changed the config to their liking)
				//...so remember them next time they do ad hoc
				if (argsManager.Mode != AddinFactory.RangeMode.Fixed && argsManager.Mode != AddinFactory.RangeMode.Live) {
					argsManager.Mode = AddinFactory.RangeMode.Live;
				}
			}
		}

		/// <summary>
		/// Jumps between available focus times
		/// </summary>
		/// <param name="amount">Amount.</param>
		private void EnableFunction(int amount)
		{
			// Stepping runs through the text path so the chosen entry is applied just as if it had
			// been typed.
			int index = IncreaseConfig (this.focusTimeValues, focusTimeTexts, this.FocusTime, amount);
			TimeSpan newFocusTime = this.focusTimeValues[index];
			string newFocusTimeString = this.focusTimeTexts[index];

			CopyResource (newFocusTimeString);
		}

		/// <summary>
		/// Refreshes the focus time display on the main thread
		/// </summary>
		private void CheckPlugin()
		{
			InvokeOnMainThread(DeployCommand);
		}

		/// <summary>
		/// Display text of the current focus time: the "all" or "auto" label, or the stored span
		/// formatted.
		/// </summary>
		string FocusTime 
		{
			get
			{
				if (argsManager.Mode == AddinFactory.RangeMode.AllData) {
					return LocalizationResources.Strings.FocusTimeOptionAll;
				} else if (argsManager.Mode == AddinFactory.RangeMode.Custom) {
					return LocalizationResources.Strings.FocusTimeOptionAuto;
				} else {
					return Seldevel.Utils.TimeSpanParser.TimeSpanToDisplay (argsManager.FocusPeriod);
				}
			}
		}

		/// <summary>
		/// Jumps between available trace intervals
		/// </summary>
		/// <param name="amount">Amount.</param>
		private void CheckPlugin(int amount)
		{
			//Reverse the amount, since styleSettings is shown top-to-bottom, but list is largest-to-smallest
			amount = -amount;

			//Used for the search, takes into account computer's culture if supported
			int index = IncreaseConfig (this.intervalTimes, this.intervalTexts, Seldevel.Utils.TimeSpanParser.TimeSpanToDisplay (this.TraceInterval), -amount);
			TimeSpan newIntervalValue = this.intervalTimes[index];
			string newIntervalString = this.intervalTexts[index];
			TraceInterval = newIntervalValue;
			// Raised without a null check.
			this.TraceIntervalChanged ();
			EnableFunction ();
		}

		/// <summary>
		/// Adjust to given list
		/// </summary>
		/// <param name="times">Times.</param>
		/// <param name="values">Values.</param>
		/// <param name="current">Current.</param>
		/// <param name="shift">Shift.</param>
		private int IncreaseConfig(IList<TimeSpan> times, IList<string> values, string current, int shift)
		{
			//Reverse the amount, since styleSettings is shown top-to-bottom, but list is largest-to-smallest
			shift = -shift;

			// Indexes found on the sentinel-free candidate list are used for the full lists; this
			// holds because the sentinels sit at the end.
			int index = 0;
			//Try to match the current using exact argument, exact argument != exact value
			//Also index here doesn't need to be in range
			if (values.IndexOf (current) != -1) {
				index = values.IndexOf (current) - shift;
				return Math.Min (Math.Max (0, index), values.Count - 1);
			} 

			var args = new 
			{
				max = Seldevel.Utils.TimeSpanParser.TimeSpanFromString(current).Duration()
			};

			//The value isn't already in the list, so find the closest value
			//Create a temporary list so all work is done in one go, and more than one calculation isn't required on an entry
			List<TimeSpan> candidates = times.Where (a => 
				a != TimeSpan.MinValue && a != TimeSpan.MaxValue).ToList();
			// On a tie the first of the equal candidates is kept. Aggregate throws if the
			// candidate list is empty.
			TimeSpan closest = candidates.Aggregate ((a, b) => (a - args.max).Duration() < (b - args.max).Duration () ? a : b);

			index = candidates.IndexOf (closest);

			//Adjust index depending on if we matched up, greater than, or less than the intended value
			if (closest == args.max) {
				index -= shift;
			} else if (closest < args.max && shift < 0) {
				index -= shift;
			} else if (closest > args.max && shift > 0) {
				index -= shift;
			}

			return Math.Min (Math.Max (0, index), candidates.Count - 1);
		}

		private void PublishReference()
		{
			// Throws if RunButtonClicked has no subscriber.
			RunButtonClicked.Invoke ();
		}

		private void DeployCommand()
		{
			FocusTimeChooserController.SetText (FocusTime);
		}

		enum PluginSite
		{
			managerMap,
			categoryInstance,
			timerPosition
		}
	}
}
