/*
 * Result of the DirectoryEditor prompt: the accept flag and the field's final text.
 */
namespace IxdaRex
{
    public sealed class AssemblyScope
    {
        public bool PromptAccepted { get; set; }
        public string TextValue { get; set; }
    }
}
