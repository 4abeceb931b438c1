/*
 * Holds a single Purpose string; the type has no other members.
 */
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Models
{
    public class FactorViewModel
    {
        public string Purpose { get; set; }
    }
}
