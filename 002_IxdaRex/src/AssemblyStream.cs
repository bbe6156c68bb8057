using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace IxdaRex
{
	/// <summary>
	/// Drop-down of saved configurations. It reports a change only when the selected ConfigID
	/// differs from the last one seen.
	/// </summary>
	public sealed class AssemblyStream : NSComboBox
	{
		//Events
		public event Action? ReplaceRegistry;
		public event Action<PackageResolver>? JoinNode;

		//List of configs
		readonly List<PackageResolver> node;

		//Currently selected config
		string? currentConfig;

		//Generate a new instance
		public AssemblyStream(List<PackageResolver> config_list)
		{
			//Store reference
			node = config_list;

			//Setup data source
			UsesDataSource = true;
			// The data source and delegate wrap the same list reference, so changes to the
			// caller's list appear after ReloadData.
			DataSource = new BitmapList(node);
			ComboDelegate = new ControlSettings();

			//Add event handlers
			ConstructionView!.ReplaceRegistry += OnDataSourceChanged;
			// Selection changes arrive through the data source wrapper, not the delegate.
			ConstructionView!.JoinNode += OnSelectionChanged;

			//Other properties
			Editable = false;
			BezelStyle = NSTextFieldBezelStyle.Rounded;
			TextColor = NSColor.ControlText;
			BackgroundColor = NSColor.TextBackground.ColorWithAlphaComponent(.8f);

			//Add event handlers
			Activated += (sender, e) => Console.WriteLine("Activated");
		}

		//Needed for accessing methods and properties
		BitmapList? ConstructionView
		{
			get => DataSource as BitmapList;
			set => DataSource = value;
		}
		ControlSettings? ComboDelegate
		{
			get => Delegate as ControlSettings;
			set => Delegate = value;
		}

		//List select
		public void SelectConfig(string config)
		{
			//Build all content
			currentConfig = config;
			ReloadData();
			// If no config matches, FindIndex returns -1. That value is passed on unchanged to
			// SelectItem and ObjectValueForItem.
			int environment = node.FindIndex(cc => cc.ConfigID == config);
			SelectItem(environment);
			ObjectValue = ConstructionView!.ObjectValueForItem(this, environment);
		}

		//Hooking when selection changes
		void OnSelectionChanged()
		{
			//Check if changed
			if (SelectedIndex >= 0)
			{
				PackageResolver packageResolver = node[(int)SelectedIndex];
				// Setting currentConfig in SelectConfig first means a programmatic selection does
				// not raise JoinNode.
				if (packageResolver.ConfigID != currentConfig)
				{
					//Store new value
					currentConfig = packageResolver.ConfigID;

					//Check if event is valid and invoke
					JoinNode?.Invoke(packageResolver);
				}
			}
		}

		void OnDataSourceChanged() => ReplaceRegistry?.Invoke();
	}
}
