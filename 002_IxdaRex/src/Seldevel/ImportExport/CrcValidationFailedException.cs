using System;

namespace Seldevel.ImportExport
{
	/// Exception raised when a data signature was found but the CRC checksum does not indicate it is a valid file.
    public class CrcValidationFailedException : System.Exception
    {
        /// Constructs an exception indicating either the data has no CRC checksum, or the checksum is invalid.
        public CrcValidationFailedException(bool hasCrc)
            : base(ToCrcExceptionMessage(hasCrc))
        {
            // False means the data had no checksum at all, not that one failed to match.
            HasCrc = hasCrc;
        }

        /// True if the file has an invalid CRC checksum associated with it.
        public bool HasCrc { get; private set; }

        /// Converts a CRC exception status to a message.
        public static string ToCrcExceptionMessage(bool hasCrc)
        {
            // With a checksum present the data may be damaged; without one it cannot be verified
            // at all, so the message differs for each case.
            return hasCrc ? "This file may be corrupt."
                          : "This file cannot be processed because no verification is available.";
        }
    }
}
