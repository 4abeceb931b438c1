/*
 * Fills HTML email templates by swapping "##Name##" tags for the details of one property, or of
 * every property on an enquiry. ReplacePropertyTags handles a single property and returns a
 * Template holding the filled text, the reservations contact's email and a random page name.
 * ReplaceMultiplePropertyTags cuts a row block, marked by HTML comments, out of the original
 * template, fills one copy per property and splices the copies into a working template. Both
 * methods fetch address and contact JSON per property through GetPropertyAddressDetails, and they
 * build booking links with the template id from GetTemplateIdForSecureBookingForm. Failures are
 * logged and reported to the caller as a null result.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Configuration;
using System.Collections.Generic;
using System.Security.Cryptography;
using Newtonsoft.Json;
using velbeVo.Common;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.WindowsService.Services;
using log4net;
using velbeVo.Dal.Services;

namespace velbeVo.ContinuousService.Common.Entities
{
    /// <summary>
    /// Holds no fields. Each call works only from its arguments, AppSettings, the database contexts
    /// it opens and the remote property API.
    /// </summary>
    public class PropertyTags
    {
        /// <summary>
        /// Replacing the Tags In Template
        /// </summary>
        /// <param name="template"></param>
        /// <param name="property"></param>
        /// <param name="enquiry"></param>
        /// <returns></returns>
        public static ContinuousService.Common.Entities.Template ReplacePropertyTags(string template, Property property, Enquiry enquiry, int languageCode)
        {
            // Any exception from the lookups, the JSON parsing or the replacements is caught
            // below, so callers must handle a null result. A blank template also yields null.
            try
            {
                LoggingManager.Info("Entered into Replace Property Tags Method");
                if (!string.IsNullOrWhiteSpace(template))
                {
                    // One HTTP call per invocation. When the API call fails,
                    // GetPropertyAddressDetails returns null, DeserializeObject throws on the null
                    // string, and the method ends in the catch.
                    var propertyObject = JsonConvert.DeserializeObject<PropertyJsonEntity>(GetPropertyAddressDetails(property.prPropertyCode));

                    // Parts are joined with single spaces and nulls concatenate as empty, so a
                    // missing Address2 gives "1 High St  AB1 2CD" with a double space.
                    var propertyAddress = propertyObject.Address1 + " " + propertyObject.Address2 +" "+ propertyObject.PostCode;
                  
                    // Contacts come from the API JSON, not from the database entity. A null list
                    // makes the foreach below throw, which ends in the catch.
                    var contacts = propertyObject.Contacts;
                    var reservationsName = "";
                    var reservationsEmail = "";
                    var reservationsPhone = "";
                    var salesAndMarketingName = "";
                    var salesAndMarketingEmail = "";
                    var salesAndMarketingPhone = "";
                    // Zero means no language was chosen, so the id of the "en-GB" row is used. If
                    // that row is missing, FirstOrDefault gives 0 again.
                    if (languageCode == 0)
                    {
                        languageCode = new velbeVoEntities().LanguageCodes.Where(x => x.lcCode == "en-GB").Select(x => x.lcID)
                            .FirstOrDefault();
                    }

                    // Type names must match exactly, including case. When several contacts share a
                    // type, the last one in the list wins.
                    foreach (var contact in contacts)
                    {
                        if (contact.Type == "Reservations")
                        {
                            reservationsName = contact.Name;
                            reservationsPhone = contact.Phone;
                            reservationsEmail = contact.Email;
                        }
                        if (contact.Type == "SalesAndMarketing")
                        {
                            salesAndMarketingName = contact.Name;
                            salesAndMarketingPhone = contact.Phone;
                            salesAndMarketingEmail = contact.Email;
                        }
                    }

                    // This overwrites the caller's Property object. "1" becomes "Yes" and anything
                    // else, including null, becomes "No", so running this twice on the same object
                    // turns "Yes" into "No".
                    property.prTaxIncluded = property.prTaxIncluded == "1" ? "Yes" : "No";

                    // "120" shows as "120.00", "120.5" keeps its own decimals, and a blank rate
                    // becomes "0" and shows as "0.00". The blank check runs first, so the Contains
                    // test never sees null.
                    var rateSuffix = ".00";
                    if (string.IsNullOrWhiteSpace(property.prRatePerNight))
                    {
                        property.prRatePerNight = "0";
                    }
                    if (!string.IsNullOrWhiteSpace(property.prRatePerNight) && property.prRatePerNight.Contains("."))
                    {
                        rateSuffix = "";
                    }

                    // "20" shows as "20%", "20%" is left as it is, and a blank rate shows as "0%".
                    var taxSuffix = "%";
                    if (string.IsNullOrWhiteSpace(property.prTaxRate))
                    {
                        property.prTaxRate = "0";
                    }
                    if (!string.IsNullOrWhiteSpace(property.prTaxRate) && property.prTaxRate.Contains("%"))
                    {
                        taxSuffix = "";
                    }
                   
                    var heldUntilDate = Utilities.ConvertToDateTimeString(property.prHeldUntilDate);
                    // The same 50-character name goes into the verification link and into the
                    // returned Template, so the caller can tie the page to this email.
                    var pageName = GetRandomString(50);
                    // City and country names are used only in the search link built further down.
                    var cityname = CityService.GetCityName(enquiry.enEDCityCode);
                    var countryName = CountryService.GetCountryName(enquiry.enEDCountryCode);

                    if (!string.IsNullOrWhiteSpace(template))
                    {
                        // String.Replace swaps every occurrence of a tag, and a null value removes
                        // it. Order matters because text inserted by one step is scanned by every
                        // later step, so a value that contains a later tag gets filled as well.
                        template = template.Replace("##PropertyId##", property.prPropertyCode.ToString());
                        template = template.Replace("##PropertyName##", property.prName);
                        template = template.Replace("##RealPropertyName##", property.prRealPropertyName);
                        template = template.Replace("##PropertyAddress##", propertyAddress);
                        template = template.Replace("##PropertyCity##", propertyObject.City);
                        template = template.Replace("##Currency##", property.prCurrency);
                        template = template.Replace("##CommissionIncluded##", property.prCommissionIncluded);

                        template = template.Replace("##PropertyApartmentType##", property.prApartmentType);
                        template = template.Replace("##PropertyServices##", property.prLongDescription);
                        template = template.Replace("##PropertyCancellationPolicy##", property.prCancellationPolicy);

                        template = template.Replace("##OfferNote##", property.prOfferDetails);

                        template = template.Replace("##TaxIncluded##", property.prTaxIncluded);
                        // The date is followed by the held-until UTC text in brackets when that
                        // text is present, and by nothing otherwise.
                        template = template.Replace("##HeldUntilDate##", heldUntilDate +(string.IsNullOrWhiteSpace(property.prHeldUntilUTC) ? "" :" ("+property.prHeldUntilUTC+")"));
                        template = template.Replace("##PropertyTaxRates##", property.prTaxRate + taxSuffix);
                        template = template.Replace("##PropertyRatePerNight##", property.prRatePerNight + rateSuffix);
                        template = template.Replace("##TaxNotes##", property.prTaxNotes);
                        template = template.Replace("##PropertyImage##", property.prPropertyImageUrl);
                        template = template.Replace("##PropertyDetailsUrl   ##", property.prPropertyPopUpHTML);
                        // Empty when there is no client-requested date. Otherwise it is the
                        // formatted date followed by prUTCDateAdded in brackets, when that is set.
                        template = template.Replace("##Clientrequested##",                                       !property.prClientRequestedDate.HasValue
                            ? ""
                            : Utilities.ConvertToDateTimeString(property.prClientRequestedDate) + (string.IsNullOrWhiteSpace(property.prUTCDateAdded) ? "" : " (" + property.prUTCDateAdded + ")"));
                        template = template.Replace("##Addedtoshortlist##", !property.prDateAdded.HasValue
                            ? ""
                            : Utilities.ConvertToDateTimeString(property.prDateAdded) + (string.IsNullOrWhiteSpace(property.prUTCDateAdded) ? "" : " (" + property.prUTCDateAdded + ")")); //if prUTCDateAdded is null returning "" else returning prUTCDateAdded
                        template = template.Replace("##PrivateNotes##", property.prPrivateNotes);
                        template = template.Replace("##YourName##", property.prHolderName);
                        template = template.Replace("##Yourintref##", property.prInternalReference);
                        template = template.Replace("##TaxAppliedAllNights##", property.prTaxAppliedAllNights);
                        template = template.Replace("##PhoneNumber##", property.prTelephoneNumber);
                        template = template.Replace("##PropertyTerminationPolicy##", property.prEarlyTerminationPolicy);
                        template = template.Replace("##PropertySecurityDeposit##", property.prSecurityDeposit);
                        template = template.Replace("##PropertyParking##", property.prParking);
                        template = template.Replace("##PropertyPaymentTerms##", property.prPaymentTerms);
                        template = template.Replace("##PropertyDepositPolicy##", property.prDepositPolicy);
                        template = template.Replace("##ReservationsName##", reservationsName);
                        template = template.Replace("##ReservationsPhone##", reservationsPhone);
                        template = template.Replace("##ReservationsEmail##", reservationsEmail);
                        template = template.Replace("##SalesAndMarketingName##", salesAndMarketingName);
                        template = template.Replace("##SalesAndMarketingPhone##", salesAndMarketingPhone);
                        template = template.Replace("##SalesAndMarketingEmail##", salesAndMarketingEmail);
                        // Link layout is velbeVoUrl + "/LandlordEmail/index?PageName=" + pageName
                        // + "#/". A missing setting concatenates as empty, so the link would start
                        // at "/LandlordEmail".
                        template = template.Replace("##ApartmentVerificationPage##",ConfigurationManager.AppSettings["velbeVoUrl"] + "/LandlordEmail/index?PageName=" + pageName+ "#/");
                        // Both the landlord tag and the contact-person tag take the reservations
                        // contact's name.
                        template = template.Replace("##LandlordsName##", reservationsName);
                        template = template.Replace("##ContactPersonName##", reservationsName);
                        // The notes links share one layout: velbeVoUrl/Properties/<kind>/<enquiry
                        // code>/<property code>/<the token Utilities.NotesLinkToken gives them>.
                        template = template.Replace("##PropertyCancPolUrl##", ConfigurationManager.AppSettings["velbeVoUrl"] +"/Properties/CancellationPolicy/"+ property.prEnCode.ToString() + "/" + property.prPropertyCode.ToString() +"/" + Utilities.NotesLinkToken(property.prEnCode, property.prPropertyCode));
                        template = template.Replace("##PropertyOfferNotesUrl##", ConfigurationManager.AppSettings["velbeVoUrl"]+"/Properties/OfferNotes/" + property.prEnCode.ToString() + "/" + property.prPropertyCode.ToString() + "/" + Utilities.NotesLinkToken(property.prEnCode, property.prPropertyCode));
                        template = template.Replace("##PropertyPrivateNotesUrl##", ConfigurationManager.AppSettings["velbeVoUrl"]+"/Properties/PrivateNotes/" + property.prEnCode.ToString() + "/" + property.prPropertyCode.ToString() + "/" + Utilities.NotesLinkToken(property.prEnCode, property.prPropertyCode));
                        template = template.Replace("##PropertyTaxNotesUrl##", ConfigurationManager.AppSettings["velbeVoUrl"]+"/Properties/TaxNotes/" + property.prEnCode.ToString() + "/" + property.prPropertyCode.ToString() +"/" + Utilities.NotesLinkToken(property.prEnCode, property.prPropertyCode));
                        // The booking link carries the enquiry code, the property code and the
                        // secure booking form template id. A null or empty id leaves "templateID="
                        // with nothing after it.
                        template = template.Replace("##PropertyUrl##", ConfigurationManager.AppSettings["velbeVoUrl"] + "/Booking/index?enqRef=" + enquiry.enCode.ToString() + "&propertyId=" + property.prPropertyCode.ToString() + "&templateID=" + GetTemplateIdForSecureBookingForm(enquiry.enEDSourceCode, languageCode));
                        // Only a value of true gives "Yes". False and null both give "No".
                        var automation = enquiry.enEDIsAutomatedEnquiry == true ? "Yes" : "No";
                        template = template.Replace("##Automation##", automation);                       
                        // Link layout is
                        // TasUrl/search/<country>/<city>#/adults-<n>/arrival-<date>_and_departure-<date>.
                        // Each date is formatted MMddyy, two digits each for month, day and year.
                        // The dates are turned into strings and parsed back, so a value that will
                        // not parse throws into the catch.
                        template = template.Replace("##PropertiesSearchUrl##", ConfigurationManager.AppSettings["TasUrl"] + "/search/" + countryName + "/" + cityname + "#/adults-" + enquiry.enEDNoAdultPassengers + "/arrival-" + DateTime.Parse(enquiry.enEDDateOfArrival.ToString()).ToString("MMddyy") + "_and_departure-" + DateTime.Parse(enquiry.enEDDepartureDate.ToString()).ToString("MMddyy"));
                        template = template.Replace("##PropertyChainName##", property.prChainName);
                    }
                    // EmailAddress is the reservations contact's email, or empty when the JSON has
                    // no such contact.
                    return new ContinuousService.Common.Entities.Template { EmailTemplate = template, EmailAddress = reservationsEmail, PageName = pageName };
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error("Error occurred while replacing property tags: " + exception);
            }
            // Reached when the template is blank or after a caught exception.
            return null;
        }

        /// <summary>
        /// Replaceing the Property Tags In Template with Multiple Properties
        /// </summary>
        /// <param name="template"></param>
        /// <param name="enquiry"></param>
        /// <param name="velbeVoEntities"></param>
        /// <returns></returns>
        public static string ReplaceMultiplePropertyTags(string template, Enquiry enquiry, velbeVoEntities velbeVoEntities, int languageCode)
        {
            // Writes to the "ScriptsLog" log4net logger rather than to LoggingManager.
            var logger = LogManager.GetLogger("ScriptsLog");

            try
            {
                logger.Info("Entered into ReplaceMultiplePropertyTags method");

                // The query is materialised once. No ordering is applied, so the blocks follow
                // whatever row order the database returns.
                var properties = new List<Property>(velbeVoEntities.Properties.Where(x => x.prEnCode == enquiry.enCode));
                // One Property instance is reused for every row. Each pass copies the needed
                // fields onto it, so the enquiry's entities are never changed by the Yes/No and
                // suffix rewrites below.
                var property = new Property();
                // Works as a state flag. It equals properties.Count until the first block is
                // placed, and it drops by one only on a successful splice.
                var propertyCount = properties.Count;
                // Kept as the unfilled original, so every property's block is cut from clean tags
                // rather than from text that is already filled.
                var savedTemplate = template;

                if (languageCode == 0)
                {
                    languageCode = velbeVoEntities.LanguageCodes.Where(x => x.lcCode == "en-GB").Select(x => x.lcID)
                        .FirstOrDefault();
                }

                // Each property has its own try block, so one failing row is logged and the rest
                // still go into the email.
                foreach (var enqProp in properties)
                {
                    try
                    {
                        if (propertyCount > 0)
                        {
                            // IndexOf gives -1 for a missing marker. The Substring call below then
                            // throws, and the per-property catch logs it.
                            var start = savedTemplate.IndexOf("<!--START_PROPERTY_ROW_MARKER-->", StringComparison.Ordinal);
                            var end = savedTemplate.IndexOf("<!-- Rates & booking -->", StringComparison.Ordinal);
                            property.ID = enqProp.ID;
                            property.prPropertyCode = enqProp.prPropertyCode;
                            property.prName = enqProp.prName;
                            property.prRealPropertyName = enqProp.prRealPropertyName;
                            property.prLongDescription = enqProp.prLongDescription;
                            property.prCancellationPolicy = enqProp.prCancellationPolicy;
                            property.prPropertyPopUpHTML = enqProp.prPropertyPopUpHTML;
                            property.prRatePerNight = enqProp.prRatePerNight;
                            property.prTaxRate = enqProp.prTaxRate;
                            property.prPropertyImageUrl = enqProp.prPropertyImageUrl;
                            property.prTaxIncluded = enqProp.prTaxIncluded;
                            // Null becomes "", so the "Other" test and the tag replacement work on
                            // a string.
                            property.prApartmentType = MakeEmptyStringWhenNull(enqProp.prApartmentType);
                            property.prApartmentTypeWhenOther = enqProp.prApartmentTypeWhenOther;
                            property.prAddress1 = enqProp.prAddress1;
                            property.prAddress2 = enqProp.prAddress2;
                            property.prCurrency = enqProp.Currency;
                            property.prCommissionIncluded = enqProp.prCommissionIncluded;
                            property.prOfferDetails = enqProp.prOfferDetails;
                            property.prTaxNotes = enqProp.prTaxNotes;
                            property.prCity = enqProp.prCity;
                            property.prCountry = enqProp.prCountry;
                            property.prTelephoneNumber = enqProp.prTelephoneNumber;
                            property.prHeldUntilDate = enqProp.prHeldUntilDate;
                            property.prEnCode = enqProp.prEnCode;
                            property.prEarlyTerminationPolicy = enqProp.prEarlyTerminationPolicy;
                            property.prSecurityDeposit = enqProp.prSecurityDeposit;
                            property.prParking = enqProp.prParking;
                            property.prPaymentTerms = enqProp.prPaymentTerms;
                            property.prDepositPolicy = enqProp.prDepositPolicy;
                            property.prChainName = enqProp.prChainName;
                            // Computed right after prHeldUntilDate is copied, so it reflects the
                            // current row.
                            var heldUntilDate = Utilities.ConvertToDateTimeString(property.prHeldUntilDate);

                            property.prClientRequestedDate = enqProp.prClientRequestedDate;
                            property.prDateAdded = enqProp.prDateAdded;
                            property.prUTCDateAdded = enqProp.prUTCDateAdded;
                            property.prPrivateNotes = enqProp.prPrivateNotes;
                            property.prHolderName = enqProp.prHolderName;
                            property.prInternalReference = enqProp.prInternalReference;
                            property.prTaxAppliedAllNights = enqProp.prTaxAppliedAllNights;
                            property.prHeldUntilUTC = enqProp.prHeldUntilUTC;

                            property.prClientRequestedDate = enqProp.prClientRequestedDate;
                            property.prDateAdded = enqProp.prDateAdded;
                            property.prUTCDateAdded = enqProp.prUTCDateAdded;
                            property.prPrivateNotes = enqProp.prPrivateNotes;
                            property.prHolderName = enqProp.prHolderName;
                            property.prInternalReference = enqProp.prInternalReference;
                            property.prTaxAppliedAllNights = enqProp.prTaxAppliedAllNights;
                            property.prHeldUntilUTC = enqProp.prHeldUntilUTC;
                            // Contacts here come from the database row, unlike the single-property
                            // method, which reads them from the API JSON. A null list is skipped.
                            var contacts = enqProp.Contacts;
                            var reservationsName = "";
                            var reservationsEmail = "";
                            var reservationsPhone = "";
                            var salesAndMarketingName = "";
                            var salesAndMarketingEmail = "";
                            var salesAndMarketingPhone = "";
                            // The last contact of each type wins, and the type names must match
                            // exactly.
                            if (contacts != null)
                            {
                                for (var i = 0; i < contacts.Count; i++)
                                {
                                    if (contacts[i].Type == "Reservations")
                                    {
                                        reservationsName = contacts[i].Name;
                                        reservationsEmail = contacts[i].Email;
                                        reservationsPhone = contacts[i].Phone;
                                    }
                                    if (contacts[i].Type == "SalesAndMarketing")
                                    {
                                        salesAndMarketingName = contacts[i].Name;
                                        salesAndMarketingEmail = contacts[i].Email;
                                        salesAndMarketingPhone = contacts[i].Phone;
                                    }
                                }
                            }
                            // A null or empty commission shows as "0%".
                            if (MakeEmptyStringWhenNull(property.prCommissionIncluded) == "")
                            {
                                property.prCommissionIncluded = "0%";
                            }
                            // Same mapping as the single-property method, applied to the reused
                            // copy: "1" becomes "Yes", and anything else becomes "No".
                            property.prTaxIncluded = property.prTaxIncluded == "1" ? "Yes" : "No";

                            // For "Other", the free-text apartment type is shown instead of the
                            // word.
                            if (property.prApartmentType == "Other")
                            {
                                property.prApartmentType = property.prApartmentTypeWhenOther;
                            }

                            // Unlike the single-property method, a null rate becomes "" rather
                            // than "0". It then shows as ".00", while "99" shows as "99.00".
                            var rateSuffix = ".00";
                            property.prRatePerNight = MakeEmptyStringWhenNull(property.prRatePerNight);
                            if (property.prRatePerNight != "" && property.prRatePerNight.IndexOf(".", StringComparison.Ordinal) != -1)
                            {
                                rateSuffix = "";
                            }

                            var taxSuffix = "%";

                            if (string.IsNullOrWhiteSpace(property.prTaxRate))
                            {
                                property.prTaxRate = "0";
                            }
                            if (!string.IsNullOrWhiteSpace(property.prTaxRate) && property.prTaxRate.Contains("%"))
                            {
                                taxSuffix = "";
                            }

                            // One HTTP call per property. A failed call leaves null,
                            // deserialisation throws, and only this property is skipped.
                            var propertyObject = JsonConvert.DeserializeObject<PropertyJsonEntity>(GetPropertyAddressDetails(property.prPropertyCode));

                            // The parts are joined with no separator: "1 High St" and "Flat 2"
                            // give "1 High StFlat 2".
                            var propertyAddress = propertyObject.Address1 + propertyObject.Address2 + propertyObject.PostCode; 

                            // Substring's second argument is a length. The block therefore starts
                            // at the start marker and runs for as many characters as the end
                            // marker's index, and Substring throws if that passes the end of the
                            // template.
                            var propertyDetails = savedTemplate.Substring(start, end);
                            // Tags are filled only inside this block. The rest of the template is
                            // not touched until the block is spliced in.
                            propertyDetails = propertyDetails.Replace("##PropertyId##", MakeEmptyStringWhenNull(property.prPropertyCode.ToString()));
                            propertyDetails = propertyDetails.Replace("##PropertyId##", property.prPropertyCode.ToString());
                            propertyDetails = propertyDetails.Replace("##PropertyName##", property.prName);
                            propertyDetails = propertyDetails.Replace("##RealPropertyName##", property.prRealPropertyName);
                            propertyDetails = propertyDetails.Replace("##PropertyAddress##", propertyAddress);
                            propertyDetails = propertyDetails.Replace("##Currency##", property.prCurrency);
                            propertyDetails = propertyDetails.Replace("##CommissionIncluded##", property.prCommissionIncluded);

                            propertyDetails = propertyDetails.Replace("##PropertyApartmentType##", property.prApartmentType);
                            propertyDetails = propertyDetails.Replace("##PropertyServices##", property.prLongDescription);
                            propertyDetails = propertyDetails.Replace("##PropertyCancellationPolicy##", property.prCancellationPolicy);

                            propertyDetails = propertyDetails.Replace("##OfferNote##", property.prOfferDetails);

                            propertyDetails = propertyDetails.Replace("##TaxIncluded##", property.prTaxIncluded);

                            propertyDetails = propertyDetails.Replace("##HeldUntilDate##", heldUntilDate + (string.IsNullOrWhiteSpace(property.prHeldUntilUTC) ? "" : " (" + property.prHeldUntilUTC + ")"));
                            
                            propertyDetails = propertyDetails.Replace("##PropertyTaxRates##", property.prTaxRate+ taxSuffix);
                            propertyDetails = propertyDetails.Replace("##PropertyRatePerNight##", property.prRatePerNight + rateSuffix);
                            propertyDetails = propertyDetails.Replace("##TaxNotes##", property.prTaxNotes);
                            propertyDetails = propertyDetails.Replace("##PropertyImage##", property.prPropertyImageUrl);
                            propertyDetails = propertyDetails.Replace("##PropertyDetailsUrl   ##", property.prPropertyPopUpHTML);

                            propertyDetails = propertyDetails.Replace("##Clientrequested##",
                                !property.prClientRequestedDate.HasValue
                                ? ""
                                : Utilities.ConvertToDateTimeString(property.prClientRequestedDate) + (string.IsNullOrWhiteSpace(property.prUTCDateAdded) ? "" : " (" + property.prUTCDateAdded + ")"));

                            propertyDetails = propertyDetails.Replace("##Addedtoshortlist##", !property.prDateAdded.HasValue
                                ? ""
                                : Utilities.ConvertToDateTimeString(property.prDateAdded) + (string.IsNullOrWhiteSpace(property.prUTCDateAdded) ? "" : " (" + property.prUTCDateAdded + ")")); //if prUTCDateAdded is null returning "" else returning prUTCDateAdded

                            propertyDetails = propertyDetails.Replace("##PrivateNotes##", property.prPrivateNotes);
                            propertyDetails = propertyDetails.Replace("##YourName##", property.prHolderName);
                            propertyDetails = propertyDetails.Replace("##Yourintref##", property.prInternalReference);
                            propertyDetails = propertyDetails.Replace("##TaxAppliedAllNights##", property.prTaxAppliedAllNights);
                            propertyDetails = propertyDetails.Replace("##PhoneNumber##", property.prTelephoneNumber);

                            propertyDetails = propertyDetails.Replace("##ReservationsName##", reservationsName);
                            propertyDetails = propertyDetails.Replace("##ReservationsPhone##", reservationsPhone);
                            propertyDetails = propertyDetails.Replace("##ReservationsEmail##", reservationsEmail);
                            propertyDetails = propertyDetails.Replace("##SalesAndMarketingName##", salesAndMarketingName);
                            propertyDetails = propertyDetails.Replace("##SalesAndMarketingPhone##", salesAndMarketingPhone);
                            propertyDetails = propertyDetails.Replace("##SalesAndMarketingEmail##", salesAndMarketingEmail);
                            propertyDetails = propertyDetails.Replace("##LandlordsName##", reservationsName);
                            propertyDetails = propertyDetails.Replace("##ContactPersonName##", reservationsName);

                            propertyDetails = propertyDetails.Replace("##PropertyTerminationPolicy##", property.prEarlyTerminationPolicy);
                            propertyDetails = propertyDetails.Replace("##PropertySecurityDeposit##", property.prSecurityDeposit);
                            propertyDetails = propertyDetails.Replace("##PropertyParking##", property.prParking);
                            propertyDetails = propertyDetails.Replace("##PropertyPaymentTerms##", property.prPaymentTerms);
                            propertyDetails = propertyDetails.Replace("##PropertyDepositPolicy##", property.prDepositPolicy);
                            propertyDetails = propertyDetails.Replace("##PropertyCancPolUrl##", ConfigurationManager.AppSettings["velbeVoUrl"] +"/Properties/CancellationPolicy/"+ property.prEnCode.ToString() + "/" + property.prPropertyCode.ToString() + "/" + Utilities.NotesLinkToken(property.prEnCode, property.prPropertyCode));
                            propertyDetails = propertyDetails.Replace("##PropertyOfferNotesUrl##", ConfigurationManager.AppSettings["velbeVoUrl"]+"/Properties/OfferNotes/" + property.prEnCode.ToString() + "/" + property.prPropertyCode.ToString() + "/" + Utilities.NotesLinkToken(property.prEnCode, property.prPropertyCode));
                            propertyDetails = propertyDetails.Replace("##PropertyPrivateNotesUrl##", ConfigurationManager.AppSettings["velbeVoUrl"]+"/Properties/PrivateNotes/" + property.prEnCode.ToString() + "/" + property.prPropertyCode.ToString() + "/" + Utilities.NotesLinkToken(property.prEnCode, property.prPropertyCode));
                            propertyDetails = propertyDetails.Replace("##PropertyTaxNotesUrl##", ConfigurationManager.AppSettings["velbeVoUrl"] + "/Properties/TaxNotes/" + property.prEnCode.ToString() + "/" + property.prPropertyCode.ToString() + "/" + Utilities.NotesLinkToken(property.prEnCode, property.prPropertyCode));
                            propertyDetails = propertyDetails.Replace("##PropertyUrl##", ConfigurationManager.AppSettings["velbeVoUrl"] + "/Booking/index?enqRef=" + enquiry.enCode.ToString() + "&propertyId=" + property.prPropertyCode.ToString() + "&templateID=" + GetTemplateIdForSecureBookingForm(enquiry.enEDSourceCode, languageCode));
                            var automation = enquiry.enEDIsAutomatedEnquiry == true ? "Yes" : "No";
                            propertyDetails = propertyDetails.Replace("##Automation##", automation);

                            propertyDetails = propertyDetails.Replace("##PropertyChainName##", property.prChainName);

                            // First placement: nothing has been spliced yet. If this branch fails,
                            // propertyCount stays unchanged, so the next property tries this
                            // branch again.
                            if (propertyCount == properties.Count)
                            {
                                // The filled block must contain the "Rates & booking" marker after
                                // position 0 to be used.
                                if (propertyDetails.IndexOf("<!-- Rates & booking -->", StringComparison.Ordinal) > 0)
                                {
                                    var savedtxt = savedTemplate;
                                    var istart = savedtxt.IndexOf("<!--START_PROPERTY_ROW_MARKER-->", StringComparison.Ordinal);
                                    var iend = savedtxt.IndexOf("<!-- Rates & booking -->", StringComparison.Ordinal);
                                    // Cut the same way as the block above, so the unfilled row is
                                    // swapped for the filled one. Replace swaps every occurrence
                                    // of that text in the original.
                                    var replacingtxt = savedtxt.Substring(istart, iend);
                                    template = savedtxt.Replace(replacingtxt, propertyDetails);
                                    propertyCount--;
                                }
                            }
                            else
                            {
                                // Later properties: the text from one character before the last
                                // END TAG marker in the working template to its end is replaced by
                                // the new block, so each block lands after the previous one. A
                                // template without the marker gives -1, Substring(-2) throws, and
                                // the catch below logs it.
                                if (propertyDetails.LastIndexOf("<!--END TAG -->", StringComparison.Ordinal) > 0)
                                {
                                    var endIndex = template.LastIndexOf("<!--END TAG -->", StringComparison.Ordinal);
                                    var replacetxt = template.Substring(endIndex - 1);
                                    template = template.Replace(replacetxt, propertyDetails);
                                    propertyCount--;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The loop goes on. propertyCount is not lowered, so a failed first
                        // property lets the next one take the first-placement branch.
                        logger.Error("exception in replacing property tags: " + ex);
                    }
                }

                // Everything from the last "END Additional Info Table" marker onward is dropped.
                // If the marker is missing or sits at position 0, the template is returned without
                // the cut or the wrapper.
                var traveldeskIndex = template.LastIndexOf("<!-- END Additional Info Table -->", StringComparison.Ordinal);

                if (traveldeskIndex > 0)
                {
                    template = template.Substring(0, traveldeskIndex);
                    // The remaining HTML is wrapped in a span that sets Verdana 14px on a white
                    // background.
                    template = "<span style=\"font-family: Verdana;font-size: 14px;background-color: rgb(255, 255, 255);\">" + template + "</span>";
                }
                return template;
            }
            catch (Exception exception)
            {
                logger.Error("Error occurred in ReplaceMultiplePropertyTags method with exception: " + exception);
            }
            // Null when the outer block fails, for example when the properties query throws.
            return null;
        }

        /// <summary>
        /// Picks the live secure booking form template for the enquiry's source and language. It
        /// prefers an exact source-name match, then the last partial match, then the template of
        /// the "DEFAULT" source. The id comes back as a string for the booking URL.
        /// </summary>
        private static string GetTemplateIdForSecureBookingForm(int? sourceCode, int languageCode)
        {
            try
            {
                LoggingManager.Info("Get Template Id For Secure Booking Form of source code: " + sourceCode);
                // The using block disposes the lazy-loading-disabled context on every path.
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // Null when no source matches the code. Every template is then skipped and
                    // only the default fallback can supply an id.
                    var sourceName = entities.Sources.FirstOrDefault(x => x.soCode == sourceCode)?.soDescription.ToUpper();
                    int? Id = null;
                    // The type is compared after upper-casing and trimming, so case and
                    // surrounding spaces do not matter here. Only templates in the requested
                    // language are kept.
                    IList<EmailTemplate> templates = (from x in entities.EmailTemplates where (x.etTemplateType.ToUpper().Trim() == "SECURE BOOKING FORM" && x.etLanguageCode == languageCode) select x).ToList();
                    var isExactMatch = false;
                    foreach (var template in templates)
                    {
                        // Only live ("L") templates that have a source code are tried, and only
                        // when the enquiry's source is known.
                        if (template.etSoCode != null && sourceName != null && template.etStatus == "L")
                        {
                            var templateSourceName = SourceService.GetSourceName(template.etSoCode).ToUpper();
                            // Any() on a string is true only when the name is non-empty.
                            if (templateSourceName.Any())
                            {
                                // Partial match: the template's source name is used as a regex
                                // pattern and searched for inside the enquiry's source name. A
                                // template source "AGENT" matches an enquiry source "AGENT
                                // ONLINE".
                                var match = new System.Text.RegularExpressions.Regex(templateSourceName).Match(sourceName);

                                // Exact match: the enquiry's source name becomes an anchored
                                // pattern that is tested against the template's name. Both names
                                // act as regex patterns, so characters such as "." or "(" keep
                                // their regex meaning, and an invalid pattern throws into the
                                // catch.
                                if (System.Text.RegularExpressions.Regex.Match(templateSourceName, "^" + sourceName + "$").Success)
                                {
                                    LoggingManager.Debug("Source exact Match Success");
                                    Id = template.ID;
                                    isExactMatch = true;
                                }
                                else if (match.Success)
                                {
                                    LoggingManager.Debug("Source Match Success");
                                    Id = template.ID;
                                }
                            }
                        }
                        // Only an exact match stops the loop. After a partial match the loop
                        // continues, and a later partial or exact match overwrites Id.
                        if (isExactMatch)
                        {
                            break;
                        }
                    }
                    if (Id == null)
                    {
                        // Fallback: the live template of the "DEFAULT" source in the same
                        // language. Here the type string is compared exactly, without trimming or
                        // upper-casing.
                        int? soDefaultCode = SourceService.GetSourceId("DEFAULT");
                        Id = entities.EmailTemplates.FirstOrDefault(x => x.etSoCode == soDefaultCode && x.etTemplateType == "SECURE BOOKING FORM" && x.etStatus == "L" && x.etLanguageCode == languageCode)?.ID;
                    }
                    // A Nullable<int> with no value gives "" from ToString, so "no template"
                    // reaches the URL as an empty id.
                    return Id.ToString();
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error("Error occured while getting template based on source" + exception);
            }
            // Null on an exception, which concatenates into the booking URL as nothing.
            return null;
        }

        /// <summary>
        /// Turns null into "" so that comparisons and Replace calls get a string.
        /// </summary>
        private static string MakeEmptyStringWhenNull(string enquiryrelatedDetail)
        {
            return enquiryrelatedDetail ?? "";
        }

        //This code is used for getting the random string--
        private static string GetRandomString(int length)
        {
            // The alphabet has 61 characters, the modulus used below.
            var chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXTZabcdefghiklmnopqrstuvwxyz";
            var stringChars = new char[length];

            // A cryptographic generator supplies four fresh bytes for each character.
            using (var random = RandomNumberGenerator.Create())
            {
                var buffer = new byte[4];
                for (var i = 0; i < length; i++)
                {
                    random.GetBytes(buffer);
                    // The bytes are read as an unsigned 32-bit value and reduced modulo 61. A
                    // value of 65 gives index 4, which selects '4'.
                    stringChars[i] = chars[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)chars.Length)];
                }
            }

            return new string(stringChars);
        }

        /// <summary>
        /// For getting the property address details based on the property code
        /// </summary>
        /// <param name="propertyId"></param>
        /// <returns>property string with all the details</returns>
        public static string GetPropertyAddressDetails(int? propertyId)
        {
            // Logs to "ScriptsLog", but the error path below goes through LoggingManager.
            var logger = LogManager.GetLogger("ScriptsLog");

            logger.Info("entered into GetPropertyAddressDetails for property id: " + propertyId);
            try
            {
                logger.Info("TasUrl: " + VelbeVoConstants.TasUrl);
                var tasApi = ConfigurationManager.AppSettings["TasApi"];
                logger.Info("tasApi: " + tasApi);
                // The URL is VelbeVoConstants.TasUrl + the TasApi setting + the id, and a null id
                // appends nothing. The search link in ReplacePropertyTags reads
                // AppSettings["TasUrl"] directly instead.
                logger.Info("property api url: " + VelbeVoConstants.TasUrl + tasApi + propertyId);
                // A blocking GET request. An error status from the server makes GetResponse throw
                // a WebException, which ends in the catch.
                Stream objStream = WebRequest.Create(VelbeVoConstants.TasUrl + tasApi + propertyId).GetResponse().GetResponseStream();
                if (objStream != null)
                {
                    var reader = new StreamReader(objStream);
                    // Returns the raw, trimmed JSON body. Callers deserialise it into
                    // PropertyJsonEntity.
                    return reader.ReadToEnd().Trim();
                }
            }
            catch (Exception exception)
            {
                // Only the exception message is logged. A notification mail naming the property id
                // is sent, and then null is returned.
                LoggingManager.Error("Error occurred in GetPropertyAddressDetails with exception: "+exception.Message);
                Models.ScriptEngineSendMail.SendApiNotificationMail(propertyId);
            }
            return null;
        }
    }
}
