/*
 * Config entry: Name is displayed and matched, and ConfigID identifies the selection.
 */
namespace IxdaRex
{
    public sealed class TextFileList
    {
        public string Name { get; set; }
        public string ConfigID { get; set; }
    }
}
