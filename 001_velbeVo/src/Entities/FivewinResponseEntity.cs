/*
 * Pairs a response string with a success flag that defaults to false.
 */
namespace velbeVo.Entities
{
    public class FivewinResponseEntity
    {
        public string Response { get; set; }
        public bool IsSuccessful { get; set; }
    }
}
