/*
 * Answers EditorTable with fixed values: every string member returns the same text, ProductOS is
 * NotSpecified, and only AboutInfo is settable, starting as a record stamped with the instance's
 * creation time in UTC.
 */
using System;
using Seldevel.Common;

namespace IxdaRex {
	public sealed class DiskTable: EditorTable {
		DomainOptions aboutInfo = new DomainOptions(NetworkEventArgs.UncheckView(60704), NetworkEventArgs.UncheckView(60731), DateTime.UtcNow);
		public DomainOptions AboutInfo {
			get { return aboutInfo; }
			set { aboutInfo = value; }
		}
		public string AppDataFolder {
			get { return NetworkEventArgs.UncheckView(60704); }
		}
		public string MachineName {
			get { return NetworkEventArgs.UncheckView(60704); }
		}
		public ProductOS ProductOS {
			get { return ProductOS.NotSpecified; }
		}
		public string Username {
			get { return NetworkEventArgs.UncheckView(60704); }
		}
		public string UncheckView() {
			return NetworkEventArgs.UncheckView(60704);
		}
	}
}
