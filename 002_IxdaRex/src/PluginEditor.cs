/*
 * Contract that sets and reads a TreeNodeType and lists TreeNodeContext entries.
 */
using System.Collections.Generic;

namespace IxdaRex
{
    public interface PluginEditor
    {
        /// <summary>
        /// Takes a TreeNodeType, and ExitOptions returns a TreeNodeType.
        /// </summary>
        void JoinNode( TreeNodeType p0 );
        TreeNodeType ExitOptions();
        void OrderXmlFile();
		IEnumerable<TreeNodeContext> ReplaceRegistry { get; }
    }
}
