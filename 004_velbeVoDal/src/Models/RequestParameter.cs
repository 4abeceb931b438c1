/*
 * Holds one parameter value, linking a RequestKey to a UserRequest.
 */
namespace velbeVo.Dal.Models
{
    public class RequestParameter
    {
        public int rpID { get; set; }
        /// <summary>
        /// Both link ids are non-nullable ints, so every parameter carries both links, and they
        /// read as 0 until set.
        /// </summary>
        public int rpRequestKey { get; set; }
        public string rpRequestValue { get; set; }
        public int rpUserRequestID { get; set; }

        public virtual RequestKey RequestKey { get; set; }
        public virtual UserRequest UserRequest { get; set; }
    }
}
