/*
 * Sealed ReferenceManager subclass built from PluginSet.OrderAssistant(5959) with autoLoad on; its
 * ListXmlFile lives in one static field shared by every instance.
 */
namespace IxdaRex
{
    public sealed class AspectScope : ReferenceManager
    {
        public AspectScope() : base(PluginSet.OrderAssistant(5959), autoLoad: true) { }

        protected static AssistantList _listXmlFile = null;

        protected override AssistantList ListXmlFile
        {
            get { return _listXmlFile; }
            set { _listXmlFile = value; }
        }
    }
}
