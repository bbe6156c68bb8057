/*
 * Keeps the client and server settings in memory, loading them from two JSON files in the product
 * support folder and writing them back on save. The constructor loads both files right away, so
 * the static file names must be set first; a missing or unreadable file yields fresh defaults. The
 * license mode changes the server side: in Free mode only the first configuration's ID, name and
 * Shared value survive loading, and saving only updates that Shared value on disk. Layouts and
 * meta data are read through the injected resource reader from paths of the form name/name.json,
 * .js or .html.
 */
using Seldevel.Licensing;
using System;
using System.Linq;
using MetaUI;
using System.IO;
using Newtonsoft.Json;

namespace Seldevel.Settings
{
	public sealed class SettingStorage : ISettingStorage
	{
        /// <summary>
        /// Replaced by LoadFromDisk and by the Save methods, except that SaveServerSettings in Free
        /// mode leaves the server copy unchanged.
        /// </summary>
        private ClientSettings _clientSettings;
        private ServerSettings _serverSettings;
        /// <summary>
        /// Reads resource text by a relative path such as "ClientSettings/ClientSettings.json".
        /// </summary>
        private ReadResourceFileDelegate GetResourceFile;

        /// <summary>
        /// Returns Unknown until a caller replaces it, so Reload and SaveServerSettings treat the
        /// mode as not Free until then; the constructor's mode argument is not stored here.
        /// </summary>
        public Func<LicenseStatusMode> GetLastEffectiveMode = () => LicenseStatusMode.Unknown;
        public event Action<ServerConfiguration> ServerConfigurationCreated;
        /// <summary>
        /// Must be assigned before construction, because the path properties pass them to
        /// Path.Combine, which throws on null.
        /// </summary>
        public static string CLIENT_SETTINGS_FILE;
        public static string SERVER_SETTINGS_FILE;

        public SettingStorage(LicenseStatusMode lastEffectiveMode, ReadResourceFileDelegate readResourceFile)
        {
            GetResourceFile = readResourceFile;
            LoadFromDisk(lastEffectiveMode);
        }

        public static string AppSettingsFolder
        {
            get
            {
                return Common.ProductStamp.SupportFolder;
            }
        }
        public static string SettingsFileClientPath
        {
            get
            {
                // Each path joins the support folder with one of the static file names.
                return Path.Combine(AppSettingsFolder, CLIENT_SETTINGS_FILE);
            }
        }

        public static string SettingsFileServerPath
        {
            get
            {
                return Path.Combine(AppSettingsFolder, SERVER_SETTINGS_FILE);
            }
        }

        public ClientConfiguration GetDefaultClientConfiguration()
        {
            return _clientSettings.GetDefaultConfiguration();
        }

        public ClientConfiguration GetClientConfiguration(string configID)
        {
            return _clientSettings.GetConfiguration(configID);
        }

        private TraitTree FetchReference(string reference)
        {
            // For reference "ClientSettings" this reads ClientSettings/ClientSettings.js and
            // ClientSettings/ClientSettings.json.
            string js = GetResourceFile($"{reference}/{reference}.js", false);
            string json = GetResourceFile($"{reference}/{reference}.json", true);

            TraitTree result = ReferenceHelper.LoadTree(json);
            // Script text is attached only when the reader returned something.
            if (!string.IsNullOrEmpty(js))
            {
                result.Javascripts.Add(js);
            }
            return result;
        }

        public ServerConfiguration CreateServerConfiguration()
        {
            var retVal = new ServerConfiguration();
            retVal.Name = "New Configuration";
            // Each new configuration gets a fresh GUID as its ID; it is not added to the stored
            // settings here.
            retVal.ID = System.Guid.NewGuid().ToString();

            // Subscribers can fill in the new configuration before it is returned.
            if (ServerConfigurationCreated != null)
            {
                ServerConfigurationCreated(retVal);
            }

            return retVal;
        }

        public string GetPersistedSettingsDump()
        {
            try
            {
                string clientsettings = File.ReadAllText(SettingsFileClientPath);
                string serversettings = File.ReadAllText(SettingsFileServerPath);
                // Client text comes first, then server text, joined by CRLF.
                return $"{clientsettings}\r\n{serversettings}";
            }
            catch(Exception)
            {
                // Any failure, such as one missing file, yields an empty string rather than
                // partial text.
                return string.Empty;
            }
        }

        public void Reload()
        {
            this.LoadFromDisk(GetLastEffectiveMode());
        }

        public void SaveClientSettings(ClientSettings settings)
        {
            // The memory copy is replaced before writing, so it holds the new settings even if the
            // write throws.
            this._clientSettings = settings;
            this.SaveSettings(SettingsFileClientPath, settings);
        }

        public void SaveServerSettings(ServerSettings settings)
        {
            // In Free mode the file on disk is the base: only the first configuration's Shared
            // value is taken from the argument, and the in-memory settings stay as they were; with
            // two configurations passed, the second is ignored.
            if(GetLastEffectiveMode() == LicenseStatusMode.Free)
            {
                var curServerSettings = this.LoadSettings<ServerSettings>(SettingsFileServerPath);
                if (curServerSettings.Configurations.Count > 0)
                {
                    if (settings.Configurations.Count > 0)
                    {
                        curServerSettings.Configurations[0].Shared = settings.Configurations[0].Shared;
                    }
                }
                this.SaveSettings(SettingsFileServerPath, curServerSettings);
            }
            else
            {
                this._serverSettings = settings;
                this.SaveSettings(SettingsFileServerPath, settings);
            }
        }

        public ClientSettings GetClientSettings()
        {
            return this._clientSettings;
        }

        public ServerConfiguration GetServerConfiguration(string engineID = null)
        {
            // An explicit engineID is matched; only null falls back to the default ID, so ""
            // matches no configuration unless one has an empty ID.
            ServerConfiguration retVal = _serverSettings.Configurations.FirstOrDefault(c => c.ID == (engineID ?? _serverSettings.DefaultConfigID));
            if ( retVal == null )
            {
                // With no engineID and no match for DefaultConfigID, the first configuration is
                // returned, or null when the list is empty.
                if (string.IsNullOrEmpty(engineID))
                {
                    retVal = _serverSettings.Configurations.FirstOrDefault();
                }
                else
                {
                    // An unknown engineID falls back to the default lookup without an ID.
                    return GetServerConfiguration();
                }
            }
            return retVal;
        }

        public ServerSettings GetServerSettings()
        {
            return this._serverSettings;
        }

        public LayoutInfo GetClientLayout( LicenseStatusMode mode )
        {
            var retVal = new LayoutInfo();

            var reference = "ClientSettings";

            var layout = FetchReference(reference);
            // Scripts are dropped so Traits holds only the tree; Template stays null.
            layout.Javascripts.Clear();

            retVal.Traits = layout.Serialize();

            return retVal;
        }

        public LayoutInfo GetServerLayout(string metaUIType)
        {
            var retVal = new LayoutInfo();

            string json = GetResourceFile($"{metaUIType}/{metaUIType}.json", true);
            var root = ReferenceHelper.LoadTree(json);
            // References are merged before serializing, and no script text is added, unlike
            // FetchReference.
            ReferenceHelper.MergeReferences(root);

            retVal.Traits = root.Serialize(); 

            return retVal;
        }

        private string GetServerMetaSettings()
        {
            var metaSettings = new MetaSettings();
            metaSettings.Load(this._serverSettings);
            return metaSettings.Serialize(false);
        }

        public IMetaStuff GetServerMetaStuff(string metaUIType)
        {
            LayoutInfo layout = null;
            if (!string.IsNullOrEmpty(metaUIType))
            {
                layout = this.GetServerLayout(metaUIType);
                // The round trip through TraitTree rewrites the traits as compact JSON without
                // indentation.
                var jobj = Newtonsoft.Json.JsonConvert.DeserializeObject<TraitTree>(layout.Traits);
                layout.Traits = Newtonsoft.Json.JsonConvert.SerializeObject(jobj, Newtonsoft.Json.Formatting.None);
            }

            var retval = new MetaStuff();
            // With an empty metaUIType, Traits and Template stay null, but Settings is still
            // filled.
            if (layout != null)
            {
                retval.Traits = layout.Traits;
                retval.Template = layout.Template;
            }
            retval.Settings = this.GetServerMetaSettings();
            return retval;
        }

        private T LoadSettings<T>(string fileName) where T : SettingsBase
        {
            // A missing file, or one that fails to read or parse, gives a new instance with
            // constructor defaults and Initialize applied; the failure only goes to debug output.
            if (File.Exists(fileName))
            {
                try
                {
                    string settings = File.ReadAllText(fileName);
                    return SettingsBase.Deserialize<T>(settings);
                }
                catch
                {
                    System.Diagnostics.Debug.WriteLine($"Something wrong reading { fileName }");
                }
            }
            T retVal = Activator.CreateInstance<T>();
            retVal.Initialize();
            return retVal;
        }

        private void SaveSettings(string fileName, SettingsBase source)
        {
            // Overwrites the whole file; Serialize writes only values that differ from their
            // defaults.
            File.WriteAllText(fileName, source.Serialize());
        }

        public void LoadFromDisk( LicenseStatusMode effectiveMode )
        {
            _clientSettings = LoadSettings<ClientSettings>(SettingsFileClientPath);
            _serverSettings = LoadSettings<ServerSettings>(SettingsFileServerPath);

            bool useFree = effectiveMode == LicenseStatusMode.Free;

            // Free mode rebuilds the server settings in memory only, as one configuration keeping
            // the first one's Shared, ID and Name, or, when none is stored, one whose ID is
            // DefaultConfigID; other configuration fields take their defaults and the file is not
            // changed.
            if (useFree)
            {
                var currentConfigurations = this._serverSettings;
                this._serverSettings = new ServerSettings();
                if (currentConfigurations.Configurations.Count > 0)
                {
                    var newConfig = new ServerConfiguration();
                    newConfig.Shared = currentConfigurations.Configurations[0].Shared;
                    newConfig.ID = currentConfigurations.Configurations[0].ID;
                    newConfig.Name = currentConfigurations.Configurations[0].Name;
                    this._serverSettings.Configurations.Add(newConfig);
                }
                else
                {
                    this._serverSettings.Configurations.Add(
                        new ServerConfiguration()
                        {
                            ID = currentConfigurations.DefaultConfigID
                        });
                }
                // Keeping the stored default ID lets GetServerConfiguration find the kept
                // configuration when the two IDs match.
                this._serverSettings.DefaultConfigID = currentConfigurations.DefaultConfigID;
            }
        }

        public IBaseConfiguration[] GetServerConfigurations()
        {
            // Returns a new array, so later changes to the list do not affect it, though the
            // configuration objects are shared.
            return _serverSettings.Configurations.Cast<IBaseConfiguration>().ToArray();
        }

        public int ConfigurationCount
        {
            get
            {
                return this._serverSettings.Configurations.Count;
            }
        }

        public string GetAlertSettings()
        {
            return string.Empty;
        }

        public IMetaStuff GetMetaStuff(string resource)
        {
            // For resource "Foo" this reads Foo/Foo.json as Traits and Foo/Foo.html as Template
            // without merging references; Settings stays null.
            return new MetaStuff()
            {
                Traits = GetResourceFile($"{resource}/{resource}.json", true),
                Template = GetResourceFile($"{resource}/{resource}.html", false)
            };
        }
    }
}
