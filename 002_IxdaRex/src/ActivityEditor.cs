/*
 * Runs a settings window whose outline tree is shaped by the current license mode and whose right
 * pane shows a scripted HTML page for the selected outline node. Initialize loads the view model,
 * builds the shared configuration context menu, fills the outline and selects the first row. Each
 * selection goes through ShowPage, which points the view model at the node's configuration,
 * fetches the page's HTML from the screen service and rebuilds the page view with a fresh script
 * engine holding the view model, settings, trait tree and license. The context menu edits
 * configurations through the view model and then, except for the move actions, rebuilds the
 * outline.
 */
namespace IxdaRex
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Dynamic;
    using AppKit;
    using CoreGraphics;
    using Seldevel.Licensing;
    using Seldevel.ViewModel;
    /// <summary>
    /// Window controller for the settings window; it owns the view model and the page view and
    /// reacts to outline, button and menu events.
    /// </summary>
    public sealed class ActivityEditor : NSWindowController
    {
        /// <summary>
        /// Created once in Initialize and used by every handler; it is also handed to each page's
        /// script engine, so scripts and menu actions work on the same settings.
        /// </summary>
        private SettingsViewModel viewModel;
        /// <summary>
        /// Renders the HTML of the selected page; its JSEngine is replaced on every ShowPage.
        /// </summary>
        private Method pageView;
        /// <summary>
        /// A single menu shared by every editable configuration node; the handlers find out which
        /// node it was opened on through OutlineView.RightClickedOutlineItem.
        /// </summary>
        private NSMenu configMenu;
        public ActivityEditor()
        {
            SettingsWindow = new Drive();
            SettingsWindow.WillClose += new Action(OnWindowClosed);
            // Places the window at origin 10,10 with a 700 by 500 frame and redraws it at once.
            SettingsWindow.SetFrame(new CGRect(10, 10, 700, 500), true);
            SettingsWindow.Title = BuilderResolver.IncreaseConfig(11952);
            // Runs last because Initialize reaches ContentView through ContentViewController,
            // which is read from the window assigned above.
            Initialize();
        }
        /// <summary>
        /// Raised from OnWindowClosed when the window's WillClose fires.
        /// </summary>
        public event Action WindowClosed;
        /// <summary>
        /// The getter casts Window to Drive, so any other window type assigned here makes reads
        /// throw InvalidCastException.
        /// </summary>
        public Drive SettingsWindow
        {
            get
            {
                return (Drive) Window;
            }
            set
            {
                Window = value;
            }
        }
        /// <summary>
        /// Casts the content view controller to DatabaseSet; ContentView and OutlineView below are
        /// reached through it.
        /// </summary>
        public DatabaseSet SettingsViewController
        {
            get
            {
                return (DatabaseSet) ContentViewController;
            }
            set
            {
                ContentViewController = value;
            }
        }
        public DeviceStream ContentView
        {
            get
            {
                return SettingsViewController.View;
            }
        }
        public ImageContext OutlineView
        {
            get
            {
                return ContentView.OutlineView;
            }
        }
        /// <summary>
        /// The order of steps matters. Load must run before RebuildOutline, which reads
        /// viewModel.Settings. BuildConfigMenu must run before RebuildOutline, because the
        /// Professional branch attaches configMenu to nodes. The handlers are subscribed before row
        /// 0 is selected, so that selection reaches OnOutlineSelectionChanged and the first page is
        /// shown.
        /// </summary>
        private void Initialize()
        {
            // The license is passed as a lambda, so the view model reads
            // ComponentEditor.CurrentLicense each time it needs it rather than keeping the value
            // from construction.
            viewModel = new SettingsViewModel(() => ComponentEditor.CurrentLicense, ComponentEditor.PingServer, ComponentEditor.SettingStorage);
            viewModel.Load();
            pageView = new Method(ContentView.PageScrollView, SolutionHelper.managerMap, SolutionHelper.managerMap.GetResourceString(BuilderResolver.IncreaseConfig(10998)));
            // Script sources that the page asks for by name are loaded through
            // LoadSettingsResource.
            pageView.ScriptSourceProvider = new MemoryConverter(LoadSettingsResource);
            BuildConfigMenu();
            RebuildOutline();
            OutlineView.SelectedItemChanged += new Action<PartitionStack>(OnOutlineSelectionChanged);
            ContentView.ButtonSave.Activated += new EventHandler(OnSaveClicked);
            ContentView.ButtonCancel.Activated += new EventHandler(OnCancelClicked);
            OutlineView.SelectRow(0, false);
        }
        private void OnSaveClicked(object sender, EventArgs e)
        {
            try
            {
                // If Save throws, Close is skipped and the window stays open with the edits still
                // in place; the exception goes to ProcessSite.
                viewModel.Save();
                Close();
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }
        private void OnCancelClicked(object sender, EventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }
        /// <summary>
        /// The handlers are local functions that capture the menu items, so UpdateMenuItems can
        /// change the Enabled state of the same items that were added to the menu.
        /// </summary>
        private void BuildConfigMenu()
        {
            configMenu = new NSMenu();
            // Automatic enabling is turned off so that AppKit does not override the Enabled values
            // set in UpdateMenuItems.
            configMenu.AutoEnablesItems = false;
            var removeItem = new NSMenuItem(BuilderResolver.IncreaseConfig(11055));
            configMenu.AddItem(removeItem);
            removeItem.Activated += new EventHandler(RemoveConfig);
            var newItem = new NSMenuItem(BuilderResolver.IncreaseConfig(11068));
            configMenu.AddItem(newItem);
            newItem.Activated += new EventHandler(CreateConfig);
            var cloneItem = new NSMenuItem(BuilderResolver.IncreaseConfig(6091));
            configMenu.AddItem(cloneItem);
            cloneItem.Activated += new EventHandler(CloneConfig);
            var moveUpItem = new NSMenuItem(BuilderResolver.IncreaseConfig(11075));
            configMenu.AddItem(moveUpItem);
            moveUpItem.Activated += new EventHandler(MoveConfigUp);
            var moveDownItem = new NSMenuItem(BuilderResolver.IncreaseConfig(11090));
            configMenu.AddItem(moveDownItem);
            moveDownItem.Activated += new EventHandler(MoveConfigDown);
            configMenu.Delegate = new IconSet(new Action(UpdateMenuItems));
            // Only remove, move up and move down depend on the node; new and clone are never
            // disabled. When no node lies under the click, the items keep whatever state they had
            // before.
            void UpdateMenuItems()
            {
                PartitionStack item = OutlineView.RightClickedOutlineItem;
                if (item != null)
                {
                    removeItem.Enabled = viewModel.CanRemoveConfig(item.NamedConfigClientRoot);
                    moveUpItem.Enabled = viewModel.CanMoveConfigUp(item.NamedConfigClientRoot);
                    moveDownItem.Enabled = viewModel.CanMoveConfigDown(item.NamedConfigClientRoot);
                }
            }
            // Configurations are identified by the string value under a resolved key of the client
            // root. After the rebuild the old selection may no longer exist, so row 0 is selected
            // as a fallback and the page is shown explicitly.
            void RemoveConfig(object sender, EventArgs e)
            {
                try
                {
                    PartitionStack item = OutlineView.RightClickedOutlineItem;
                    if (item != null)
                    {
                        viewModel.RemoveConfigID(item.NamedConfigClientRoot[BuilderResolver.IncreaseConfig(11993)].ValueStr);
                        RebuildOutline();
                        if (OutlineView.SelectedOutlineItem == null)
                        {
                            OutlineView.SelectRow(0, false);
                        }
                        ShowPage(OutlineView.SelectedOutlineItem);
                    }
                }
                catch (Exception ex)
                {
                    ProcessSite.Instance.IncreaseConfig(ex);
                }
            }
            // Create does not depend on the clicked node and leaves the selection as it is after
            // the rebuild.
            void CreateConfig(object sender, EventArgs e)
            {
                try
                {
                    viewModel.CreateNewConfig();
                    RebuildOutline();
                }
                catch (Exception ex)
                {
                    ProcessSite.Instance.IncreaseConfig(ex);
                }
            }
            void CloneConfig(object sender, EventArgs e)
            {
                try
                {
                    PartitionStack item = OutlineView.RightClickedOutlineItem;
                    if (item != null)
                    {
                        viewModel.CloneConfigID(item.NamedConfigClientRoot[BuilderResolver.IncreaseConfig(11993)].ValueStr);
                        RebuildOutline();
                    }
                }
                catch (Exception ex)
                {
                    ProcessSite.Instance.IncreaseConfig(ex);
                }
            }
            // These two only reorder in the view model; no RebuildOutline follows here.
            void MoveConfigUp(object sender, EventArgs e)
            {
                try
                {
                    PartitionStack item = OutlineView.RightClickedOutlineItem;
                    if (item != null)
                    {
                        viewModel.MoveConfigUp(item.NamedConfigClientRoot[BuilderResolver.IncreaseConfig(11993)].ValueStr);
                    }
                }
                catch (Exception ex)
                {
                    ProcessSite.Instance.IncreaseConfig(ex);
                }
            }
            void MoveConfigDown(object sender, EventArgs e)
            {
                try
                {
                    PartitionStack item = OutlineView.RightClickedOutlineItem;
                    if (item != null)
                    {
                        viewModel.MoveConfigDown(item.NamedConfigClientRoot[BuilderResolver.IncreaseConfig(11993)].ValueStr);
                    }
                }
                catch (Exception ex)
                {
                    ProcessSite.Instance.IncreaseConfig(ex);
                }
            }
        }
        /// <summary>
        /// Takes the client and server configuration lists from the settings and defaults
        /// CurrentConfigMeta to the first server entry, so at least one entry must exist. The tree
        /// is then refilled by license mode. Free gets one page bound to the first configuration.
        /// Other modes first get two pages bound to no configuration. Professional then adds one
        /// editable node per server configuration, each with two child pages. Any other mode
        /// instead adds those two pages bound to the first configuration.
        /// </summary>
        private void RebuildOutline()
        {
            var clientConfigs = viewModel.Settings.GetSetting(BuilderResolver.IncreaseConfig(11109));
            var serverConfigs = viewModel.Settings.GetSetting(BuilderResolver.IncreaseConfig(11168));
            viewModel.CurrentConfigMeta = serverConfigs.Children[0];
            var mode = ComponentEditor.CurrentLicense.EffectiveMode;
            var tree = OutlineView.ItemTree;
            tree.Children.Clear();
            if (mode == LicenseStatusMode.Free)
            {
                tree.Children.Add(new PartitionStack
                {
                    Name = BuilderResolver.IncreaseConfig(11227),
                    TemplateName = BuilderResolver.IncreaseConfig(11242),
                    NamedConfigServerRoot = serverConfigs.Children[0],
                    NamedConfigClientRoot = clientConfigs.Children[0],
                });
            }
            else
            {
                tree.Children.Add(new PartitionStack
                {
                    Name = BuilderResolver.IncreaseConfig(11295),
                    TemplateName = BuilderResolver.IncreaseConfig(11310),
                });
                tree.Children.Add(new PartitionStack
                {
                    Name = BuilderResolver.IncreaseConfig(11353),
                    TemplateName = BuilderResolver.IncreaseConfig(11382),
                });
                if (mode == LicenseStatusMode.Professional)
                {
                    foreach (var serverConfig in serverConfigs.Children)
                    {
                        // Pairs each server configuration with the client configuration that has
                        // the same key value; First throws InvalidOperationException when no
                        // client entry matches. For example, server keys A and B produce two
                        // nodes, each bound to the client entry with the matching key.
                        var clientConfig = clientConfigs.Children.First(config => config[BuilderResolver.IncreaseConfig(11993)].ValueStr == serverConfig[BuilderResolver.IncreaseConfig(11993)].ValueStr);
                        var configNode = new PartitionStack
                        {
                            Name = clientConfig[BuilderResolver.IncreaseConfig(5562)].Value.ToString(),
                            Editable = true,
                            TemplateName = BuilderResolver.IncreaseConfig(11427),
                            NamedConfigServerRoot = serverConfig,
                            NamedConfigClientRoot = clientConfig,
                            Menu = configMenu,
                            Children = new List<PartitionStack>(),
                        };
                        configNode.Children.Add(new PartitionStack
                        {
                            Name = BuilderResolver.IncreaseConfig(11227),
                            TemplateName = BuilderResolver.IncreaseConfig(11242),
                            NamedConfigServerRoot = serverConfig,
                            NamedConfigClientRoot = clientConfig,
                        });
                        configNode.Children.Add(new PartitionStack
                        {
                            Name = BuilderResolver.IncreaseConfig(11484),
                            TemplateName = BuilderResolver.IncreaseConfig(11497),
                            NamedConfigServerRoot = serverConfig,
                            NamedConfigClientRoot = clientConfig,
                            MergePacketType = true,
                        });
                        // Keeps the node's label in step with the name setting: a change to the
                        // setting renames the node and redraws just that row.
                        clientConfig[BuilderResolver.IncreaseConfig(5562)].OnChange += setting =>
                        {
                            configNode.Name = setting.ValueStr;
                            OutlineView.ReloadItem(configNode, false);
                        };
                        tree.Children.Add(configNode);
                    }
                }
                else
                {
                    tree.Children.Add(new PartitionStack
                    {
                        Name = BuilderResolver.IncreaseConfig(11227),
                        TemplateName = BuilderResolver.IncreaseConfig(11242),
                        NamedConfigServerRoot = serverConfigs.Children[0],
                        NamedConfigClientRoot = clientConfigs.Children[0],
                    });
                    tree.Children.Add(new PartitionStack
                    {
                        Name = BuilderResolver.IncreaseConfig(11484),
                        TemplateName = BuilderResolver.IncreaseConfig(11497),
                        NamedConfigServerRoot = serverConfigs.Children[0],
                        NamedConfigClientRoot = clientConfigs.Children[0],
                        MergePacketType = true,
                    });
                }
            }
            OutlineView.NoteNumberOfRowsChanged();
            OutlineView.ReloadData();
            // Passing null with true expands the whole tree from the root, so configuration
            // children are visible at once.
            OutlineView.ExpandItem(null, true);
        }
        private void OnOutlineSelectionChanged(PartitionStack item)
        {
            ShowPage(item);
        }
        /// <summary>
        /// PingTypeChanged is detached while the page is being set up, so SetInitialPingType does
        /// not reach OnPingTypeChanged. The finally block reattaches it even when a step throws.
        /// Because the handler is always removed before it is added, exactly one subscription
        /// exists after any call.
        /// </summary>
        private void ShowPage(PartitionStack item)
        {
            viewModel.PingTypeChanged -= OnPingTypeChanged;
            try
            {
                ScreenService.IScreenResponse response = null;
                // Nodes without a server root, such as the two unbound top pages, keep whichever
                // CurrentConfigMeta was set before.
                if (item.NamedConfigServerRoot != null)
                {
                    viewModel.CurrentConfigMeta = item.NamedConfigServerRoot;
                }
                var request = new LineList
                {
                    Page = item.TemplateName,
                };
                if (item.MergePacketType)
                {
                    viewModel.SetInitialPingType();
                    request.RequestParams = new ExpandoObject();
                    ((IDictionary<string, object>) request.RequestParams)[BuilderResolver.IncreaseConfig(11548)] = viewModel.GetPingType();
                }
                response = ComponentEditor.ScreenService.GetPage(request);
                if (item.NamedConfigServerRoot != null && item.NamedConfigClientRoot != null)
                {
                    // Aliases are built from the client root's position in the client list; with
                    // index 2, both aliases become their resolved prefix, then 2, then the shared
                    // resolved suffix. A node whose client root is no longer in the list raises an
                    // exception that names that configuration.
                    int index = viewModel.Settings[BuilderResolver.IncreaseConfig(11109)].Children.IndexOf(item.NamedConfigClientRoot);
                    if (index < 0)
                    {
                        throw new Exception(BuilderResolver.IncreaseConfig(11573) + item.NamedConfigClientRoot[BuilderResolver.IncreaseConfig(5562)].Value + BuilderResolver.IncreaseConfig(11588));
                    }
                    viewModel.Settings.Aliases[BuilderResolver.IncreaseConfig(11627)] = BuilderResolver.IncreaseConfig(11686) + index + BuilderResolver.IncreaseConfig(11747);
                    viewModel.Settings.Aliases[BuilderResolver.IncreaseConfig(11750)] = BuilderResolver.IncreaseConfig(11809) + index + BuilderResolver.IncreaseConfig(11747);
                }
                else
                {
                    // Unbound pages get no aliases, so they cannot see the aliases left by the
                    // previously shown configuration.
                    viewModel.Settings.Aliases.Remove(BuilderResolver.IncreaseConfig(11627));
                    viewModel.Settings.Aliases.Remove(BuilderResolver.IncreaseConfig(11750));
                }
                // Each page gets a newly created engine built with four types, before the page
                // globals are set on it.
                pageView.JSEngine = new ProjectInfo(null, new[]
                {
                    Type.GetTypeFromHandle(ViewInfo.IncreaseConfig()),
                    Type.GetTypeFromHandle(MenuTable.IncreaseConfig()),
                    Type.GetTypeFromHandle(DirectoryProvider.IncreaseConfig()),
                    Type.GetTypeFromHandle(StubOptions.IncreaseConfig()),
                }, false);
                pageView.JSEngine.SetValue(BuilderResolver.IncreaseConfig(11870), viewModel);
                pageView.JSEngine.SetValue(BuilderResolver.IncreaseConfig(3756), viewModel.Settings);
                pageView.JSEngine.SetValue(BuilderResolver.IncreaseConfig(11889), viewModel.TraitTree);
                pageView.JSEngine.SetValue(BuilderResolver.IncreaseConfig(11908), viewModel.TraitTree.Root);
                pageView.JSEngine.SetValue(BuilderResolver.IncreaseConfig(7641), ComponentEditor.CurrentLicense);
                // Passed as a delegate, so the script reads PingTypeTemplate when it calls it, not
                // when the page is built.
                pageView.JSEngine.SetValue(BuilderResolver.IncreaseConfig(11921), new Func<string>(GetPingTypeTemplate));
                // Runs last, after every global has been set on the new engine.
                pageView.RebuildControl(response.HTML);
            }
            finally
            {
                viewModel.PingTypeChanged += OnPingTypeChanged;
            }
        }
        private void OnPingTypeChanged(string pingType)
        {
        }
        private void OnWindowClosed()
        {
            try
            {
                // Exceptions thrown by subscribers go to ProcessSite instead of escaping into the
                // window's close.
                WindowClosed?.Invoke();
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }
        private static string LoadSettingsResource(string name)
        {
            // The resource path is a resolved folder key joined with the requested name.
            return SolutionHelper.dux(System.IO.Path.Combine(BuilderResolver.IncreaseConfig(3756), name), true);
        }
        private string GetPingTypeTemplate()
        {
            return viewModel.PingTypeTemplate;
        }
    }
}
