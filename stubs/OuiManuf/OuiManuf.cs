// Stand-in for the OuiManuf library (MAC vendor lookup; not served here): the program only holds these types, it calls no lookup.
namespace OuiManuf {
	public class AddressMatcher {
	}

	public class MacVendorInfo {
		public string Organization { get; set; }
	}
}
