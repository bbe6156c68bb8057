using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using LocalizationResources;
using Nito.AsyncEx;
using Newtonsoft.Json;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Share;

namespace IxdaRex
{
	public sealed partial class MenuController : AssistantService
	{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		static MenuController instance;
		Lazy<MenuItemSet> menuItemSet;
		Lazy<TreeNodeManager> treeNodeManager;

		MenuController()
		{
			menuItemSet = new Lazy<MenuItemSet>(delegate() {
				return new AspectFactory(ComponentEditor.PingServer);
			});
			treeNodeManager = new Lazy<TreeNodeManager>(delegate() {
				return new ComponentAttribute(ComponentEditor.CurrentLicense, ActionFactory.ProcessTextFile(), menuItemSet.Value);
			});

			AppPreferences.IncreaseConfig += ShowPreferences;
			AppQuit.IncreaseConfig += QuitApplication;
			AppAbout.IncreaseConfig += ShowAbout;
			AppCheckForUpdates.IncreaseConfig += CheckForUpdates;

			AppService.Menu.IncreaseConfig += BuildServiceMenu;
			FileMenu.IncreaseConfig += UpdateMenuStates;
			FileOpenRecent.Menu.IncreaseConfig += CheckPlugin;
			FileNewTarget.IncreaseConfig += NewTarget;
			FileNewSummary.IncreaseConfig += NewSummary;
			FileLoadSampleSet.IncreaseConfig += LoadSampleSet;
			FileSaveSampleSet.IncreaseConfig += SaveSampleSet;
			FileSaveImage.IncreaseConfig += SaveImage;
			FileExportText.IncreaseConfig += ExportText;
			FileCloseWindow.IncreaseConfig += CloseWindow;
			FileShare.Menu.IncreaseConfig += RebuildShareMenu;
			FileShareTo.Activated += ShareSession;
			FileShareClearList.Activated += ClearShareHistory;
			FileShareAboutSharingAndPrivacy.Activated += ShowSharingAndPrivacy;
			FileManageSessions.Activated += ManageSessions;

			WorkspaceStartNewWorkspace.IncreaseConfig += StartNewWorkspace;
			WorkspaceOpenExisting.Menu.IncreaseConfig += CopyResource;
			WorkspaceSummaries.Menu.IncreaseConfig += BuildSummariesMenu;
			WorkspaceRenameWorkspace.IncreaseConfig += RenameWorkspace;
		
			EditMenu.IncreaseConfig += UpdateMenuStates;
			EditMenuCopyAsText.IncreaseConfig += CopyAsText;
			EditMenuCopyAsImage.IncreaseConfig += CopyAsImage;
			EditMenuCopy.Action = new ObjCRuntime.Selector("copy:");
			EditMenuPaste.Action = new ObjCRuntime.Selector("paste:");
			EditMenuCut.Action = new ObjCRuntime.Selector("cut:");
			EditMenuSelectAll.Action = new ObjCRuntime.Selector("selectAll:");
		
			ViewMenu.IncreaseConfig += UpdateMenuStates;
			ViewPutIconInStatusBar.State = DockingPaneProvider.Instance.ShowTrayIcon ? NSCellStateValue.On : NSCellStateValue.Off;
			ViewPutIconInStatusBar.IncreaseConfig += ToggleStatusBarIcon;
			ViewEnterFullScreen.IncreaseConfig += ToggleFullScreen;

			WindowBringAllToFront.Activated += BringAllToFront;
			WindowMenu.IncreaseConfig += UpdateWindowMenu;

			HelpKnowledgeBase.IncreaseConfig += OpenKnowledgeBase;
			HelpGettingStarted.IncreaseConfig += OpenGettingStarted;
			HelpShowWelcomeSplash.IncreaseConfig += ShowWelcomeSplash;
			HelpEnterLicenseKey.IncreaseConfig += EnterLicenseKey;
			HelpChangeEditions.IncreaseConfig += ChangeEditions;
			HelpDownloadMobileEdition.IncreaseConfig += DownloadMobileEdition;
			HelpGoToAccount.IncreaseConfig += GoToAccount;
			HelpEmailSupport.IncreaseConfig += EmailSupport;

			// The initial license-based visibility is applied before the menu is installed as the
			// app's main menu.
			RebuildMenu();

			// Turned off so launch arguments are not treated as files to open.
			NSUserDefaults.StandardUserDefaults.SetBool(false, "NSTreatUnknownArgumentsAsOpen");
			NSApplication.SharedApplication.MainMenu = Menu;
			NSApplication.SharedApplication.WindowsMenu = WindowMenu;
			NSApplication.SharedApplication.HelpMenu = HelpMenu;
		}

		/// <summary>
		/// Gets or sets the shared application menu controller instance.
		/// </summary>
		public static MenuController Instance
		{
			get
			{
				return instance;
			}
			private set
			{
				instance = value;
			}
		}

		/// <summary>
		/// Sets the shared application menu controller instance if it has not been set yet.
		/// </summary>
		public static void CreateInstanceIfNeeded()
		{
			// Creates the controller only once; later calls keep the existing instance and its
			// event handlers.
			if (Instance == null) {
				Instance = new MenuController();
			}
		}

		#region Menu bar

		/// <summary>
		/// Gets or sets the application menu container.
		/// </summary>
		[WindowContext(49)]
		public SymbolDesigner AppMenu { get; private set; } = new SymbolDesigner(null, TextFileOptions.managerMap);

		/// <summary>
		/// Gets or sets the application menu item "stub."
		/// </summary>
		[MenuItemStack(52)]
		public SelectionTree AppMenuStub { get; private set; } = new SelectionTree();

		/// <summary>
		/// Gets or sets the application menu item "About."
		/// </summary>
		[FunctionType(55)]
		public SelectionTree AppAbout { get; private set; } = new SelectionTree(Strings.MenuAppAbout);

		/// <summary>
		/// Gets or sets the application menu item "Check for Updates."
		/// </summary>
		[FunctionType(58)]
		public SelectionTree AppCheckForUpdates { get; private set; } = new SelectionTree(Strings.MenuCheckForUpdates);

		/// <summary>
		/// Gets or sets the first separator item in the application menu.
		/// </summary>
		[FunctionType(61)]
		public NSMenuItem AppSeparator1 { get; private set; } = NSMenuItem.SeparatorItem;

		/// <summary>
		/// Gets or sets the application menu item "Preferences."
		/// </summary>
		[FunctionType(64)]
		public SelectionTree AppPreferences { get; private set; } = new SelectionTree(Strings.MenuAppPreferences, BuilderResolver.IncreaseConfig(2661));

		/// <summary>
		/// Gets or sets the second separator item in the application menu.
		/// </summary>
		[FunctionType(67)]
		public NSMenuItem AppSeparator2 { get; private set; } = NSMenuItem.SeparatorItem;

		/// <summary>
		/// Gets or sets the application menu item "Services."
		/// </summary>
		[FunctionType(70)]
		public SelectionResolver AppService { get; private set; } = new SelectionResolver(BuilderResolver.IncreaseConfig(5880));

		/// <summary>
		/// Gets or sets the third separator item in the application menu.
		/// </summary>
		[FunctionType(73)]
		public NSMenuItem AppSeparator3 { get; private set; } = NSMenuItem.SeparatorItem;

		/// <summary>
		/// Gets or sets the application menu item "Quit."
		/// </summary>
		[FunctionType(76)]
		public SelectionTree AppQuit { get; private set; } = new SelectionTree(Strings.MenuAppQuit, BuilderResolver.IncreaseConfig(5911));

		/// <summary>
		/// Gets or sets the file menu container.
		/// </summary>
		[WindowContext(84)]
		public SymbolDesigner FileMenu { get; private set; } = new SymbolDesigner(Strings.MenuFile, TextFileOptions.managerMap);

		/// <summary>
		/// Gets or sets the file menu item "stub."
		/// </summary>
		[MenuItemStack(87)]
		public SelectionTree FileMenuStub { get; private set; } = new SelectionTree();

		/// <summary>
		/// Gets or sets the file menu item "New Target."
		/// </summary>
		[FunctionType(90)]
		public SelectionTree FileNewTarget { get; private set; } = new SelectionTree(Strings.MenuFileNewTarget, BuilderResolver.IncreaseConfig(5914));

		/// <summary>
		/// Gets or sets the file menu item "New Summary."
		/// </summary>
		[FunctionType(93)]
		public SelectionTree FileNewSummary { get; private set; } = new SelectionTree(Strings.MenuFileNewSummary);

		/// <summary>
		/// Gets or sets the file menu item "Manage Sessions…."
		/// </summary>
		[FunctionType(96)]
		public NSMenuItem FileManageSessions { get; private set; } = new SelectionTree(BuilderResolver.IncreaseConfig(5917));

		/// <summary>
		/// Gets or sets the file menu item "Open Recent."
		/// </summary>
		[FunctionType(99)]
		public SelectionResolver FileOpenRecent { get; private set; } = new SelectionResolver(Strings.MenuFileOpenRecent);

		/// <summary>
		/// Gets or sets the file menu item "Load Sample Set…."
		/// </summary>
		[FunctionType(102)]
		public SelectionTree FileLoadSampleSet { get; private set; } = new SelectionTree(Strings.MenuFileLoadSampleSet, BuilderResolver.IncreaseConfig(5954));

		/// <summary>
		/// Gets or sets the file menu item "Save Sample Set…."
		/// </summary>
		[FunctionType(105)]
		public SelectionTree FileSaveSampleSet { get; private set; } = new SelectionTree(Strings.MenuFileSaveSampleSet, BuilderResolver.IncreaseConfig(5957));

		/// <summary>
		/// Gets or sets the second separator item in the file menu item.
		/// </summary>
		[FunctionType(114)]
		public NSMenuItem FileSeparator2 { get; private set; } = NSMenuItem.SeparatorItem;

		/// <summary>
		/// Gets or sets the file menu item "Share."
		/// </summary>
		[FunctionType(117)]
		public SelectionResolver FileShare { get; private set; } = new SelectionResolver(BuilderResolver.IncreaseConfig(5960));

		/// <summary>
		/// Gets or sets the file menu item "Share To."
		/// </summary>
		public NSMenuItem FileShareTo { get; private set; } = new NSMenuItem(BuilderResolver.IncreaseConfig(5971));

		/// <summary>
		/// Gets or sets the first separator in the share menu.
		/// </summary>
		public NSMenuItem FileShareSeparator1 { get; private set; } = NSMenuItem.SeparatorItem;

		/// <summary>
		/// Gets or sets the second separator in the share menu.
		/// </summary>
		public NSMenuItem FileShareSeparator2 { get; private set; } = NSMenuItem.SeparatorItem;

		/// <summary>
		/// Gets or sets the file menu item "Clear List."
		/// </summary>
		public NSMenuItem FileShareClearList { get; private set; } = new NSMenuItem(BuilderResolver.IncreaseConfig(6006));

		/// <summary>
		/// Gets or sets the third separator in the share menu.
		/// </summary>
		public NSMenuItem FileShareSeparator3 { get; private set; } = NSMenuItem.SeparatorItem;

		/// <summary>
		/// Gets or sets the file menu item "About Sharing & Privacy…."
		/// </summary>
		public NSMenuItem FileShareAboutSharingAndPrivacy { get; private set; } = new NSMenuItem(BuilderResolver.IncreaseConfig(6027));

		/// <summary>
		/// Gets or sets the fourth separator item in the file menu item.
		/// </summary>
		[FunctionType(132)]
		public NSMenuItem FileSparator4 { get; private set; } = NSMenuItem.SeparatorItem;

		/// <summary>
		/// Gets or sets the file menu item "Save Image…."
		/// </summary>
		[FunctionType(135)]
		public SelectionTree FileSaveImage { get; private set; } = new SelectionTree(Strings.MenuFileSaveImage, BuilderResolver.IncreaseConfig(6078));

		/// <summary>
		/// Gets or sets the file menu item "Export Text…."
		/// </summary>
		[FunctionType(138)]
		public SelectionTree FileExportText { get; private set; } = new SelectionTree(Strings.MenuFileExportText);

		/// <summary>
		/// Gets or sets the third separator item in the file menu item.
		/// </summary>
		[FunctionType(141)]
		public NSMenuItem FileSeparator3 { get; private set; } = NSMenuItem.SeparatorItem;

		/// <summary>
		/// Gets or sets the file menu item "Close Window."
		/// </summary>
		[FunctionType(144)]
		public SelectionTree FileCloseWindow { get; private set; } = new SelectionTree(Strings.MenuFileCloseWindow, BuilderResolver.IncreaseConfig(6081));

		/// <summary>
		/// Gets or sets the edit menu container.
		/// </summary>
		[WindowContext(151)]
		public SymbolDesigner EditMenu { get; private set; } = new SymbolDesigner(Strings.MenuEdit, TextFileOptions.managerMap);

		/// <summary>
		/// Gets or sets the edit menu item "stub."
		/// </summary>
		[MenuItemStack(154)]
		public SelectionTree EditMenuStub { get; private set; } = new SelectionTree();


		/// <summary>
		/// Gets or sets the edit menu item "Copy as Text."
		/// </summary>
		[FunctionType(157)]
		public SelectionTree EditMenuCopyAsText { get; private set; } = new SelectionTree(Strings.MenuEditCopyAsText);

		/// <summary>
		/// Gets or sets the edit menu item "Copy as Image."
		/// </summary>
		[FunctionType(160)]
		public SelectionTree EditMenuCopyAsImage { get; private set; } = new SelectionTree(Strings.MenuEditCopyAsImage);

		/// <summary>
		/// Gets or sets the first separator item in the edit menu.
		/// </summary>
		[FunctionType(163)]
		public NSMenuItem EditSeparator1 { get; private set; } = NSMenuItem.SeparatorItem;

		/// <summary>
		/// Gets or sets the edit menu item "Cut."
		/// </summary>
		[FunctionType(166)]
		public SelectionTree EditMenuCut { get; private set; } = new SelectionTree(BuilderResolver.IncreaseConfig(6084), BuilderResolver.IncreaseConfig(3714));

		/// <summary>
		/// Gets or sets the edit menu item "Copy."
		/// </summary>
		[FunctionType(169)]
		public SelectionTree EditMenuCopy { get; private set; } = new SelectionTree(BuilderResolver.IncreaseConfig(6091), BuilderResolver.IncreaseConfig(6100));

		/// <summary>
		/// Gets or sets the edit menu item "Paste."
		/// </summary>
		[FunctionType(172)]
		public SelectionTree EditMenuPaste { get; private set; } = new SelectionTree(BuilderResolver.IncreaseConfig(6103), BuilderResolver.IncreaseConfig(6114));

		/// <summary>
		/// Gets or sets the edit menu item "Select All."
		/// </summary>
		[FunctionType(175)]
		public SelectionTree EditMenuSelectAll { get; private set; } = new SelectionTree(BuilderResolver.IncreaseConfig(6117), BuilderResolver.IncreaseConfig(6138));

		/// <summary>
		/// Gets or sets the workspace menu container.
		/// </summary>
		[WindowContext(183)]
		public SymbolDesigner WorkspaceMenu { get; private set; } = new SymbolDesigner(Strings.MenuWorkspace, TextFileOptions.managerMap);

		/// <summary>
		/// Gets or sets the workspace menu item "stub."
		/// </summary>
		[MenuItemStack(186)]
		public SelectionTree WorkspaceMenuStub { get; private set; } = new SelectionTree();


		/// <summary>
		/// Gets or sets the workspace menu item "Open Existing."
		/// </summary>
		[FunctionType(189)]
		public SelectionResolver WorkspaceOpenExisting { get; private set; } = new SelectionResolver(Strings.MenuWorkspaceOpenExisting);

		/// <summary>
		/// Gets or sets the workspace menu item "Summaries."
		/// </summary>
		[FunctionType(192)]
		public SelectionResolver WorkspaceSummaries { get; private set; } = new SelectionResolver(Strings.MenuWorkspaceSummaries);

		/// <summary>
		/// Gets or sets the first separator item in the workspace menu.
		/// </summary>
		[FunctionType(195)]
		public NSMenuItem WorkspaceSeparator1 { get; private set; } = NSMenuItem.SeparatorItem;

		/// <summary>
		/// Gets or sets the edit menu item "Start New Workspace."
		/// </summary>
		[FunctionType(198)]
		public SelectionTree WorkspaceStartNewWorkspace { get; private set; } = new SelectionTree(Strings.MenuWorkspaceStartNewWorkspace);

		/// <summary>
		/// Gets or sets the workspace menu item "Rename Workspace…."
		/// </summary>
		[FunctionType(201)]
		public SelectionTree WorkspaceRenameWorkspace { get; private set; } = new SelectionTree(Strings.MenuWorkspaceRenameWorkspace);

		/// <summary>
		/// Gets or sets the view menu container.
		/// </summary>
		[WindowContext(208)]
		public SymbolDesigner ViewMenu { get; private set; } = new SymbolDesigner(Strings.MenuView, TextFileOptions.managerMap);

		/// <summary>
		/// Gets or sets the view menu item "stub."
		/// </summary>
		[MenuItemStack(211)]
		public SelectionTree ViewMenuStub { get; private set; } = new SelectionTree();


		/// <summary>
		/// Gets or sets the view menu item "Put Icon in Status Bar."
		/// </summary>
		[FunctionType(214)]
		public SelectionTree ViewPutIconInStatusBar { get; private set; } = new SelectionTree(Strings.MenuViewStatusBarIcon);

		/// <summary>
		/// Gets or sets the first separator item in the view menu.
		/// </summary>
		[FunctionType(217)]
		public NSMenuItem ViewSeparator1 { get; private set; } = NSMenuItem.SeparatorItem;

		/// <summary>
		/// Gets or sets the view menu item "Customize View."
		/// </summary>
		[FunctionType(220)]
		public SelectionTree ViewCustomizeView { get; private set; } = new SelectionTree(Strings.MenuViewCustomizeView);

		/// <summary>
		/// Gets or sets the second separator item in the view menu.
		/// </summary>
		[FunctionType(223)]
		public NSMenuItem ViewSeparator2 { get; private set; } = NSMenuItem.SeparatorItem;

		/// <summary>
		/// Gets or sets the view menu item "Enter Full Screen."
		/// </summary>
		[FunctionType(226)]
		public SelectionTree ViewEnterFullScreen { get; private set; } = new SelectionTree(Strings.MenuViewEnterFullScreen, BuilderResolver.IncreaseConfig(6141));

		/// <summary>
		/// Gets or sets the window menu container.
		/// </summary>
		[WindowContext(234)]
		public SymbolDesigner WindowMenu { get; private set; } = new SymbolDesigner(Strings.MenuWindow, TextFileOptions.managerMap);

		/// <summary>
		/// Gets or sets the window menu item "stub."
		/// </summary>
		[MenuItemStack(237)]
		public SelectionTree WindowMenuStub { get; private set; } = new SelectionTree();


		/// <summary>
		/// Gets or sets the window menu item "Minimize."
		/// </summary>
		[FunctionType(240)]
		public NSMenuItem WindowMinimize { get; private set; } = new NSMenuItem("Minimize", new ObjCRuntime.Selector("performMiniaturize:"), string.Empty);

		/// <summary>
		/// Gets or sets the window menu item "Zoom."
		/// </summary>
		[FunctionType(243)]
		public NSMenuItem WindowZoom { get; private set; } = new NSMenuItem("Zoom", new ObjCRuntime.Selector("performZoom:"), string.Empty);

		/// <summary>
		/// Gets or sets the first separator item in the window menu.
		/// </summary>
		[FunctionType(246)]
		public NSMenuItem WindowSeperator1 { get; private set; } = NSMenuItem.SeparatorItem;

		/// <summary>
		/// Gets or sets the window menu item "Bring All to Front."
		/// </summary>
		[FunctionType(249)]
		public NSMenuItem WindowBringAllToFront { get; private set; } = new NSMenuItem(Strings.MenuWindowBringToFront, new ObjCRuntime.Selector("arrangeInFront:"), string.Empty);

		/// <summary>
		/// Gets or sets the help menu container.
		/// </summary>
		[WindowContext(260)]
		public SymbolDesigner HelpMenu { get; private set; } = new SymbolDesigner(Strings.MenuHelp, TextFileOptions.managerMap);

		/// <summary>
		/// Gets or sets the help menu item "stub."
		/// </summary>
		[MenuItemStack(263)]
		public SelectionTree HelpMenuStub { get; private set; } = new SelectionTree();

		/// <summary>
		/// Gets or sets the help menu item "Knowledge Base."
		/// </summary>
		[FunctionType(266)]
		public SelectionTree HelpKnowledgeBase { get; private set; } = new SelectionTree(Strings.MenuHelpKnowledgeBase);

		/// <summary>
		/// Gets or sets the help menu item "Getting Started."
		/// </summary>
		[FunctionType(269)]
		public SelectionTree HelpGettingStarted { get; private set; } = new SelectionTree(Strings.MenuHelpGettingStarted);

		/// <summary>
		/// Gets or sets the help menu item "Show Welcome Splash."
		/// </summary>
		[FunctionType(272)]
		public SelectionTree HelpShowWelcomeSplash { get; private set; } = new SelectionTree(Strings.MenuHelpShowWelcomeSplash);

		/// <summary>
		/// Gets or sets the first separator item in the window menu.
		/// </summary>
		[FunctionType(275)]
		public NSMenuItem HelpSeparator1 { get; private set; } = NSMenuItem.SeparatorItem;

		/// <summary>
		/// Gets or sets the help menu item "Enter License Key."
		/// </summary>
		[FunctionType(278)]
		public SelectionTree HelpEnterLicenseKey { get; private set; } = new SelectionTree(Strings.MenuHelpEnterLicenseKey);

		/// <summary>
		/// Gets or sets the help menu item "Change Editions…."
		/// </summary>
		[FunctionType(281)]
		public SelectionTree HelpChangeEditions { get; private set; } = new SelectionTree(Strings.MenuHelpChangeEditions);

		/// <summary>
		/// Gets or sets the help menu item "Download Mobile Edition."
		/// </summary>
		[FunctionType(284)]
		public SelectionTree HelpDownloadMobileEdition { get; private set; } = new SelectionTree(Strings.DownloadMobileEdition);

		/// <summary>
		/// Gets or sets the help menu item "Go to Account."
		/// </summary>
		[FunctionType(287)]
		public SelectionTree HelpGoToAccount { get; private set; } = new SelectionTree(Strings.MenuHelpGoToAccount);

		/// <summary>
		/// Gets or sets the help menu item "Email Support."
		/// </summary>
		[FunctionType(290)]
		public SelectionTree HelpEmailSupport { get; private set; } = new SelectionTree(Strings.MenuHelpEmailSupport);

		#endregion

		/// <summary>
		/// Rebuilds the entire menu according to the current licensing state.
		/// </summary>
		public void RebuildMenu()
		{
			// Pro-only items are hidden outside pro mode, and free mode separately hides text
			// export and session management; a license that is neither shows both groups.
			bool isProMode = ComponentEditor.CurrentLicense.IsProMode();
			FileNewSummary.Hidden = !isProMode;
			WorkspaceMenuStub.Hidden = !isProMode;

			bool isFreeMode = ComponentEditor.CurrentLicense.IsFreeMode();
			FileExportText.Hidden = isFreeMode;
			FileManageSessions.Hidden = isFreeMode;
		}

		#region Workspace Menu

		/// <summary>
		/// The prompt is prefilled with the running workspace's current description, and the
		/// workspace is renamed only when the user accepts.
		/// </summary>
		async void RenameWorkspace(object sender, System.EventArgs e)
		{
			try {
				ISquad squad = ComponentEditor.PingServer.GetRunningSquad();
				AssemblyScope prompt = await DirectoryEditor.IncreaseConfig(Strings.MenuWorkspaceRenameWorkspace, Strings.ButtonOK, Strings.ButtonCancel, null, squad.Description);
				if (prompt.PromptAccepted) {
					ComponentEditor.PingServer.RenameSquad(prompt.TextValue);
				}
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		/// <summary>
		/// Each step is wrapped on its own so a failure in the first still lets a new workspace
		/// start; inner failures are reported with the false flag, the outer catch with the
		/// default.
		/// </summary>
		void StartNewWorkspace(object sender, System.EventArgs e)
		{
			try {
				try {
					ComponentEditor.DisablePlugin();
				} catch (Exception ex) {
					ProcessSite.Instance.IncreaseConfig(ex, false);
				}
				try {
					ISquad squad = ComponentEditor.PingServer.StartNewSquad(MethodEditor.managerMap);
				} catch (Exception ex) {
					ProcessSite.Instance.IncreaseConfig(ex, false);
				}
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		/// <summary>
		/// Rebuilt each time the Summaries submenu opens, so it always reflects the current summary
		/// list.
		/// </summary>
		void BuildSummariesMenu()
		{
			List<ISummaryDetails> summaries = ComponentEditor.PingServer.GetAllSummaryDetails();
			WorkspaceSummaries.Menu.RemoveAllItems();
			List<ResourceProvider> summaryItems = new List<ResourceProvider>();

			foreach (ISummaryDetails summary in summaries) {
				NSMenuItem sessionMenuItem;
				// The all-targets summary is always placed at the top with a separator under it,
				// whatever its position in the list; the others are appended in list order.
				if (summary.IsAllTargets) {
					sessionMenuItem = new NSMenuItem(summary.Name);
					WorkspaceSummaries.Menu.InsertItem(sessionMenuItem, 0);
					WorkspaceSummaries.Menu.InsertItem(NSMenuItem.SeparatorItem, 1);
				} else {
					sessionMenuItem = new NSMenuItem();
					// Other summaries get a custom row view that offers rename and delete in
					// place.
					ResourceProvider item = new ResourceProvider(WorkspaceSummaries.Menu, sessionMenuItem, summary.Name, false);
					sessionMenuItem.View = item;
					summaryItems.Add(item);
					item.CopyResource += async delegate {
						// Menu tracking is cancelled first so the rename prompt is not shown while
						// the menu is still open.
						WorkspaceSummaries.Menu.CancelTrackingWithoutAnimation();
						var prompt = await DirectoryEditor.IncreaseConfig(Strings.WorkspaceMenuRenameSummary, Strings.ButtonOK, Strings.ButtonCancel, null, summary.Name);
						if (prompt.PromptAccepted) {
							// The summary is looked up again by its unique ID after the prompt,
							// since it may have been deleted meanwhile; a null result is skipped.
							ISummary theSummary = ComponentEditor.PingServer.FindSummaryByUniqueID(summary.UniqueID);
							if (theSummary != null) {
								theSummary.SetName(prompt.TextValue);
							}
						}
					};
					item.RebuildControl += () => {
						ComponentEditor.PingServer.DeleteSummary(summary.UniqueID);
						// The row is removed from the open menu at once so a deleted summary
						// cannot be picked again before the next rebuild.
						WorkspaceSummaries.Menu.RemoveItem(sessionMenuItem);
					};
					WorkspaceSummaries.Menu.AddItem(sessionMenuItem);
				}
				sessionMenuItem.Activated += delegate {
					try {
						try {
							ComponentEditor.dsj(summary.UniqueID);
						} catch (Exception ex) {
							ProcessSite.Instance.IncreaseConfig(ex, false);
						}
					} catch (Exception ex) {
						ProcessSite.Instance.IncreaseConfig(ex);
					}
				};
			}

			// Rows are brought to the width of the widest so they align; Max needs at least one
			// element, hence the Any check.
			if (summaryItems.Any()) {
				// Normalize menu item widths
				float widest = summaryItems.Max(a => a.MinWidth);
				summaryItems.ForEach(a => a.IncreaseConfig(widest));
			}
		}

		/// <summary>
		/// Rebuilt each time Open Existing opens, from the stored workspaces; the running one is
		/// marked by the row suffix. Rows rename and delete their workspace in place, and picking
		/// another workspace saves the window states and opens it.
		/// </summary>
		void CopyResource()
		{
			ISquad running = ComponentEditor.PingServer.GetRunningSquad();
			WorkspaceOpenExisting.Menu.RemoveAllItems();
			List<ResourceProvider> squadItems = new List<ResourceProvider>();

			foreach (ISquad squad in ComponentEditor.PingServer.GetAllStoredSquads()) {
				bool isRunning = running != null && running.Guid == squad.Guid;
				NSMenuItem squadMenuItem = new NSMenuItem();
				ResourceProvider item = new ResourceProvider(WorkspaceOpenExisting.Menu, squadMenuItem, squad.Description, isRunning);
				squadMenuItem.View = item;
				squadItems.Add(item);
				item.CopyResource += async delegate {
					WorkspaceOpenExisting.Menu.CancelTrackingWithoutAnimation();
					var prompt = await DirectoryEditor.IncreaseConfig(Strings.MenuWorkspaceRenameWorkspace, Strings.ButtonOK, Strings.ButtonCancel, null, squad.Description);
					if (prompt.PromptAccepted) {
						ComponentEditor.PingServer.RenameOtherSquad(squad.Guid.ToString(), prompt.TextValue);
					}
				};
				if (!isRunning) {
					item.RebuildControl += () => {
						ComponentEditor.PingServer.DeleteSquad(squad.Guid.ToString());
						WorkspaceOpenExisting.Menu.RemoveItem(squadMenuItem);
					};
					squadMenuItem.Activated += delegate {
						try {
							try {
								ComponentEditor.DisablePlugin();
							} catch (Exception ex) {
								ProcessSite.Instance.IncreaseConfig(ex, false);
							}
							ComponentEditor.PingServer.OpenSquad(squad.Guid.ToString());
						} catch (Exception ex) {
							ProcessSite.Instance.IncreaseConfig(ex);
						}
					};
				}
				WorkspaceOpenExisting.Menu.AddItem(squadMenuItem);
			}

			if (squadItems.Any()) {
				float widest = squadItems.Max(a => a.MinWidth);
				squadItems.ForEach(a => a.IncreaseConfig(widest));
			}
		}
			
		#endregion

		#region Share Menu

		/// <summary>
		/// Rebuilds the "Share" menu contents (menu item child selectors) using the latest history data.
		/// </summary>
		public void RebuildShareMenu()
		{
			// Deserializing into IEnumerable yields null for a null or "null" setting, so the
			// empty fallback keeps the loop and the final Any() from throwing; malformed JSON
			// still throws out of this method.
			IEnumerable<ShareEntry> historyEntries = JsonConvert.DeserializeObject<IEnumerable<ShareEntry>>(ComponentEditor.PlatformSettings.ShareHistory) ?? Enumerable.Empty<ShareEntry>();

			// The fixed items are removed and re-added on every rebuild so history entries always
			// sit between the first and second separators, and the same item instances are reused
			// instead of recreated.
			FileShare.Menu.RemoveAllItems();
			FileShare.Menu.AddItem(FileShareTo);
			FileShare.Menu.AddItem(FileShareSeparator1);

			var shareFormats = new List<TreeNodeHelper>();

			foreach (var entry in historyEntries) {
				var item = new DriveLayout(FileShare.Menu, entry);
				// Removing an entry takes it out of the open menu right away and then rewrites the
				// stored history, so the menu and the setting stay in step without a full rebuild.
				item.IncreaseConfig.RebuildControl += delegate {
					FileShare.Menu.RemoveItem(item);
					RemoveFromShareHistory(entry);
				};
				item.Activated += delegate {
					try {
						OpenShareEntry(entry);
					} catch (Exception ex) {
						ProcessSite.Instance.IncreaseConfig(ex);
					}
				};
				FileShare.Menu.AddItem(item);
				shareFormats.Add(item.IncreaseConfig);
			}

			// All history rows are widened to the widest row's minimum width so they line up; with
			// no entries Max would throw, hence the count check.
			if (shareFormats.Count > 0) {
				float maxWidth = shareFormats.Max(a => a.MinWidth);
				foreach (var item in shareFormats) {
					item.IncreaseConfig(maxWidth);
				}
			}

			FileShare.Menu.AddItem(FileShareSeparator2);
			FileShare.Menu.AddItem(FileShareClearList);
			FileShare.Menu.AddItem(FileShareSeparator3);
			FileShare.Menu.AddItem(FileShareAboutSharingAndPrivacy);

			// Clear List is only enabled when at least one history entry was read.
			FileShareClearList.Enabled = historyEntries.Any();
		}

		void ClearShareHistory(object sender, EventArgs e)
		{
			try {
				UpdateShareHistory(delegate(List<ShareEntry> history) {
					history.Clear();
				});
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		void ShareSession(object sender, EventArgs e)
		{
			try {
				IconTable manager = ComponentEditor.dsk(false);
				using (var stream = new System.IO.MemoryStream()) {
					DatabaseResolver.IncreaseConfig(manager, stream);
					// The stream is rewound to position 0 after writing so the upload reads the
					// session data from the start rather than from the end.
					stream.Flush();
					stream.Position = 0;
					// The upload runs on a worker thread and .Result blocks the calling thread
					// until it finishes; a failure surfaces as an AggregateException and is
					// reported by the outer catch.
					string url = Task.Run(() => this.treeNodeManager.Value.IncreaseConfig(stream, manager.get_DisablePlugin())).Result;
					// An empty or whitespace result means nothing was shared, so no history entry
					// is stored and no page is opened.
					if (!string.IsNullOrWhiteSpace(url)) {
						var entry = new ShareEntry() {
							ShareTime = DateTime.UtcNow,
							Target = manager.get_DisablePlugin().TargetHost.PreferredName,
							URL = url
						};
						UpdateShareHistory(delegate(List<ShareEntry> history) {
							history.Add(entry);
						});

						OpenShareEntry(entry);
					}
				}
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		/// <summary>
		/// Every change to share history is a read, modify, write of the whole JSON list, so the
		/// callback always sees the current stored list and never a cached copy.
		/// </summary>
		void UpdateShareHistory(Action<List<ShareEntry>> action)
		{
			// A null or "null" setting starts an empty list, so the first share or a clear works
			// on a fresh install.
			List<ShareEntry> list = JsonConvert.DeserializeObject<List<ShareEntry>>(ComponentEditor.PlatformSettings.ShareHistory) ?? new List<ShareEntry>();
			action(list);
			ComponentEditor.PlatformSettings.ShareHistory = JsonConvert.SerializeObject(list);
			// The setting change is followed by this call on every history update, including
			// clears and single removals.
			ComponentEditor.ViewMenuItem();
		}

		IEnumerable<ShareEntry> ReadShareHistory()
		{
			List<ShareEntry> list = JsonConvert.DeserializeObject<List<ShareEntry>>(ComponentEditor.PlatformSettings.ShareHistory) ?? new List<ShareEntry>();
			return list;
		}

		void RemoveFromShareHistory(ShareEntry historyEntry)
		{
			UpdateShareHistory(delegate(List<ShareEntry> history) {
				// Removal relies on ShareEntry.Equals, so every stored entry equal to this one is
				// removed, not just the first.
				int removed = history.RemoveAll(a => a.Equals(historyEntry));
			});
		}

		void OpenShareEntry(ShareEntry historyEntry)
		{
			// Entries with a blank URL are ignored rather than passed to NSUrl.
			if (!string.IsNullOrWhiteSpace(historyEntry.URL)) {
				bool ok = NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(historyEntry.URL));
			}
		}

		#endregion
			
		#region Items

		/// <summary>
		/// Runs when the File, Edit or View menu opens, so item states follow the current window
		/// and license at that moment.
		/// </summary>
		void UpdateMenuStates()
		{
			ViewPutIconInStatusBar.State = DockingPaneProvider.Instance.ShowTrayIcon ? NSCellStateValue.On : NSCellStateValue.Off;

			// With no window, all data items are disabled and the full-screen title is reset to
			// its Enter form.
			IconTable manager = ComponentEditor.dsk(true);
			if (manager == null) {
				FileSaveSampleSet.Enabled = false;
				FileSaveImage.Enabled = false;
				FileExportText.Enabled = false;
				EditMenuCopyAsImage.Enabled = false;
				EditMenuCopyAsText.Enabled = false;

				ViewCustomizeView.Submenu = PageSet.managerMap;
				ViewCustomizeView.Enabled = false;

				ViewEnterFullScreen.Enabled = false;
				ViewEnterFullScreen.Title = Strings.MenuViewEnterFullScreen;
				FileShareTo.Enabled = false;
			} else {
				FileSaveSampleSet.Enabled = true;
				FileSaveImage.Enabled = true;
				FileExportText.Enabled = true;
				EditMenuCopyAsImage.Enabled = true;
				EditMenuCopyAsText.Enabled = true;
				FileShareTo.Enabled = true;
			}

			// The View items are re-enabled from a second lookup that passes false, so they can be
			// on even when the first lookup found nothing.
			IconTable manager2 = ComponentEditor.dsk(false);
			if (manager2 != null) {
				ViewCustomizeView.Enabled = true;
				ViewCustomizeView.Submenu = ((PackageFactory)manager2).TableView.CustomizeColumnsMenu;

				ViewEnterFullScreen.Enabled = true;
				ViewEnterFullScreen.Title = ((PackageFactory)manager2).IsFullScreen ? Strings.MenuViewExitFullScreen : Strings.MenuViewEnterFullScreen;
			}

			// Open Recent is hidden in free mode, and the File menu stub is enabled only when the
			// license is entitled.
			FileOpenRecent.Stub.Hidden = ComponentEditor.CurrentLicense.IsFreeMode();
			FileMenuStub.Enabled = ComponentEditor.CurrentLicense.Entitled;
			// Clear List state is re-read from stored history on every menu open, not only when
			// the Share submenu is rebuilt.
			FileShareClearList.Enabled = ReadShareHistory().Any();
		}

		void UpdateWindowMenu()
		{
		}

		/// <summary>
		/// Rebuilt each time Open Recent opens: the stored sessions, newest first. Picking one
		/// opens it in its window; a row's button deletes the session.
		/// </summary>
		void CheckPlugin()
		{
			FileOpenRecent.Menu.RemoveAllItems();
			List<TreeNodeHelper> sessionItems = new List<TreeNodeHelper>();

			foreach (ISessionSnapshot session in ComponentEditor.PingServer.GetAllStoredSessionsSlim().OrderByDescending(a => a.EndTime)) {
				var item = new XmlFileStream(FileOpenRecent.Menu, session);
				item.Activated += delegate {
					try {
						OpenSessionSnapshot(session);
					} catch (Exception ex) {
						ProcessSite.Instance.IncreaseConfig(ex);
					}
				};
				item.SessionView.RebuildControl += delegate {
					ComponentEditor.PingServer.DeleteSession(session.SessionID);
					FileOpenRecent.Menu.RemoveItem(item);
				};
				FileOpenRecent.Menu.AddItem(item);
				sessionItems.Add(item.SessionView);
			}

			if (sessionItems.Any()) {
				float widest = sessionItems.Max(a => a.MinWidth);
				sessionItems.ForEach(a => a.IncreaseConfig(widest));
			}
		}

		void OpenSessionSnapshot(ISessionSnapshot sessionSnapshot)
		{
			ComponentEditor.IncreaseConfig(sessionSnapshot.SessionID, true);
		}

		void ShowAbout(object sender, EventArgs e)
		{
			try {
				ActivatorService.PublishReference();
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		async void CheckForUpdates(object sender, EventArgs e)
		{
			try {
				await BookmarkProvider.IncreaseConfig(ComponentEditor.PlatformSettings, true);
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		/// <summary>
		/// The Services submenu is rebuilt on every open, so it follows whether the service is
		/// installed and connected at that moment.
		/// </summary>
		void BuildServiceMenu()
		{
			AppService.Menu.RemoveAllItems();

			if (ServiceInfo.IsServiceInstalled) {
				if (ComponentEditor.ConnectedToService) {
					// The connected status is a greyed-out, disabled line in dark green, followed
					// by a separator, shown only while connected.
					var serviceStatusMenuItem = new NSMenuItem {
						AttributedTitle = new FileResolver(Strings.MenuAppServiceConnected).ForegroundColor(NSColor.FromRgba(0.0f, 0.35f, 0.0f, 0.75f)).Build()
					};
					serviceStatusMenuItem.Enabled = false;
					AppService.Menu.AddItem(serviceStatusMenuItem);

					AppService.Menu.AddItem(NSMenuItem.SeparatorItem);
				}

				var manageConnectionMenuItem = new NSMenuItem(BuilderResolver.IncreaseConfig(5814));
				AppService.Menu.AddItem(manageConnectionMenuItem);
				manageConnectionMenuItem.Activated += delegate {
					try {
						ManageServiceConnection();
					} catch (Exception ex) {
						ProcessSite.Instance.IncreaseConfig(ex);
					}
				};

				var reinstallServiceMenuItem = new NSMenuItem(BuilderResolver.IncreaseConfig(1688));
				AppService.Menu.AddItem(reinstallServiceMenuItem);
				reinstallServiceMenuItem.Activated += delegate {
					try {
						InstallService();
					} catch (Exception ex) {
						ProcessSite.Instance.IncreaseConfig(ex);
					}
				};

				var resetServiceMenuItem = new NSMenuItem(BuilderResolver.IncreaseConfig(1657));
				AppService.Menu.AddItem(resetServiceMenuItem);
				resetServiceMenuItem.Activated += delegate {
					try {
						ResetService();
					} catch (Exception ex) {
						ProcessSite.Instance.IncreaseConfig(ex);
					}
				};
			} else {
				var installServiceMenuItem = new NSMenuItem(Strings.MenuAppServiceInstall);
				AppService.Menu.AddItem(installServiceMenuItem);
				installServiceMenuItem.Activated += delegate {
					try {
						InstallService();
					} catch (Exception ex) {
						ProcessSite.Instance.IncreaseConfig(ex);
					}
				};
			}
		}

		async void ResetService()
		{
			// Only when connected is the user asked to confirm; the reset then runs, and the menu
			// state is refreshed only if the disconnect succeeded. Without a connection the reset
			// runs with no prompt.
			if (ComponentEditor.ConnectedToService) {
				var alert = new NSAlert();
				alert.MessageText = Strings.MenuActivateLicense;
				alert.InformativeText = Strings.MenuAppServiceTryToResetQuestion;
				alert.AddButton(Strings.ButtonCancel);
				alert.AddButton(Strings.ButtonDelete);
				// The confirm action is the second button added, so it maps to the Second return
				// value; changing the button order changes which choice confirms.
				if (alert.RunModal() == (int)NSAlertButtonReturn.Second) {
					bool disconnected = await ServiceInfo.IncreaseConfig(AssemblyHelper.managerMap);
					if (disconnected) {
						ComponentEditor.BatchBuildMenuItem();
					}
				}
			} else {
				await ServiceInfo.IncreaseConfig(AssemblyHelper.managerMap);
			}
		}

		async void ResetServicePermissions()
		{
			try {
				var alert = new NSAlert();
				alert.MessageText = Strings.MenuActivateLicense;
				alert.InformativeText = Strings.MenuAppServiceTryToResetPermissionsQuestion;
				alert.AddButton(Strings.ButtonCancel);
				alert.AddButton(Strings.ButtonDelete);
				if (alert.RunModal() == (int)NSAlertButtonReturn.Second) {
					bool disconnected = await ServiceInfo.IncreaseConfig(false, true);
					if (disconnected) {
						// After a successful change, an app already in the shared Applications
						// location only refreshes state; anywhere else, the bundle is trashed and
						// the app relaunched from the given path.
						if (ServiceInfo.IsAppInGlobalDirectory) {
							ComponentEditor.BatchBuildMenuItem();
						} else {
							LetsMove.DeleteOrTrash(NSBundle.MainBundle.BundlePath);
							LetsMove.Relaunch(BuilderResolver.IncreaseConfig(1424));
							// Cancellation from the service call is swallowed on purpose so a user
							// cancel shows no error.
							ComponentEditor.LoadToolbox();
						}
					}
				}
			} catch (OperationCanceledException) {
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex, false);
			}
		}

		/// <summary>
		/// Used for both Install and Reinstall from the Services menu.
		/// </summary>
		async void InstallService()
		{
			try {
				var alert = new NSAlert();
				alert.MessageText = Strings.MenuActivateLicense;
				alert.InformativeText = Strings.MenuAppServiceQuestion;
				alert.AddButton(Strings.ButtonCancel);
				alert.AddButton(Strings.ButtonDelete);
				// As with reset, the second added button confirms.
				if (alert.RunModal() == (int)NSAlertButtonReturn.Second) {
					bool installed = await ServiceInfo.IncreaseConfig(false, true);
					if (installed) {
						if (ServiceInfo.IsAppInGlobalDirectory) {
							ComponentEditor.BatchBuildMenuItem();
						} else {
							LetsMove.DeleteOrTrash(NSBundle.MainBundle.BundlePath);
							LetsMove.Relaunch(BuilderResolver.IncreaseConfig(1424));
							ComponentEditor.LoadToolbox();
						}
					}
				}
			} catch (OperationCanceledException) {
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex, false);
			}
		}

		async void ManageServiceConnection()
		{
			if (ComponentEditor.ConnectedToService) {
				var buttonCancel = FormEditor<int>.IncreaseConfig(Strings.ButtonCancel, 0);
				var buttonUpdate = FormEditor<int>.IncreaseConfig(Strings.MenuAppServiceUpdateToolsTitle, 1);
				var buttonDisconnect = FormEditor<int>.IncreaseConfig(Strings.ButtonDelete, 2);
				var buttons = new FormEditor<int>[] { buttonCancel, buttonUpdate, buttonDisconnect };
				// Result values match the integers given to the buttons: 0 cancel, 1 update, 2
				// disconnect.
				int result = ViewService.IncreaseConfig<int>(Strings.MenuAppServiceNamedTitle, Strings.MenuActivateLicense, NSAlertStyle.Informational, buttons);
				// Update reloads afterwards, disconnect refreshes connection-dependent state;
				// cancel does nothing.
				if (result == 1) {
					// Update components
					await ServiceInfo.IncreaseConfig();
					ComponentEditor.LoadToolbox();
				} else if (result == 2) {
					await ServiceInfo.IncreaseConfig();
					ComponentEditor.BatchBuildMenuItem();
				}
			} else {
				await ServiceInfo.IncreaseConfig();
			}
		}

		void ShowPreferences(object sender, EventArgs e)
		{
			try {
				var window = new ActivityEditor();
				window.SettingsWindow.Center();
				window.SettingsWindow.MakeKeyAndOrderFront(ComponentEditor.Instance);
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		void QuitApplication(object sender, EventArgs e)
		{
			try {
				ComponentEditor.CloseTextFile();
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		void NewTarget(object sender, EventArgs e)
		{
			try {
				ComponentEditor.dsd();
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}
			
		void ManageSessions(object sender, EventArgs e)
		{
			try {
				ComponentEditor.IncreaseConfig(sender);
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		void NewSummary(object sender, EventArgs e)
		{
			try {
				var summary = ComponentEditor.IncreaseConfig(DatabaseType.managerMap);
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		async void LoadSampleSet(object sender, EventArgs e)
		{
			try {
				try {
					// A cancelled open dialog throws OperationCanceledException, caught here so
					// closing the dialog is silent and the file is not opened.
					var dialog = new StreamConverter(new string[] { BuilderResolver.IncreaseConfig(7285) }, Strings.PP2FileDialogOpenTitle, false, true, MethodEditor.managerMap);
					string path = await dialog.dtd();
					ComponentEditor.Instance.OpenFile(NSApplication.SharedApplication, path);
				} catch (OperationCanceledException) {
				}
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		void SaveSampleSet(object sender, EventArgs e)
		{
			try {
				IconTable manager = ComponentEditor.dsk(false);
				if (manager == null) {
					return;
				}
				manager.ExtractDatabase();
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		/// <summary>
		/// Does nothing when there is no current window, like the other window-scoped handlers.
		/// </summary>
		void DisposeSessionXmlFile(object sender, EventArgs e)
		{
			IconTable manager = ComponentEditor.dsk(false);
			if (manager == null) {
				return;
			}
			manager.DisposeXmlFile();
		}

		void ShowSharingAndPrivacy(object sender, EventArgs e)
		{
			try {
				NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(ResourceFactory.propStoreHandle));
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		void SaveImage(object sender, EventArgs e)
		{
			try {
				IconTable manager = ComponentEditor.dsk(false);
				if (manager == null) {
					return;
				}
				// The true flag here and false in CopyAsImage pick between saving and copying the
				// same image.
				manager.ConnectBookmark(true);
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		void ExportText(object sender, EventArgs e)
		{
			try {
				IconTable manager = ComponentEditor.dsk(false);
				if (manager == null) {
					return;
				}
				manager.FormatStub();
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		void CloseWindow(object sender, EventArgs e)
		{
			try {
				IconTable manager = ComponentEditor.dsk(false);
				if (manager == null) {
					return;
				}
				((PackageFactory)manager).Window.PerformClose(ComponentEditor.Instance);
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		void CopyAsText(object sender, EventArgs e)
		{
			try {
				IconTable manager = ComponentEditor.dsk(false);
				if (manager == null) {
					return;
				}
				manager.PrintOptions();
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}
			
		void CopyAsImage(object sender, EventArgs e)
		{
			try {
				IconTable manager = ComponentEditor.dsk(false);
				if (manager == null) {
					return;
				}
				manager.ConnectBookmark(false);
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		void ToggleFullScreen(object sender, EventArgs e)
		{
			try {
				IconTable manager = ComponentEditor.dsk(false);
				if (manager == null) {
					return;
				}
				((PackageFactory)manager).ExtractDatabase();
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		/// <summary>
		/// The menu check mark is flipped before the setting is written, so both stay in step from
		/// one read of the old state.
		/// </summary>
		void ToggleStatusBarIcon(object sender, EventArgs e)
		{
			try {
				bool isCurrentlyEnabled = ViewPutIconInStatusBar.State == NSCellStateValue.On;
				ViewPutIconInStatusBar.State = isCurrentlyEnabled ? NSCellStateValue.Off : NSCellStateValue.On;
				DockingPaneProvider.Instance.ShowTrayIcon = !isCurrentlyEnabled;
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		void BringAllToFront(object sender, EventArgs e)
		{
			try {
				ComponentEditor.PublishReference();
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		void OpenGettingStarted(object sender, EventArgs e)
		{
			try {
				NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(ResourceFactory.timerPosition));
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		void GoToAccount(object sender, EventArgs e)
		{
			try {
				bool ok = NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(ResourceFactory.nameAvailable));
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		void ChangeEditions(object sender, EventArgs e)
		{
			try {
				CommandFactory.PublishReference();
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		void DownloadMobileEdition(object sender, EventArgs e)
		{
			try {
				bool ok = NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(ResourceFactory.childTimer));
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		void ShowWelcomeSplash(object sender, EventArgs e)
		{
			try {
				ProjectEditor.IncreaseConfig(true);
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		void OpenKnowledgeBase(object sender, EventArgs e)
		{
			try {
				bool ok = NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(ResourceFactory.managerMap));
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		void EnterLicenseKey(object sender, EventArgs e)
		{
			try {
				new ClientInvoker(false).CopyResource();
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		async void EmailSupport(object sender, EventArgs e)
		{
			try {
				IconTable manager = ComponentEditor.dsk(false);
				// Without a window, the support request falls back to the shared default window.
				NodeSite window = manager == null ?
					BookmarkTree.managerMap :
					((PackageFactory)manager).Window;
				try {
					var kitchenSink = new ExceptionBundle(new EmptySupportException());
					ProcessSettings.IncreaseConfig(kitchenSink);
					try {
						// With no window the screenshot takes a default value; any screenshot or
						// settings failure is ignored so the support email is still sent.
						kitchenSink.Screenshot = window == null ?
							MemorySerializer.managerMap :
							MemoryFactory.IncreaseConfig(window);
					} catch { // Do not care
					}
					try {
						kitchenSink.SerializedSettings = ComponentEditor.SettingStorage.GetPersistedSettingsDump();
					} catch { } // Do not care
					// Cancelling the email flow throws OperationCanceledException, which is
					// swallowed so no error report follows a user cancel.
					await OptionsLoader.IncreaseConfig(window, kitchenSink);
				} catch (OperationCanceledException) {
				}
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		#endregion
	}
}
