/*
 * Plain data shapes for a property search, with no behaviour of their own. RootObjects pairs a
 * FiltersEntity with a ResultsEntity of two boolean flags. SearchObject carries a TotalCount
 * alongside a list of PropertyDetail records, and each record can list its Contacts. Unset
 * reference properties stay null and value types keep their defaults (0, false,
 * DateTime.MinValue). Nothing here keeps TotalCount equal to the length of PropertyDetails.
 */
using System;
using System.Collections.Generic;

public class ResultsEntity
{
	/// <summary>
	/// Both flags default to false, so a ResultsEntity built without setting them asks for neither
	/// part.
	/// </summary>
	public bool PropertyMetaData { get; set; }
	public bool Availabilities { get; set; }
}
public class RootObjects
{
	public FiltersEntity? FiltersEntity { get; set; }
	public ResultsEntity? ResultsEntity { get; set; }
}
public class Contacts
{
	public int ID { get; set; }
	public string? Type { get; set; }
	public string? Name { get; set; }
	public string? Phone { get; set; }
	public string? Fax { get; set; }
	public string? Email { get; set; }
	/// <summary>
	/// PropertyID ties a contact back to PropertyDetail.PropertyID by plain integer value; no
	/// reference enforces the match.
	/// </summary>
	public int PropertyID { get; set; }
}

public class ApartmentTypeDetails
{
	public int ID { get; set; }
	public string? Name { get; set; }
	public string? Rate { get; set; }
	public string? Grading { get; set; }
	public string? MinimumStay { get; set; }
	public int MaximumOccupancy { get; set; }
	public string? ApartmentAmenities { get; set; }
}

public class PropertyDetail
{
	public int PropertyID { get; set; }
	public string? Name { get; set; }
	public string? RealName { get; set; }
	/// <summary>
	/// Lat and Long are double here but decimal in PropertyJsonEntity, so copying between the two
	/// needs an explicit conversion.
	/// </summary>
	public double Lat { get; set; }
	public double Long { get; set; }
	public string? Desc { get; set; }
	public string? Address1 { get; set; }
	public string? Address2 { get; set; }
	public string? City { get; set; }
	public string? PostCode { get; set; }
	public string? CountryCode { get; set; }
	public string? Chain { get; set; }
	public string? ChainDescription { get; set; }
	/// <summary>
	/// Region is typed object, so whatever value arrives is stored untyped and callers must cast or
	/// inspect it.
	/// </summary>
	public object? Region { get; set; }
	public string? County { get; set; }
	public string? Currency { get; set; }
	public string? Priority { get; set; }
	public string? ImgSmUrl { get; set; }
	public string? ImgDesc { get; set; }
	public string? BookingEngine { get; set; }
	public string? ApartmentDetails { get; set; }
	public bool IsDeactivated { get; set; }
	public List<Contacts>? Contacts { get; set; }
	/// <summary>
	/// PropertyOwners is a list of object, with no element type to rely on.
	/// </summary>
	public List<object>? PropertyOwners { get; set; }
	public string? CancellationPolicy { get; set; }
	public string? CheckinPolicy { get; set; }
	public string? DepositPolicy { get; set; }
	/// <summary>
	/// Created and Updated are non-nullable, so a missing value reads as DateTime.MinValue rather
	/// than null.
	/// </summary>
	public DateTime Created { get; set; }
	public DateTime Updated { get; set; }
	public string? Commission { get; set; }
	public string? Online { get; set; }
	public int PropertyRef { get; set; }
	public string? LinkedSources { get; set; }
	public string? PropertyAmenities { get; set; }
	public string? Categories { get; set; }
	/// <summary>
	/// IsCommissionable, Online and Commission are strings, not bool or number, so callers must
	/// parse them.
	/// </summary>
	public string? IsCommissionable { get; set; }
}

public class SearchObject
{
	public int TotalCount { get; set; }
	public List<PropertyDetail>? PropertyDetails { get; set; }
}
