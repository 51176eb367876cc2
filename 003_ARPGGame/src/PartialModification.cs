using System.IO;

namespace ARPGGame
{
    /// <summary>
    /// Contains information about a partial modification being downloaded through the network
    /// </summary>
    class PartialModification
    {
        public readonly string ID;
        public readonly string FileName;
        public int TotalSize;
        public int Part;
        /// <summary>
        /// Accumulates received parts in order; Part counts how many parts have arrived so far.
        /// </summary>
        public MemoryStream Data;

        public PartialModification(string id, string fileName)
        {
            ID = id;
            FileName = fileName;
            Part = 0;
            Data = new MemoryStream();
        }
    }
}
