using System.Collections.Generic;

namespace Domino.FileStorage.Storage
{
    /// <summary>
    /// خواندن از همان پرونده های ISimpleFileStorage با نگهداری نتیجه در کش تا وقتی پرونده تغییر نکرده است
    /// </summary>
    public interface ICacheableFileStorage
    {
        IEnumerable<T> FindAll<T>(string fileName, string subName);
    }
}
