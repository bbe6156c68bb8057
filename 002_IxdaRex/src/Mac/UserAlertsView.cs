/*
 * Hosts pages from a screen service inside a macOS scroll view and renders them through a scripted
 * page object whose JavaScript engine is given this view's state and callbacks. GetPage sends the
 * working state, settings and request parameters to the service, takes back new state, optional
 * serialized traits and HTML, registers the host values again, runs any trait scripts, and then
 * rebuilds the control from the HTML. GetModalPage loads a page into a child instance of this view
 * and slides it up from the bottom over a cover view. The child keeps a link to its parent, so its
 * Close, GetPage and modal requests hand state back and run through the parent. DoAction calls the
 * service and merges any returned state without rendering again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AppKit;
using CoreGraphics;
using Foundation;
using Seldevel.Alerts;
using Seldevel.Alerts.Actions;
using System.Dynamic;
using MetaUI;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ScreenService;
using System.Threading.Tasks;

namespace IxdaRex.Mac
{
	public class UserAlertsView : NSView, PaneList
	{
		/// <summary>
		/// Child view shown over this one while a popup is open; null otherwise.
		/// </summary>
		private UserAlertsView _popupView;
		/// <summary>
		/// Cover view that spans the whole bounds beneath the popup; SetOverlay creates and removes
		/// it together with _popupView.
		/// </summary>
		private PaneEditor _coverShadow;
		/// <summary>
		/// Set only on a popup child; non-null makes IsInModal true and sends navigation to the
		/// parent.
		/// </summary>
		private UserAlertsView _popupParent;
		private NSScrollView _scrollView;
		private Method _scriptedPage;
		private readonly IScreenService _screenService;
		/// <summary>
		/// Loaded once for the type and passed to each instance's scripted page.
		/// </summary>
		static readonly string _masterCss = ScreenResources.Resources.GetString("IxdaRex.Mac.UI.master.css", true);

		public ExpandoObject WorkingStateData { get; set; } = new ExpandoObject();
		public IEnumerable<AlertTarget> AlertTargets { get; set; }
		public MetaSettings EditableSettings { get; set; }
		/// <summary>
		/// ExpandoObject implements IDictionary&lt;string, object&gt;, so keys written here land on
		/// the same WorkingStateData object.
		/// </summary>
		public IDictionary<string, object> WorkStateDataDict => WorkingStateData;
		public TraitTree TraitTree { get; set; }
		public string CurrentPageName{ get; set; }
		public ExpandoObject CurrentParams { get; set; } 

		/// <summary>
		/// Does not create the scroll view, service or scripted page.
		/// </summary>
		public UserAlertsView(IntPtr intPtr) : base(intPtr)
		{
		}

		public UserAlertsView()
		{
			AutoresizesSubviews = true;
			// Fills the current bounds and grows with the view on resize.
			_scrollView = new NSScrollView(Bounds){AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable};
			AddSubview(_scrollView);

			_screenService = ComponentEditor.ScreenService;
			// Created after the scroll view exists, because the scroll view is passed to it.
			_scriptedPage = new Method(_scrollView, this, _masterCss);
		}

		/// <summary>
		/// Flipped, so y grows downward; popup frames use y = Bounds.Height - height to sit at the
		/// bottom edge.
		/// </summary>
		public override bool IsFlipped
		{
			get
			{
				var flipped = false;

				try
				{
					flipped = true;
				}
				catch (Exception ex)
				{
					ProcessSite.Instance.IncreaseConfig(ex);
				}

				return flipped;
			}
		}

		public override NSView NextKeyView
		{
			get
			{
				NSView nextKeyView = null;

				try
				{
					// While a popup is open, tabbing that would reach this view's own scroll view
					// moves into the popup's scroll view instead.
					if (_popupView != null && base.NextKeyView == this._scrollView)
					{
						nextKeyView = _popupView._scrollView;
					}
					else
					{
						nextKeyView = base.NextKeyView;
					}
				}
				catch (Exception ex)
				{
					ProcessSite.Instance.IncreaseConfig(ex);
				}

				return nextKeyView;
			}

			set
			{
				try
				{
					base.NextKeyView = value;
				}
				catch (Exception ex)
				{
					ProcessSite.Instance.IncreaseConfig(ex);
				}
			}
		}

		#region Render
		
		public byte[] GetResourceBytes(string resource)
		{
			return _screenService.GetBinaryResource(resource);
		}
		
		public string GetResourceString(string resource)
		{
			return _screenService.GetStringResource(resource);
		}

		public System.IO.Stream GetResourceStream(string resource)
		{
			// Wraps the whole resource byte array in a new in-memory stream.
			return new System.IO.MemoryStream(_screenService.GetBinaryResource(resource));
		}

		/// <summary>
		/// Sets WorkingStateData, EditableSettings and TraitTree only when the response carries
		/// them, and updates the matching engine values so scripts see the change. Nothing is
		/// rendered again.
		/// </summary>
		public ExpandoObject DoAction(string actionPage, ExpandoObject requestParams)
		{
			var st = new LineList();
			st.Page = actionPage;
			st.WorkingStateData = WorkingStateData;
			st.EditableSettings = EditableSettings;
			st.RequestParams = requestParams;

			var response = _screenService.DoAction(st);

			if (response == null)
			{
				throw new Exception("Failed to find act page '" + actionPage);
			}

			if (response.WorkingStateData != null)
			{
				WorkingStateData = response.WorkingStateData;
				_scriptedPage.JSEngine.SetValue("WorkingStateData", WorkingStateData);
			}

			if (response.EditableSettings != null)
			{
				EditableSettings = response.EditableSettings;
				_scriptedPage.JSEngine.SetValue("EditableSettings", EditableSettings);
			}

			if (!String.IsNullOrEmpty(response.SerializedTraits))
			{
				TraitTree = JsonConvert.DeserializeObject<TraitTree>(response.SerializedTraits);
				_scriptedPage.JSEngine.SetValue("Traits", TraitTree);
			}

			// Strips byte-order-mark and zero-width-space characters from both ends before
			// parsing; the converter turns nested JSON objects into ExpandoObjects.
			return JsonConvert.DeserializeObject<ExpandoObject>(response.HTML.Trim('\uFEFF', '\u200B'), new ExpandoObjectConverter());
		}

		public void Cancel()
		{
			this.Close();
		}

		/// <summary>
		/// On a top-level view this does nothing; on a popup it asks the parent to drop the overlay
		/// and can reload the parent's current page.
		/// </summary>
		public void Close(bool refreshParent = false)
		{
			if (_popupParent != null)
			{
				_popupParent.SetOverlay(null);

				if (refreshParent)
				{
					_popupParent.RefreshPage();
				}
			}
		}

		private bool IsInModal()
		{
			return !(_popupParent == null);
		}

		public void GetModalPage(string page, ExpandoObject requestParams)
		{
			if (_popupParent == null)
			{
				// The child gets the same target, settings and state references as this view.
				var popupView = new UserAlertsView
				{
					AlertTargets = AlertTargets,
					EditableSettings = EditableSettings,
					WorkingStateData = WorkingStateData
				};

				popupView.Frame = Bounds;

				// The page loads before _popupParent is set, so the child's GetPage renders in
				// place rather than forwarding.
				popupView.GetPage(page, requestParams);

				popupView._popupParent = this;
				popupView._scrollView.WantsLayer = true;
				popupView._scrollView.Layer.BackgroundColor = NSColor.White.CGColor;

				// Example: bounds height 600 and document height 250 give frame y 350 with height
				// 250; a document of 800 takes the full bounds.
				var height = popupView._scriptedPage.LiteHtmlContainer.Document.Height();

				if (height < Bounds.Height)
				{
					popupView.Frame = new CGRect(0, Bounds.Height - height, Bounds.Width, height);
				} else
				{
					popupView.Frame = Bounds;
				}

				var finalPopupFrame = popupView.Frame;

				// Starts just below the visible area, then animates up to the final frame over
				// 0.35 seconds.
				popupView.Frame = new CGRect(0, Bounds.Height, finalPopupFrame.Width, finalPopupFrame.Height);

				NSAnimationContext.RunAnimation(c => {
					c.Duration = 0.35;
					((NSView)popupView.Animator).Frame = finalPopupFrame;
				}, null);

				SetOverlay(popupView);
			}
			else
			{
				// A popup does not nest: it copies its state to the parent, closes, and has the
				// parent open the new modal.
				_popupParent.WorkingStateData = WorkingStateData;
				_popupParent.EditableSettings = EditableSettings;
				_popupParent.TraitTree = TraitTree;

				Close();
				
				_popupParent.GetModalPage(page, requestParams);
			}
		}

		public void GetPage(string page, ExpandoObject requestParams)
		{
			// Inside a popup, the parent loads the page with this popup's state, and then the
			// popup closes.
			if (_popupParent != null)
			{
				_popupParent.WorkingStateData = WorkingStateData;
				_popupParent.EditableSettings = EditableSettings;
				_popupParent.GetPage(page, requestParams);

				Close();

				return;
			}

			SetOverlay(null);

			CurrentPageName = page;
			CurrentParams = requestParams;

			// These keys are written before the request; AlertTarget is null when the list is
			// empty, and a null AlertTargets makes ToList throw.
			WorkStateDataDict["AlertTargets"] = AlertTargets.ToList();
			WorkStateDataDict["AlertTarget"] = AlertTargets.FirstOrDefault();

			var st = new LineList();
			st.Page = page;
			st.WorkingStateData = WorkingStateData;
			st.EditableSettings = EditableSettings;
			st.RequestParams = requestParams;

			var response = _screenService.GetPage(st);

			if (response == null)
			{
				throw new Exception("Failed to find act page '" + page);
			}

			// Unlike DoAction, both values are replaced even when the response leaves them null.
			WorkingStateData = response.WorkingStateData;
			EditableSettings = response.EditableSettings;

			if (!String.IsNullOrEmpty(response.SerializedTraits))
			{
				TraitTree = JsonConvert.DeserializeObject<TraitTree>(response.SerializedTraits);
			}
			else
			{
				TraitTree = null;
			}

			_scriptedPage.IncreaseConfig();
			
			// Host values are registered again on every load; page scripts navigate, run actions,
			// open dialogs and close popups through these names.
			_scriptedPage.JSEngine.SetValue("EditableSettings", EditableSettings);
			_scriptedPage.JSEngine.SetValue("WorkingStateData", WorkingStateData);
			_scriptedPage.JSEngine.SetValue("Traits", TraitTree);
			_scriptedPage.JSEngine.SetValue("GetPage", new Action<string, ExpandoObject>(GetPage));
			_scriptedPage.JSEngine.SetValue("GetModalPage", new Action<string, ExpandoObject>(GetModalPage));
			_scriptedPage.JSEngine.SetValue("DoAction", new Func<string, ExpandoObject, ExpandoObject>(DoAction));
			_scriptedPage.JSEngine.SetValue("Control", this);
			_scriptedPage.JSEngine.SetValue("Close", new Action<bool>(Close));
			_scriptedPage.JSEngine.SetValue("ShowMessageBox", new Action<string>(ShowMessageBox));
			_scriptedPage.JSEngine.SetValue("TemplateEditor", new Func<string, string, string, string, object>(TemplateEditor));
			_scriptedPage.JSEngine.SetValue("IsInModal", new Func<bool>(IsInModal));
			_scriptedPage.JSEngine.SetValue("RefreshPage", new Action(RefreshPage));
			_scriptedPage.JSEngine.SetValue("BrowseFile", new Func<string, string, string>(BrowseFile));
			_scriptedPage.JSEngine.SetValue("OpenAudioFile", new Func<string>(OpenAudioFile));
			_scriptedPage.JSEngine.SetValue("OpenFileBrowserToFile", new Func<string, bool>(OpenFileBrowserToFile));

			if (TraitTree != null)
			{
				// Enable Javascript for controls to use.
				foreach (var script in TraitTree.Javascripts)
				{
					// Trait scripts run after the host values are set, so they can call them, and
					// before the HTML is rebuilt.
					this._scriptedPage.JSEngine.EngineName = "Trait " + TraitTree.Name + " script";
					this._scriptedPage.JSEngine.Execute(script);
				}
			}
			
			_scriptedPage.RebuildControl(response.HTML);
			_scriptedPage.CopyResource();
		}
		
		/// <summary>
		/// Null removes any popup and its cover. A view replaces any current popup: the new cover
		/// is added first so the popup sits above it, and then the cover takes first responder.
		/// </summary>
		void SetOverlay(UserAlertsView view)
		{
			if (view == null)
			{
				if (_popupView != null)
				{
					_coverShadow.RemoveFromSuperview();
					_coverShadow = null;
					_popupView.RemoveFromSuperview();
					_popupView = null;
				}
			}
			else
			{
				if (_popupView != null)
				{
					_popupView.RemoveFromSuperview();
					_coverShadow.RemoveFromSuperview();
				}

				this._popupView = view;
				this._coverShadow = new PaneEditor();

				_coverShadow.Frame = Bounds;

				AddSubview(_coverShadow);
				AddSubview(_popupView);

				_coverShadow.BecomeFirstResponder();
			}
		}
		
		/// <summary>
		/// Keeps an open popup as wide as this view and places it with the same height rule as
		/// GetModalPage, without animation.
		/// </summary>
		public override void ResizeSubviewsWithOldSize(CoreGraphics.CGSize oldSize)
		{
			try
			{
				base.ResizeSubviewsWithOldSize(oldSize);

				if (_popupView != null)
				{
					var popupWidth = this.Bounds.Width;

					if (_popupView.Frame.Width != popupWidth)
					{
						_popupView.SetFrameSize(new CGSize(popupWidth, _popupView.Frame.Height));
					}

					var height = _popupView._scriptedPage.LiteHtmlContainer.Document.Height();

					if (height < Bounds.Height)
					{
						_popupView.Frame = new CGRect(0, Bounds.Height - height, popupWidth, height);
					}
					else
					{
						_popupView.Frame = Bounds;
					}
				}
			}
			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		/// <summary>
		/// Reveals the file in Finder; the empty root path argument makes it select the file in a
		/// new Finder window.
		/// </summary>
		public bool OpenFileBrowserToFile(String filePath)
		{
			return NSWorkspace.SharedWorkspace.SelectFile(filePath, String.Empty);
		}

		/// <summary>
		/// Blocks until the asynchronous dialog finishes; a cancelled dialog returns an empty
		/// string.
		/// </summary>
		public String BrowseFile(string ext, string fileName)
		{
			var file = String.Empty;

			try
			{
				file = ChooseSaveFile(ext, fileName).GetAwaiter().GetResult();
			}
			catch (OperationCanceledException)
			{
			}

			return file;
		}
		
		public String OpenAudioFile()
		{
			var file = String.Empty;

			try
			{
				file = ChooseAudioFile().GetAwaiter().GetResult();
			}
			catch (OperationCanceledException)
			{
			}

			return file;
		}

		async Task<string> ChooseAudioFile()
		{
			var exts = new[] {"*.aif", "*.mp3", "*.aac", "*.m4a" };

			var file = await new StreamConverter(exts, "Select audio file", false, true, NetworkInvoker.ResourceRootPath).dtd();

			// A file under the resource root comes back as its bare name, and any other file as
			// its full path; for example, root "/R" and choice "/r/a.mp3" give "a.mp3", since the
			// match ignores case.
			return file.StartsWith(NetworkInvoker.ResourceRootPath, StringComparison.InvariantCultureIgnoreCase) ? System.IO.Path.GetFileName(file) : file;
		}

		async Task<string> ChooseSaveFile(String ext, string fileName)
		{
			var exts = new[] {ext};

			var task = await new ClientSite(exts, "Save file", fileName).IncreaseConfig();

			return task;
		}

		public void ShowMessageBox(string message)
		{
			NSAlert alert = new NSAlert()
			{
				MessageText = "Test",
                InformativeText = message
            };

			alert.RunModal();
		}

		/// <summary>
		/// Loads again with the page name and parameters from the last top-level GetPage.
		/// </summary>
		public void RefreshPage()
		{
			GetPage(this.CurrentPageName, CurrentParams);
		}

		/// <summary>
		/// Saves the settings of the action at actionIndex into a SendEmail object, then asks the
		/// "PreviewTemplate" action for variables in "GetVariables" mode; a missing or non-object
		/// Result becomes an empty set.
		/// </summary>
		object TemplateEditor(string htmlBodyTemplate, string textBodyTemplate, string subjectTemplate, string actionIndex)
		{
			var action = new SendEmail();
			var setting = EditableSettings[$"Actions[{actionIndex}]"];

			setting.Save(action);

			dynamic macro = new ExpandoObject();

			macro.Mode = "GetVariables";
			macro.ActionIndex = actionIndex;

			var r = (IDictionary<string, object>)DoAction("PreviewTemplate", macro);

			var variables = r["Result"] as ExpandoObject ?? new ExpandoObject();

			var formattedVariables = variables.ToDictionary(x => x.Key, x => x.Value.ToString());

			return null;
		}
		#endregion
	}
}
