/*
 * Immutable pairing of display text with a result value of type A; IncreaseConfig builds one
 * exactly as the constructor does.
 */
namespace IxdaRex
{
	public class FormEditor<A>
	{
		public FormEditor (string text, A result)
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

		public static FormEditor<A> IncreaseConfig (string text, A result)
	    	{
			return new FormEditor<A> (text, result);
		}

	}
}
