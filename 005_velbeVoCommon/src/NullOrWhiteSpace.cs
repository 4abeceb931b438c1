namespace velbeVo.Common
{
    public static class NullOrWhiteSpace
    {
        /// <summary>
        /// True for null, empty or blank text; called as NullOrWhiteSpace.IsNullOrWhiteSpace(text)
        /// or as text.IsNullOrWhiteSpace().
        /// </summary>
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
