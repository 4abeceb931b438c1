/*
 * Holds one piece of ticker text with an int id.
 */
using System.Data.Entity;
using System.Data.SqlClient;

namespace velbeVo.Dal.Models
{
    public class TickerTape
    {
        public int ID { get; set; }
        public string TickerText { get; set; }
    }
}
