/*
 * Holds one column's saved layout: its position, width, column definition name and hidden flag.
 */
using System;

namespace Seldevel
{
	namespace ViewModel
	{
		public class ColumnDisplayState
		{
			public ColumnDisplayState ()
			{
			}

			public int Index { get; set; }
			public double Width { get; set; }
			public string ColDefName { get; set; }
			public bool Hidden { get; set; }
		}
	}
}
