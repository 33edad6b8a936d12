// Stand-in for ComponentOne C1Zip (C1.C1Zip): writes zip files through System.IO.Compression.
using System.IO;
using System.IO.Compression;

namespace C1.C1Zip
{
    public enum CompressionLevelEnum { BestCompression }

    public class C1ZipFile
    {
        readonly ZipArchive archive;

        public C1ZipFile(string fileName, bool create)
        {
            var stream = new FileStream(fileName, create ? FileMode.Create : FileMode.OpenOrCreate);
            archive = new ZipArchive(stream, ZipArchiveMode.Update);
            Entries = new C1ZipEntryCollection(this);
        }

        public CompressionLevelEnum CompressionLevel { get; set; } = CompressionLevelEnum.BestCompression;
        public C1ZipEntryCollection Entries { get; }

        internal void Add(string fileName, string entryName)
        {
            archive.CreateEntryFromFile(fileName, entryName, System.IO.Compression.CompressionLevel.Optimal);
        }

        public void Close() => archive.Dispose();
    }

    public class C1ZipEntryCollection
    {
        readonly C1ZipFile zip;
        internal C1ZipEntryCollection(C1ZipFile zip) { this.zip = zip; }
        public void Add(string fileName, string entryName) => zip.Add(fileName, entryName);
    }
}
