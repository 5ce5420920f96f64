using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using com.sap.nw.nwbc.util.trace;

namespace com.sap.nw.nwbc.util.cache
{
    /// <summary>
    /// A cache on disk: one file an entry in the cache folder, and an index of the entries that
    /// SaveAll writes and LoadCache reads, dropping the expired ones.
    /// </summary>
    public class CacheManager
    {
        private const string IndexFileName = "index.xml";
        private static readonly XmlSerializer __indexSerializer = new XmlSerializer(typeof(List<NWBCCacheEntry>));

        private readonly string _folder;
        private List<NWBCCacheEntry> _entries = new List<NWBCCacheEntry>();

        internal CacheManager(string folder)
        {
            _folder = folder;
        }

        /// <summary>
        /// SaveAll keeps at most this many entries, those that expire last; 0 for no limit.
        /// </summary>
        internal int MaxEntries { get; set; }

        /// <summary>
        /// Replaces the entries in memory with those of the index; expired entries are dropped and
        /// their files deleted.
        /// </summary>
        public void LoadCache()
        {
            using(new Footprint(null, "folder=", _folder))
            {
                var entries = new List<NWBCCacheEntry>();
                var index = Path.Combine(_folder, IndexFileName);
                if(File.Exists(index))
                {
                    using(var stream = File.OpenRead(index))
                    {
                        entries = (List<NWBCCacheEntry>)__indexSerializer.Deserialize(stream);
                    }
                }

                var now = DateTime.Now.ToString("yyyyMMddHHmmss");
                _entries = new List<NWBCCacheEntry>();
                foreach(var entry in entries)
                {
                    if(string.CompareOrdinal(entry.expirationDate, now) < 0)
                    {
                        Log.Debug("Cache entry expired: ", entry.id);
                        DeleteFile(entry);
                    }
                    else
                    {
                        _entries.Add(entry);
                    }
                }
            }
        }

        /// <returns>the entry with this id, or null</returns>
        public NWBCCacheEntry GetCacheEntry(string id)
        {
            return _entries.Find(entry => entry.id == id);
        }

        /// <summary>
        /// False for a null entry.
        /// </summary>
        public bool IsCacheFileExistsForEntry(NWBCCacheEntry entry)
        {
            return entry != null && entry.fileName != null && File.Exists(GetFileName(entry));
        }

        /// <returns>the full path of the entry's file</returns>
        public string GetFileName(NWBCCacheEntry entry)
        {
            return Path.Combine(_folder, entry.fileName);
        }

        /// <summary>
        /// Writes the image as PNG, or else the text, to a new file of the entry and replaces an
        /// entry of the same id. save writes the index at once.
        /// </summary>
        /// <returns>the entry's file name</returns>
        public string AddContent(NWBCCacheEntry entry, string content, BitmapImage image, bool save)
        {
            if(image == null)
            {
                return AddText(entry, content, save);
            }
            return Add(entry, ".png", fileName => WritePng(image, fileName), save);
        }

        /// <summary>
        /// The text part of AddContent, which runs without WPF.
        /// </summary>
        internal string AddText(NWBCCacheEntry entry, string content, bool save)
        {
            return Add(entry, ".txt", fileName => File.WriteAllText(fileName, content), save);
        }

        private string Add(NWBCCacheEntry entry, string extension, Action<string> write, bool save)
        {
            using(new Footprint(null, "id=", entry.id))
            {
                Directory.CreateDirectory(_folder);
                var previous = GetCacheEntry(entry.id);
                if(previous != null)
                {
                    DeleteFile(previous);
                    _entries.Remove(previous);
                }

                entry.fileName = Guid.NewGuid().ToString("N") + extension;
                write(GetFileName(entry));
                _entries.Add(entry);

                if(save)
                {
                    SaveAll();
                }
                return entry.fileName;
            }
        }

        /// <summary>
        /// Writes the index of the entries in memory.
        /// </summary>
        public void SaveAll()
        {
            using(new Footprint(null, "folder=", _folder))
            {
                if(MaxEntries > 0 && _entries.Count > MaxEntries)
                {
                    _entries.Sort((a, b) => string.CompareOrdinal(b.expirationDate, a.expirationDate));
                    _entries.GetRange(MaxEntries, _entries.Count - MaxEntries).ForEach(DeleteFile);
                    _entries.RemoveRange(MaxEntries, _entries.Count - MaxEntries);
                }

                Directory.CreateDirectory(_folder);
                using(var stream = File.Create(Path.Combine(_folder, IndexFileName)))
                {
                    __indexSerializer.Serialize(stream, _entries);
                }
            }
        }

        private void DeleteFile(NWBCCacheEntry entry)
        {
            if(IsCacheFileExistsForEntry(entry))
            {
                File.Delete(GetFileName(entry));
            }
        }

        /// <summary>
        /// Kept apart, so that text entries need no WPF.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WritePng(BitmapSource image, string fileName)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using(var stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }
    }
}
