/*
 * Subclasses AssistantService with one attributed SelectionTree property, built from a shared
 * resource value.
 */
using IxdaRex.Base.Utilities;

namespace IxdaRex
{
    public sealed class ActivatorDictionary : AssistantService
    {
        [MenuItemStack(8)]
        public SelectionTree ApplyAllWindows { get; private set; } = new SelectionTree(SharedResources.ApplyAllWindows);

        public ActivatorDictionary() : base()
        { }
    }
}
