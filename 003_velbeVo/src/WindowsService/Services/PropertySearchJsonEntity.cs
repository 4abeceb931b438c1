/*
 * Minimal property search hit: country code, name and integer PropertyID, which is 0 when unset.
 */
namespace velbeVo.WindowsService.Services
{
	public class PropertySearchJsonEntity
	{
		public string? CountryCode { get; set; }
		public string? Name { get; set; }
		public int PropertyID { get; set; }
	}
}
