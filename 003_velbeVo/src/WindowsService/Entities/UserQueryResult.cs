/*
 * Result table whose column header names sit beside rows stored as ExpandoObject, so each row's
 * members are added at run time.
 */
using velbeVo.Dal.Models;
using System.Collections.Generic;
using System.Dynamic;

namespace velbeVo.WindowsService.Entities
{
	public class UserQueryResult
	{
		public List<string>? ColumnHeaders { get; set; }

		public List<ExpandoObject>? EnquiryResults { get; set; }
	}
}
