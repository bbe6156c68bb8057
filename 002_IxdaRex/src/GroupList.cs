/*
 * Pairs the entry name used inside the zip with the path on disk whose contents are copied into
 * that entry.
 */
namespace IxdaRex
{
    public sealed class GroupList
    {
        public GroupList(string fileName, string filePath)
        {
            FileName = fileName;
            FilePath = filePath;
        }
        
        string m_fileName;
        
        public string FileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
        }
        
        string m_filePath;
        
        public string FilePath
        {
            get { return m_filePath; }
            set { m_filePath = value; }
        }
    }
}
