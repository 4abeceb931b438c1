/*
 * One domain name with a priority flag. PriorityDomain reads a null flag as false and writes true
 * or false back.
 */
namespace velbeVo.Dal.Models
{
    public class Domain
    {
        public int sdCode { get; set; }
        public string sdName { get; set; }
        public bool? sdIsPriorityDomain { get; set; }
        public bool PriorityDomain
        {
            get { return (sdIsPriorityDomain == true); }
            set { sdIsPriorityDomain = value; }
        }
    }
}
