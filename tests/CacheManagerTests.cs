/*
 * Exercises CacheManager against a fresh folder under the temp path; xUnit builds a new instance
 * per test, so each test gets its own GUID-named folder, which Dispose removes with its contents.
 * Entries come from Entry with an expiration written to the second, and several tests read state
 * back through a second manager to see what reached disk.
 */
using System;
using System.IO;
using com.sap.nw.nwbc.util.cache;
using Xunit;

namespace UiUtil.Tests
{
    public class CacheManagerTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "cache-test-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        private static NWBCCacheEntry Entry(string id, DateTime expiration)
        {
            // Expiration is text to the second; the server timestamp is left empty and every entry
            // is a THEME entry.
            return new NWBCCacheEntry { id = id, serverTimeStamp = "", type = NWBCCacheType.THEME, expirationDate = expiration.ToString("yyyyMMddHHmmss") };
        }

        [Fact]
        public void AnIndexSavedIsLoadedAgainInANewManager()
        {
            var writer = new CacheManager(_folder);
            var fileName = writer.AddText(Entry("root-logo", DateTime.Now.AddMonths(1)), "content", false);
            writer.SaveAll();

            var reader = new CacheManager(_folder);
            // A new manager knows nothing until LoadCache reads the index that SaveAll wrote.
            Assert.Null(reader.GetCacheEntry("root-logo"));
            reader.LoadCache();
            var entry = reader.GetCacheEntry("root-logo");

            Assert.Equal(fileName, entry.fileName);
            Assert.True(reader.IsCacheFileExistsForEntry(entry));
            Assert.Equal("content", File.ReadAllText(reader.GetFileName(entry)));
        }

        [Fact]
        public void AddingAnIdAgainReplacesItsEntryAndFile()
        {
            var cache = new CacheManager(_folder);
            var first = Entry("logo", DateTime.Now.AddDays(1));
            cache.AddText(first, "old", true);
            var firstFile = cache.GetFileName(first);

            // Re-adding the id "logo" must delete the first entry's file and point the entry at
            // the new content.
            cache.AddText(Entry("logo", DateTime.Now.AddDays(1)), "new", true);

            Assert.False(File.Exists(firstFile));
            Assert.Equal("new", File.ReadAllText(cache.GetFileName(cache.GetCacheEntry("logo"))));
        }

        [Fact]
        public void AMissingEntryFileOrEntryIsReported()
        {
            var cache = new CacheManager(_folder);
            var entry = Entry("gone", DateTime.Now.AddDays(1));
            cache.AddText(entry, "x", true);
            File.Delete(cache.GetFileName(entry));

            Assert.False(cache.IsCacheFileExistsForEntry(entry));
            // GetCacheEntry yields null for an unknown id, and the check must report false for it
            // too.
            Assert.False(cache.IsCacheFileExistsForEntry(cache.GetCacheEntry("never added")));
        }

        [Fact]
        public void AnExpiredEntryIsDroppedOnLoadWithItsFile()
        {
            var cache = new CacheManager(_folder);
            // One minute in the past is already expired even after truncation to whole seconds, so
            // LoadCache drops the entry and deletes its file.
            var expired = Entry("old", DateTime.Now.AddMinutes(-1));
            cache.AddText(expired, "x", false);
            cache.AddText(Entry("fresh", DateTime.Now.AddMinutes(1)), "y", true);

            cache.LoadCache();

            Assert.Null(cache.GetCacheEntry("old"));
            Assert.NotNull(cache.GetCacheEntry("fresh"));
            Assert.False(File.Exists(cache.GetFileName(expired)));
        }

        [Fact]
        public void ALimitKeepsTheEntriesThatExpireLast()
        {
            // With MaxEntries 2 and expirations one, three and two days out, the entry expiring
            // first ("soon") is removed; insertion order does not decide.
            var cache = new CacheManager(_folder) { MaxEntries = 2 };
            cache.AddText(Entry("soon", DateTime.Now.AddDays(1)), "a", false);
            cache.AddText(Entry("late", DateTime.Now.AddDays(3)), "b", false);
            // Only this last AddText passes true and no SaveAll follows, so the reader sees the
            // index only because this call writes it.
            cache.AddText(Entry("middle", DateTime.Now.AddDays(2)), "c", true);

            var reader = new CacheManager(_folder);
            reader.LoadCache();

            Assert.Null(reader.GetCacheEntry("soon"));
            Assert.NotNull(reader.GetCacheEntry("late"));
            Assert.NotNull(reader.GetCacheEntry("middle"));
        }

        [Fact]
        public void TheFactoryHandsOutOneManagerACacheType()
        {
            // Both overloads must return the same instance for THEME_CACHE, whatever the extra
            // arguments.
            Assert.Same(CacheManagerFactory.GetCacheManager(CacheManagerType.THEME_CACHE), CacheManagerFactory.GetCacheManager(CacheManagerType.THEME_CACHE, false, 0));
        }
    }
}
