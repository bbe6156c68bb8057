/*
 * Read-only combo box that lists TextFileList entries by Name and reports which config the user
 * picks. The same list is handed to a QueueStream data source. An ActionTree delegate forwards
 * pop-up and selection notifications to OnWillPopUp and OnSelectionChanged, which re-raise them as
 * PopUpOpening and ConfigSelected. ConfigSelected fires only when the chosen ConfigID differs from
 * the one last recorded. IncreaseConfig selects an entry from code and records its ID first.
 */
using System;
using System.Collections.Generic;
using AppKit;

namespace IxdaRex
{
    public sealed class PackageStack : NSComboBox
    {
        public PackageStack(List<TextFileList> configs)
        {
            this.configs = configs;
            UsesDataSource = true;
            DataSourceProperty = new QueueStream(this.configs);
            DelegateProperty = new ActionTree();
            DelegateProperty.IncreaseConfig += OnWillPopUp;
            DelegateProperty.RebuildControl += OnSelectionChanged;

            Editable = false;
            BezelStyle = NSTextFieldBezelStyle.Rounded;
            TextColor = NSColor.ControlText;
            BackgroundColor = NSColor.TextBackground.ColorWithAlphaComponent(ComponentProvider.IncreaseConfig(0.8f));
            Activated += OnActivated;
        }

        System.Action popUpHandlers;
        public event System.Action PopUpOpening
        {
            add => popUpHandlers = (System.Action)TreeNodeQueue.IncreaseConfig(System.Delegate.Combine(popUpHandlers, value));
            remove => popUpHandlers = (System.Action)TreeNodeQueue.IncreaseConfig(System.Delegate.Remove(popUpHandlers, value));
        }

        Action<TextFileList> configSelectedHandlers;
        public event Action<TextFileList> ConfigSelected
        {
            add => configSelectedHandlers = (Action<TextFileList>)EmulatorContext.IncreaseConfig(System.Delegate.Combine(configSelectedHandlers, value));
            remove => configSelectedHandlers = (Action<TextFileList>)EmulatorContext.IncreaseConfig(System.Delegate.Remove(configSelectedHandlers, value));
        }

        readonly List<TextFileList> configs;

        QueueStream DataSourceProperty { get => DiskSettings.IncreaseConfig(DataSource); set => DataSource = value; }
        ActionTree DelegateProperty { get => SelectionOptions.IncreaseConfig(Delegate); set => Delegate = value; }

        string selectedConfigId;
        /// <summary>
        /// If configId is not in the list, FindIndex gives -1 and SelectItem(-1) leaves nothing
        /// selected. The data source then returns an empty string, so the box shows blank. The ID
        /// is recorded before selecting, so any selection notification caused here finds a matching
        /// ID and raises no ConfigSelected.
        /// </summary>
        public void IncreaseConfig(string configId)
        {
            selectedConfigId = configId;
            ReloadData();
            var index = configs.FindIndex(i => i.ConfigID == configId);
            SelectItem(index);
            ObjectValue = DataSourceProperty.ObjectValueForItem(this, index);
        }

        void OnSelectionChanged()
        {
            // -1 means nothing is selected. For example, picking index 2 when its ConfigID equals
            // selectedConfigId raises nothing.
            if (SelectedIndex != -1)
            {
                var config = configs[(int)SelectedIndex];
                if (config.ConfigID != selectedConfigId)
                {
                    selectedConfigId = config.ConfigID;
                    configSelectedHandlers?.Invoke(config);
                }
            }
        }

        void OnWillPopUp()
        {
            popUpHandlers?.Invoke();
        }

        static void OnActivated(object sender, EventArgs args)
        {
            try
            {
                Console.WriteLine(BuilderResolver.IncreaseConfig(17291));
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }
    }
}
