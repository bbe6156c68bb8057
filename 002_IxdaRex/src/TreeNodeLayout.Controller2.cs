/*
 * Shows the export-as-text options dialog over the given window, waits for the user to close it,
 * then reads the dialog's date-format combo box and two matrices into a RegistryContext.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using LocalizationResources;
using AppKit;
using Foundation;

namespace IxdaRex {
	public static class TreeNodeLayout {
		public sealed class RegistryContext {
			public bool IncludeSampleTimes { get; set; }
			public bool OnlyCurrentSampleSet { get; set; }
			public bool WideFormat { get; set; }
			public string DateFormat { get; set; }
		}

		public static async Task<RegistryContext> ReplaceRegistry (NSWindow window, OutlineSite outlineSite)
		{
			ContextConverter options = new ContextConverter(outlineSite);
			TemplateDictionary<bool> dialog = new TemplateDictionary<bool>(window, options,
				Strings.ExportAsTextDialogTitle);

			// Put up the dialog and wait for the user
			bool okay = await dialog.ReplaceRegistry (Strings.DialogCancelButton, true, 
				ConfigEditor<bool>.ReplaceRegistry (Strings.ExportAsTextOkayOption, true));
			// This runs only after the awaited dialog finishes, so the controls hold the user's
			// final choices.
			var settings = new RegistryContext();

			// Indexes 0 and 1 pick a format string; any other index, including -1 for no
			// selection, leaves DateFormat empty.
			switch (options.DateFormatComboBox.SelectedIndex) {
			case 0:
				settings.DateFormat = ContextTree.ReplaceRegistry (58864);
				break;
			case 1:
				settings.DateFormat = ContextTree.ReplaceRegistry (58871);
				break;
			default:
				settings.DateFormat = String.Empty;
				break;
			}

			// Each flag is derived from the selected row of its matrix.
			settings.OnlyCurrentSampleSet = ContextStack.ReplaceRegistry(options.SamplesToExportMatrix.SelectedRow, 1);
			settings.WideFormat = ContextStack.ReplaceRegistry (options.ExportFormatMatrix.SelectedRow, 0);

			return settings;
		}
	}
}
