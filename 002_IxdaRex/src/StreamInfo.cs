/*
 * Holds a file name and path, both settable after construction.
 */
namespace IxdaRex {
	public sealed class StreamInfo {
		public StreamInfo(string fileName, string filePath) {
			FileName = fileName;
			FilePath = filePath;
		}

		public string FileName { get; set; }
		public string FilePath { get; set; }
	}
}
