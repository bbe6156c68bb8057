using IxdaRex;
using Seldevel.Licensing;
using MetaUI;

namespace Seldevel.Settings
{
    /// <summary>
    /// Reads a resource file at the given path. By default it throws when the file is not found.
    /// </summary>
    public delegate string ReadResourceFileDelegate(string path, bool throwIfNotFound = true);

    /// <summary>
    /// Handler for a change to display settings.
    /// </summary>
    public delegate void DisplaySettingsChangedHandler(DisplaySettings settings);

    /// <summary>
    /// Handler for a change to general settings.
    /// </summary>
    public delegate void GeneralSettingsChangedHandler(GeneralSettings genSettings);

    /// <summary>DI interface for ClientSettingsStore, which stores settings serverside or locally
    /// for the client.</summary>
    public interface ISettingStorage
    {
        /// <summary>
        /// Loads the client settings. SaveClientSettings stores them.
        /// </summary>
        ClientSettings GetClientSettings();
        /// <summary>
        /// Stores the client settings.
        /// </summary>
        void SaveClientSettings(ClientSettings settings);
        /// <summary>
        /// The client layout depends on the license mode, so each mode can have a different layout.
        /// </summary>
        LayoutInfo GetClientLayout(LicenseStatusMode mode);

        // --- Settings for Server ---
        void SaveServerSettings(ServerSettings settings);
        /// <summary>
        /// Loads the server settings. SaveServerSettings stores them.
        /// </summary>
        ServerSettings GetServerSettings();

        /// <param name="metaUIType">Server configuration uses ServerConfiguration</param>
        IMetaStuff GetServerMetaStuff(string metaUIType);

        /// <summary>
        /// MetaUI and Template source code.
        /// </summary>
        IMetaStuff GetMetaStuff(string resource);

        /// <summary>
        /// Looks up a server configuration by its ID.
        /// </summary>
        ServerConfiguration GetServerConfiguration(string ID);
        /// <summary>
        /// Creates a new server configuration.
        /// </summary>
        ServerConfiguration CreateServerConfiguration();
        /// <summary>
        /// Lists the configurations that IPingServer.GetConfigurations can return.
        /// </summary>
        IBaseConfiguration[] GetServerConfigurations();

        // --- Obselete Client Serverside Settings ---
        string GetAlertSettings();

    }
}
