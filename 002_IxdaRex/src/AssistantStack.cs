/*
 * Holds a file name and a file path as two mutable strings. The constructor assigns both through
 * their properties and nothing checks them, so null or empty values are kept as given.
 */
namespace IxdaRex
{
    /// <summary>
    /// Represents  呈现一个文件
    /// </summary>
    public sealed class AssistantStack
    {
        public AssistantStack(string fileName, string filePath)
        {
            this.FileName = fileName;
            this.FilePath = filePath;
        }

        /// <summary>
        /// Represents a description file name.
        /// 添加有关文件的说明
        /// </summary>
        public string FileName
        {
            get
            {
                return this.fileName;
            }
            set
            {
                this.fileName = value;
            }
        }

        /// <summary>
        /// The backing fields are hidden from debugger variable windows, so each value shows once,
        /// under its property.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string fileName;

        /// <summary>
        /// Represents a description file address.
        /// 文件源地址
        /// </summary>
        public string FilePath
        {
            get
            {
                return this.filePath;
            }
            set
            { this.filePath = value; }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string filePath;
    }
}
