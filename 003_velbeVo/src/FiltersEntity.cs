/// <summary>
/// Holds search filter values: optional county and destination strings plus an integer MaxRows.
/// </summary>
public class FiltersEntity
{
	public string? County { get; set; }
	public string? Destination { get; set; }
	public int MaxRows { get; set; }
}
