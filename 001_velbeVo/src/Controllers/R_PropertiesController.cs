/*
 * Serves authorized Web API endpoints over the Properties table, and each call opens its own
 * short-lived velbeVoLazyDisabledEntities context. The filtered Get runs a raw SQL query built
 * from a URL-decoded where clause. It then fills in each row from an external property API under
 * VelbeVoConstants.TasUrl and copies some of those values into tracked rows before a single
 * SaveChanges. UpdateShortlistedProperties compares incoming offer fields with the stored row,
 * adds a tracking record, moves the enquiry's action dates, saves, and then hands the enquiry code
 * to SolrService.AddEnquiry. The create, update and delete endpoints also call AddEnquiry after
 * saving. Only UpdateShortlistedProperties rethrows exceptions; the other methods log them and
 * return null or an error result.
 */
using velbeVo.Common;
using velbeVo.ContinuousService.Common.Entities;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using System.Data.Entity.Migrations;
using System.Data.Entity;
using System.Web;
using System.Net.Http.Formatting;
using System.IO;
using System.Web.Http.Controllers;
using Newtonsoft.Json;
using velbeVo.Dal.Services;

namespace velbeVo.Controllers
{
    /// <summary>
    /// Applied at class level, so every action below needs an authenticated caller before Web API
    /// runs it.
    /// </summary>
    [Authorize]

    public class R_PropertiesController : ApiController
    {

        /// <summary>
        /// GET Properties List
        /// </summary>      
        // GET: api/Properties/"+sql
        public IList<Property> Get(string paramValue)
        {            
            // Any exception from the query, a lookup or SaveChanges is logged here, and the method
            // then returns null instead of an error status.
            try
            {
                LoggingManager.Info("Get Properties List sql with param value: " + paramValue);
                // DbSet.SqlQuery tracks the rows it returns, so any mapped field assigned on them
                // in the loop below is also written by the final SaveChanges.
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // paramValue arrives URL-encoded, and decoding it gives the where-clause text
                    // that SqlFilter.Parameterize turns into SQL plus the filterParameters list.
                    string strWhereClauses = HttpUtility.UrlDecode(paramValue);

                    // Parameterize is given typeof(Property) and outputs filterParameters; both
                    // are passed to SqlQuery so the clause text and its values travel together.
                    List<Property> Shortlistedproperties = entities.Properties
                         .SqlQuery("SELECT DISTINCT * FROM Properties  WHERE " + SqlFilter.Parameterize(strWhereClauses, out var filterParameters, typeof(Property)) + " ", filterParameters).ToList();
                    // Prefix for the unavailability message; the landlord's update time and the
                    // closing text are appended for each property marked unavailable.
                    string availabilityStatusNote = " Note: Landlord responded on (";
                    foreach (Property property in Shortlistedproperties)
                    {
                        // A failure for one property (network error, bad JSON, a null field) is
                        // logged and the loop moves on. That property is returned with its
                        // database values plus whatever was assigned before the failure.
                        try
                        {
                            LoggingManager.Info("Get Property id: " + property.prPropertyCode);
                            // Your URL string.
                            string requestUrl = VelbeVoConstants.TasUrl + "/datahub/velbevo/api/Properties/" + property.prPropertyCode;

                            // You need to setup a Request object first.
                            // The "WebRequest.Create()" method is a generic constructer for WebRequest derived objects (and returns such).
                            System.Net.WebRequest req = System.Net.WebRequest.Create(requestUrl);

                            // Get response by requesting from the server at requestUrl.

                            WebResponse response = req.GetResponse();

                            // Once you get the response, you need to read the returned stream, so you need to setup a StreamReader.
                            Stream responseStream = response.GetResponseStream();

                            // Now, we need to loop through the response stream to read it into a string, making sure to trim any extraneous white space in the beginning and end.
                            StreamReader reader = new StreamReader(responseStream);
                            // The whole response body is read and trimmed before it is
                            // deserialized.
                            string result = reader.ReadToEnd().Trim();

                            // If the body is the JSON literal null, propertyAPIDetails is null and
                            // the next assignment throws into the per-property catch.
                            PropertyJsonEntity propertyAPIDetails = JsonConvert.DeserializeObject<PropertyJsonEntity>(result);

                            property.prLongDescription = propertyAPIDetails.Desc;
                            property.prName = propertyAPIDetails.Name;
                            property.prFiveWinID = propertyAPIDetails.PropertyRef;
                            property.prRealPropertyName = propertyAPIDetails.RealName;
                            // When the small image URL contains the first host name, that host is
                            // replaced with the second; a null URL or any other URL passes through
                            // unchanged.
                            property.prPropertyImageUrl = propertyAPIDetails.ImgSmUrl != null && propertyAPIDetails.ImgSmUrl.Contains("www.lodginghub.example") ? propertyAPIDetails.ImgSmUrl.Replace("www.lodginghub.example", "v2.lodginghub.example") : propertyAPIDetails.ImgSmUrl;

                            property.prImages = propertyAPIDetails.Images;
                            property.Contacts = propertyAPIDetails.Contacts;
                            property.ApartmentTypes = propertyAPIDetails.ApartmentTypes;
                            property.Currency = propertyAPIDetails.Currency;
                            // The property code is replaced with the API's PropertyId, and the
                            // shortlist lookup and the landlord-update query below use that value.
                            property.prPropertyCode = propertyAPIDetails.PropertyId;
                            property.prAddress1 = propertyAPIDetails.Address1;
                            property.prAddress2 = propertyAPIDetails.Address2;
                            property.prPostCode = propertyAPIDetails.PostCode;
                            property.prCity = propertyAPIDetails.City;
                            property.prCountryCode = propertyAPIDetails.CountryCode;
                            // The country name is resolved from the country code that was just
                            // copied from the API.
                            property.prCountry = CountryService.GetCountry(property.prCountryCode);
                            property.prChainName = propertyAPIDetails.Chain;
                            property.prPriority = propertyAPIDetails.Priority;
                            property.prLat = propertyAPIDetails.Lat;
                            property.prLong = propertyAPIDetails.Long;
                            property.prReferencePoints = propertyAPIDetails.ReferencePoints;
                            // Only a false value adds the note, formatted as day, abbreviated
                            // month, year and 24-hour time; Convert.ToDateTime of a null value
                            // gives DateTime.MinValue.
                            if (property.prAvailabilityStatus == false)
                            {
                                property.prAvailabilityStatusMessage = availabilityStatusNote + Convert.ToDateTime(property.prUpdatedDateTime).ToString("dd-MMM-yyyy HH:mm") + ") with no availability";
                            }


                            // This query runs against the database, so it matches on stored column
                            // values. If the matching row was already tracked from the SQL query,
                            // Entity Framework returns that same object.
                            Property shortlistedProperty = entities.Properties.Where(x => x.prPropertyCode == propertyAPIDetails.PropertyId
                                && x.prEnCode == property.prEnCode).FirstOrDefault();

                            // All enrichment from here on, including the held-until fields and the
                            // landlord message, happens only when a stored row matches both the
                            // API property id and the enquiry code.
                            if (shortlistedProperty != null)
                            {
                                // Changes to shortlistedProperty are tracked and saved at the end;
                                // values set only on property shape the response.
                                shortlistedProperty.prCurrency = propertyAPIDetails.Currency;
                                property.prRatePerNightUpdated = shortlistedProperty.prRatePerNightUpdated;
                                property.prHasLandLordUpdated = shortlistedProperty.prHasLandLordUpdated;

                                // The cancellation policy is filled from the API only when the
                                // stored one is empty, so a policy already saved is never
                                // overwritten by this read.
                                if (String.IsNullOrEmpty(shortlistedProperty.prCancellationPolicy))
                                {
                                    property.prCancellationPolicy = propertyAPIDetails.CancellationPolicy;
                                    shortlistedProperty.prCancellationPolicy = propertyAPIDetails.CancellationPolicy;
                                }
                                if (String.IsNullOrEmpty(shortlistedProperty.prDepositPolicy))
                                {
                                    property.prDepositPolicy = propertyAPIDetails.DepositPolicy;
                                    shortlistedProperty.prDepositPolicy = propertyAPIDetails.DepositPolicy;
                                }
                                // The apartment type code comes from the enquiry with the same
                                // code and is null when no enquiry matches.
                                property.prApartmentTypeCode = entities.Enquiries.Where(x => x.enCode == property.prEnCode).FirstOrDefault()?.enEDApartmentTypeCode;
                                // With no stored apartment type, the name is looked up from the
                                // enquiry's code and saved; otherwise the stored name wins over
                                // the lookup.
                                if (String.IsNullOrEmpty(shortlistedProperty.prApartmentType))
                                {
                                    property.prApartmentType = ApartmentTypeService.GetApartmentType(property.prApartmentTypeCode);
                                    shortlistedProperty.prApartmentType = ApartmentTypeService.GetApartmentType(property.prApartmentTypeCode);
                                }
                                else
                                {
                                    property.prApartmentType = shortlistedProperty.prApartmentType;
                                }
                                if (!string.IsNullOrWhiteSpace(property.prApartmentType))
                                {
                                    // A case-insensitive match against the API's apartment type
                                    // list replaces the value with the API's own casing, so
                                    // "studio" becomes "Studio" when the API lists "Studio".
                                    string prApartmentType = property.ApartmentTypes.FirstOrDefault(x => x.Name.ToUpper() == property.prApartmentType.ToUpper())?.Name;

                                    if(!string.IsNullOrWhiteSpace(prApartmentType))
                                    { property.prApartmentType = prApartmentType; }

                                    else
                                    {
                                        // With no match the typed name stays in prApartmentType
                                        // and is also copied into prApartmentTypeWhenOther.
                                        property.prApartmentTypeWhenOther = property.prApartmentType;
                                    }

                                }
                                // The held-until date is split into the four string fields that
                                // UpdateShortlistedProperties parses back into a DateTime.
                                if (property.prHeldUntilDate != null)
                                {
                                    DateTime myDateTime = (DateTime)property.prHeldUntilDate;
                                    property.prHeldUntilDay = myDateTime.Day.ToString();
                                    property.prHeldUntilMonth = myDateTime.Month.ToString();
                                    property.prHeldUntilYear = myDateTime.Year.ToString();
                                    // Hour and minute are zero-padded to two digits, so 9:05
                                    // becomes "09:05"; day and month are not padded, so the fifth
                                    // day gives "5".
                                    property.prHeldUntilTime = (myDateTime.Hour.ToString().Length == 1 ? "0" + myDateTime.Hour.ToString() : myDateTime.Hour.ToString()) + ":" + (myDateTime.Minute.ToString().Length == 1 ? "0" + myDateTime.Minute.ToString() : myDateTime.Minute.ToString());
                                }

                                // prUTCDateAdded is set from Utilities.GetUTCDifference only when
                                // it is blank, so an existing value is kept.
                                if (string.IsNullOrWhiteSpace(property.prUTCDateAdded) )
                                {
                                    property.prUTCDateAdded = Utilities.GetUTCDifference();
                                }
                                // The != true test covers both false and null, so any property
                                // without a landlord update of its own looks at other enquiries.
                                if (property.prHasLandLordUpdated != true)
                                {
                                    // Finds rows for the same property code that a landlord has
                                    // updated under a different enquiry.
                                    List<Property> properties = entities.Properties.Where(otherProperty => otherProperty.prPropertyCode == property.prPropertyCode
                                              && otherProperty.prHasLandLordUpdated == true && otherProperty.prEnCode != property.prEnCode).ToList();
                                    if (properties.Count != 0)
                                    {

                                        foreach (Property prop in properties)
                                        {
                                            // A null held-until date compares as false, so only
                                            // holds still in the future by local server time
                                            // qualify.
                                            if (prop.prHasLandLordUpdated == true && prop.prHeldUntilDate > DateTime.Now)
                                            {
                                                string zero = "";
                                                // A tax rate with no decimal point gets ".00"
                                                // appended, so "20" shows as "20.00" while "20.5"
                                                // stays as it is.
                                                if (!prop.prTaxRate.Contains("."))
                                                {
                                                    zero = ".00";

                                                }
                                                property.prMessage = "  Note: Landlord responded recently: (Held Until: "
                                                                    + Convert.ToDateTime(prop.prHeldUntilDate).ToString("dd-MMM-yyyy HH:mm")
                                                                   + " ,Tax Rate: " + prop.prTaxRate
                                                                    + zero
                                                                   + " ,Updated on: "
                                                                   + Convert.ToDateTime(prop.prUpdatedDateTime).ToString("dd-MMM-yyyy HH:mm")
                                                                    + " for Enquiry reference: "
                                                                    + prop.prEnCode + " )";

                                                // Only the first qualifying row, in the order the
                                                // query returned them, produces the message.
                                                break;
                                            }
                                        }
                                    }
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            LoggingManager.Error(ex);
                        }

                    }
                    // One SaveChanges writes every tracked change from the loop, including rows
                    // from properties whose enrichment failed partway.
                    entities.SaveChanges();
                    return Shortlistedproperties.ToList();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // This line is reached only after the outer catch has logged an exception.
            return null;
        }

        /// <summary>
        /// POST Save Shortlisted Properties
        /// </summary>
        [HttpPost]
        public void UpdateShortlistedProperties(Property offerFields, string id)
        {
            // Exceptions here are logged and rethrown, so the caller gets Web API's error response
            // and nothing is saved.
            try
            {
                LoggingManager.Info("Update Shortlisted Properties of id:" + id);
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // The row is found by offerFields.ID; the id argument is only written to the
                    // log.
                    Property shortlistedProperties = entities.Properties.Where(x => x.ID == offerFields.ID).FirstOrDefault();
                    var ChangedFields = "";
                    // TimeToChecK stays null unless all four held-until parts are present.
                    DateTime? TimeToChecK = null;
                    if (offerFields.prHeldUntilYear != null && offerFields.prHeldUntilMonth != null && offerFields.prHeldUntilDay != null && offerFields.prHeldUntilTime != null)
                    {
                        // int.Parse and TimeSpan.Parse throw on malformed text. "09:05" gives 9
                        // hours, 5 minutes and 0 seconds, while a bare "9" parses as nine days and
                        // yields hour 0.
                        TimeToChecK = new DateTime(
                                                    int.Parse(offerFields.prHeldUntilYear)
                                                    , int.Parse(offerFields.prHeldUntilMonth)
                                                    , int.Parse(offerFields.prHeldUntilDay)
                                                    , TimeSpan.Parse(offerFields.prHeldUntilTime).Hours
                                                    , TimeSpan.Parse(offerFields.prHeldUntilTime).Minutes
                                                    , TimeSpan.Parse(offerFields.prHeldUntilTime).Seconds);
                    }
                    // Every comparison runs before the copy below, so each test compares the
                    // stored value with the incoming one.
                    if (shortlistedProperties != null)
                    {
                        // The first match uses plain assignment because ChangedFields starts
                        // empty; each later match appends its name and a trailing comma.
                        if (shortlistedProperties.prOfferDetails != offerFields.prOfferDetails)
                        { ChangedFields = "OfferDetails,"; }
                        if (shortlistedProperties.prCancellationPolicy != offerFields.prCancellationPolicy)
                        { ChangedFields += "CancellationPolicy,"; }
                        if (shortlistedProperties.prTaxIncluded != offerFields.prTaxIncluded)
                        { ChangedFields += "TaxIncluded,"; }
                        if (shortlistedProperties.prTaxRate != offerFields.prTaxRate)
                        { ChangedFields += "TaxRate,"; }
                        // When a date part is missing, TimeToChecK is null, so a stored date
                        // counts as changed here even though the copy below keeps it.
                        if (shortlistedProperties.prHeldUntilDate != TimeToChecK)
                        { ChangedFields += "HeldUntilDate,"; }
                        if (shortlistedProperties.prApartmentType != offerFields.prApartmentType)
                        { ChangedFields += "ApartmentType,"; }
                        if (shortlistedProperties.prRatePerNight != offerFields.prRatePerNight)
                        { ChangedFields += "RatePerNight,"; }
                        if (shortlistedProperties.prTaxNotes != offerFields.prTaxNotes)
                        { ChangedFields += "TaxNotes,"; }
                        if (shortlistedProperties.prTaxAppliedAllNights != offerFields.prTaxAppliedAllNights)
                        { ChangedFields += "TaxAppliedAllNights,"; }
                        if (shortlistedProperties.prCommissionIncluded != offerFields.prCommissionIncluded)
                        { ChangedFields += "CommissionIncluded,"; }
                        if (shortlistedProperties.prHolderName != offerFields.prHolderName)
                        { ChangedFields += "HolderName,"; }
                        if (shortlistedProperties.prInternalReference != offerFields.prInternalReference)
                        { ChangedFields += "InternalReference,"; }
                        if (shortlistedProperties.prTelephoneNumber != offerFields.prTelephoneNumber)
                        { ChangedFields += "TelephoneNumber,"; }
                        if (shortlistedProperties.prDepositPolicy != offerFields.prDepositPolicy)
                        { ChangedFields += "DepositPolicy,"; }

                        // If only the tax rate and the nightly rate changed, the description reads
                        // "Updated TaxRate,RatePerNight,fields by " followed by the user code.
                        if (ChangedFields != "")
                        {
                            // The next action date and time both come from the time two hours
                            // ahead, so a save at 23:30 gives the following day at 01:30.
                            TrackingRecord trackingRecord = new TrackingRecord
                            {
                                trenCode = shortlistedProperties.prEnCode,
                                trDateStamp = DateTime.Today,
                                trTimeStamp = DateTime.Now.ToString("HH:mm"),
                                trDescription = "Updated " + ChangedFields + "fields by " + offerFields.userCode,
                                trNextActionDate = DateTime.Now.AddHours(2).Date,
                                trNextActionTime = DateTime.Now.AddHours(2).ToString("HH:mm"),
                                trUserCode = offerFields.userCode,
                                trStatus = "L"
                            };
                            entities.TrackingRecords.Add(trackingRecord);
                        }
                        // The enquiry's last-actioned time is set to now and its next action to
                        // two hours later, matching the tracking record.
                        Enquiry _enq = entities.Enquiries
                                   .Where(x => x.enCode == shortlistedProperties.prEnCode)
                                   .FirstOrDefault();
                        if (_enq != null)
                        {
                            _enq.enEDDateLastActioned = DateTime.Now;
                            _enq.enEDDateNextAction = DateTime.Now.AddHours(2);

                        }
                    }
                    // Every offer field is copied, including several that are not compared above,
                    // such as private notes, parking and payment terms.
                    if (shortlistedProperties != null)
                    {
                        shortlistedProperties.prOfferDetails = offerFields.prOfferDetails;
                        shortlistedProperties.prCancellationPolicy = offerFields.prCancellationPolicy;
                        shortlistedProperties.prTaxIncluded = offerFields.prTaxIncluded;
                        shortlistedProperties.prTaxRate = offerFields.prTaxRate;
                        // The held-until date is replaced only when all four parts were given and
                        // parsed.
                        if (TimeToChecK != null)
                        {
                            shortlistedProperties.prHeldUntilDate = TimeToChecK;
                        }

                        shortlistedProperties.prApartmentType = offerFields.prApartmentType;
                        shortlistedProperties.prRatePerNight = offerFields.prRatePerNight;
                        shortlistedProperties.prTaxNotes = offerFields.prTaxNotes;
                        shortlistedProperties.prTaxAppliedAllNights = offerFields.prTaxAppliedAllNights;
                        shortlistedProperties.prCommissionIncluded = offerFields.prCommissionIncluded;
                        shortlistedProperties.prHolderName = offerFields.prHolderName;
                        shortlistedProperties.prInternalReference = offerFields.prInternalReference;
                        shortlistedProperties.prTelephoneNumber = offerFields.prTelephoneNumber;
                        shortlistedProperties.prPrivateNotes = offerFields.prPrivateNotes;
                        shortlistedProperties.prHeldUntilUTC = offerFields.prHeldUntilUTC;
                        shortlistedProperties.prDepositPolicy = offerFields.prDepositPolicy;
                        shortlistedProperties.prEarlyTerminationPolicy = offerFields.prEarlyTerminationPolicy;
                        shortlistedProperties.prSecurityDeposit = offerFields.prSecurityDeposit;
                        shortlistedProperties.prParking = offerFields.prParking;
                        shortlistedProperties.prPaymentTerms = offerFields.prPaymentTerms;
                        shortlistedProperties.prTomsTaxIncluded = offerFields.prTomsTaxIncluded;
                    }

                    // The tracking record, the enquiry and the property edits are all saved in one
                    // call; when no row matched, nothing was changed.
                    entities.SaveChanges();
                    if (shortlistedProperties != null)
                    {
                        SolrService ss = new SolrService();
                        // Convert.ToInt32 turns a null enquiry code into 0 before it is passed to
                        // AddEnquiry.
                        ss.AddEnquiry(Convert.ToInt32(shortlistedProperties.prEnCode));
                        // Records the save with TrackingAPI, passing the user, the property name
                        // and the enquiry code.
                        velbeVo.Entities.TrackingAPI.InsertTrackingRecord("Saved Property From ShortList Tab", new Dictionary<string, string>() {
                            { "User",offerFields.userCode},
                            { "PropertyName", shortlistedProperties.prName},
                            { "EnquiryCode", shortlistedProperties.prEnCode.ToString()}
                        });
                    }


                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                throw;
            }
        }


        /// <summary>
        /// Rounds up to the next multiple of d by ceiling division on ticks: 10:07 with a 15-minute
        /// span gives 10:15, and an exact multiple is unchanged. A zero span throws
        /// DivideByZeroException, and the result has an unspecified Kind.
        /// </summary>
        private DateTime RoundUp(DateTime dt, TimeSpan d)
        {
            return new DateTime((dt.Ticks + d.Ticks - 1) / d.Ticks * d.Ticks);
        }

        // GET: api/Properties
        public List<Property> GetProperties()
        {
            try
            {
                LoggingManager.Info("Get Properties List");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // ToList loads the whole table while the context is still open, since the
                    // context is disposed before the caller reads the list.
                    return entities.Properties.ToList();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // GET: api/Properties/5
        [ResponseType(typeof(Property))]
        public IHttpActionResult GetProperty(int id)
        {
            try
            {
                LoggingManager.Info("Entering into Get Property method of id: " + id);
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // Find looks up by primary key; the context is new, so the lookup always goes
                    // to the database.
                    Property property = entities.Properties.Find(id);
                    if (property == null)
                    {
                        return NotFound();
                    }

                    LoggingManager.Info("property" + property.ToString());
                    return Ok(property);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // This line is reached only after an exception has been logged.
            return null;
        }



        /// <summary>
        /// GET Property Details for Download
        /// </summary>
        public IList<PropertySearchJsonEntity> GetPropertyDetails(int temp, string enEDSpecificApartment)
        {
            // property stays null unless the external API returns a readable body that
            // deserializes.
            IList<PropertySearchJsonEntity> property = null;
            try
            {
                LoggingManager.Info("Entering into Get Property Details method");

                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {

                    string propertyName = enEDSpecificApartment;


                    // The specific apartment name is sent as the propertyName query value, and the
                    // API is asked for at most ten results.
                    string externalApiFilteredData = "datahub/velbevo/api/Properties?propertyName=" + propertyName + "&limit=10";


                    var requestFilter = WebRequest.Create(VelbeVoConstants.TasUrl + "/" + externalApiFilteredData);
                    System.IO.Stream datastreamFilter = requestFilter.GetResponse().GetResponseStream();
                    // With a null stream nothing is deserialized and the method returns null.
                    if (datastreamFilter != null)
                    {
                        StreamReader readerFilter = new StreamReader(datastreamFilter);
                        var resultFilter = readerFilter.ReadToEnd().Trim();
                        property = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PropertySearchJsonEntity>>(resultFilter);
                    }

                    return property;

                }
            }

            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // Reached after a logged exception, returning null or whatever had been deserialized
            // before the failure.
            return property;
        }


        // PUT: api/Properties/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutProperty(int id, Property property)
        {
            // Model validation runs first, so an invalid body never reaches the database.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The route id must equal the body's ID, which stops one record from being written
            // through another record's URL.
            if (id != property.ID)
            {
                return BadRequest();
            }

            try
            {
                LoggingManager.Info("Entering into Put Property method");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // Marking the whole entity Modified writes every mapped column from the
                    // request body, so a field missing from the body is saved as its default
                    // value.
                    entities.Entry(property).State = EntityState.Modified;
                    entities.SaveChanges();
                    // AddEnquiry is called only for properties tied to an enquiry.
                    if (property.prEnCode != null)
                    {
                        SolrService ss = new SolrService();
                        ss.AddEnquiry((int)property.prEnCode);
                    }


                }
            }
            catch (Exception ex)
            {
                // On any failure, a missing row returns 404 without logging, and any other error
                // is logged and returned as 500.
                if (!PropertyExists(id))
                {
                    return NotFound();
                }
                else
                {
                    LoggingManager.Error(ex);
                    return InternalServerError();
                }
            }

            // A successful update returns 204 with no body.
            return StatusCode(HttpStatusCode.NoContent);
        }

        // POST: api/Properties
        [ResponseType(typeof(Property))]
        public IHttpActionResult PostProperty(Property property)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                LoggingManager.Info("Post Property");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // The date-added field is always set on the server, replacing any value the
                    // client sent.
                    property.prUTCDateAdded = Utilities.GetUTCDifference();
                    entities.Properties.Add(property);
                    // When ID is generated by the store, SaveChanges writes it back into property,
                    // and the Location header below uses that value.
                    entities.SaveChanges();
                    if (property.prEnCode != null)
                    {
                        SolrService ss = new SolrService();
                        ss.AddEnquiry((int)property.prEnCode);
                    }



                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                return InternalServerError();
            }

            // The "DefaultApi" route name must exist in the route table to build the new
            // resource's URL.
            return CreatedAtRoute("DefaultApi", new { id = property.ID }, property);
        }



        // DELETE: api/Properties/5
        [ResponseType(typeof(Property))]
        public IHttpActionResult DeleteProperty(int id)
        {
            try
            {
                LoggingManager.Info("Entered into DeleteProperty method in properties controller");
                LoggingManager.Info("Delete Property of id: " + id);
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    Property property = entities.Properties.Find(id);
                    if (property == null)
                    {
                        return NotFound();
                    }

                    // Removal is committed by the SaveChanges that follows, before AddEnquiry is
                    // called with the deleted row's enquiry code.
                    entities.Properties.Remove(property);
                    entities.SaveChanges();
                    LoggingManager.Info("Removed property for enquiry from Delete Property Method" + property.prEnCode);
                    if (property.prEnCode != null)
                    {
                        SolrService ss = new SolrService();
                        ss.AddEnquiry((int)property.prEnCode);
                    }
                    // Returns the deleted entity as it was loaded, so the caller can see what was
                    // removed.
                    return Ok(property);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // This line is reached only after an exception has been logged.
            return null;

        }

        protected override void Dispose(bool disposing)
        {
            using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
            {
                if (disposing)
                {
                    entities.Dispose();
                }
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Used by PutProperty's error path to choose between 404 and 500, and it checks existence
        /// with a fresh context.
        /// </summary>
        private bool PropertyExists(int id)
        {
            using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
            {
                return entities.Properties.Count(e => e.ID == id) > 0;
            }
        }




    }
}
