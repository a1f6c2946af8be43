using System.DirectoryServices;

namespace DalsaTra.Utils
{
    /// <summary>
    /// Turns one directory search result into an object of the caller's type.
    /// </summary>
    public interface IResultMapper
    {
        T Map<T>(SearchResult result);
    }
}
