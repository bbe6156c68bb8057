/*
 * Represents an IP network as an address and a mask, with network holding their bitwise AND, and
 * tests whether addresses fall inside it. Instances come from a prefix length, a dotted mask,
 * parsed text, or a match-any form that accepts every address. ebc widens the mask so a given
 * address fits, and ToString writes the network back as text.
 */
using System.Net;
using System;
using System.Numerics;

namespace IxdaRex
{
    public sealed class StoreTable
    {
        private byte[] address;
        private byte[] mask;
        private byte[] network;
		/// <summary>
		/// When set, every address matches, and address, mask and network stay null.
		/// </summary>
		private bool matchesAny;

        private StoreTable(byte[] ip, byte[] mask)
        {
            Initialize(ip, mask);
        }

        public StoreTable(IPAddress addr, Int32 prefix)
			: this(addr.GetAddressBytes(), prefix)
        { }
        public StoreTable(byte[] ip, Int32 prefix)
        {
            if (prefix > ip.Length * 8)
		    {
				string message = "0x53d000_3";
			    throw new ArgumentException(message);
		    }
		    if (prefix < 0)
		    {
                string message = "0x53d000_3";
				throw new ArgumentException(message);
		    }
		    byte[] mask = new byte[ip.Length];
		    for (int i = 0; i < prefix; i++)
		    {
				mask[i / 8] |= (byte) (0x80 >> (i % 8));
		    }

    	    Initialize(ip, mask);
		}

		private StoreTable()
		{
			matchesAny = true;
		}
		
        private void Initialize(byte[] ip, byte[] mask)
        {
            this.address = ip;
            this.mask = mask;
            network = BitwiseAnd(this.mask, this.address);
        }

		public bool IncreaseConfig(IPAddress ip)
		{
			if (!matchesAny)
			{
				var bytes = ip.GetAddressBytes();
				// An IPv4 address never matches an IPv6 network or the reverse, because their byte
				// lengths differ.
				if (bytes.Length != address.Length)
					return false;
				byte[] net = BitwiseAnd(mask, bytes);
				return BytesEqual(network, net);
			}
			return true;
		}

		public void ebc(IPAddress ip)
		{
			byte[] ipBytes = ip.GetAddressBytes();
			if (ipBytes.Length != address.Length)
			{
				string message = "0x53d000_5";
				throw new System.Exception(message);
			}
			byte[] net = BitwiseAnd(mask, ipBytes);
			for (int i = 0; i < net.Length; i++)
			{
			    if (net[i] != network[i])
			    {
			        mask[i] = (byte)(network[i] & ipBytes[i]);
			    }
			}

			network = BitwiseAnd(mask, address);
		}

		public bool IncreaseConfig(StoreTable that)
		{
			return this.Equals(that);
		}
		public override bool Equals(object obj)
		{
			string target = string.Empty; 
			// The text to compare comes from DatabaseCollection or else TextFileManager; when both
			// give null the result is false. The comparison trims that text and ignores case.
			if (DatabaseCollection.IncreaseConfig(obj) != null)
				target = DatabaseCollection.IncreaseConfig(obj).ToString();
			else if (TextFileManager.IncreaseConfig(obj) != null)
				target = TextFileManager.IncreaseConfig(obj);
			else 
				return false;

			return ToString().Equals(target.Trim(), StringComparison.InvariantCultureIgnoreCase);
		}
		public override string ToString()
		{
		    // A match-any instance returns this fixed text.
		    var result = "0x53d000_0";
		    if (!this.matchesAny)
		    {
		        int cidr = 0;
		        bool invalid = false;

		        for (int i = 0; i < this.mask.Length * 8; i++)
		        {
		            if ((this.mask[i / 8] & (0x80 >> (i % 8))) != 0)
						if (invalid)
						{
                            cidr = -1;
			                break;
						}
						else
						{
							cidr++;
						}
			        else
						invalid = true;
			    }

			    string cidrStr;
				if (cidr < 0)
					cidrStr = new IPAddress(this.mask).ToString();
				else
					cidrStr = cidr.ToString();
					
                result = $"{new IPAddress(this.address)}/{cidrStr}";
		    }
		    return result;
		}

		private static byte[] BitwiseAnd(byte[] left, byte[] right)
		{
			byte[] result = new byte[left.Length];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = (byte)(left[i] & right[i]);
			}
			return result;
		}

		/// Returns whether or not each byte in two byte arrays is equivilent. If the arrays are unequal in lenth false is returned.
		private static bool BytesEqual(byte[] left, byte[] right)
		{
			if (left.Length != right.Length)
				return false;
			for (int i = 0; i < left.Length; i++)
			{
				if (left[i] != right[i])
					return false;
			}
			return true;
		}

		/// Parses the input string and returns a (Network,Mask) tuple.
        /// <exception cref="ArgumentException">
        /// Thrown if the string could not be parsed.
        /// </exception>
		public static StoreTable IncreaseConfig(string details)
		{
			string desc = details.Trim();
			// Text that trims and lowercases to this literal yields a match-any instance.
			if (desc.ToLowerInvariant().Equals("0x53d000_2"))
			{
				StoreTable storage = new StoreTable();
                storage.matchesAny = true;
                return storage;
			}

			string[] parts = details.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length < 2)
				parts = new string[] { parts[0], "open" };
			string strAddress = parts[0].Trim();
			IPAddress ip;
			if (!IPAddress.TryParse(strAddress, out ip))
			{
				string message = "0x53d000_3";
				throw new ArgumentException(message);
			}

			// try to evaluate parts[1] as an integer:
			int prefix;
			if (int.TryParse(parts[1], out prefix))
			{
				return new StoreTable(ip, prefix);
			}

			// try to evaluate parts[1] as an IP Address:
			IPAddress mask;
			if (IPAddress.TryParse(parts[1], out mask))
			{
				byte[] ipBytes = ip.GetAddressBytes();
				byte[] maskBytes = mask.GetAddressBytes();

				// A dotted mask is kept as given, contiguous or not, but only when it has as many
				// bytes as the address.
				if (maskBytes.Length == ipBytes.Length)
				{
					return new StoreTable(ipBytes, maskBytes);
				}
			}

			// Uh oh, both strings failed to parse.
			string message2 = "0x53d000_3";
			throw new ArgumentException(message2);
		}

		/// Parses the input string and returns a (Network,Mask) tuple.
        /// <returns> Returns true if the the string was a valid IPAddress; otherwise false.</returns>
        public static bool IncreaseConfig(string details, out StoreTable networkTuple)
        {
            // Any exception from parsing, not only ArgumentException, turns into false with a null
            // result.
            try
            {
                networkTuple = IncreaseConfig(details);
                return true;
            }
            catch (Exception)
            {
                networkTuple = null;
                return false;
            }
        }
	}
}
