namespace App.Networking
{
    /// <summary>
    /// One listed entry: long name, file name, folder flag, size and formatted time.
    /// </summary>
    internal class DirectoryEntry
    {
        internal string LongName;
        internal string FileName;
        internal bool IsDir;
        internal long Size;
        internal string FileTime;

        public DirectoryEntry(string longName, string fileName, bool isDir, long size, string fileTime)
        {
            LongName = longName;
            FileName = fileName;
            IsDir = isDir;
            Size = size;
            FileTime = fileTime;
        }
    }
}
