/*
 * Uploads, names, downloads and deletes files inside LiteDB databases located by
 * LiteDbFile.GetPath, with each access made under that path's lock. Reading from a missing
 * database returns null and downloads nothing.
 */
using System.IO;
using Domino.FileStorage.Storage;

namespace Domino.FileStorage
{
    public class BinaryFileStorage : IBinaryFileStorage
    {
        public void StoreFile(string fileName, string fileId, string storedFileName, string sourcePath, string subName)
        {
            // Write creates the folder and database when absent and bumps the path's version, so
            // CacheableFileStorage reloads that file afterwards.
            LiteDbFile.Write(LiteDbFile.GetPath(fileName, subName), db =>
            {
                using (var stream = File.OpenRead(sourcePath))
                {
                    return db.FileStorage.Upload(fileId, storedFileName, stream);
                }
            });
        }

        public string GetFileName(string fileName, string fileId, string subName)
        {
            // A null result means either the database or the file id is absent.
            return LiteDbFile.Read(LiteDbFile.GetPath(fileName, subName), db => db.FileStorage.FindById(fileId)?.Filename, null);
        }

        public void ReadFile(string fileName, string fileId, string targetPath, string subName)
        {
            LiteDbFile.Read(LiteDbFile.GetPath(fileName, subName), db => db.FileStorage.Download(fileId, targetPath, true), null);
        }

        public void DeleteFile(string fileName, string fileId, string subName)
        {
            var path = LiteDbFile.GetPath(fileName, subName);
            // The existence check keeps Write from creating a new empty database just to delete
            // from it.
            if (!File.Exists(path)) return;
            LiteDbFile.Write(path, db => db.FileStorage.Delete(fileId));
        }
    }
}
