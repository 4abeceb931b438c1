/*
 * JSON-shaped property record with a small Contact type. It is slimmer than PropertyDetail: it
 * uses PropertyId instead of PropertyID and decimal coordinates instead of double. Contact carries
 * email, type, name and phone only, with no id or property link.
 */
using System.Collections.Generic;

namespace velbeVo.WindowsService.Services
{
	public class Contact
	{
		public string? Email { get; set; }
		public string? Type { get; set; }
		public string? Name { get; set; }
		public string? Phone { get; set; }
	}

	public class PropertyJsonEntity
	{
		public string? Desc { get; set; }
		public List<Contact>? Contacts { get; set; }
		public string? CancellationPolicy { get; set; }
		public string? Name { get; set; }
		public string? ImgSmUrl { get; set; }
		public string? Currency { get; set; }
		public int PropertyId { get; set; }
		public string? Address1 { get; set; }
		public string? Address2 { get; set; }
		public string? Priority { get; set; }
		public string? City { get; set; }
		public string? Chain { get; set; }
		public string? CheckinPolicy { get; set; }
		public string? DepositPolicy { get; set; }
		public string? PostCode { get; set; }
		public string? PropertyAmenities { get; set; }
		public string? RealName { get; set; }
		public string? County { get; set; }
		/// <summary>
		/// Lat and Long default to 0 when absent, so a missing position cannot be told from the
		/// point 0,0.
		/// </summary>
		public decimal Lat { get; set; }

		public decimal Long { get; set; }

	}
}
