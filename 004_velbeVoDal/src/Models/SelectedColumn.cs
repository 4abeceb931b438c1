/*
 * Records one column chosen for a user query, with who created and last changed it and when.
 */
using System;

namespace velbeVo.Dal.Models
{
    public class SelectedColumn
    {
        public int Id { get; set; }

        /// <summary>
        /// Nullable, so a column row may exist without a query link; UserQuery is the navigation to
        /// the same record.
        /// </summary>
        public int? UserQueryId { get; set; }

        public string ColumnSelected { get; set; }

        public DateTime? CreatedDate { get; set; }

        public int? CreatedBy { get; set; }

        public DateTime? UpdatedDate { get; set; }

        public int? UpdatedBy { get; set; }

        public virtual UserQuery UserQuery { get; set; }
    }
}
