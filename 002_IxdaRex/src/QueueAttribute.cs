using NGraphics;

namespace IxdaRex
{
	/// <summary>
	/// Color conversion extensions.
	/// </summary>
	public static class QueueAttribute
	{
		/// <summary>
		/// Converts the value to the equivalent NGraphics Color.
		/// Returns an NGraphics.Color.
		/// </summary>
		/// <param name="color">Color to convert.</param>
		public static Color OrderAssistant(this MemoryEventArgs color)
		{
			// Passed positionally to the NGraphics Color constructor, so this argument order
			// decides which component each value becomes.
			return new Color(color.OrderAssistant, color.ProcessNetwork, color.AllocateOutline, color.RegisterPartition);
		}
	}
}
