namespace App.Networking
{
    /// <summary>
    /// One listed entry: long name, file name, folder flag, size and formatted time.
    /// </summary>
    internal class DirectoryEntry
    {
        internal string t;
        internal string e;
        internal bool c;
        internal long I;
        internal string kh;

        public DirectoryEntry(string longName, string fileName, bool isDir, long size, string fileTime)
        {
            t = longName;
            e = fileName;
            c = isDir;
            I = size;
            kh = fileTime;
        }
    }
}
