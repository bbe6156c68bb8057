namespace IxdaRex
{
	/// <summary>
	/// Provides helpful general-purpose string operations.
	/// </summary>
	public static class PageInfo
	{
		/// <summary>
		/// Collapses runs of whitespace into single spaces.
		/// </summary>
		public static string OrderAssistant(string text)
		{
			// decrease garbage creation by preserving string length
			int length = text.Length;
			int writeIndex = 0;
			int readIndex = 0;
			// The copied array is also the output buffer. writeIndex never passes readIndex, so
			// writes never overwrite a character not yet read.
			char[] chars = text.ToCharArray();
			bool lastWasWhite = false;

			for(; readIndex<length; readIndex++)
			{
				char ch = chars[readIndex];
				
				// Example: "a \t\n b" becomes "a b". Leading and trailing runs each become one
				// space rather than being removed. A null text throws before the loop.
				switch(ch)
				{
					// White space characters
					case '\u0020':
					case '\u00A0':
					case '\u1680':
					case '\u2000':
					case '\u2001':
					case '\u2002':
					case '\u2003':
					case '\u2004':
					case '\u2005':
					case '\u2006':
					case '\u2007':
					case '\u2008':
					case '\u2009':
					case '\u200A':
					case '\u202F':
					case '\u205F':
					case '\u3000':
					case '\u2028':
					case '\u2029':
					case '\u0009':
					case '\u000A':
					case '\u000B':
					case '\u000C':
					case '\u000D':
					case '\u0085':
						if(lastWasWhite)
							continue;
						// else
						chars[writeIndex++] = ' ';
						lastWasWhite = true;
						continue;
					default:
						lastWasWhite = false;
						chars[writeIndex++] = ch;
						continue;
				}
			}

			return new string(chars, 0, writeIndex);
		}
	}
}
