/*
 * Builds the column set for one grid type. It creates every candidate column, adding
 * PartitionService only for a Professional license, and keeps those whose GridType includes all
 * bits of the requested grid type. It then attaches the given stat registry when one is supplied.
 */
using System.Collections.Generic;
using System.Linq;
using Seldevel.Licensing;

namespace IxdaRex {
	public static class DirectorySite {
		public static MethodSite ReplaceRegistry(ImageInvoker gridType, LicenseStatusMode licenseMode, ControlEventArgs allStatDefs = null) {
			List<ComponentCollection> statDefs = new List<ComponentCollection>();
			statDefs.Add(new StubList(gridType));
			statDefs.Add(new PartitionSettings());
			statDefs.Add(new NetworkToken());
			statDefs.Add(new SymbolEditor());
			statDefs.Add(new SelectionDictionary());
			statDefs.Add(new EditorEditor());
			statDefs.Add(new Client());
			statDefs.Add(new Editor());
			statDefs.Add(new OptionsSite());
			statDefs.Add(new SymbolScope());
			if(licenseMode == LicenseStatusMode.Professional)
				statDefs.Add(new PartitionService());
			statDefs.Add(new MemoryStream());
			statDefs.Add(new DirectoryProvider());
			MethodSite get = new MethodSite();
			// HasFlag with a zero gridType is true for every column, so all candidates would be
			// kept.
			foreach(var item in statDefs.Where(statDef => statDef.GridType.HasFlag(gridType)))
				get.Add(item);
			if(allStatDefs != null)
				get.StatDefs = allStatDefs;
			return get; } } }
