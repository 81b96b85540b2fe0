using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web.Hosting;
using LiteDB;

namespace Domino.FileStorage
{
    /// <summary>
    /// پرونده های LiteDB زیر ~/Files (بیرون از سایت: پوشه Files کنار برنامه)؛
    /// هر پرونده در هر لحظه فقط با یک اتصال باز می شود.
    /// </summary>
    internal static class LiteDbFile
    {
        private static readonly ConcurrentDictionary<string, object> Locks = new ConcurrentDictionary<string, object>();
        private static readonly ConcurrentDictionary<string, long> Versions = new ConcurrentDictionary<string, long>();

        // ".appPath" is set by the ASP.NET host; HostingEnvironment itself is touched only when hosted
        // (on Mono its first use outside a site switches WebConfigurationManager to web.config settings).
        internal static string RootPath => (AppDomain.CurrentDomain.GetData(".appPath") != null ? MapSitePath("~/Files") : null)
            ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Files");

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string MapSitePath(string virtualPath) => HostingEnvironment.MapPath(virtualPath);

        internal static string GetPath(string fileName, string subName)
        {
            var name = string.IsNullOrWhiteSpace(subName) ? fileName : subName;
            return Path.Combine(RootPath, fileName, $"{name}.db");
        }

        internal static string CollectionName<T>() => typeof(T).Name;

        /// <summary>
        /// نسخه پرونده: با هر نوشتن در این برنامه و هر تغییر پرونده روی دیسک عوض می شود
        /// </summary>
        internal static string GetVersion(string path)
        {
            Versions.TryGetValue(path, out var version);
            var stamp = File.Exists(path) ? File.GetLastWriteTimeUtc(path).Ticks : 0;
            return $"{version}:{stamp}";
        }

        internal static TResult Read<TResult>(string path, Func<LiteDatabase, TResult> read, TResult whenMissing)
        {
            lock (Locks.GetOrAdd(path, _ => new object()))
            {
                if (!File.Exists(path)) return whenMissing;
                using (var db = Open(path))
                {
                    return read(db);
                }
            }
        }

        internal static TResult Write<TResult>(string path, Func<LiteDatabase, TResult> write)
        {
            lock (Locks.GetOrAdd(path, _ => new object()))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                try
                {
                    using (var db = Open(path))
                    {
                        return write(db);
                    }
                }
                finally
                {
                    Versions.AddOrUpdate(path, 1, (_, version) => version + 1);
                }
            }
        }

        internal static void Delete(string path)
        {
            lock (Locks.GetOrAdd(path, _ => new object()))
            {
                foreach (var file in new[] { path, Path.ChangeExtension(path, null) + "-log.db" }.Where(File.Exists))
                {
                    File.Delete(file);
                }
                Versions.AddOrUpdate(path, 1, (_, version) => version + 1);
            }
        }

        internal static List<T> FindAll<T>(LiteDatabase db, Func<T, bool> predicate)
        {
            return db.GetCollection<T>(CollectionName<T>()).FindAll().Where(predicate).ToList();
        }

        private static LiteDatabase Open(string path)
        {
            return new LiteDatabase(new ConnectionString { Filename = path, Connection = ConnectionType.Direct });
        }
    }
}
