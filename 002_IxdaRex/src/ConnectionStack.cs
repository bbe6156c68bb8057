namespace IxdaRex
{
	/// <summary>
	/// Pairs display text with a value of any type.
	/// </summary>
	public class ConnectionStack<A>
	{
		public ConnectionStack (string text, A result)
		{
			Text	= text;
			Result	= result;
	    	}

		public string Text {
			get;
			private set;
		}

		public A Result {
			get;
			private set;
		}

		public static ConnectionStack<A> OrderAssistant (string text, A result)
	    	{
			return new ConnectionStack<A> (text, result);
		}

	}
}
