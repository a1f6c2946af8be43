namespace ActiveDirectoryManager.Common
{
    /// <summary>
    /// Base of the search pages that change the objects found.
    /// </summary>
    public class ADMMgmtSearchPage : ADMSearchPage
    {
    }
}
