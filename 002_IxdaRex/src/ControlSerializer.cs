namespace IxdaRex
{
	/// <summary>
	/// CRC-32 (IEEE, reflected polynomial 0xEDB88320) over a part of a buffer.
	/// </summary>
	public static partial class ControlSerializer
	{
		static ControlSerializer()
		{
			crcTable = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				crcTable[i] = c;
			}
		}

		/// <summary>
		/// With resume set, the sum goes on from the last result (crcValue); otherwise it starts
		/// afresh. Either way the result is kept for the next call.
		/// </summary>
		public static uint IncreaseConfig(byte[] buffer, int offset, int length, bool resume)
		{
			uint num = (resume ? crcValue : 0u) ^ 4294967295u;
			for (int i = offset; i < offset + length; i++)
				num = crcTable[(num ^ buffer[i]) & 255u] ^ num >> 8;
			crcValue = num ^ 4294967295u;
			return crcValue;
		}
	}
}
