namespace velbeVo.Common.Extensions
{
    /// <summary>
    /// Home of the project's extension methods; the data layer's services import it.
    /// </summary>
    public static class Extensions
    {
    }
}
