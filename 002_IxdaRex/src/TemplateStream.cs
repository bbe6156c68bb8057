namespace IxdaRex
{
    static class TemplateStream
    {
        static public byte[] GetIdleData(int packetSize, byte[] basePacketData) //basePacketData is a very large packet that can be reused
        {
			// Zero or negative sizes give an empty array instead of an exception from allocation.
			if (packetSize < 1) {
				return new byte[0];
			}
            var idleData = new byte[packetSize];
            for (var i = 0; i < packetSize; i++)
            {
                // Bytes past the end of the base packet are padded with space, e.g. size 10 with a
                // 6-byte base gives 4 trailing 0x20 bytes.
                if (basePacketData.Length > i)
                    idleData[i] = basePacketData[i];
                else
                    idleData[i] = 0x20;
                ; //space is null padding for these headers.
            }
            return idleData;
        }
    }
}
