/*
 * Keeps the state of a settings editor: a layout tree (TraitTree) and a merged MetaSettings tree
 * whose root holds the client settings as its first child and, when the server supplied any, the
 * server settings as its second. Load reads the client layout and settings from storage and
 * fetches server metadata through IPingServer. It then merges the server layout into the client
 * one, pairs client configurations with server ones, and builds the merged tree. The editing
 * methods add, clone, move and remove configurations by ID in both the 11109 list (where
 * CreateNewConfig puts client nodes) and the 11168 list (where it puts server nodes), so the two
 * lists stay in step. Save writes the client part back to storage, then updates and sends the
 * server part. Load must run first, since the other members read _clientSettings, TraitTree and
 * Settings without creating them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MetaUI;
using Newtonsoft.Json;
using IxdaRex;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Settings;

namespace Seldevel.ViewModel
{
	public class SettingsViewModel
	{
		/// <summary>
		/// The configuration node that GetPingType, SetInitialPingType and SetPingType work on; the
		/// last two dereference it without a null check, so it must be set before they are called.
		/// </summary>
		private MetaSetting _currentConfigMeta;

		/// <summary>
		/// Filled by SetPingType from the Template of the chosen packet type's metadata.
		/// </summary>
		public string PingTypeTemplate;

		/// <summary>
		/// Loaded by Load; PrepareClientConfigurations rebuilds its Configurations list, and Save
		/// writes into it and stores it.
		/// </summary>
		private ClientSettings _clientSettings;

		public TraitTree TraitTree;

		private MetaSettings _metaSettings;

		private ISettingStorage _storage;

		private IPingServer _pingServer;

		private Func<ILicense> _currentLicenseGetter;

		/// <summary>
		/// Client configurations that no available server configuration matched by ID; they are
		/// kept out of the editable list and appended back to the stored settings by Save.
		/// </summary>
		private List<ClientConfiguration> _hiddenClientConfigs = new List<ClientConfiguration>();

		public MetaSetting CurrentConfigMeta
		{
			get
			{
				return _currentConfigMeta;
			}
			set
			{
				_currentConfigMeta = value;
			}
		}

		public MetaSettings Settings
		{
			get
			{
				return _metaSettings;
			}
			set
			{
				_metaSettings = value;
				// Keeps the layout tree pointed at the current settings tree; Load creates
				// TraitTree before calling MergeSettings, so the link is made on load.
				if (TraitTree != null)
				{
					TraitTree.Settings = Settings;
				}
			}
		}

		public SettingsViewModel(Func<ILicense> currentLicenseGetter, IPingServer pingServer, ISettingStorage storage)
		{
			_storage = storage;
			_pingServer = pingServer;
			_currentLicenseGetter = currentLicenseGetter;
		}

		/// <summary>
		/// Raised by SetPingType with the type name, after PingTypeTemplate has been updated.
		/// </summary>
		public event Action<string> PingTypeChanged;

		/// <summary>
		/// Merges only top-level traits. Each incoming trait replaces an existing one that matches
		/// on Name, SettingPath, Type and DisplayName under RegistrySerializer.IncreaseConfig.
		/// Because a match is removed and the incoming trait appended, a replaced trait moves to
		/// the end of the list. If either tree lacks a root or child list, nothing changes.
		/// </summary>
		public void MergeLayouts(TraitTree incomingTree)
		{
			if (incomingTree == null || incomingTree.Root == null || incomingTree.Root.Children == null || TraitTree == null || TraitTree.Root == null || TraitTree.Root.Children == null)
			{
				return;
			}
			foreach (Trait incoming in incomingTree.Root.Children)
			{
				Trait existing = null;
				foreach (Trait candidate in TraitTree.Root.Children)
				{
					if (RegistrySerializer.IncreaseConfig(candidate.Name, incoming.Name) && RegistrySerializer.IncreaseConfig(candidate.SettingPath, incoming.SettingPath) && RegistrySerializer.IncreaseConfig(candidate.Type, incoming.Type) && RegistrySerializer.IncreaseConfig(candidate.DisplayName, incoming.DisplayName))
					{
						existing = candidate;
						break;
					}
				}
				if (existing != null)
				{
					TraitTree.Root.Children.Remove(existing);
				}
				TraitTree.Root.AddChild(incoming);
			}
		}

		/// <summary>
		/// Pairs the stored client configurations with the server's list under the 118082 path.
		/// Without pro mode and with two or more server entries, only the first is offered. For
		/// example, if the server has A, B and C, non-pro mode and the client holds A and B: A is
		/// kept, B goes to _hiddenClientConfigs, and nothing new is created. The resulting list
		/// holds the kept configurations in their original order, followed by new ones in server
		/// order.
		/// </summary>
		public void PrepareClientConfigurations(MetaSettings serverSettings)
		{
			MetaSetting configurations = serverSettings.GetSetting(BuilderResolver.IncreaseConfig(118082), AspectTree.managerMap);
			List<MetaSetting> available = new List<MetaSetting>();
			if (_currentLicenseGetter().IsProMode() || configurations.Children.Count < 2)
			{
				available.AddRange(configurations.Children);
			}
			else
			{
				available.Add(configurations.Children[0]);
			}
			List<ClientConfiguration> existingConfigs = new List<ClientConfiguration>();
			// The old list is copied before Clear so the loop below can walk it while the live
			// list is refilled.
			existingConfigs.AddRange(_clientSettings.Configurations);
			_clientSettings.Configurations.Clear();
			foreach (ClientConfiguration config in existingConfigs)
			{
				bool matched = false;
				foreach (MetaSetting serverConfig in available)
				{
					MetaSetting idSetting = serverConfig.GetSetting(BuilderResolver.IncreaseConfig(11993));
					if (idSetting != null && RegistrySerializer.IncreaseConfig(idSetting.GetValue<string>(), config.ID))
					{
						_clientSettings.Configurations.Add(config);
						// Consuming the matched server entry stops a second client configuration
						// with the same ID from pairing with it; the break that follows leaves the
						// enumeration of the changed list at once.
						available.Remove(serverConfig);
						matched = true;
						break;
					}
				}
				if (!matched)
				{
					_hiddenClientConfigs.Add(config);
				}
			}
			// Server entries left unpaired become new client configurations, built from their
			// 118111 part, 11993 ID and 5562 name.
			foreach (MetaSetting serverConfig in available)
			{
				MetaSetting idSetting = serverConfig.GetSetting(BuilderResolver.IncreaseConfig(11993));
				SharedConfiguration sharedConfiguration = new SharedConfiguration();
				serverConfig.GetSetting(BuilderResolver.IncreaseConfig(118111)).Save(sharedConfiguration);
				ClientConfiguration clientConfiguration = new ClientConfiguration(sharedConfiguration);
				clientConfiguration.ID = idSetting.GetValue<string>();
				clientConfiguration.Name = serverConfig.GetSetting(BuilderResolver.IncreaseConfig(5562)).GetValue<string>();
				clientConfiguration.DisplaySettings = new DisplaySettings(clientConfiguration);
				_clientSettings.Configurations.Add(clientConfiguration);
			}
		}

		/// <summary>
		/// The client settings are converted into a MetaSettings whose root becomes the first
		/// child; with a null server tree (as Load passes when server metadata is incomplete) only
		/// the client part is present.
		/// </summary>
		public void MergeSettings(MetaSettings serverSettings)
		{
			MetaSettings clientMeta = new MetaSettings();
			clientMeta.Load(_clientSettings);
			MetaSettings merged = new MetaSettings();
			merged.Root.AddChild(clientMeta.Root);
			if (serverSettings != null)
			{
				merged.Root.AddChild(serverSettings.Root);
			}
			Settings = merged;
		}

		/// <summary>
		/// True only when the node is in the 11109 list and not already first.
		/// </summary>
		public bool CanMoveConfigUp(MetaSetting clientSettings)
		{
			return Settings[BuilderResolver.IncreaseConfig(11109)].Children.IndexOf(clientSettings) > 0;
		}

		public bool CanMoveConfigDown(MetaSetting clientSettings)
		{
			return Settings[BuilderResolver.IncreaseConfig(11109)].Children.IndexOf(clientSettings) < Settings[BuilderResolver.IncreaseConfig(11109)].Children.Count - 1;
		}

		/// <summary>
		/// Stays false while one configuration is left, so the list never becomes empty through
		/// this check.
		/// </summary>
		public bool CanRemoveConfig(MetaSetting ClientSetting)
		{
			return Settings.GetSetting(BuilderResolver.IncreaseConfig(11109), AspectTree.managerMap).Children.Count > 1;
		}

		/// <summary>
		/// The ID is looked up separately in both lists, and each hit is moved one place earlier
		/// (index 2 becomes 1), so paired entries keep matching positions while the lists are in
		/// step.
		/// </summary>
		public void MoveConfigUp(string configId)
		{
			MetaSetting config = SearchConfigForID(BuilderResolver.IncreaseConfig(11109), configId);
			if (config != null)
			{
				MetaSetting parent = config.Parent;
				int index = parent.Children.IndexOf(config);
				if (index > 0)
				{
					parent.Children.Remove(config);
					parent.Children.Insert(index - 1, config);
				}
			}
			config = SearchConfigForID(BuilderResolver.IncreaseConfig(11168), configId);
			if (config != null)
			{
				MetaSetting serverParent = config.Parent;
				int index = serverParent.Children.IndexOf(config);
				if (index > 0)
				{
					serverParent.Children.Remove(config);
					serverParent.Children.Insert(index - 1, config);
				}
			}
		}

		public void MoveConfigDown(string configId)
		{
			MetaSetting config = SearchConfigForID(BuilderResolver.IncreaseConfig(11109), configId);
			if (config != null)
			{
				MetaSetting parent = config.Parent;
				int index = parent.Children.IndexOf(config);
				// The upper bound leaves the last entry in place; moving it would insert past the
				// end.
				if (index >= 0 && index < parent.Children.Count - 1)
				{
					parent.Children.Remove(config);
					parent.Children.Insert(index + 1, config);
				}
			}
			config = SearchConfigForID(BuilderResolver.IncreaseConfig(11168), configId);
			if (config != null)
			{
				MetaSetting serverParent = config.Parent;
				int index = serverParent.Children.IndexOf(config);
				if (index >= 0 && index < serverParent.Children.Count - 1)
				{
					serverParent.Children.Remove(config);
					serverParent.Children.Insert(index + 1, config);
				}
			}
		}

		/// <summary>
		/// Returns the first child under path whose 11993 setting matches matchId; a child without
		/// that setting is compared using a null ID. A missing path node or child list gives null.
		/// </summary>
		public MetaSetting SearchConfigForID(string path, string matchId)
		{
			MetaSetting parent = Settings[path];
			if (parent != null && parent.Children != null)
			{
				foreach (MetaSetting item in parent.Children)
				{
					MetaSetting idSetting = item[BuilderResolver.IncreaseConfig(11993)];
					string id = (idSetting == null) ? null : idSetting.ValueStr;
					if (RegistrySerializer.IncreaseConfig(id, matchId))
					{
						return item;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Removes at most one entry per list; the break right after RemoveAt prevents the shifted
		/// indexes from being revisited. Every child must have an 11993 setting, since its ValueStr
		/// is read without a null check.
		/// </summary>
		public void RemoveConfigID(string ConfigID)
		{
			MetaSetting clientConfigs = Settings[BuilderResolver.IncreaseConfig(11109)];
			for (int i = 0; i < clientConfigs.Children.Count(); i++)
			{
				if (RegistrySerializer.IncreaseConfig(clientConfigs.Children[i][BuilderResolver.IncreaseConfig(11993)].ValueStr, ConfigID))
				{
					clientConfigs.Children.RemoveAt(i);
					break;
				}
			}
			MetaSetting serverConfigs = Settings[BuilderResolver.IncreaseConfig(11168)];
			for (int j = 0; j < serverConfigs.Children.Count(); j++)
			{
				if (RegistrySerializer.IncreaseConfig(serverConfigs.Children[j][BuilderResolver.IncreaseConfig(11993)].ValueStr, ConfigID))
				{
					serverConfigs.Children.RemoveAt(j);
					break;
				}
			}
		}

		/// <summary>
		/// Creates a client node with a new GUID ID and the 118124 default name, and a fresh server
		/// configuration from _pingServer with that ID written at the 118145 path. The two are
		/// appended to their lists and the ID is returned.
		/// </summary>
		public string CreateNewConfig()
		{
			ClientConfiguration clientConfiguration = new ClientConfiguration(new SharedConfiguration());
			clientConfiguration.ID = Guid.NewGuid().ToString();
			clientConfiguration.Name = BuilderResolver.IncreaseConfig(118124);
			MetaSettings clientMeta = new MetaSettings(clientConfiguration);
			MetaSetting clientConfigs = Settings.GetSetting(BuilderResolver.IncreaseConfig(11109), AspectTree.managerMap);
			clientConfigs.AddChild(clientMeta.Root);
			MetaSettings serverConfig = _pingServer.GetNewServerConfig();
			serverConfig.GetSetting(BuilderResolver.IncreaseConfig(118145), AspectTree.managerMap).SetValue(clientConfiguration.ID);
			MetaSetting serverConfigs = Settings.GetSetting(BuilderResolver.IncreaseConfig(11168), AspectTree.managerMap);
			serverConfigs.AddChild(serverConfig.Root);
			return clientConfiguration.ID;
		}

		/// <summary>
		/// Copies the client and server nodes that carry cloneID. Both copies get one new GUID and
		/// a name built by ConfigSet.IncreaseConfig from the client name, so they share the same
		/// name. The client copy is appended before the server lookup, so it stays in place if the
		/// second exception is thrown.
		/// </summary>
		public string CloneConfigID(string cloneID)
		{
			string newId = Guid.NewGuid().ToString();
			MetaSetting clientConfig = SearchConfigForID(BuilderResolver.IncreaseConfig(11109), cloneID);
			if (clientConfig == null)
			{
				throw new Exception(BuilderResolver.IncreaseConfig(118190) + cloneID + BuilderResolver.IncreaseConfig(118219));
			}
			MetaSetting clientCopy = clientConfig.Copy(new MetaSetting(), false);
			clientCopy[BuilderResolver.IncreaseConfig(11993)].SetValue(newId);
			clientCopy[BuilderResolver.IncreaseConfig(5562)].SetValue(ConfigSet.IncreaseConfig(clientConfig[BuilderResolver.IncreaseConfig(5562)].ValueStr, BuilderResolver.IncreaseConfig(118244)));
			clientConfig.Parent.AddChild(clientCopy);
			MetaSetting serverConfig = SearchConfigForID(BuilderResolver.IncreaseConfig(11168), cloneID);
			if (serverConfig == null)
			{
				throw new Exception(BuilderResolver.IncreaseConfig(118259) + cloneID + BuilderResolver.IncreaseConfig(118219));
			}
			MetaSetting serverCopy = serverConfig.Copy(new MetaSetting(), false);
			serverCopy[BuilderResolver.IncreaseConfig(11993)].SetValue(newId);
			serverCopy[BuilderResolver.IncreaseConfig(5562)].SetValue(ConfigSet.IncreaseConfig(clientConfig[BuilderResolver.IncreaseConfig(5562)].ValueStr, BuilderResolver.IncreaseConfig(118244)));
			serverConfig.Parent.AddChild(serverCopy);
			return newId;
		}

		/// <summary>
		/// Order matters here: TraitTree must exist before MergeLayouts has a target, and
		/// _clientSettings must exist before PrepareClientConfigurations and MergeSettings. When
		/// the server metadata is missing or incomplete, the server steps are skipped and
		/// metaSettings stays null.
		/// </summary>
		public void Load()
		{
			ILicense licence = _currentLicenseGetter();
			LayoutInfo clientLayout = _storage.GetClientLayout(licence.EffectiveMode);
			TraitTree = JsonConvert.DeserializeObject<TraitTree>(clientLayout.Traits);
			_clientSettings = _storage.GetClientSettings();
			MetaSettings metaSettings = null;
			IMetaStuff settingMetaUI = _pingServer.GetSettingMetaUI(BuilderResolver.IncreaseConfig(118363));
			if (settingMetaUI != null && settingMetaUI.Traits != null && settingMetaUI.Settings != null)
			{
				metaSettings = MetaSettings.Deserialize(settingMetaUI.Settings);
				metaSettings.Init();
				TraitTree traitTree = JsonConvert.DeserializeObject<TraitTree>(settingMetaUI.Traits);
				MergeLayouts(traitTree);
				PrepareClientConfigurations(metaSettings);
			}
			MergeSettings(metaSettings);
		}

		/// <summary>
		/// Reads the 118396 value under the 11484 node; returns an empty string when there is no
		/// current configuration or no 11484 node.
		/// </summary>
		public string GetPingType()
		{
			if (_currentConfigMeta != null)
			{
				MetaSetting packetSetting = _currentConfigMeta[BuilderResolver.IncreaseConfig(11484)];
				if (packetSetting != null)
				{
					MetaSetting typeSetting = packetSetting[BuilderResolver.IncreaseConfig(118396)];
					return typeSetting.ValueStr;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Reapplies the stored type. Reset is true only when the 118417 options node has no
		/// children, so options already present are kept.
		/// </summary>
		public void SetInitialPingType()
		{
			MetaSetting packetSetting = _currentConfigMeta[BuilderResolver.IncreaseConfig(11484)];
			MetaSetting typeSetting = packetSetting[BuilderResolver.IncreaseConfig(118396)];
			MetaSetting optionsSetting = packetSetting[BuilderResolver.IncreaseConfig(118417)];
			if (!string.IsNullOrEmpty(typeSetting.ValueStr))
			{
				bool hasOptions = optionsSetting.Children != null && optionsSetting.Children.Count > 0;
				SetPingType(typeSetting.ValueStr, !hasOptions);
			}
		}

		/// <summary>
		/// An unknown type (null metadata) changes nothing and raises no event. Otherwise the
		/// type's layout is merged, and its settings root is renamed to the 118417 name before
		/// AddWithChildren attaches it under the 11484 node, with reset passed through.
		/// </summary>
		public void SetPingType(string pingTypeName, bool reset = true)
		{
			IMetaStuff packetTypeMeta = _pingServer.GetPacketTypeMeta(pingTypeName);
			if (packetTypeMeta == null)
			{
				return;
			}
			TraitTree traitTree = JsonConvert.DeserializeObject<TraitTree>(packetTypeMeta.Traits);
			MergeLayouts(traitTree);
			MetaSettings metaSettings = MetaSettings.Deserialize(packetTypeMeta.Settings);
			metaSettings.Root.Name = BuilderResolver.IncreaseConfig(118417);
			_currentConfigMeta[BuilderResolver.IncreaseConfig(11484)].AddWithChildren(metaSettings.Root, reset);
			PingTypeTemplate = packetTypeMeta.Template;
			if (PingTypeChanged != null)
			{
				PingTypeChanged(pingTypeName);
			}
		}

		/// <summary>
		/// The client part (118452 path) is saved and stored first. If no server root exists at the
		/// 118481 path, saving stops there.
		/// </summary>
		public void Save()
		{
			MetaSetting setting = Settings[BuilderResolver.IncreaseConfig(118452)];
			setting.Save(_clientSettings);
			_clientSettings.Configurations.AddRange(_hiddenClientConfigs);
			_storage.SaveClientSettings(_clientSettings);
			MetaSetting serverRoot = Settings.GetSetting(BuilderResolver.IncreaseConfig(118481), AspectTree.managerMap);
			if (serverRoot == null)
			{
				return;
			}
			MetaSetting serverConfigs = Settings[BuilderResolver.IncreaseConfig(11168)];
			if (serverConfigs != null && serverConfigs.Children != null)
			{
				for (int i = 0; i < serverConfigs.Children.Count; i++)
				{
					MetaSetting config = serverConfigs.Children[i];
					// Each server configuration is paired with the client configuration whose ID
					// matches its 11993 value. Its name is copied only when non-empty, and the
					// client's Shared object is passed to the 118111 part's Save, as
					// PrepareClientConfigurations does for new entries.
					ClientConfiguration clientConfiguration = _clientSettings.Configurations.FirstOrDefault((ClientConfiguration c) => RegistrySerializer.IncreaseConfig(c.ID, config[BuilderResolver.IncreaseConfig(11993)].ValueStr));
					if (clientConfiguration != null)
					{
						if (!string.IsNullOrEmpty(clientConfiguration.Name))
						{
							config[BuilderResolver.IncreaseConfig(5562)].SetValue(clientConfiguration.Name);
						}
						config[BuilderResolver.IncreaseConfig(118111)].Save(clientConfiguration.Shared);
					}
				}
			}
			// The server root is wrapped in a new MetaSettings because SaveMetaSettings takes a
			// whole tree.
			MetaSettings metaSettings = new MetaSettings();
			metaSettings.Root = serverRoot;
			_pingServer.SaveMetaSettings(metaSettings);
		}
	}
}
