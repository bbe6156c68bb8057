/*
 * Mutable comment record holding an ID, date and contents. It can be built empty, from a date and
 * text with ID left at 0, or by copying another IComment.
 */
using System;
using IxdaRex;
namespace IxdaRex
{
	[Remoting.ConstructClass(Remoting.ConstructType.Unknown)]
	public sealed class StoreQueue : Seldevel.Model.IComment
	{
		public StoreQueue()
		{
		}

		public StoreQueue(DateTime date, string contents)
		{
			Date = date;
			Contents = contents;
		}

		public StoreQueue(Seldevel.Model.IComment comment)
		{
			ID = comment.ID;
			Date = comment.Date;
			Contents = comment.Contents;
		}

		public int ID { get; set; }

		public DateTime Date { get; set; }

		public string Contents { get; set; }
	}
}
