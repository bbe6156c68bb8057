/*
 * Encodes strings as UTF-8 after turning Windows line endings into single line feeds.
 */
using System;
using System.IO.Pipes;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MetaUI;
using Seldevel.Licensing;
using Seldevel.Settings;
using Remoting;

namespace IxdaRex
{
	internal sealed class ConditionTable : UTF8Encoding
	{
        public ConditionTable() { }

        public override byte[] GetBytes(string s)
        {
            // For example "a\r\nb" encodes as the bytes of "a\nb"; a lone "\r" is left as it is.
            s = s.Replace("\r\n", "\n");
            return base.GetBytes(s);
        }

	}
}
