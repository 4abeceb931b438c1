namespace velbeVo.SearchLibrary.Core
{
    /// <summary>
    /// Gives the velbeVo.SearchLibrary.Core namespace that screens import. No screen uses a member
    /// of it, so it declares none.
    /// </summary>
    public static class SearchLibraryCore
    {
    }
}
