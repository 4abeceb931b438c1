namespace velbeVo.Helpers
{
    public static class VelbeVoHelper
    {
        /// <summary>
        /// A code read from the database or typed in, as a number; null, DBNull and anything that
        /// is not a whole number give 0.
        /// </summary>
        public static int ConvertToInteger(object value)
        {
            return velbeVo.Common.Utilities.ConvertToIntOnly(value);
        }
    }
}
