/*
 * Maps a Guid to an original URL, together with the time the entry was created.
 */
using System;

namespace velbeVo.Dal.Models
{
    public class TinyUrl
    {
        public int Id { get; set; }
        /// <summary>
        /// A Guid is a value type, so an unset urlId is Guid.Empty rather than null.
        /// </summary>
        public System.Guid urlId { get; set; }
        public string OriginalUrl { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime CreatedDate { get; set; }
    }
}
