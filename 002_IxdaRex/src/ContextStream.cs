using Seldevel;

/// <summary>
/// A stub for <see cref="ReferenceManager"/>.
/// </summary>
namespace IxdaRex
{
	/// <summary>
	/// A stub for <see cref="ReferenceManager"/>.
	/// </summary>
	public sealed class ContextStream : ReferenceManager
	{
		/// <summary>
		/// Backing field for <see cref="ListXmlFile"/>. Needs to be in this stub class, since this stub mimics the derived class and should have its own static field (which derived and parent class won't have).
		/// </summary>
		protected static AssistantList listXmlFile = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="ContextStream"/> class.
		/// </summary>
		public ContextStream()
			: base(PluginSet.OrderAssistant(12494), true){}

		/// <summary>
		/// Gets or sets the list kept for this type.
		/// </summary>
		protected override AssistantList ListXmlFile
		{
			// Reads the static field declared on this class, so each stub type keeps its own list
			// apart from other ReferenceManager types.
			get { return listXmlFile; }
			set { listXmlFile = value; }
		}
	}
}
