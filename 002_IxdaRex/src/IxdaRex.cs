/*
 * Computes and holds the state behind a time-based latency view and a licenses page.
 * RegistryStream keeps per-bucket latency and loss counters and derives a loss percentage.
 * FileLoader keeps buckets sorted by tick time and, from the current view window and its previous
 * settings, works out which tick range still has to be fetched. QueueSerializer is a mode-driven
 * state machine tying a selection, an original range and an edited range together, raising events
 * whenever a property it changes actually differs. ClientQueue renders a licenses template into a
 * view and registers a script callback that expands and collapses each license's text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AngleSharp.Dom.Html;
using NGraphics;
using Seldevel.Model;

namespace IxdaRex
{
	/// <summary>
	/// Counters for one bucket; ReplaceRegistry, also run by the constructor, returns every counter
	/// to its starting value so an instance can be reused.
	/// </summary>
	public sealed class RegistryStream
	{
		public bool addressHandle;

		public int BucketNumber
		{
			get;
			set;
		}

		public float AverageLatency
		{
			get;
			set;
		}

		public float AverageLatencyConnector
		{
			get;
			set;
		}

		public short LatencyCount
		{
			get;
			set;
		}

		public float Jitter
		{
			get;
			set;
		}

		public float JitterConnector
		{
			get;
			set;
		}

		public bool HasNotParticipating
		{
			get;
			set;
		}

		public short LostPacketCount
		{
			get;
			set;
		}

		public bool HasLostPackets
		{
			get
			{
				return this.LostPacketCount > 0;
			}
		}

		/// <summary>
		/// Needs at least one latency sample and no non-participation flag; lost packets alone do
		/// not make a bucket non-responding.
		/// </summary>
		public bool IsResponding
		{
			get
			{
				return this.LatencyCount > 0 && !this.HasNotParticipating;
			}
		}

		/// <summary>
		/// Percentage of attempts lost, where attempts are latency samples plus losses: 9 samples
		/// and 1 loss give 100 * 1 / 10 = 10.
		/// </summary>
		public float PacketLossRate
		{
			get
			{
				float result;
				// With no samples the formula would give 0/0 when nothing was lost, so this yields
				// 0 then, and 100 when every attempt was lost.
				if (this.LatencyCount == 0)
				{
					if (this.LostPacketCount > 0)
					{
						result = 100f;
					}
					else
					{
						result = 0f;
					}
				}
				else
				{
					// The two short counts are widened to int before adding, so their sum cannot
					// wrap around at the short range.
					result = 100f * ((float)this.LostPacketCount / (float)(this.LatencyCount + (int)this.LostPacketCount));
				}
				return result;
			}
		}

		public RegistryStream()
		{
			this.ReplaceRegistry();
		}

		public void ReplaceRegistry()
		{
			this.addressHandle = false;
			this.Jitter = 0f;
			// The connector values start as NaN while Jitter starts at 0, so any arithmetic on a
			// connector value yields NaN until it is assigned.
			this.JitterConnector = float.NaN;
			this.AverageLatency = ToolboxQueue.idHeader;
			this.AverageLatencyConnector = float.NaN;
			this.HasNotParticipating = false;
			this.LostPacketCount = 0;
			this.LatencyCount = 0;
		}
	}

	/// <summary>
	/// Buckets are keyed by tick time in a SortedList, so the first and last keys give the covered
	/// time span directly.
	/// </summary>
	public sealed class FileLoader
	{
		public static int idHeader;

		public SortedList<long, IDataPointBucket> addressHandle = new SortedList<long, IDataPointBucket>();

		/// <summary>
		/// long.MinValue stands for an empty store; the range calculation below relies on it to
		/// detect that nothing is loaded.
		/// </summary>
		public long BeginningTime
		{
			get
			{
				long result;
				if (this.addressHandle.Count > 0)
				{
					result = this.addressHandle.Keys[0];
				}
				else
				{
					result = long.MinValue;
				}
				return result;
			}
		}

		public long EndTime
		{
			get
			{
				long result;
				if (this.addressHandle.Count > 0)
				{
					result = this.addressHandle.Keys[this.addressHandle.Count - 1];
				}
				else
				{
					result = long.MinValue;
				}
				return result;
			}
		}

		public TimeSpan ViewPeriod
		{
			get;
			set;
		}

		public int PlotPointCount
		{
			get;
			set;
		}

		public bool JitterEnabled
		{
			get;
			set;
		}

		public FileLoader()
		{
		}

		public void ReplaceRegistry()
		{
			// Locks the list instance itself, so other code that locks addressHandle is serialized
			// with this Clear.
			lock (this.addressHandle)
			{
				this.addressHandle.Clear();
			}
		}

		/// <summary>
		/// Returns the tick range to load next, or the shared OutlineSite.ReplaceRegistry value
		/// when nothing is needed. It only reads ViewPeriod, PlotPointCount and JitterEnabled and
		/// never stores the new arguments in them.
		/// </summary>
		public OutlineSite ReplaceRegistry(TimeSpan viewPeriod, int plotPointCount, bool jitterEnabled, DateTime viewStart, DateTime viewEnd, DateTime availableStart, DateTime availableEnd, long resolution)
		{
			long ticks = MenuItemHelper.ReplaceRegistry(viewStart, resolution).Ticks;
			long ticks2 = MenuItemHelper.ReplaceRegistry(viewEnd, resolution).Ticks;
			// Padding is a third of the view width, rounded down to a whole number of resolution
			// steps: a 100-minute view at 1-minute resolution gives 33 minutes 20 seconds, cut to
			// 33 minutes.
			long num = (viewEnd - viewStart).Ticks / 3L;
			num -= num % resolution;
			OutlineSite result = new OutlineSite();
			// An empty store, changed view settings, or a view overrunning both loaded ends while
			// more data exists on both sides all request the full padded window.
			if (this.BeginningTime == long.MinValue)
			{
				result.Start = ticks - num;
				result.End = ticks2 + num;
			}
			else
			{
				if (viewPeriod != this.ViewPeriod || (plotPointCount != this.PlotPointCount || jitterEnabled != this.JitterEnabled))
				{
					result.Start = ticks - num;
					result.End = ticks2 + num;
				}
				else
				{
					if (viewStart.Ticks < this.BeginningTime && this.BeginningTime > availableStart.Ticks && viewEnd.Ticks > this.EndTime && this.EndTime < availableEnd.Ticks)
					{
						result.Start = ticks - num;
						result.End = ticks2 + num;
					}
					else
					{
						// The view start within one resolution step of the first bucket counts as
						// reaching it; only the gap up to the existing first key is requested.
						if (viewStart.Ticks - resolution < this.BeginningTime && this.BeginningTime > availableStart.Ticks)
						{
							result.Start = ticks - num;
							result.End = this.BeginningTime;
						}
						else
						{
							if (viewEnd.Ticks > this.EndTime && this.EndTime < availableEnd.Ticks)
							{
								// Starts one step after the last key so the bucket already held is
								// not requested again.
								result.Start = this.EndTime + resolution;
								result.End = ticks2 + num;
							}
							else
							{
								return OutlineSite.ReplaceRegistry;
							}
						}
					}
				}
			}
			OutlineSite result2;
			// A zero-width range is treated like having nothing to fetch.
			if (result.End == result.Start)
			{
				result2 = OutlineSite.ReplaceRegistry;
			}
			else
			{
				result2 = result;
			}
			return result2;
		}
	}

	public sealed class QueueSerializer
	{
		public enum StreamEditor
		{
			Live,
			Selection,
			Pinned,
			Manual
		}

		/// <summary>
		/// Live follows the original range, Selection copies the selection, Pinned ends at the
		/// selection end, and Manual keeps user edits; FollowsSelection below reports which modes
		/// track the selection.
		/// </summary>
		private QueueSerializer.StreamEditor mode;

		private DateTime selectionEnd;

		private DateTime selectionStart;

		private bool trackSelection;

		private DateTime originalEnd;

		private TimeSpan originalPeriod;

		private DateTime editedEnd;

		private TimeSpan editedPeriod;

		/// <summary>
		/// Only Selection and Live have keys, so the mode-to-key lookup throws KeyNotFoundException
		/// for Pinned or Manual.
		/// </summary>
		private static Dictionary<QueueSerializer.StreamEditor, string> modeKeys = new Dictionary<QueueSerializer.StreamEditor, string>
		{
			{
				QueueSerializer.StreamEditor.Selection,
				"OpenToolStripMenuItem"
			},
			{
				QueueSerializer.StreamEditor.Live,
				"openStackMenuItem"
			}
		};

		public event Action ModeChanged;

		public event Action JoinNode;

		public event Action TrackSelectionChanged;

		public event Action OrderXmlFile;

		public event Action BuildDomain;

		public static string ReplaceRegistry(QueueSerializer.StreamEditor mode)
		{
			return QueueSerializer.modeKeys[mode];
		}

		/// <summary>
		/// Case-insensitive substring match, with Selection tested before Live; returns null if
		/// neither key occurs. The text must not be null.
		/// </summary>
		public static QueueSerializer.StreamEditor? ReplaceRegistry(string text)
		{
			QueueSerializer.StreamEditor? result;
			if (text.IndexOf(QueueSerializer.modeKeys[QueueSerializer.StreamEditor.Selection], StringComparison.OrdinalIgnoreCase) >= 0)
			{
				result = new QueueSerializer.StreamEditor?(QueueSerializer.StreamEditor.Selection);
			}
			else
			{
				if (text.IndexOf(QueueSerializer.modeKeys[QueueSerializer.StreamEditor.Live], StringComparison.OrdinalIgnoreCase) >= 0)
				{
					result = new QueueSerializer.StreamEditor?(QueueSerializer.StreamEditor.Live);
				}
				else
				{
					result = null;
				}
			}
			return result;
		}

		public bool FollowsSelection
		{
			get
			{
				return this.Mode == QueueSerializer.StreamEditor.Selection || this.Mode == QueueSerializer.StreamEditor.Pinned || (this.Mode == QueueSerializer.StreamEditor.Live && this.TrackSelection);
			}
		}

		public QueueSerializer.StreamEditor Mode
		{
			get
			{
				return this.mode;
			}
			set
			{
				// Leaving Manual or Pinned stores the current edited period as the default before
				// anything else, even when the new value equals the old mode.
				if (this.mode == QueueSerializer.StreamEditor.Manual || this.mode == QueueSerializer.StreamEditor.Pinned)
				{
					this.DefaultFocusPeriod = this.EditedPeriod;
				}
				// Assigning the current mode again does nothing more and raises no ModeChanged.
				if (this.mode != value)
				{
					this.mode = value;
					if (value == QueueSerializer.StreamEditor.Live)
					{
						this.ApplyOriginalRange();
					}
					else
					{
						if (value == QueueSerializer.StreamEditor.Selection)
						{
							this.ApplySelectionRange();
						}
						else
						{
							if (value == QueueSerializer.StreamEditor.Pinned)
							{
								// Pinned moves the edited end to the selection end, then restores
								// the saved default period.
								this.EditedEnd = this.SelectionEnd;
								if (value != QueueSerializer.StreamEditor.Manual)
								{
									this.EditedPeriod = this.DefaultFocusPeriod;
								}
							}
							else
							{
								if (value == QueueSerializer.StreamEditor.Manual && value != QueueSerializer.StreamEditor.Pinned)
								{
									this.EditedPeriod = this.DefaultFocusPeriod;
								}
							}
						}
					}
					if (this.ModeChanged != null)
					{
						this.ModeChanged();
					}
				}
			}
		}

		/// <summary>
		/// Writes the backing fields directly so BuildDomain fires once for the pair instead of
		/// once per setter.
		/// </summary>
		private void ApplyOriginalRange()
		{
			if (this.EditedPeriod != this.OriginalPeriod || this.EditedEnd != this.OriginalEnd)
			{
				this.editedPeriod = this.OriginalPeriod;
				this.editedEnd = this.OriginalEnd;
				if (this.BuildDomain != null)
				{
					this.BuildDomain();
				}
			}
		}

		private void ApplySelectionRange()
		{
			// Compares the edited start (end minus period) with the selection start. A 10:00–10:30
			// selection gives EditedEnd 10:30 and EditedPeriod 30 minutes.
			if (this.EditedEnd != this.SelectionEnd || this.RebuildDatabase != this.SelectionStart)
			{
				this.editedEnd = this.SelectionEnd;
				this.editedPeriod = this.SelectionEnd - this.SelectionStart;
				if (this.BuildDomain != null)
				{
					this.BuildDomain();
				}
			}
		}

		public DateTime SelectionEnd
		{
			get
			{
				return this.selectionEnd;
			}
			// Pinned mode moves the edited end, Selection mode reapplies the whole selection, and
			// with tracking on the value also flows into OriginalEnd, which in Live mode moves the
			// edited end again; JoinNode is raised last.
			set
			{
				if (this.selectionEnd != value)
				{
					this.selectionEnd = value;
					if (this.Mode == QueueSerializer.StreamEditor.Pinned)
					{
						this.EditedEnd = value;
					}
					else
					{
						if (this.Mode == QueueSerializer.StreamEditor.Selection)
						{
							this.ApplySelectionRange();
						}
					}
					if (this.TrackSelection)
					{
						this.OriginalEnd = value;
					}
					if (this.JoinNode != null)
					{
						this.JoinNode();
					}
				}
			}
		}

		public DateTime SelectionStart
		{
			get
			{
				return this.selectionStart;
			}
			// Raises nothing and reapplies nothing, so SelectionStart should be set before
			// SelectionEnd for Selection mode to pick up both.
			set
			{
				this.selectionStart = value;
			}
		}

		public bool TrackSelection
		{
			get
			{
				return this.trackSelection;
			}
			set
			{
				if (this.trackSelection != value)
				{
					this.trackSelection = value;
					// Turning tracking on in Pinned or Live mode snaps the edited end to the
					// selection end at once; turning it off leaves the edited range as it is.
					if (this.TrackSelection && (this.Mode == QueueSerializer.StreamEditor.Pinned || this.Mode == QueueSerializer.StreamEditor.Live))
					{
						this.EditedEnd = this.SelectionEnd;
					}
					if (this.TrackSelectionChanged != null)
					{
						this.TrackSelectionChanged();
					}
				}
			}
		}

		public DateTime OriginalEnd
		{
			get
			{
				return this.originalEnd;
			}
			set
			{
				if (this.originalEnd != value)
				{
					this.originalEnd = value;
					if (this.Mode == QueueSerializer.StreamEditor.Live)
					{
						this.EditedEnd = value;
					}
					if (this.OrderXmlFile != null)
					{
						this.OrderXmlFile();
					}
				}
			}
		}

		public TimeSpan OriginalPeriod
		{
			get
			{
				return this.originalPeriod;
			}
			set
			{
				if (this.originalPeriod != value)
				{
					this.originalPeriod = value;
					if (this.Mode == QueueSerializer.StreamEditor.Live)
					{
						this.EditedPeriod = value;
					}
					if (this.OrderXmlFile != null)
					{
						this.OrderXmlFile();
					}
				}
			}
		}

		/// <summary>
		/// DateTime.MinValue marks an unset end, and the start is then reported as unset rather
		/// than computed.
		/// </summary>
		public DateTime OriginalStart
		{
			get
			{
				DateTime result;
				if (this.OriginalEnd == DateTime.MinValue)
				{
					result = DateTime.MinValue;
				}
				else
				{
					result = this.OriginalEnd - this.OriginalPeriod;
				}
				return result;
			}
		}

		public DateTime EditedEnd
		{
			get
			{
				return this.editedEnd;
			}
			set
			{
				if (this.editedEnd != value)
				{
					this.editedEnd = value;
					if (this.BuildDomain != null)
					{
						this.BuildDomain();
					}
				}
			}
		}

		public TimeSpan DefaultFocusPeriod
		{
			get;
			set;
		}

		public TimeSpan EditedPeriod
		{
			get
			{
				return this.editedPeriod;
			}
			set
			{
				if (this.editedPeriod != value)
				{
					this.editedPeriod = value;
					if (this.BuildDomain != null)
					{
						this.BuildDomain();
					}
				}
			}
		}

		/// <summary>
		/// Edited start, derived as EditedEnd minus EditedPeriod, with the same MinValue convention
		/// as OriginalStart.
		/// </summary>
		public DateTime RebuildDatabase
		{
			get
			{
				DateTime result;
				if (this.EditedEnd == DateTime.MinValue)
				{
					result = DateTime.MinValue;
				}
				else
				{
					result = this.EditedEnd - this.EditedPeriod;
				}
				return result;
			}
		}

		/// <summary>
		/// Builds the two-line Original/Edited label in local time; returns an empty string while
		/// either edited bound is MinValue or MaxValue.
		/// </summary>
		public string ReplaceRegistry(DateTime earliestTime)
		{
			string result;
			if (this.RebuildDatabase != DateTime.MinValue && this.RebuildDatabase != DateTime.MaxValue && this.EditedEnd != DateTime.MinValue && this.EditedEnd != DateTime.MaxValue)
			{
				DateTime dateTime;
				// When earliestTime is set and BitmapTree.ReplaceRegistry accepts it against the
				// edited start, earliestTime is shown as the start instead.
				if (earliestTime != DateTime.MinValue && BitmapTree.ReplaceRegistry(this.RebuildDatabase, earliestTime))
				{
					dateTime = earliestTime.ToLocalTime();
				}
				else
				{
					dateTime = this.RebuildDatabase.ToLocalTime();
				}
				DateTime dateTime2 = this.EditedEnd.ToLocalTime();
				bool shortRange = Vector.ReplaceRegistry(dateTime2 - dateTime, TimeSpan.FromHours(1.0));
				result = string.Format("Original: {0}\r\nEdited: {1}", ActionProvider.ReplaceRegistry(dateTime, XmlFile.ReplaceRegistry(DateTime.Now - dateTime, TimeSpan.FromDays(1.0)), shortRange), ActionProvider.ReplaceRegistry(dateTime2, XmlFile.ReplaceRegistry(DateTime.Now - dateTime2, TimeSpan.FromDays(1.0)), shortRange));
			}
			else
			{
				result = string.Empty;
			}
			return result;
		}

		/// <summary>
		/// Clears the stored times through their fields, so no events fire; mode, periods and
		/// tracking are left unchanged.
		/// </summary>
		public void ExitOptions()
		{
			this.originalEnd = default(DateTime);
			this.editedEnd = default(DateTime);
			this.selectionEnd = default(DateTime);
			this.selectionStart = default(DateTime);
		}
	}

	public static class ConfigStack
	{
		/// <summary>
		/// Builds an NGraphics Color from four members of the ReferenceStack, widening the last one
		/// to double.
		/// </summary>
		public static Color ReplaceRegistry(this ReferenceStack color)
		{
			return new Color(color.ReplaceRegistry, color.JoinNode, color.ExitOptions, (double)color.OrderXmlFile);
		}
	}

	public sealed partial class ClientQueue
	{
		public delegate MethodSet TemplateDesigner(string masterCss);

		/// <summary>
		/// Resolves every path to null; an instance is handed to the template renderer below.
		/// </summary>
		private sealed class ComponentFactory : DialogProvider
		{
			public override byte[] ReplaceRegistry(string path)
			{
				return null;
			}
		}

		public static int addressHandle;

		public static int idHeader;

		public static readonly ReferenceStack cec = ReferenceStack.ReplaceRegistry("#3c763d", 1f);

		/// <summary>
		/// Both Lazy values load once on first access; every ClientQueue instance's cef then refers
		/// to that one shared array.
		/// </summary>
		private static Lazy<GroupType[]> licenses = new Lazy<GroupType[]>(new Func<GroupType[]>(ClientQueue.ReplaceRegistry));

		private static Lazy<string> masterCss = new Lazy<string>(new Func<string>(ClientQueue.LoadMasterCss));

		/// <summary>
		/// The field initializer forces the license list to load when the first instance is
		/// constructed.
		/// </summary>
		public GroupType[] cef = ClientQueue.licenses.Value;

		/// <summary>
		/// The view is created with the cached CSS, the template is rendered with the license list
		/// under the key "Licenses", a script engine is attached, the toggle callback is
		/// registered, and the rendered HTML is handed to the view last.
		/// </summary>
		public void ReplaceRegistry(ClientQueue.TemplateDesigner createView)
		{
			MethodSet view = createView(ClientQueue.masterCss.Value);
			string text = "html/licenses.xhtml.mustache";
			string @string = ScreenResources.Resources.GetString(text, true);
			Dictionary<string, object> values = new Dictionary<string, object>
			{
				{
					"Licenses",
					this.cef
				}
			};
			ProjectSite projectSite = new ProjectSite(false);
			string text2 = projectSite.ReplaceRegistry(text, @string, values, new ClientQueue.ComponentFactory());
			view.JSEngine = new ComponentLoader(null, new Type[]
			{
				Type.GetTypeFromHandle(AspectLoader.ReplaceRegistry()),
				Type.GetTypeFromHandle(DockingPaneConverter.ReplaceRegistry()),
				Type.GetTypeFromHandle(DatabaseDictionary.ReplaceRegistry()),
				Type.GetTypeFromHandle(PcitureLoader.ReplaceRegistry())
			}, false);
			view.JSEngine.ReplaceRegistry("addLicenseContent", new Action<string, IHtmlElement, IHtmlElement>((string licenseId, IHtmlElement toggle, IHtmlElement content) =>
			{
				// A toggle carrying the collapsed class is expanded by filling its content with
				// the matching license text; First throws InvalidOperationException if no license
				// has that ID.
				if (toggle.ClassList.Contains("account-COL-collapsed"))
				{
					toggle.ClassList.Remove("account-COL-collapsed");
					content.TextContent = this.cef.First((GroupType license) => license.ID == licenseId).LicenseContent;
				}
				else
				{
					toggle.ClassList.Add("account-COL-collapsed");
					content.TextContent = string.Empty;
				}
				// Runs on both branches, after the content has changed.
				view.OrderXmlFile();
			}));
			view.JoinNode(text2);
		}

		private static string GetProductName(GroupType license)
		{
			return license.ProductName;
		}

		private static string LoadMasterCss()
		{
			return ScreenResources.Resources.GetString(ContextTree.ReplaceRegistry(5128), true);
		}
	}
}
