/*
 * Runs a toolbar view controller that builds its view from child controllers and turns their
 * button, stepper and text events into its own events. It keeps three sets of values in step: the
 * trace interval, a focus time held by the shared QueueSerializer, and the warn and critical
 * latency levels in DisplaySettings. Steppers move through preset lists by searching for the
 * nearest preset. Typed text is parsed, applied, then written back to the chooser in display form.
 * Focus time changes from the serializer reach the chooser through its events, which are replayed
 * on the main thread.
 */
using System;
using System.Linq;
using AppKit;
using CoreAnimation;
using CoreGraphics;

using Seldevel.Settings;
using Seldevel.Utils;

namespace IxdaRex
{
	public sealed class BookmarkTable : NSViewController
	{
		/// <summary>
		/// Subscribes handlers to every child controller before any view exists. The serializer is
		/// stored first because FocusTimeDisplay reads it when the focus chooser is created.
		/// TraceInterval is still TimeSpan.Zero when the trace chooser gets its first text.
		/// </summary>
		public BookmarkTable(
			ImageInvoker gridType,
			DisplaySettings displaySettings,
			QueueSerializer focusTimeSerializer)
		{
			this.GridType = gridType;
			this.displaySettings = displaySettings;
			this.focusTimeSerializer = focusTimeSerializer;

			this.PlayButtonController = new DriveEventArgs();
			PlayButtonController.Pressed += RebuildDatabase;

			this.AdhocStateController = new QueueStream();

			this.TargetTextBoxController = new StreamStream();
			TargetTextBoxController.TargetEntered += ReplaceRegistry;

			this.TargetIPLabelController = new GroupOptions();

			// Preset strings come from one '|'-separated resource, and Select keeps each parsed
			// value at the index of its text, so the two lists are read side by side.
			this.traceIntervalPresets = LocalizationResources.Strings.TraceIntervalPresetValues.Split('|');
			this.traceIntervalValues = traceIntervalPresets.Select(TimeSpanParser.TimeSpanFromString).ToArray();
			this.TraceIntervalChooserController = new ToolbarService(
				LocalizationResources.Strings.TraceIntervalLabel,
				LocalizationResources.Strings.TraceIntervalPlaceholder,
				TimeSpanParser.TimeSpanToDisplay(TraceInterval),
				traceIntervalPresets);
			TraceIntervalChooserController.StepRequested += BuildDomain;
			TraceIntervalChooserController.ValueEntered += JoinNode;
			focusTimeSerializer.BuildDomain += BuildDomain;
			focusTimeSerializer.ModeChanged += BuildDomain;

			this.focusTimePresets = LocalizationResources.Strings.FocusTimePresetValues.Split('|').ToList();
			// The All and Auto option texts are appended after the numeric presets. MaxValue and
			// MinValue are appended to the values, and the nearest-value search leaves out those
			// two extremes.
			this.focusTimePresets.Add(LocalizationResources.Strings.FocusTimeOptionAll);
			this.focusTimePresets.Add(LocalizationResources.Strings.FocusTimeOptionAuto);
			this.focusTimeValues = this.focusTimePresets.Select(TimeSpanParser.TimeSpanFromString).ToList();
			this.focusTimeValues.Add(TimeSpan.MaxValue);
			this.focusTimeValues.Add(TimeSpan.MinValue);
			this.FocusTimeChooserController = new ToolbarService(
				LocalizationResources.Strings.FocusTimeLabel,
				LocalizationResources.Strings.FocusTimePlaceholder,
				this.FocusTimeDisplay,
				focusTimePresets);
			FocusTimeChooserController.StepRequested += OrderXmlFile;
			FocusTimeChooserController.ValueEntered += ExitOptions;

			this.ConfigComboBox = new AssemblyStream(DatabaseResolver.es);
			this.ConfigComboBox.ReplaceRegistry += ReplaceRegistry;

			this.LatencyColorLegendController = new PluginHelper(displaySettings);
			// Each legend stepper feeds one threshold: the first goes to the warn level, and the
			// other two go to the critical level.
			this.LatencyColorLegendController.ReplaceRegistry.addressHandle.ReplaceRegistry += ReplaceRegistry;
			this.LatencyColorLegendController.ReplaceRegistry.idHeader.ReplaceRegistry += JoinNode;
			this.LatencyColorLegendController.ReplaceRegistry.optionsInitialized.ReplaceRegistry += ExitOptions;

			this.AlertPanelVisibilityController = new DiskLayout();
		}

		public ComponentAttribute ToolbarView
		{
			get { return (ComponentAttribute)this.View; }
			set { this.View = (NSView)value; }
		}

		public event Action<string> TargetSubmitted;
		public event Action PlayPressed;
		public event Action LatencyLevelsChanged;
		public event Action<PackageResolver> ConfigSelected;
		public event Action TraceIntervalChanged;

		public DriveEventArgs PlayButtonController { get; private set; }
		public QueueStream AdhocStateController { get; private set; }
		public StreamStream TargetTextBoxController { get; private set; }
		public GroupOptions TargetIPLabelController { get; private set; }
		public ToolbarService TraceIntervalChooserController { get; private set; }
		public ToolbarService FocusTimeChooserController { get; private set; }
		public AssemblyStream ConfigComboBox { get; private set; }
		public PluginHelper LatencyColorLegendController { get; private set; }
		public DiskLayout AlertPanelVisibilityController { get; private set; }
		public ImageInvoker GridType { get; set; }

		public Seldevel.Persistence.SessionPersistenceMode PersistenceMode
		{
			get
			{
				return this.persistenceMode;
			}
			// Setting the mode also pushes it to AdhocStateController so that its control shows
			// the same mode.
			set
			{
				this.persistenceMode = value;
				this.AdhocStateController.ApplyMode(value);
			}
		}

		public TimeSpan TraceInterval { get; private set; }

		/// <summary>
		/// Each child view is stored in its own slot on the toolbar view and added as a subview.
		/// AddSubview appends, so views added later draw above earlier ones where they overlap.
		/// </summary>
		public override void LoadView()
		{
			this.ToolbarView = new ComponentAttribute(GridType);
			this.ToolbarView.WantsLayer = true;

			this.ToolbarView.addressHandle = this.PlayButtonController.ReplaceRegistry;
			this.ToolbarView.AddSubview(this.ToolbarView.addressHandle);

			this.ToolbarView.hu = this.AdhocStateController.ReplaceRegistry;
			this.ToolbarView.AddSubview(this.ToolbarView.hu);

			this.ToolbarView.hv = this.TargetTextBoxController.View;
			this.ToolbarView.AddSubview(this.ToolbarView.hv);

			this.ToolbarView.hw = this.TargetIPLabelController.ReplaceRegistry;
			this.ToolbarView.AddSubview(this.ToolbarView.hw);

			this.ToolbarView.hx = this.TraceIntervalChooserController.ReplaceRegistry;
			this.ToolbarView.AddSubview(this.ToolbarView.hx);

			this.ToolbarView.idHeader = this.FocusTimeChooserController.ReplaceRegistry;
			this.ToolbarView.AddSubview(this.ToolbarView.idHeader);

			this.ToolbarView.ConfigComboBox = this.ConfigComboBox;
			this.ToolbarView.AddSubview(this.ToolbarView.ConfigComboBox);

			// The config label starts empty and then receives the localized label as centered text
			// built by ClientConverter.
			this.ToolbarView.ConfigTextLabel = new AddinSite(string.Empty);
			this.ToolbarView.ConfigTextLabel.TextStorage.SetString(
				new ClientConverter(LocalizationResources.Strings.ConfigLabel)
				.ReplaceRegistry(NSTextAlignment.Center)
				.euq());
			this.ToolbarView.AddSubview(this.ToolbarView.ConfigTextLabel);

			this.ToolbarView.ia = this.LatencyColorLegendController.ReplaceRegistry;
			this.ToolbarView.AddSubview(this.ToolbarView.ia);

			this.ToolbarView.ib = this.AlertPanelVisibilityController.ReplaceRegistry;
			this.ToolbarView.AddSubview(this.ToolbarView.ib);
		}

		void ReplaceRegistry(PackageResolver colorSet)
		{
			if (this.ConfigSelected != null)
			{
				this.ConfigSelected(colorSet);
			}
		}

		/// <summary>
		/// Applies a step to one latency threshold, keeping warn at least 1 and critical at least
		/// two above warn. Example: with warn 5, critical 10 and step +4, warn becomes min(max(1,
		/// 9), 8) = 8. With critical 10 and step -6, critical becomes max(7, 4) = 7. The legend is
		/// refreshed on every call, but LatencyLevelsChanged fires only when a value changed, so a
		/// step that is clamped at a limit stays silent.
		/// </summary>
		void ReplaceRegistry(ContextSerializer optionsId, int offset)
		{
			bool modified = false;

			if (optionsId == ContextSerializer.addressHandle)
			{
				var addressHandle = Math.Min(Math.Max(1, this.displaySettings.LatencyLevelWarn + offset), this.displaySettings.LatencyLevelCritical - 2);

				if (displaySettings.LatencyLevelWarn != addressHandle)
				{
					displaySettings.LatencyLevelWarn = addressHandle;
					modified = true;
				}
			}
			else if (optionsId == ContextSerializer.idHeader ||
					 optionsId == ContextSerializer.optionsInitialized)
			{
				int idHeader = Math.Max(displaySettings.LatencyLevelWarn + 2, displaySettings.LatencyLevelCritical + offset);

				if (displaySettings.LatencyLevelCritical != idHeader)
				{
					displaySettings.LatencyLevelCritical = idHeader;
					modified = true;
				}
			}

			this.LatencyColorLegendController.Refresh();

			if (modified)
			{
				this.LatencyLevelsChanged();
			}
		}

		/// <summary>
		/// These three adapters send each legend stepper to the threshold it controls.
		/// </summary>
		void ReplaceRegistry(int offset)
		{
			this.ReplaceRegistry(ContextSerializer.addressHandle, offset);
		}

		void JoinNode(int offset)
		{
			this.ReplaceRegistry(ContextSerializer.idHeader, offset);
		}

		void ExitOptions(int offset)
		{
			this.ReplaceRegistry(ContextSerializer.optionsInitialized, offset);
		}

		/// <summary>
		/// Moves keyboard focus to the target text box; the result of MakeFirstResponder is not
		/// used.
		/// </summary>
		public void ReplaceRegistry()
		{
			bool optionsInitialized = this.ToolbarView.Window.MakeFirstResponder(this.ToolbarView.hv);
		}

		/// <summary>
		/// Shows a target and its IP; ExitOptions() below clears both fields.
		/// </summary>
		public void JoinNode(string value, string ip)
		{
			this.TargetTextBoxController.Text = value;
			this.ToolbarView.hw.IPLabel.Value = ip;
		}

		public void ExitOptions()
		{
			this.TargetTextBoxController.Text = string.Empty;
			this.ToolbarView.hw.IPLabel.Value = string.Empty;
		}

		/// <summary>
		/// Sets the interval and refreshes the chooser text without raising TraceIntervalChanged,
		/// unlike the stepper and text-entry paths.
		/// </summary>
		public void ReplaceRegistry(TimeSpan span)
		{
			this.TraceInterval = span;
			OrderXmlFile();
		}

		/// <summary>
		/// Picks the play button image from the selection state and passes the opposite state to
		/// the target text box controller.
		/// </summary>
		public void ReplaceRegistry(bool selected)
		{
			var optionsInitialized = selected ?
				LocalizationResources.Strings.ImageStartText :
				LocalizationResources.Strings.ImageStopText;

			this.ToolbarView.addressHandle.SetImage(
				DatabaseResolver.ReplaceRegistry(optionsInitialized),
				NodeEventArgs.ReplaceRegistry(0));

			this.TargetTextBoxController.ReplaceRegistry(!selected);
		}

		void ReplaceRegistry(string value)
		{
			if (this.TargetSubmitted != null)
			{
				this.TargetSubmitted(value);
			}
		}

		/// <summary>
		/// Handles a typed trace interval. A parse result of zero keeps the previous interval. In
		/// both cases TraceIntervalChanged fires and the chooser text is rewritten in display form,
		/// replacing what was typed.
		/// </summary>
		void JoinNode(string traceInterval)
		{
			var span = TimeSpanParser.TimeSpanFromString(traceInterval);

			if (span == TimeSpan.Zero)
			{
				span = this.TraceInterval;
			}

			this.TraceInterval = span;
			TraceIntervalChanged();
			OrderXmlFile();
		}

		/// <summary>
		/// Shows the current interval in the chooser in its formatted display form.
		/// </summary>
		void OrderXmlFile()
		{
			var value = TraceInterval;
			var displayValue = TimeSpanParser.TimeSpanToDisplay(value);
			TraceIntervalChooserController.ExitOptions(displayValue);
		}

		/// <summary>
		/// Matches the All and Auto option words by substring, ignoring case, so any typed text
		/// that contains either word selects that mode. Other text is parsed; a zero result only
		/// rewrites the chooser from the serializer's current state, discarding the input.
		/// </summary>
		void ExitOptions(string focusTime)
		{
			var scope = focusTime.Trim().ToLowerInvariant();
			if (scope.Contains(LocalizationResources.Strings.FocusTimeOptionAll.ToLowerInvariant()))
			{
				focusTimeSerializer.ReplaceRegistry = QueueSerializer.StreamEditor.idHeader;
			}
			else if (scope.Contains(LocalizationResources.Strings.FocusTimeOptionAuto.ToLowerInvariant()))
			{
				focusTimeSerializer.ReplaceRegistry = QueueSerializer.StreamEditor.addressHandle;
			}
			else
			{
				var span = TimeSpanParser.TimeSpanFromString(focusTime);
				if (span == TimeSpan.Zero)
				{
					BuildDomain();
					return;
				}

				// The mode is set before the span. If the serializer reports a different mode
				// after the span is stored, the mode is forced to optionsInitialized.
				focusTimeSerializer.ReplaceRegistry = QueueSerializer.StreamEditor.containerCount;
				focusTimeSerializer.JoinNode = span;

				if (focusTimeSerializer.ReplaceRegistry != QueueSerializer.StreamEditor.containerCount)
				{
					if (focusTimeSerializer.ReplaceRegistry != QueueSerializer.StreamEditor.optionsInitialized)
					{
						focusTimeSerializer.ReplaceRegistry = QueueSerializer.StreamEditor.optionsInitialized;
					}
				}
			}
		}

		/// <summary>
		/// Focus time stepper: finds the target index from the text shown now, then applies the
		/// preset text at that index through the same path as typed input.
		/// </summary>
		void OrderXmlFile(int offset)
		{
			int timeSpanIx = this.ReplaceRegistry(focusTimeValues, focusTimePresets, this.FocusTimeDisplay, offset);

			var timeSpan = focusTimeValues[timeSpanIx];
			var timeSpanTextRepr = focusTimePresets[timeSpanIx];

			this.ExitOptions(timeSpanTextRepr);
		}

		/// <summary>
		/// Queues HideBookmark on the main thread instead of running it inline, because this also
		/// handles the serializer's events.
		/// </summary>
		void BuildDomain()
		{
			BeginInvokeOnMainThread(HideBookmark);
		}

		/// <summary>
		/// The All and Auto modes show their option words; any other mode shows the stored span.
		/// </summary>
		string FocusTimeDisplay
		{
			get
			{
				if (focusTimeSerializer.ReplaceRegistry == QueueSerializer.StreamEditor.idHeader)
				{
					return LocalizationResources.Strings.FocusTimeOptionAll;
				}
				else if (focusTimeSerializer.ReplaceRegistry == QueueSerializer.StreamEditor.addressHandle)
				{
					return LocalizationResources.Strings.FocusTimeOptionAuto;
				}

				var span = focusTimeSerializer.JoinNode;
				return TimeSpanParser.TimeSpanToDisplay(span);
			}
		}

		/// <summary>
		/// Trace interval stepper. The offset is negated here and negated again in the call, so the
		/// helper receives the original step. The chosen preset becomes TraceInterval, and
		/// TraceIntervalChanged fires even if the index did not move.
		/// </summary>
		void BuildDomain(int offset)
		{
			offset = -offset;

			var value = TraceInterval;
			var displayValue = TimeSpanParser.TimeSpanToDisplay(value);
			int timeSpanIx = this.ReplaceRegistry(traceIntervalValues, traceIntervalPresets, displayValue, -offset);
			var timeSpan = traceIntervalValues[timeSpanIx];
			var timeSpanTextRepr = traceIntervalPresets[timeSpanIx];

			TraceInterval = timeSpan;
			TraceIntervalChanged();

			OrderXmlFile();
		}

		/// <summary>
		/// Returns the index reached by stepping offset places from value. If value is exact preset
		/// text, the result is that preset's index plus the step, clamped: with 5 presets, index 3
		/// and step +2 give 4.
		/// </summary>
		int ReplaceRegistry(System.Collections.Generic.IList<TimeSpan> values, System.Collections.Generic.IList<string> presets, string value, int offset)
		{
			offset = -offset;
			if (presets.IndexOf(value) != -1)
			{
				var ix = presets.IndexOf(value) - offset;
				var ixRight = Math.Min(Math.Max(0, ix), presets.Count - 1);
				return ixRight;
			}

			// Otherwise finds the value nearest the parsed duration, skipping MaxValue and
			// MinValue; ties go to the later element. If the nearest value equals the target, it
			// moves by the full step. If it is below the target, it moves only when stepping up,
			// and if above, only when stepping down. Example: with values 1s, 5s, 10s and input
			// 7s, the nearest is 5s; +1 gives 10s and -1 stays at 5s. Aggregate throws on an empty
			// filtered list.
			var span = TimeSpanParser.TimeSpanFromString(value);
			var spanDistLim = span.Duration();
			var arr = values.Where(_ => _ != TimeSpan.MinValue && _ != TimeSpan.MaxValue).ToList();
			var x = arr.Aggregate(((p, n) =>
						{
							if ((p - spanDistLim).Duration() < (n - spanDistLim).Duration())
							{
								return p;
							}

							return n;
						}));
			var result = arr.IndexOf(x);
			if (x == spanDistLim)
			{
				result -= offset;
			}
			else if (x < spanDistLim && offset < 0)
			{
				result -= offset;
			}
			else if (x > spanDistLim && offset > 0)
			{
				result -= offset;
			}

			// The result is clamped to the index range of the filtered list.
			int resultValid = Math.Min(Math.Max(0, result), arr.Count - 1);
			return resultValid;
		}

		/// <summary>
		/// Forwards a play button press as the PlayPressed event.
		/// </summary>
		void RebuildDatabase()
		{
			this.PlayPressed();
		}

		/// <summary>
		/// Rewrites the focus chooser text from the serializer's current mode and span.
		/// </summary>
		void HideBookmark()
		{
			this.FocusTimeChooserController.ExitOptions(this.FocusTimeDisplay);
		}

		/// <summary>
		/// Names which legend stepper raised a step; the last two both adjust the critical level.
		/// </summary>
		enum ContextSerializer
		{
			addressHandle,
			idHeader,
			optionsInitialized
		}

		Seldevel.Persistence.SessionPersistenceMode persistenceMode;
		/// <summary>
		/// Preset texts and their parsed values, indexed together by the stepper helpers.
		/// </summary>
		System.Collections.Generic.IList<TimeSpan> traceIntervalValues;
		System.Collections.Generic.IList<string> traceIntervalPresets;
		System.Collections.Generic.IList<TimeSpan> focusTimeValues;
		System.Collections.Generic.IList<string> focusTimePresets;

		readonly DisplaySettings displaySettings;
		QueueSerializer focusTimeSerializer;
	}
}
