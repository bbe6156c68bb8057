/*
 * Builds a 17-character random string by picking each character from the first 36 entries of a
 * looked-up table with one shared Random.
 */
using System;
using System.Linq;
using System.Text;

namespace IxdaRex
{
	public static class TreeNodeFactory
	{	static char[] str = BuilderResolver.IncreaseConfig(116078).ToCharArray();
		static Random random = new Random();
		public static string GenerateCode()
		{StringBuilder builder = new StringBuilder(8 + 9);
			for (var i = 0; i < 17; i++)
			builder.Append(str[random.Next(36)]);
			return builder.ToString();}}
}
