namespace Domino.FileStorage.Storage
{
    /// <summary>
    /// نگهداری پرونده های باینری (FileStorage پایگاه LiteDB) در همان پرونده های ISimpleFileStorage
    /// </summary>
    public interface IBinaryFileStorage
    {
        void StoreFile(string fileName, string fileId, string storedFileName, string sourcePath, string subName);

        string GetFileName(string fileName, string fileId, string subName);

        void ReadFile(string fileName, string fileId, string targetPath, string subName);

        void DeleteFile(string fileName, string fileId, string subName);
    }
}
