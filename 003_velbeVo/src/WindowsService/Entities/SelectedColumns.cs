/*
 * Record for one selected column of a user query: key, nullable query id, column text, audit
 * fields and an optional UserQuery reference.
 */
using System;
using velbeVo.Dal.Models;
namespace velbeVo.WindowsService.Entities
{
	public sealed class SelectedColumns
	{
		public int Id { get; set; }
		public int? UserQueryId { get; set; }
		public string? ColumnSelected { get; set; }
		public DateTime? CreatedDate { get; set; }
		public int? CreatedBy { get; set; }
		public DateTime? UpdatedDate { get; set; }
		public int? UpdatedBy { get; set; }

		public UserQuery? UserQuery { get; set; }
	}
}
