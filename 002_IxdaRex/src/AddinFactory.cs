/*
 * Keeps the time window that a view focuses on, driven by a range mode and by the times of the
 * first and latest samples. Setting Mode, LatestSampleTime, AutoScroll or the custom range moves
 * FocusEnd and FocusPeriod according to the current mode, and events report each kind of change.
 * Setters raise their events only when a change check on the old and new value passes. Focus
 * updates run before ModeChanged or LatestSampleTimeChanged fires, so handlers of those events see
 * the new focus.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace IxdaRex
{
    public sealed class AddinFactory
    {
		public enum RangeMode
		{
			Custom,
			AllData,
			Live,
			Fixed
		}

		/// <summary>
		/// Only AllData and Custom have names here, so looking up Live or Fixed in this dictionary
		/// throws KeyNotFoundException.
		/// </summary>
		private static Dictionary<RangeMode, string> modeNames = new Dictionary<RangeMode, string>
		{
			{
				RangeMode.AllData,
				BuilderResolver.IncreaseConfig(118510)
			},
			{
				RangeMode.Custom,
				BuilderResolver.IncreaseConfig(118517)
			}
		};

		private AddinFactory.RangeMode mode;

		private DateTime latestSampleTime;

		private DateTime firstSampleTime;

		private bool autoScroll;

		private DateTime customEnd;

		private TimeSpan customPeriod;

		private DateTime focusEnd;

		private TimeSpan focusPeriod;

		public event Action ModeChanged;

		public event Action LatestSampleTimeChanged;

		public event Action AutoScrollChanged;

		public event Action CustomRangeChanged;

		public event Action FocusChanged;

		public static string GetModeName(AddinFactory.RangeMode a)
		{
			return AddinFactory.modeNames[a];
		}

		/// <summary>
		/// Searches for each mode name as a substring, ignoring case. AllData is tested first, so
		/// text that contains both names yields AllData. Returns null when neither name is found.
		/// </summary>
		public static AddinFactory.RangeMode? ParseMode(string a)
		{
			AddinFactory.RangeMode? result;
			if (a.IndexOf(AddinFactory.modeNames[AddinFactory.RangeMode.AllData], StringComparison.InvariantCultureIgnoreCase) >= 0)
			{
				result = new AddinFactory.RangeMode?(AddinFactory.RangeMode.AllData);
				return result;
			}
			if (a.IndexOf(AddinFactory.modeNames[AddinFactory.RangeMode.Custom], StringComparison.InvariantCultureIgnoreCase) >= 0)
			{
				result = new AddinFactory.RangeMode?(AddinFactory.RangeMode.Custom);
				return result;
			}
			result = default(AddinFactory.RangeMode?);
			return result;
		}

		public bool IsFollowingLatest
		{
			get
			{
				return this.Mode == AddinFactory.RangeMode.AllData || this.Mode == AddinFactory.RangeMode.Live || (this.Mode == AddinFactory.RangeMode.Custom && this.AutoScroll);
			}
		}

		public AddinFactory.RangeMode Mode
		{
			get
			{
				return this.mode;
			}
			set
			{
				// This runs even when value equals the current mode. It keeps the period the user
				// set in Live or Fixed, so that a later switch to either mode restores it.
				if (this.mode == AddinFactory.RangeMode.Fixed || this.mode == AddinFactory.RangeMode.Live)
				{
					this.DefaultFocusPeriod = this.FocusPeriod;
				}
				if (this.mode != value)
				{
					this.mode = value;
					if (value == AddinFactory.RangeMode.Custom)
					{
						this.ApplyCustomRange();
					}
					else if (value == AddinFactory.RangeMode.AllData)
					{
						this.ApplyAllData();
					}
					else if (value == AddinFactory.RangeMode.Live)
					{
						this.FocusEnd = this.LatestSampleTime;
						this.FocusPeriod = this.DefaultFocusPeriod;
					}
					else if (value == AddinFactory.RangeMode.Fixed)
					{
						this.FocusPeriod = this.DefaultFocusPeriod;
					}
					// ModeChanged fires after the new mode has moved the focus, so FocusChanged
					// may already have fired.
					if (this.ModeChanged != null)
					{
						this.ModeChanged();
					}
				}
			}
		}

		/// <summary>
		/// Writes the backing fields directly, so a changed custom range raises FocusChanged once
		/// rather than once per field.
		/// </summary>
		private void ApplyCustomRange()
		{
			if (FileLayout.IncreaseConfig(this.FocusPeriod, this.CustomPeriod) || AspectCollection.IncreaseConfig(this.FocusEnd, this.CustomEnd))
			{
				this.focusPeriod = this.CustomPeriod;
				this.focusEnd = this.CustomEnd;
				if (this.FocusChanged != null)
				{
					this.FocusChanged();
				}
			}
		}

		private void ApplyAllData()
		{
			if (AspectCollection.IncreaseConfig(this.FocusEnd, this.LatestSampleTime) || AspectCollection.IncreaseConfig(this.FocusStart, this.FirstSampleTime))
			{
				this.focusEnd = this.LatestSampleTime;
				// In AllData the focus always ends at the latest sample, and its period is derived
				// from the latest and first sample times.
				this.focusPeriod = RegistryService.IncreaseConfig(this.LatestSampleTime, this.FirstSampleTime);
				if (this.FocusChanged != null)
				{
					this.FocusChanged();
				}
			}
		}

		public DateTime LatestSampleTime
		{
			get
			{
				return this.latestSampleTime;
			}
			set
			{
				if (AspectCollection.IncreaseConfig(this.latestSampleTime, value))
				{
					this.latestSampleTime = value;
					// Order matters: Live follows the new time, AllData recomputes its span, and
					// with AutoScroll on CustomEnd follows too. In Custom mode that also moves
					// FocusEnd.
					if (this.Mode == AddinFactory.RangeMode.Live)
					{
						this.FocusEnd = value;
					}
					else if (this.Mode == AddinFactory.RangeMode.AllData)
					{
						this.ApplyAllData();
					}
					if (this.AutoScroll)
					{
						this.CustomEnd = value;
					}
					if (this.LatestSampleTimeChanged != null)
					{
						this.LatestSampleTimeChanged();
					}
				}
			}
		}

		public DateTime FirstSampleTime
		{
			get
			{
				return this.firstSampleTime;
			}
			// No event is raised and the focus does not change here, so an AllData span picks up a
			// new first time only at the next LatestSampleTime change or mode switch.
			set
			{
				this.firstSampleTime = value;
			}
		}

		public bool AutoScroll
		{
			get
			{
				return this.autoScroll;
			}
			set
			{
				if (this.autoScroll != value)
				{
					this.autoScroll = value;
					// Turning AutoScroll on in Live or Custom snaps FocusEnd to the latest sample.
					// In Custom this leaves CustomEnd unchanged until the next sample time
					// arrives.
					if (this.AutoScroll)
					{
						if (this.Mode == AddinFactory.RangeMode.Live || this.Mode == AddinFactory.RangeMode.Custom)
						{
							this.FocusEnd = this.LatestSampleTime;
						}
					}
					if (this.AutoScrollChanged != null)
					{
						this.AutoScrollChanged();
					}
				}
			}
		}

		public DateTime CustomEnd
		{
			get
			{
				return this.customEnd;
			}
			set
			{
				if (AspectCollection.IncreaseConfig(this.customEnd, value))
				{
					this.customEnd = value;
					// A custom range edited in another mode is stored and applied only when Custom
					// is selected.
					if (this.Mode == AddinFactory.RangeMode.Custom)
					{
						this.FocusEnd = value;
					}
					if (this.CustomRangeChanged != null)
					{
						this.CustomRangeChanged();
					}
				}
			}
		}

		public TimeSpan CustomPeriod
		{
			get
			{
				return this.customPeriod;
			}
			set
			{
				if (FileLayout.IncreaseConfig(this.customPeriod, value))
				{
					this.customPeriod = value;
					if (this.Mode == AddinFactory.RangeMode.Custom)
					{
						this.FocusPeriod = value;
					}
					if (this.CustomRangeChanged != null)
					{
						this.CustomRangeChanged();
					}
				}
			}
		}

		public DateTime CustomStart
		{
			get
			{
				// An unset end of DateTime.MinValue gives MinValue as the start rather than one
				// derived from the period.
				return DomainResolver.IncreaseConfig(this.CustomEnd, DateTime.MinValue) ? DateTime.MinValue : DomainQueue.IncreaseConfig(this.CustomEnd, this.CustomPeriod);
			}
		}

		public DateTime FocusEnd
		{
			get
			{
				return this.focusEnd;
			}
			set
			{
				if (AspectCollection.IncreaseConfig(this.focusEnd, value))
				{
					this.focusEnd = value;
					if (this.FocusChanged != null)
					{
						this.FocusChanged();
					}
				}
			}
		}

		public TimeSpan DefaultFocusPeriod { get; set; }

		public TimeSpan FocusPeriod
		{
			get
			{
				return this.focusPeriod;
			}
			set
			{
				if (FileLayout.IncreaseConfig(this.focusPeriod, value))
				{
					this.focusPeriod = value;
					if (this.FocusChanged != null)
					{
						this.FocusChanged();
					}
				}
			}
		}

		public DateTime FocusStart
		{
			get
			{
				// Same rule as CustomStart: while FocusEnd is DateTime.MinValue, FocusStart is
				// MinValue too.
				return DomainResolver.IncreaseConfig(this.FocusEnd, DateTime.MinValue) ? DateTime.MinValue : DomainQueue.IncreaseConfig(this.FocusEnd, this.FocusPeriod);
			}
		}

		/// <summary>
		/// Clears the backing fields directly, so no events fire. Mode, AutoScroll and all periods
		/// keep their values.
		/// </summary>
		public void ResetTimes()
		{
			this.customEnd = DateTime.MinValue;
			this.focusEnd = DateTime.MinValue;
			this.latestSampleTime = DateTime.MinValue;
			this.firstSampleTime = DateTime.MinValue;
		}
	}
}
