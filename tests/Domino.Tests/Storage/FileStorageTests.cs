/*
 * Exercises the file-backed stores against a fresh name in each test. SimpleFileStorage writes the
 * data, and MonthlyFileStorage and CacheableFileStorage are checked against what it wrote under
 * the same name, while BinaryFileStorage is checked on its own. xUnit builds a new instance for
 * each test, so every test gets its own random name, and Dispose removes that name's folder
 * afterwards. An empty or omitted sub-file argument reaches the same data, while a named sub-file
 * such as "other" is a separate store that reports nothing.
 */
using System;
using System.IO;
using System.Linq;
using Domino.FileStorage;
using Domino.Utility.Extensions;
using Microsoft.Extensions.Caching.Memory;
using Xunit;

namespace Domino.Tests.Storage
{
    public class FileStorageTests : IDisposable
    {
        public class Record
        {
            public int Id { get; set; }
            public int CompanyId { get; set; }
            public string Code { get; set; }
            public DateTime Date { get; set; }
        }

        public class Otp
        {
            public string UserName { get; set; }
            public string Value { get; set; }
            public DateTime Date { get; set; }
        }

        /// <summary>
        /// A hex GUID behind a letter prefix keeps the names unique, so no test reads records
        /// written by another.
        /// </summary>
        private readonly string _file = "t" + Guid.NewGuid().ToString("N");
        private readonly SimpleFileStorage _storage = new SimpleFileStorage();

        public void Dispose()
        {
            // The stores' data for a name is expected under Files in the application base
            // directory, and the recursive delete takes every sub-file written during the test
            // with it.
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Files", _file);
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        [Fact]
        public void SimpleStorageKeepsFindsUpdatesAndDeletesRecords()
        {
            // The returned record carries the Id that the store assigned, which is why first can
            // be updated and found by id below.
            var first = _storage.AddOrUpdate(_file, new Record { CompanyId = 1, Code = "a" });
            _storage.AddOrUpdate(_file, new Record { CompanyId = 2, Code = "b" });
            first.Code = "a2";
            // Passing the same record again with its nonzero Id updates it in place rather than
            // adding a third, as the count of 2 below confirms.
            _storage.AddOrUpdate(_file, first, string.Empty);

            Assert.NotEqual(0, first.Id);
            Assert.Equal("a2", _storage.Find<Record>(_file, first.Id).Code);
            Assert.Equal(2, _storage.FindAll<Record>(_file, string.Empty).Count());
            Assert.Equal("b", _storage.Find<Record>(_file, r => r.CompanyId == 2, string.Empty).Code);
            // A named sub-file that was never written reports no records and does not count as
            // created.
            Assert.False(_storage.Any<Record>(_file, "other"));
            Assert.False(_storage.IsDbCreated(_file, "other"));

            _storage.Delete<Record>(_file, r => r.CompanyId == 1);

            Assert.Equal(new[] { "b" }, _storage.FindAll<Record>(_file, r => true).Select(r => r.Code));
            _storage.DeleteDb(_file);
            // DeleteDb with no sub-file drops the default store, so it no longer counts as
            // created.
            Assert.False(_storage.IsDbCreated(_file));
        }

        [Fact]
        public void RecordsWithoutIdAreAddedAndTheLatestIsFoundByOrder()
        {
            // Otp has no Id property, so each call adds a new row instead of updating one.
            _storage.AddOrUpdate(_file, new Otp { UserName = "ali", Value = "1", Date = DateTime.Now.AddMinutes(-5) });
            _storage.AddOrUpdate(_file, new Otp { UserName = "ali", Value = "2", Date = DateTime.Now });
            _storage.AddOrUpdate(_file, new Otp { UserName = "sara", Value = "3", Date = DateTime.Now });

            // With false as the order flag, the match with the latest Date comes first, so the
            // newer of the two rows for that user wins.
            Assert.Equal("2", _storage.Find<Otp>(_file, a => a.UserName == "ali", a => a.Date, false, string.Empty).Value);

            // The predicate delete removes both rows of the first user and leaves the third.
            _storage.Delete<Otp>(_file, a => a.UserName == "ali", string.Empty);
            Assert.Equal(new[] { "sara" }, _storage.FindAll<Otp>(_file, string.Empty).Select(a => a.UserName));
        }

        [Fact]
        public void KeyValuesAreKeptPerSubFile()
        {
            // This string overload stores a value under a key in the named sub-file, and writing
            // the same key again replaces the value.
            _storage.AddOrUpdate(_file, "graph-1", "[1]", "graph-1");
            _storage.AddOrUpdate(_file, "graph-1", "[1,2]", "graph-1");

            Assert.Equal("[1,2]", _storage.Find(_file, "graph-1", "graph-1"));
            // An unknown key yields null, not an empty string or an exception.
            Assert.Null(_storage.Find(_file, "graph-2", "graph-2"));
        }

        [Fact]
        public void MonthlyStorageReadsTheMonthsOfTheRangeAndFiltersByDate()
        {
            foreach (var (day, companyId) in new[] { ("2024-03-10", 1), ("2024-03-25", 1), ("2024-04-10", 1), ("2024-04-10", 2), ("2024-04-25", 1) })
            {
                var date = DateTime.Parse(day);
                // Each record goes to the sub-file named by its Persian year and month, which is
                // where the monthly store reads from.
                _storage.AddOrUpdate(_file, new Record { CompanyId = companyId, Code = day, Date = date }, date.ToPersianYearAndMonthString());
            }

            // The range spans several Persian months, so each month's sub-file is read. The date
            // bounds then exclude the earliest and the latest company-1 record, and the predicate
            // excludes company 2, which leaves the two in between; the results are sorted before
            // comparing because order across months is not asserted.
            var found = new MonthlyFileStorage().Find<Record>(_file, new DateTime(2024, 3, 15), new DateTime(2024, 4, 22), r => r.CompanyId == 1);

            Assert.Equal(new[] { "2024-03-25", "2024-04-10" }, found.Select(r => r.Code).OrderBy(c => c));
        }

        [Fact]
        public void CacheableStorageSeesRecordsWrittenAfterItsLastRead()
        {
            // The plain storage writes behind the cache's back, so these reads show that the
            // first, empty result is not served again.
            var cacheable = new CacheableFileStorage(new MemoryCache(new MemoryCacheOptions()));
            Assert.Empty(cacheable.FindAll<Record>(_file, string.Empty));

            _storage.AddOrUpdate(_file, new Record { Code = "a" }, string.Empty);
            Assert.Single(cacheable.FindAll<Record>(_file, string.Empty));

            _storage.AddOrUpdate(_file, new Record { Code = "b" }, string.Empty);
            Assert.Equal(2, cacheable.FindAll<Record>(_file, string.Empty).Count());
        }

        [Fact]
        public void BinaryStorageStoresReadsAndDeletesFiles()
        {
            var binary = new BinaryFileStorage();
            var source = Path.GetTempFileName();
            var target = Path.GetTempFileName();
            File.WriteAllText(source, "content");

            // The path-like key nests the stored copy, and the last argument is a sub-file. The
            // original file name is recorded, so GetFileName can return it.
            binary.StoreFile(_file, "1/2/3", "report.pdf", source, "5");
            // ReadFile copies the stored content to the given target path.
            binary.ReadFile(_file, "1/2/3", target, "5");

            Assert.Equal("report.pdf", binary.GetFileName(_file, "1/2/3", "5"));
            Assert.Equal("content", File.ReadAllText(target));

            binary.DeleteFile(_file, "1/2/3", "5");
            // After DeleteFile, the name lookup returns null.
            Assert.Null(binary.GetFileName(_file, "1/2/3", "5"));
            // The two temp files lie outside the name's folder, so Dispose would not remove them.
            File.Delete(source);
            File.Delete(target);
        }
    }
}
