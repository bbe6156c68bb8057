/*
 * Builds a fixed list of plugin entries and stores, loads and deletes settings as files in the app
 * data folder. Construction crosses five directories with two names to make ten PluginDesigner
 * entries, then appends two Resource entries. Saving writes two settings files and, when the app
 * bundle holds a matching file, the SHA-256 hex of its text. Loading compares that stored hash
 * with the current bundled file to decide whether bundled data replaces the saved data.
 * DeleteSettings removes the two settings files but leaves the hash file.
 */
using System;
using System.Collections.Generic;

using Foundation;
using Seldevel.Licensing;

namespace IxdaRex
{
    public sealed class SelectionProvider : ReferenceLayout
    {
        private List<EditorProvider> _plugins;
        private Func<ILicense> _licenseProvider;

        /// <summary>
        /// These paths are recomputed on every access from the current app data directory.
        /// </summary>
        public static string PluginFilePath
        {
            get { return System.IO.Path.Combine(StubScope.AppDataDirectory, BuilderResolver.IncreaseConfig(7915)); }
        }

        public static string TextFileFilePath
        {
            get { return System.IO.Path.Combine(StubScope.AppDataDirectory, BuilderResolver.IncreaseConfig(7946)); }
        }

        public static string LicenseFilePath
        {
            get { return System.IO.Path.Combine(StubScope.AppDataDirectory, BuilderResolver.IncreaseConfig(7975)); }
        }

        public SelectionProvider(Func<ILicense> licenseProvider)
        {
            _licenseProvider = licenseProvider;
            LoadPlugins();
        }

        public IEnumerable<EditorProvider> Plugins
        {
            get { return _plugins; }
        }

        private void LoadPlugins()
        {
            // Each NSSearchPath lookup takes element [0] and throws if the list is empty; array
            // order matters because each index is embedded in the plugin names.
            var directories = new[]
            {
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                NSSearchPath.GetDirectories(NSSearchPathDirectory.ApplicationSupportDirectory, NSSearchPathDomain.User, true)[0],
                NSSearchPath.GetDirectories(NSSearchPathDirectory.CachesDirectory, NSSearchPathDomain.User, true)[0],
                NSSearchPath.GetDirectories(NSSearchPathDirectory.CachesDirectory, NSSearchPathDomain.Local, true)[0],
                BuilderResolver.IncreaseConfig(8016)
            };

            var names = new[]
            {
                ActionFactory.DisposeToolbox(),
                ActionFactory.ProcessTextFile()
            };

            _plugins = new List<EditorProvider>();

            for (int i = 0; i < directories.Length; i++)
            {
                for (int j = 0; j < names.Length; j++)
                {
                    // Each name combines name j with the indices as text; for example, the fourth
                    // directory and second name pass "3" and "1".
                    var plugin = new PluginDesigner(directories[i], TextFileFactory.IncreaseConfig(names[j], i.ToString(), j.ToString()), _licenseProvider);
                    // Only entries built from the first name receive this caption.
                    if (j == 0)
                        plugin.captionHandle = BuilderResolver.IncreaseConfig(8025);

                    _plugins.Add(plugin);
                }
            }

            foreach (var name in names)
                _plugins.Add(new Resource(name));
        }

        /// <summary>
        /// Returns the first matching file in a fixed folder inside the app bundle, or null when
        /// the folder is absent or empty; Directory.GetFiles does not guarantee order, so with
        /// several matches the choice is arbitrary.
        /// </summary>
        private string FindBundledFile()
        {
            var directory = System.IO.Path.Combine(NSBundle.MainBundle.BundlePath, BuilderResolver.IncreaseConfig(8028), BuilderResolver.IncreaseConfig(8045));
            if (System.IO.Directory.Exists(directory))
            {
                var files = System.IO.Directory.GetFiles(directory, BuilderResolver.IncreaseConfig(8074));
                return files.Length > 0 ? files[0] : null;
            }

            return null;
        }

        public void SaveSettings(StoreHelper settings)
        {
            System.IO.File.WriteAllText(PluginFilePath, settings.GetSettings());
            System.IO.File.WriteAllText(TextFileFilePath, settings.SerializeToDatabase());

            // When this returns null, no hash is written and any earlier hash file stays as it
            // was.
            string bundledText = LineSite.RebuildControl(FindBundledFile());
            if (bundledText != null)
            {
                string hash = CryptoUtil.Sha256Hex(bundledText);
                System.IO.File.WriteAllText(LicenseFilePath, hash);
            }
        }

        public StoreHelper LoadSettings()
        {
            // These defaults survive only when no settings file exists.
            StoreHelper settings = DatabaseService.managerMap;
            MenuService bundle = VectorCollection.managerMap;

            if (System.IO.File.Exists(TextFileFilePath))
            {
                settings = StoreHelper.DeserializeFromDatabase(System.IO.File.ReadAllText(TextFileFilePath));
                bundle = MenuService.IncreaseConfig(settings.serializedBundle, PaneConverter.managerMap, false);
            }

            string bundledPath = FindBundledFile();
            if (bundledPath != null)
            {
                string bundledText = System.IO.File.ReadAllText(bundledPath);
                MenuService bundled = MenuService.IncreaseConfig(bundledText, PaneConverter.managerMap, false);

                bool useBundled = false;
                string hash = CryptoUtil.Sha256Hex(bundledText);
                string storedHash = LineSite.RebuildControl(LicenseFilePath);

                // Bundled data wins when no saved bundle was loaded or when the hash comparison
                // holds, and settings are then reset, discarding the saved file's values.
                if (bundle == null)
                    useBundled = true;
                else if (ToolbarDictionary.IncreaseConfig(hash, storedHash))
                    useBundled = true;

                if (useBundled)
                {
                    bundle = bundled;
                    settings = new StoreHelper();
                }
            }

            // Reached when the default was null and nothing replaced it.
            if (settings == null)
                settings = new StoreHelper();

            // Applied after the bundle decision, so these values survive even when bundled data
            // reset the settings.
            if (System.IO.File.Exists(PluginFilePath))
                settings.LoadSettings(System.IO.File.ReadAllText(PluginFilePath));

            settings.serializedBundle = bundle == null ? MethodEditor.managerMap : bundle.OriginalSerializedBundle;

            // Customer falls back in order: the stored value, then the bundle's value, then the OS
            // user name if both are empty.
            if (string.IsNullOrEmpty(settings.customer))
                settings.customer = bundle == null ? MethodEditor.managerMap : bundle.RebuildControl(BuilderResolver.IncreaseConfig(8093));

            if (string.IsNullOrEmpty(settings.customer))
                settings.customer = Environment.UserName;

            return settings;
        }

        /// <summary>
        /// The hash file is kept, so the next LoadSettings still compares the bundled file against
        /// it.
        /// </summary>
        public void DeleteSettings()
        {
            if (System.IO.File.Exists(PluginFilePath))
                System.IO.File.Delete(PluginFilePath);

            if (System.IO.File.Exists(TextFileFilePath))
                System.IO.File.Delete(TextFileFilePath);
        }
    }
}
