/*
 * Takes a JSON enquiry posted with a matching Token header, stores it as an enquiry record and
 * returns the new enquiry code as text. CreateNewEnquiry deserializes the body and then calls a
 * chain of Process helpers. These clean each field, find or create the lookup rows for source,
 * country, city, apartment type and budget, and leave the cleaned values in private fields.
 * LoadClient and LoadTraveller then insert or update contact rows keyed by email, and
 * LoadEnquiryIntoVelbevo writes the enquiry, may attach a named property, and re-adds the enquiry
 * to Solr. After that the requested properties are shortlisted, a templated acknowledgement email
 * is recorded and tracking rows are added. The helpers pass data through shared fields rather than
 * return values, so the order of the calls in CreateNewEnquiry matters.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using velbeVo.Common;
using velbeVo.Helpers;
using velbeVo.ContinuousService.Common.Entities;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Entities;
using velbeVo.Models;
using log4net;
using Newtonsoft.Json;

namespace velbeVo.Controllers
{
    /// <summary>
    /// Holds one enquiry's values in instance fields while it is processed. ASP.NET MVC creates a
    /// new controller for each request, so these fields do not carry over from one post to the
    /// next. Most reads and writes go through the single _velbeVoEntities context, while
    /// LoadClient, LoadTraveller, GetDuplicateStatus and CheckForDuplicatesAndHighlightTheEnquiry
    /// each open a context of their own.
    /// </summary>
    public class NewEnquirySubmissionController : Controller
    {
        /// <summary>
        /// Date format of the source's language culture. ProcessSource sets it and uses it right
        /// away to render the two "today" strings for the email templates.
        /// </summary>
        private DateTimeFormatInfo _etDtfi;
        private string _strSource;
        /// <summary>
        /// White label and language id are kept as text because the template queries compare them
        /// with ToString of numeric columns. ProcessSource and SendAcknowledgementMail replace
        /// blank or non-numeric values with "1" and "49".
        /// </summary>
        private string _strWhiteLabelCode;
        private string _strLanguageId;
        /// <summary>
        /// Culture name taken from the language lookup in ProcessSource, falling back to "en-GB".
        /// It is used only to build _etDtfi.
        /// </summary>
        private string _strLanguageCode;
        /// <summary>
        /// Title, first name and last name joined with single spaces. ParseEmailString rebuilds it
        /// for the ##Salutation## and ##LeadPassengerName## placeholders, and a blank part leaves
        /// an extra space in the result.
        /// </summary>
        private string _strLeadPassengerName;
        private string _strTitle;
        private string _strFirstName;
        /// <summary>
        /// Text found inside a "[GROUP ...]" prefix of the first name, taken out by
        /// ProcessFirstName. It is empty when the prefix is absent, and it is stored on the enquiry
        /// as the group name.
        /// </summary>
        private string _strGroupName;
        private string _strLastName;
        private string _strCompanyName;
        /// <summary>
        /// These two fields first hold the raw request text and are then overwritten with
        /// ToLongDateString output, which ParseEmailString parses back in order to show the date as
        /// dd-MMM-yyyy.
        /// </summary>
        private string _strArrivalDate;
        private string _strDepartureDate;
        /// <summary>
        /// Night, adult, child and passenger counts stay as text. IsValidDuplicateEmail turns a
        /// blank night count into "0", and because it runs before the email is built, that "0" is
        /// what ##Nights## shows.
        /// </summary>
        private string _strNights;
        private string _strNumberOfAdults;
        private string _strNumberOfChildren;
        private string _strPax;
        private string _strReason;
        /// <summary>
        /// Holds the budget description, not a numeric code. After a successful lookup it carries
        /// the stored row's description with that row's casing.
        /// </summary>
        private string _strBudgetCode;
        private string _strCity;
        private string _strComments;
        private string _strEmailAddress;
        private string _strPropertyRef;
        /// <summary>
        /// Set to today's date with no time part in ProcessDepartureDate. Both tracking records use
        /// it as their date stamp, and ParseEmailString uses it for ##EnquiryAddedDate##.
        /// </summary>
        private DateTime _datDateAdded;
        /// <summary>
        /// Long and short forms of today's date in the source's language, filled only when the
        /// request names a source. When they are null, String.Replace removes the ##TodayLong## and
        /// ##TodayShort## placeholders, because a null replacement counts as empty.
        /// </summary>
        private string _strEtTodayLong;
        private string _strEtTodayShort;
        private string _strApartmentType;
        /// <summary>
        /// Property name taken from propname, or from apdetail when propname is blank. A non-blank
        /// value makes LoadEnquiryIntoVelbevo attach that property, and the enquiry's text is then
        /// replaced with the name the property service returns.
        /// </summary>
        private string _strSpecificApartment;
        private string _strTelephone;
        private string _strPreferredMethodOfContact;
        /// <summary>
        /// Context shared by most helpers. Entities added through it stay tracked, so every
        /// SaveChanges also writes any additions still pending from earlier steps.
        /// </summary>
        private readonly velbeVoEntities _velbeVoEntities = new velbeVoEntities();
        /// <summary>
        /// Integer codes of the client and traveller rows written by LoadClient and LoadTraveller.
        /// Both are copied onto the enquiry, and each stays 0 if its step throws.
        /// </summary>
        private int _strClientCode;
        private int _strTravellerCode;
        /// <summary>
        /// Copied from the request. When it is true the enquiry is assigned to "Auto User", and an
        /// attached specific property records the apartment type.
        /// </summary>
        private bool? _strIsAutomatedEnquiry;

        /// <summary>
        /// Anonymous POST endpoint that checks the caller itself by comparing the Token header with
        /// the "Token" app setting. It returns the new enquiry code, an empty string when the body
        /// deserializes to null, or "Failure" when a step throws. A wrong or missing token ends in
        /// a 401 HttpException.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        public string CreateNewEnquiry()
        {
            string tokenValue = System.Web.HttpContext.Current.Request.Headers["Token"];
            bool isAuthorized = false;
            try
            {
                // A missing or empty header is refused before it is compared with the setting.
                if (!string.IsNullOrEmpty(tokenValue) && tokenValue == ConfigurationManager.AppSettings["Token"])
                {
                    var requestStream = Request.InputStream;
                    // Rewinds the body stream so the whole JSON is read, even if something earlier
                    // in the pipeline already read the stream.
                    requestStream.Seek(0, SeekOrigin.Begin);
                    var jsonString = new StreamReader(requestStream).ReadToEnd();
                    var enquiryDetails = JsonConvert.DeserializeObject<NewEnquiryDto>(jsonString);
                    // Request dates are parsed with en-GB rules, so the day comes before the month
                    // whatever the server's culture is.
                    var ukDtfi = (new CultureInfo("en-GB", false)).DateTimeFormat;
                    int intDuplicate = 0;
                    // Stays empty when the body deserializes to null, and in that case the method
                    // returns an empty string without writing anything.
                    string enquiryReference = "";
                    if (enquiryDetails != null)
                    {
                        // The hash of the DTO's string form is only written to the log.
                        string emailHash = GetEmailHash(enquiryDetails);
                        LoggingManager.Info("emailHash: " + emailHash);
                        // ProcessSource has to run first because it sets the white label, the
                        // language id and the language code that SendAcknowledgementMail later
                        // uses to choose a template.
                        var intSourceCode = ProcessSource(enquiryDetails);
                        _strTitle = enquiryDetails.titl;
                        // ProcessFirstName also sets _strFirstName to the name with any group
                        // prefix removed. It therefore has to run before LoadClient, LoadTraveller
                        // and the enquiry build, all of which copy _strFirstName.
                        _strGroupName = ProcessFirstName(enquiryDetails);
                        _strLastName = enquiryDetails.lname;
                        _strCompanyName = enquiryDetails.company;
                        _strEmailAddress = enquiryDetails.emad;
                        _strTelephone = enquiryDetails.tel1;

                        int? intCountryCode;
                        int intTimeZone;
                        // Country resolution supplies the country code and time zone that the new
                        // city row, the client and traveller rows and the enquiry all use. The
                        // returned name is passed on to the duplicate check and to the email's
                        // ##EnquiryCountry## placeholder.
                        var country = ProcessCountryInformation(enquiryDetails, out intCountryCode, out intTimeZone);
                        var intCityCode = ProcessCity(enquiryDetails, intCountryCode);
                        var datArrivalDate = ProcessArrivalDate(enquiryDetails, ukDtfi);

                        DateTime datNextActionDate;
                        string strNextActionTime;
                        DateTime datDepartureDate;
                        // Captured once here and shown inside the second tracking record's
                        // description.
                        string utcDifference = Utilities.GetUTCDifference();

                        // Must follow ProcessArrivalDate, whose parsed date it formats into
                        // _strArrivalDate. An unparsable departure date throws out of
                        // ProcessDepartureDate, which has no catch of its own, so the request
                        // returns "Failure" before anything is saved.
                        var strTimeAdded = ProcessDepartureDate(datArrivalDate, enquiryDetails, ukDtfi, out datNextActionDate, out strNextActionTime, out datDepartureDate);

                        var nights = enquiryDetails.nights;

                        var adult = enquiryDetails.adult;
                        _strNumberOfAdults = adult;

                        var pax = enquiryDetails.pax;
                        _strPax = pax;
                        _strNights = nights;

                        // Children are worked out rather than read from the request: pax minus
                        // adults, so pax "4" with adults "3" gives 1.
                        int intChildren = VelbeVoHelper.ConvertToInteger(pax) - VelbeVoHelper.ConvertToInteger(adult);
                        _strNumberOfChildren = intChildren.ToString();

                        var intApartmentTypeCode = ProcessApartmentType(enquiryDetails);
                        var intBudgetCategoryCode = ProcessBudget(enquiryDetails);

                        _strComments = enquiryDetails.comments;

                        _strReason = enquiryDetails.reason;

                        _strPreferredMethodOfContact = enquiryDetails.PreferredMethodOfContact;

                        _strPropertyRef = enquiryDetails.propref;

                        // Must run before LoadEnquiryIntoVelbevo, which reads
                        // _strSpecificApartment to decide whether to attach a property.
                        ProcessApartmentDetail(enquiryDetails);

                        // Both run before the enquiry is built because they set _strClientCode and
                        // _strTravellerCode, which the enquiry stores.
                        LoadClient(intCountryCode, intTimeZone);
                        LoadTraveller(intCountryCode, intTimeZone);

                        // Returns true when a similar enquiry already exists. As a side effect it
                        // turns a blank night count and a blank company name into "0" and "".
                        bool isValidDuplicate =
                            IsValidDuplicateEmail(datArrivalDate, country);

                        _strIsAutomatedEnquiry = enquiryDetails.IsAutomatedEnquiry;

                            // Unlike the other helpers this one rethrows, so a failed save skips
                            // the shortlisting, the email and the tracking, and the request
                            // returns "Failure".
                            enquiryReference = LoadEnquiryIntoVelbevo(isValidDuplicate, intDuplicate, strTimeAdded, intCountryCode, intTimeZone, intSourceCode, intCityCode,
                            datArrivalDate, datDepartureDate, nights, adult, pax, intChildren, intApartmentTypeCode, intBudgetCategoryCode);

                        //link the specified properties - if any
                        if (enquiryDetails.propertyIds != null && !string.IsNullOrWhiteSpace(enquiryReference) && enquiryDetails.propertyIds.Any())
                        {
                            // Runs only after the enquiry is saved, because each shortlisted
                            // property row needs the enquiry code.
                            AddPropertiesToShortlist(enquiryReference, enquiryDetails.propertyIds);
                        }
                        // Returns the generated email id, or an empty string when no mail was
                        // recorded. The id is stored on the first tracking record.
                        var emailId = SendAcknowledgementMail(enquiryReference, country, intSourceCode);

                        InsertTrackingRecords(datNextActionDate, strNextActionTime, enquiryReference, emailId, utcDifference, enquiryDetails.fromtas);

                        // Logs the submission with the raw source name from the request, not the
                        // stored description ProcessSource may have matched.
                        TrackingAPI.InsertTrackingRecord("New enquiry added from API", new Dictionary<string, string>
                    {
                        { "EnquiryCode", enquiryReference },
                        { "SourceName", enquiryDetails.source }
                    });
                    }

                    return enquiryReference;
                }
                // The flag is set only on this rejected-token path, just before the 401 is thrown.
                // That lets the catch block tell this case apart from other failures and rethrow a
                // 401 instead of logging and returning "Failure".
                isAuthorized = true;
                throw new HttpException(401, "Unauthorized access");
            }
            catch (Exception ex)
            {
                if (isAuthorized)
                {
                    throw new HttpException(401, "Unauthorized access");
                }
                LoggingManager.Error(ex);
                return "Failure";
            }
        }


        /// <summary>
        /// Turns each requested property id into a shortlisted property row for the enquiry. For
        /// each id it fetches property JSON from the service at VelbeVoConstants.TasUrl, copies the
        /// name, description, cancellation policy, currency and priority, marks the row as the
        /// current proposal, saves it and re-adds the enquiry to Solr. The inner try keeps one
        /// failing id, such as a network error, bad JSON or a non-numeric id, from stopping the
        /// rest. The outer try covers the loop itself.
        /// </summary>
        private void AddPropertiesToShortlist(string enquiryReference, List<string> propertyIds)
        {
            try
            {
                LoggingManager.Debug("Entered into add properties to shortlist method");
                foreach (var propertyId in propertyIds)
                {
                    LoggingManager.Debug("propertyId: " + propertyId);
                    try
                    {
                        // The popup link appends the id straight after "/propertyid" with no
                        // separator, so id 42 gives a path ending "/propertyid42?popupClass=true".
                        var tasPopupUrl = VelbeVoConstants.TasUrl + "/propertyid" + propertyId + "?popupClass=true";
                        var request = WebRequest.Create(VelbeVoConstants.TasUrl + "/datahub/velbevo/api/Properties/" + propertyId);

                        // An empty WebProxy has no address, so the request goes straight to the
                        // host instead of through the machine's default proxy.
                        request.Proxy = new WebProxy();
                        using (var responseStream = request.GetResponse().GetResponseStream())
                        if (responseStream != null)
                        {
                            var jsonString = new StreamReader(responseStream).ReadToEnd().Trim();
                            var property = JsonConvert.DeserializeObject<PropertyJsonEntity>(jsonString);

                            // Convert.ToInt32 throws for a non-numeric enquiry reference or
                            // property id. The inner catch then logs it and moves on to the next
                            // id.
                            var prop = new Dal.Models.Property()
                            {
                                prEnCode = Convert.ToInt32(enquiryReference),
                                prPropertyCode = Convert.ToInt32(propertyId),
                                prCurrentProposal = 1,
                                prShortDescription = property.Name,
                                prName = property.Name,
                                prPropertyPopUpHTML = tasPopupUrl,
                                prLongDescription = property.Desc,
                                prDateAdded = DateTime.Now,
                                prUTCDateAdded = Utilities.GetUTCDifference(),
                                prCancellationPolicy = property.CancellationPolicy,
                                prCurrency = property.Currency,
                                prClientRequestedDate = DateTime.Now,
                                prPriority = property.Priority
                            };

                            _velbeVoEntities.Properties.Add(prop);
                            // Each property is saved on its own, so rows for earlier ids are kept
                            // even when a later id fails.
                            _velbeVoEntities.SaveChanges();

                            if (!string.IsNullOrWhiteSpace(enquiryReference))
                            {
                                // Solr is updated after every property, so the indexed enquiry
                                // reflects the shortlist built so far.
                                new SolrService().AddEnquiry(int.Parse(enquiryReference));
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        LoggingManager.Error(ex);
                        LoggingManager.Error("Error occurred while adding properties to shortlist");
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                LoggingManager.Error("Error occurred while adding properties to shortlist");
            }
        }

        /// <summary>
        /// Adds two tracking rows for the new enquiry and saves them in one SaveChanges call. A
        /// failure is only logged, and the enquiry stays in place. The first row links the
        /// acknowledgement email id and says where the enquiry came from. The second row carries
        /// the next action date and time that ProcessDepartureDate computed.
        /// </summary>
        private void InsertTrackingRecords(DateTime datNextActionDate, string strNextActionTime,
            string enquiryReference, string emailId, string utcDifference, bool fromtas)
        {
            try
            {
                //Add tracking records
                var trackingRecord1 = new TrackingRecord
                {
                    trenCode = int.Parse(enquiryReference),
                    trEmailID = emailId,
                    trStatus = "L",
                    trDateStamp = _datDateAdded,
                    trTimeStamp = DateTime.Now.ToString("HH:mm"),
                    trUserCode = "EMAIL",
                    trType = "AC",
                    trDescription = fromtas ? "New enquiry added from stays.example - shortlist / Automated Process" : "New enquiry added from API",
                    trUTCNextAction = Utilities.GetUTCDifference()
                };

                _velbeVoEntities.TrackingRecords.Add(trackingRecord1);

                // The second record has an empty email id and carries the next action date and
                // time.
                var trackingRecord2 = new TrackingRecord
                {
                    trenCode = int.Parse(enquiryReference),
                    trEmailID = "",
                    trStatus = "L",
                    trDateStamp = _datDateAdded,
                    trTimeStamp = DateTime.Now.ToString("HH:mm"),
                    trUserCode = "EMAIL",
                    trType = "AC",
                    trNextActionDate = datNextActionDate,
                    trNextActionTime = strNextActionTime,
                    trDescription = "Assign to user by " + datNextActionDate.ToLongDateString() + " " + DateTime.Now.AddHours(2).ToString("HH:mm") + " (" + utcDifference + ")",
                    trUTCNextAction = Utilities.GetUTCDifference()
                };
                _velbeVoEntities.TrackingRecords.Add(trackingRecord2);
                _velbeVoEntities.SaveChanges();
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                LoggingManager.Error("Error occured while tracking entries");
            }
        }

        /// <summary>
        /// Builds and records the acknowledgement email for a saved enquiry and returns its
        /// generated id. It picks a live "AUTOMATIC EMAIL CONFIRMATION" template whose source
        /// description matches the enquiry's source. If none matches, it uses the default template
        /// for the "DEFAULT" source with the default white label and language. Placeholders are
        /// filled by ParseEmailString. It then writes an EmailSend row and an Email row, flags the
        /// enquiry as acknowledged and logs a tracking event. Errors are logged and not rethrown.
        /// </summary>
        public string SendAcknowledgementMail(string enquiryReference, string country, int intSourceCode)
        {
            LoggingManager.Info("Entering into auto acknowledgement email..");
            var emailId = "";
            LoggingManager.Info("Enquiry Reference number: " + enquiryReference);

            try
            {
                LoggingManager.Info("_strWhiteLabelCode=" + _strWhiteLabelCode + " and _strLanguageId  = " + _strLanguageId);

                // Repeats ProcessSource's defaults because a blank source skips that method's
                // lookup and leaves these fields null.
                if (IsNotValidInteger(_strWhiteLabelCode))
                {
                    _strWhiteLabelCode = "1";
                }
                if (IsNotValidInteger(_strLanguageId))
                {
                    _strLanguageId = "49";
                }

                //to check whether the enquiry source has a specialized/specific mail template associated with that.
                //The reason why we are not using a simple db-List to Templates mapping is because the 'intSourceCode' (used here) will not match the 'source' of enquiry (trusted ones).
                var etSoDescription =
                    _velbeVoEntities.Sources.FirstOrDefault(x => x.soCode == intSourceCode)?.soDescription
                        .ToUpper();

                //fetch all the source-account descriptions by email template type
                var enTemplateContacts = _velbeVoEntities.V_EmailTemplates.Where(x =>
                        x.etTemplateType.ToUpper().Trim() == "AUTOMATIC EMAIL CONFIRMATION" && x.etStatus == "L")
                    .Select(x => new EmailTemplatesEntity
                    {
                        ID = x.ID,
                        etCode = x.etCode,
                        etLanguage = x.etLanguage,
                        etTemplate = x.etTemplate,
                        etSubject = x.etSubject,
                        etStatus = x.etStatus,
                        etSoDescription = _velbeVoEntities.Sources.FirstOrDefault(y => y.soCode == x.etSoCode)
                            .soDescription.ToUpper(),
                        etSoCode = x.etSoCode
                    }).ToList();
                string bodyTemplateString = null;
                string emailSubjectString = null;

                // With no live confirmation template at all, nothing is recorded and the method
                // returns an empty id.
                if (enTemplateContacts.Count > 0)
                {
                    //iterate the source-mail contacts to a matching template.
                    foreach (var sourceMailContact in enTemplateContacts)
                    {
                        bool isExactMatch = false;
                        // A template without a source description is skipped, and so is every
                        // template when the enquiry has no source description.
                        if (!string.IsNullOrWhiteSpace(sourceMailContact.etSoDescription) && !string.IsNullOrWhiteSpace(etSoDescription)) 
                        {
                            // Two tests are run. The exact test uses the enquiry's description,
                            // anchored with ^ and $, as a pattern against the template's
                            // description. The partial test uses the template's description as a
                            // pattern searched for in the enquiry's. For example, template "AGENT"
                            // and enquiry "AGENT SITE" fail the exact test but pass the partial
                            // one.
                            Regex re = new Regex(sourceMailContact.etSoDescription);
                            Match exactMatch = Regex.Match(sourceMailContact.etSoDescription, $"^{etSoDescription}$");
                            Match match = re.Match(etSoDescription);

                            if (exactMatch.Success)
                            {
                                LoggingManager.Debug("Source exact match Success");
                                bodyTemplateString = sourceMailContact.etTemplate;
                                emailSubjectString = sourceMailContact.etSubject;
                                isExactMatch = true;
                            }
                            else if (match.Success)
                            {
                                LoggingManager.Debug("Source Match Success");
                                bodyTemplateString = sourceMailContact.etTemplate;
                                emailSubjectString = sourceMailContact.etSubject;
                            }
                        }

                        // Only an exact match stops the loop. A partial match is kept, but a later
                        // template that also matches replaces it.
                        if (isExactMatch)
                        {
                            break;
                        }
                    }
                
                    //fall back to the default account email template.
                    if (string.IsNullOrWhiteSpace(bodyTemplateString) &&
                        string.IsNullOrWhiteSpace(emailSubjectString))
                    {
                        _strWhiteLabelCode = "1"; //velbeVo
                        _strLanguageId = "49"; //en-GB
                        // Finds the source described as "DEFAULT" in any case. The template must
                        // then be live, of the confirmation type, and match the default language,
                        // the default white label and that source. ToString lets the text fields
                        // be compared with the numeric columns.
                        var soDefaultCode =
                            _velbeVoEntities.Sources.FirstOrDefault(x => x.soDescription.ToUpper() == "DEFAULT")?.soCode;

                        var emailTemplate = _velbeVoEntities.EmailTemplates.Where(x =>
                                x.etTemplateType.ToUpper().Trim() == "AUTOMATIC EMAIL CONFIRMATION" &&
                                x.etLanguageCode.ToString() == _strLanguageId &&
                                x.etWhiteLabelCode.ToString() == _strWhiteLabelCode && x.etSoCode == soDefaultCode &&
                                x.etStatus == "L").Select(x => new EmailTemplatesEntity
                                {
                                    ID = x.ID,
                                    etCode = x.etCode,
                                    etLanguage = x.etLanguage,
                                    etTemplate = x.etTemplate,
                                    etSubject = x.etSubject,
                                    etStatus = x.etStatus
                                })
                            .FirstOrDefault();

                        if (emailTemplate != null)
                        {
                            bodyTemplateString = emailTemplate.etTemplate;
                            emailSubjectString = emailTemplate.etSubject;
                        }
                    }

                    // Subject and body are filled from the same fields. A null template makes
                    // ParseEmailString return null, and that null is what gets stored.
                    emailSubjectString = ParseEmailString(emailSubjectString, enquiryReference, country);
                    var emailString = ParseEmailString(bodyTemplateString, enquiryReference, country);
                    var emailSendTo = _strEmailAddress;

                    // The send row's subject puts the reference in front in the form "ENQ: #<ref>#
                    // ", so reference 1234 and subject "Thanks" give "ENQ: #<1234># Thanks". The
                    // Email row below keeps the plain subject.
                    var newEmailSend = new EmailSend()
                    {
                        seFrom = ConfigurationManager.AppSettings["FromAddressForAssigneeEmail"],
                        seDisplayTo = emailSendTo,
                        seTo = emailSendTo,
                        seSubject = "ENQ: #<" + enquiryReference + "># " + emailSubjectString,
                        seBody = emailString,
                        seEnquiryRef = int.Parse(enquiryReference),
                        seDateSent = DateTime.Now,
                        seUserAssigned = ""
                    };

                    _velbeVoEntities.EmailSends.Add(newEmailSend);
                    _velbeVoEntities.SaveChanges();

                    // The enquiry is matched by comparing its code as a string, so the reference
                    // must be the plain decimal number produced by LoadEnquiryIntoVelbevo.
                    var enqAcSent = _velbeVoEntities.Enquiries.FirstOrDefault(x => x.enCode.ToString() == enquiryReference);
                    // Marks the enquiry as acknowledged once the send row is saved. A missing
                    // enquiry skips the flag without an error.
                    if (enqAcSent != null)
                    {
                        enqAcSent.enAcknowledgementSent = true;
                        _velbeVoEntities.SaveChanges();
                    }

                    // Three random strings of 11 characters each give a 33-character id. The Email
                    // row and the first tracking record share this id.
                    emailId = RandomStr() + RandomStr() + RandomStr();

                    var email = new Dal.Models.Email
                    {
                        EmailID = emailId,
                        Action = "Sent",
                        SentTo = _strEmailAddress,
                        DisplayTo = _strEmailAddress,
                        DisplayFrom = ConfigurationManager.AppSettings["FromAddressForAssigneeEmail"],
                        CameFrom = ConfigurationManager.AppSettings["FromAddressForAssigneeEmail"],
                        Subject = emailSubjectString,
                        DateTimeReceived = DateTime.Now,
                        Body = emailString,
                        velbeVoEnquiryID = int.Parse(enquiryReference)
                    };

                    _velbeVoEntities.Emails.Add(email);
                    _velbeVoEntities.SaveChanges();

                    TrackingAPI.InsertTrackingRecord("Sent AutoAcknowledgementEmail",
                        new Dictionary<string, string>
                        {
                            { "EnquiryCode", enquiryReference }
                        });

                    LoggingManager.Info("Past the email sending state in acknowledge email.");
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and whatever id was set before it is returned. Rows saved
                // earlier stay, and the caller goes on to the tracking step.
                var errorMessage =
                    "Unexpected error occurred while processing the auto acknowledge step of enquiry" +
                    ex?.ToString();
                LoggingManager.Error(errorMessage);
                LoggingManager.Error(ex);
            }

            return emailId;
        }

        /// <summary>
        /// Replaces each ##Name## placeholder in a template with the enquiry's field values,
        /// matching the names literally and with case. Placeholders not listed here are left as
        /// they are. Arrival and departure are parsed back from their long-date text and shown as
        /// dd-MMM-yyyy. A null template or an unparsable date makes a call throw, and the catch
        /// logs it and returns null.
        /// </summary>
        private string ParseEmailString(string parseString, string enquiryReference, string country)
        {
            try
            {
                _strLeadPassengerName = _strTitle + " " + _strFirstName + " " + _strLastName;
                var strArrivalDateTime = DateTime.Parse(_strArrivalDate);
                var strDepartureDateTime = DateTime.Parse(_strDepartureDate);
                var strAddedDateTime = DateTime.Parse(_datDateAdded.ToString());
                var utcDifference = Utilities.GetUTCDifference();

                // Salutation and lead passenger name receive the same text, for example "Dr Ann
                // Lee".
                parseString = parseString.Replace("##EnquiryRef##", enquiryReference)
                    .Replace("##Salutation##", _strLeadPassengerName)
                    .Replace("##LeadPassengerName##", _strLeadPassengerName);

                parseString = parseString.Replace("##Title##", _strTitle)
                    .Replace("##FirstName##", _strFirstName);

                parseString = parseString.Replace("##LastName##", _strLastName);

                parseString = parseString.Replace("##CompanyName##", _strCompanyName)
                    .Replace("##EnquirySource##", _strSource);

                parseString = parseString.Replace("##ArrivalDate##", strArrivalDateTime.ToString("dd-MMM-yyyy"))
                    .Replace("##DepartureDate##", strDepartureDateTime.ToString("dd-MMM-yyyy"));

                parseString = parseString.Replace("##Nights##", _strNights)
                    .Replace("##AdultPassengersCount##", _strNumberOfAdults);

                parseString = parseString.Replace("##ChildrenCount##", _strNumberOfChildren)
                    .Replace("##TotalPassengers##", _strPax);

                parseString = parseString.Replace("##EnquiryCity##", _strCity)
                    .Replace("##EnquiryCountry##", country);

                // Matched literally, so a template must spell the placeholder exactly as written
                // here to be filled.
                parseString = parseString.Replace("##BudgetCategeory##", _strBudgetCode);

                parseString = parseString.Replace("##EmailAddress##", _strEmailAddress).Replace(
                    "##EnquiryAddedDate##", strAddedDateTime.ToString("dd-MMM-yyyy HH:mm") + "(" + utcDifference + ")");

                parseString = parseString.Replace("##EnquiryApartmentType##", _strApartmentType)
                    .Replace("##SpecificApartment##", _strSpecificApartment);

                parseString = parseString.Replace("##Telephone##", _strTelephone)
                    .Replace("##PreferredContact##", _strPreferredMethodOfContact);

                parseString = parseString.Replace("##TripType##", _strReason)
                    .Replace("##SpecialRequestNotes##", _strComments);

                // This placeholder is always replaced with an empty string.
                parseString = parseString.Replace("##TimeOfArrival##", String.Empty);

                parseString = parseString.Replace("##TodayLong##", _strEtTodayLong)
                    .Replace("##TodayShort##", _strEtTodayShort);

                return parseString;
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                LoggingManager.Error("Error occured while replacing values in the template");
                return null;
            }
        }

        /// <summary>
        /// Saves the enquiry and returns its code as a string. A failure is logged and thrown on.
        /// </summary>
        private string LoadEnquiryIntoVelbevo(bool isValidDuplicate, int intDuplicate, string strTimeAdded,
            int? intCountryCode, int intTimeZone,
            int intSourceCode, int intCityCode, DateTime datArrivalDate, DateTime datDepartureDate, string intNights,
            string intAdults, string intPax, int intChildren, int intApartmentTypeCode, int intBudgetCategoryCode)
        {
            // Builds the enquiry from the cleaned fields and the resolved lookup codes, saves it
            // to get its generated code, runs the optional duplicate search and attaches a
            // specific property when one was named. It also re-adds the enquiry to Solr.
            try
            {
                var progressCode = "";
                int intDeadReason;
                string strDuplicateWarning;

                // Four random strings of 11 characters give a 44-character key that is stored on
                // the enquiry.
                var duplicateCheckKey = RandomStr() + RandomStr() + RandomStr() + RandomStr();

                // Sets the progress code, dead reason and warning. A positive intDuplicate that is
                // not a valid duplicate gives progress "40" and reason 8. Every other case gives
                // progress "10" and reason 0, and the "See <code>" warning is added whenever
                // intDuplicate is positive.
                if (!isValidDuplicate && intDuplicate > 0)
                {
                    progressCode = "40";
                    intDeadReason = 8;
                    strDuplicateWarning = "See " + intDuplicate + Environment.NewLine;
                }
                else if (isValidDuplicate && intDuplicate > 0)
                {
                    progressCode = "10";
                    intDeadReason = 0;
                    strDuplicateWarning = "See " + intDuplicate + Environment.NewLine;
                }
                else
                {
                    progressCode = "10";
                    intDeadReason = 0;
                    strDuplicateWarning = "";
                }

                // Trimmed so that a missing title or name leaves no outer spaces: no title with
                // "Ann" and "Lee" turns " Ann Lee" into "Ann Lee". Inner double spaces remain.
                var strPrimarySalutation = _strTitle + " " + _strFirstName + " " + _strLastName;
                strPrimarySalutation = strPrimarySalutation.Trim();

                // A code of 0 means the lookup found or created no row. The budget, apartment,
                // city and country codes are therefore stored as null instead of 0.
                int? budgetCode = intBudgetCategoryCode;
                if (budgetCode == 0)
                {
                    budgetCode = null;
                }
               
                int? apartmentCode = intApartmentTypeCode;
                if (apartmentCode == 0)
                {
                    apartmentCode = null;
                }

                int? cityCode = intCityCode;
                if (cityCode == 0)
                {
                    cityCode = null;
                }

                int? countryCode = intCountryCode;
                if (countryCode == 0)
                {
                    countryCode = null;
                }

                // A blank night count stores 0. A non-numeric one throws, and the catch below logs
                // it and rethrows.
                int? nights = 0;
                if (!string.IsNullOrWhiteSpace(intNights))
                {
                    nights = int.Parse(intNights);
                }

                LoggingManager.Info("Closed Reason:(NewEnquirySubmissionController-LoadEnquiryIntoVelbevo)" + intDeadReason.ToString());

                // The contact name uses a slash, so "Dr", "Ann" and "Lee" give "Dr Ann / Lee". The
                // contact and traveller country codes are stored as 0, while the trip's own
                // country code uses the resolved value. The next action is set two hours ahead,
                // and all three time fields reuse strTimeAdded. The source is read-only whenever
                // its code is not 0.
                var enq = new Enquiry
                {
                    enProgress = progressCode,
                    enUserAdded = "API",
                    enPrimaryContactName = _strTitle + " " + _strFirstName + " / " + _strLastName,
                    enPrimarySalutation = strPrimarySalutation,
                    enDuplicateCheckKey = duplicateCheckKey,
                    enEDDateAdded = DateTime.Now,
                    enEDTimeAdded = strTimeAdded,
                    enEDDateNextAction = DateTime.Now.AddHours(2),
                    enEDTimeNextAction = strTimeAdded,
                    enEDDateLastActioned = DateTime.Now,
                    enEDTimeLastActioned = strTimeAdded,

                    enCDCompanyName = _strCompanyName,
                    enCDClientCode = _strClientCode,
                    enCDTitle = _strTitle,
                    enCDFirstName = _strFirstName,
                    enGroupName = _strGroupName,
                    enCDLastName = _strLastName,
                    enCDEmailAddress = _strEmailAddress,
                    enCDTelephone1 = _strTelephone,
                    enCDCountryCode = 0,
                    enCDTimeZone = intTimeZone,

                    enTRCompanyName = _strCompanyName,
                    enTRClientCode = _strTravellerCode,
                    enTRTitle = _strTitle,
                    enTRFirstName = _strFirstName,
                    enTRLastName = _strLastName,
                    enTREmailAddress = _strEmailAddress,
                    enTRTelephone1 = _strTelephone,
                    enTRCountryCode = 0,
                    enTRTimeZone = intTimeZone,
                    enTRPrimaryContact = 1,

                    enED1Title = _strTitle,
                    enED1FirstName = _strFirstName,
                    enED1LastName = _strLastName,
                    enED1EmailAddress = _strEmailAddress,
                    enEDSourceCode = intSourceCode,
                    enEDCityCode = cityCode,
                    enEDCityName = _strCity,
                    enEDCountryCode = countryCode,
                    enEDDateOfArrival = datArrivalDate,
                    enEDDepartureDate = datDepartureDate,
                    enEDNights = nights,
                    enEDNoAdultPassengers = intAdults,
                    enEDTotalPassengers = intPax,
                    enEDNoChildren = intChildren.ToString(),
                    enEDTripType = _strReason,
                    enEDBudgetCategoryCode = budgetCode,
                    enEDApartmentTypeCode = apartmentCode,
                    enEDPreferredContact = _strPreferredMethodOfContact,
                    enEDComments = _strComments,
                    enEDSpecificApartment = _strSpecificApartment,
                    enSourceReadOnly = intSourceCode != 0,
                    enECDeadReasonCode = intDeadReason,
                    enDuplicateWarning = strDuplicateWarning,
                    enEDUTCDateAdded = Utilities.GetUTCDifference(),
                    enEDUTCLastActioned = Utilities.GetUTCDifference(),
                    enEDUTCNextActioned = Utilities.GetUTCDifference(),
                    enEDIsAutomatedEnquiry = _strIsAutomatedEnquiry
                };

                if (_strIsAutomatedEnquiry == true)
                {
                    enq.enEDUserAssigned = "Auto User";
                }

                // When the duplicate setting is on, a match from DuplicatesSearch sets progress to
                // "80" and stores the matching codes as a JSON array, for example "[101,205]".
                // This overrides the progress chosen above.
                if (GetDuplicateStatus() == true) //Settings:enable lookfor duplicates when enquiries are added via email or via spider?
                {
                    var duplicates = CheckForDuplicatesAndHighlightTheEnquiry(_strEmailAddress, _strEmailAddress, cityCode, datArrivalDate);
                    string duplicateJson = JsonConvert.SerializeObject(duplicates);
                    if (duplicates.Count > 0)
                    {
                        enq.enProgress = "80";
                        enq.enDuplicates = duplicateJson;
                    }
                }

                _velbeVoEntities.Enquiries.Add(enq);
                _velbeVoEntities.SaveChanges();
                // SaveChanges fills enCode from the key the database generates. A value of 0 is
                // replaced before it is used anywhere.
                var enquiryReference = enq.enCode;
                if (enquiryReference == 0)
                {
                    enquiryReference = 99999999;
                }

                if (isValidDuplicate && intDuplicate > 0)
                {
                    var enquiry = _velbeVoEntities.Enquiries.FirstOrDefault(x => x.enCode == enquiryReference);
                    if (enquiry != null)
                    {
                        enquiry.enDuplicateWarning = "See " + enquiryReference + Environment.NewLine;
                    }

                    _velbeVoEntities.SaveChanges();
                }

                // The enquiry is indexed here, before any specific property is attached.
                // LoadSpecificApartment indexes it again afterwards.
                new SolrService().AddEnquiry(enquiryReference);

                if (!string.IsNullOrWhiteSpace(_strSpecificApartment))
                {
                    LoadSpecificApartment(enquiryReference);
                }

                return enquiryReference.ToString();
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                LoggingManager.Error("Error occured while loading enquiry");
                throw;
            }
        }

        /// <summary>
        /// Reads the first row of the duplicate settings table. No row, or an error, gives false. A
        /// null column value comes back as null, which the caller's "== true" also treats as off.
        /// </summary>
        private bool? GetDuplicateStatus()
        {
            try
            {
                var velbevoEntities = new velbeVoEntities(); //Settings : enable look for duplicates
                var status = velbevoEntities.DuplicatesStatus.FirstOrDefault();
                if (status != null)
                {
                    return status.dsDuplicateStatus;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred while checking for duplicate status: " + ex);
            }

            return false;
        }

        /// <summary>
        /// Calls the context's DuplicatesSearch with the contact email passed as both the contact
        /// and the traveller address, together with the city code and arrival date. It returns the
        /// matching enquiry codes, or null after logging an error.
        /// </summary>
        private List<int?> CheckForDuplicatesAndHighlightTheEnquiry(string enCdEmailAddress, string enTrEmailAddress, int? intCityCode, DateTime? datArrivalDate)
        {
            try
            {
                var velbevoEntities = new velbeVoEntities(); //Settings : enable look for duplicates
                return velbevoEntities
                    .DuplicatesSearch(enCdEmailAddress, enTrEmailAddress, intCityCode, datArrivalDate).ToList();
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred while checking for duplicate enquiries: " + ex);
            }

            return null;
        }

        /// <summary>
        /// Attaches the property named in the request to the enquiry as its current proposal. When
        /// no property reference was given, it first searches the property service by name. Then it
        /// fetches the property's details, adds a property row, renames the enquiry's specific
        /// apartment to the stored name, saves and re-adds the enquiry to Solr. Every failure is
        /// logged only, so the enquiry is kept.
        /// </summary>
        private void LoadSpecificApartment(int? enquiryReference)
        {
            try
            {
                var strPropertyReference = _strPropertyRef;
                // Without a property reference, the name is URL-escaped and searched for. The
                // first of up to ten results supplies the id.
                if (strPropertyReference.IsNullOrWhiteSpace())
                {
                    var tasApiByNameUrl = VelbeVoConstants.TasUrl + "/datahub/velbevo/api/Properties?propertyName=" +
                                          Uri.EscapeDataString(_strSpecificApartment ?? "") + "&limit=10";
                    var apiByNameRequest = WebRequest.Create(tasApiByNameUrl);
                    apiByNameRequest.Proxy = new WebProxy();
                    using (var responseStream = apiByNameRequest.GetResponse().GetResponseStream())
                    if (responseStream != null)
                    {
                        var jsonString = new StreamReader(responseStream).ReadToEnd().Trim();
                        var properties = JsonConvert.DeserializeObject<List<PropertySearchJsonEntity>>(jsonString);
                        if (properties.Count >= 1)
                        {
                            strPropertyReference = properties[0].PropertyID.ToString();
                        }
                        else
                        {
                            LoggingManager.Error("Property could not be found for url " + tasApiByNameUrl);
                        }
                    }
                }

                // The detail request and the popup link are built the same way as in
                // AddPropertiesToShortlist.
                var tasPopupUrl = VelbeVoConstants.TasUrl + "/propertyid" + strPropertyReference + "?popupClass=true";
                var request = WebRequest.Create(VelbeVoConstants.TasUrl + "/datahub/velbevo/api/Properties/" + strPropertyReference);
                request.Proxy = new WebProxy();
                using (var responseStream1 = request.GetResponse().GetResponseStream())
                if (responseStream1 != null)
                {
                    var jsonString = new StreamReader(responseStream1).ReadToEnd().Trim();
                    var property = JsonConvert.DeserializeObject<PropertyJsonEntity>(jsonString);

                    var prop = new Dal.Models.Property
                    {
                        prEnCode = Convert.ToInt32(enquiryReference),
                        prPropertyCode = Convert.ToInt32(strPropertyReference),
                        prCurrentProposal = 1,
                        prShortDescription = property.Name,
                        prName = property.Name,
                        prPropertyPopUpHTML = tasPopupUrl,
                        prLongDescription = property.Desc,
                        prDateAdded = DateTime.Now,
                        prCancellationPolicy = property.CancellationPolicy,
                        prCurrency = property.Currency,
                        prClientRequestedDate = DateTime.Now,
                        prPriority = property.Priority,
                        prUTCDateAdded = Utilities.GetUTCDifference(),
                    };

                    // Only automated enquiries copy the stored apartment type description onto the
                    // property row.
                    if (_strIsAutomatedEnquiry == true)
                    {
                        prop.prApartmentType = _strApartmentType;
                    }


                    _velbeVoEntities.Properties.Add(prop);

                    var enq = _velbeVoEntities.Enquiries.FirstOrDefault(x => x.enCode == enquiryReference);
                    if (enq != null)
                    {
                        // Replaces the request's free-text apartment with the name the property
                        // service returns.
                        enq.enEDSpecificApartment = property.Name;
                    }

                }

                // Saves the property row and the renamed enquiry in one call.
                _velbeVoEntities.SaveChanges();

                // Always has a value here, because the only caller passes a plain int.
                if (enquiryReference.HasValue)
                {
                    var solrService = new SolrService();
                    solrService.AddEnquiry(enquiryReference.Value);
                }

            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                LoggingManager.Error("Error occured while loading enquiry");
            }
        }

        /// <summary>
        /// Splits a first name written as "[GROUP name] first" into a group name and a first name.
        /// For "[GROUP Smith Party] Ann", start is 7, just past "[GROUP ", and end is 18, the first
        /// "]", so the group is "Smith Party". Tokens[1], the text after that bracket, trimmed,
        /// gives "Ann". Names without the marker pass through unchanged with an empty group. On an
        /// error the method logs it and returns null.
        /// </summary>
        private string ProcessFirstName(NewEnquiryDto enquiryDetails)
        {
            try
            {
                _strFirstName = "";
                _strGroupName = "";
                _strFirstName = enquiryDetails.fname;
                if (!string.IsNullOrWhiteSpace(_strFirstName) && _strFirstName.ToUpper().Contains("[GROUP "))
                {
                    string[] Tokens = _strFirstName.Split(']');
                    int start = ((_strFirstName.IndexOf("[GROUP ", StringComparison.Ordinal) + "[GROUP ".Length));
                    int end = _strFirstName.IndexOf("]", StringComparison.Ordinal);
                    _strGroupName = (_strFirstName.Substring(start, end - start)).Trim();
                    _strFirstName = Tokens[1].Trim();
                }
                return _strGroupName;
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                LoggingManager.Error("Error occured while Processing first name");
                return null;
            }
        }

        /// <summary>
        /// Takes propname as the specific apartment, or apdetail when propname is blank. The result
        /// can still be null or blank, and then no property is attached.
        /// </summary>
        private void ProcessApartmentDetail(NewEnquiryDto enquiryDetails)
        {
            try
            {
                _strSpecificApartment = "";
                _strSpecificApartment = enquiryDetails.propname;
                if (string.IsNullOrWhiteSpace(_strSpecificApartment))
                {
                    _strSpecificApartment = enquiryDetails.apdetail;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                LoggingManager.Error("Error occured while Processing apartment detail");
            }
        }

        /// <summary>
        /// Finds or creates a live budget category matching the request's budget text, ignoring
        /// case, and returns its code. A blank budget or an error gives 0. For example, "luxury"
        /// matching a stored "Luxury" returns that row's code and leaves _strBudgetCode as
        /// "Luxury".
        /// </summary>
        private int ProcessBudget(NewEnquiryDto enquiryDetails)
        {
            var intBudgetCategoryCode = 0;
            try
            {
                _strBudgetCode = "";
                _strBudgetCode = enquiryDetails.budget;
                if (!_strBudgetCode.IsNullOrWhiteSpace())
                {
                    var etBudgetCategory =
                        _velbeVoEntities.BudgetCategories.FirstOrDefault(
                            x => x.bcDescription.ToUpper() == _strBudgetCode.ToUpper() && x.bcStatus == "L");
                    if (etBudgetCategory != null)
                    {
                        intBudgetCategoryCode = etBudgetCategory.bcCode;
                        _strBudgetCode = etBudgetCategory.bcDescription;
                    }

                    // An unknown description is added as a new live row. It is then looked up
                    // again by description to get the code the database generated.
                    if (intBudgetCategoryCode == 0 && !_strBudgetCode.IsNullOrWhiteSpace())
                    {
                        var budgetCategory = new BudgetCategory
                        {
                            bcDescription = _strBudgetCode,
                            bcStatus = "L"
                        };
                        _velbeVoEntities.BudgetCategories.Add(budgetCategory);

                        _velbeVoEntities.SaveChanges();

                        var etBudgetCategory1 =
                            _velbeVoEntities.BudgetCategories.FirstOrDefault(
                                x => x.bcDescription.ToUpper() == _strBudgetCode.ToUpper() && x.bcStatus == "L");
                        if (etBudgetCategory1 != null)
                        {
                            intBudgetCategoryCode = etBudgetCategory1.bcCode;
                            _strBudgetCode = etBudgetCategory1.bcDescription;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                LoggingManager.Error("Error occured while Processing budget");
            }

            return intBudgetCategoryCode;
        }

        /// <summary>
        /// Uses the same find-or-create steps as ProcessBudget, applied to apartment types.
        /// _strApartmentType ends up with the stored description, which ParseEmailString later
        /// shows.
        /// </summary>
        private int ProcessApartmentType(NewEnquiryDto enquiryDetails)
        {
            var intApartmentTypeCode = 0;
            try
            {
                _strApartmentType = "";
                _strApartmentType = enquiryDetails.apartment;
                if (!_strApartmentType.IsNullOrWhiteSpace())
                {
                    var apType =
                        _velbeVoEntities.ApartmentTypes.FirstOrDefault(
                            x => x.atDescription.ToUpper() == _strApartmentType.ToUpper() && x.atStatus == "L");
                    if (apType != null)
                    {
                        intApartmentTypeCode = apType.atCode;
                        _strApartmentType = apType.atDescription;
                    }

                    if (intApartmentTypeCode == 0 && !_strApartmentType.IsNullOrWhiteSpace())
                    {
                        var apartmentType = new ApartmentType
                        {
                            atDescription = _strApartmentType,
                            atStatus = "L"
                        };
                        _velbeVoEntities.ApartmentTypes.Add(apartmentType);
                        _velbeVoEntities.SaveChanges();

                        var apType1 =
                            _velbeVoEntities.ApartmentTypes.FirstOrDefault(
                                x => x.atDescription.ToUpper() == _strApartmentType.ToUpper() && x.atStatus == "L");
                        if (apType1 != null)
                        {
                            intApartmentTypeCode = apType1.atCode;
                            _strApartmentType = apType1.atDescription;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                LoggingManager.Error("Error occured while Processing apartment type");
            }
            return intApartmentTypeCode;
        }

        /// <summary>
        /// Sets the added date to today with no time part and the added time as "h:mm tt". The next
        /// action date is today, with a time two hours ahead, so at 14:10 the times read "2:10 PM"
        /// and "4:10 PM". Both dates are stored as long-date text for the email, and the departure
        /// text is parsed with en-GB rules. A format error is not caught here.
        /// </summary>
        private string ProcessDepartureDate(DateTime datArrivalDate, NewEnquiryDto enquiryDetails, DateTimeFormatInfo ukDtfi,
            out DateTime datNextActionDate, out string strNextActionTime, out DateTime datDepartureDate)
        {
            _datDateAdded = DateTime.Now.Date;
            var strTimeAdded = DateTime.Now.ToString("h:mm tt");
            datNextActionDate = DateTime.Now.Date;
            strNextActionTime = DateTime.Now.AddHours(2).ToString("h:mm tt");
            _strArrivalDate = datArrivalDate.ToLongDateString();
            _strDepartureDate = "";
            _strDepartureDate = enquiryDetails.depd;
            datDepartureDate = Convert.ToDateTime(_strDepartureDate, ukDtfi);
            _strDepartureDate = datDepartureDate.ToLongDateString();
            return strTimeAdded;
        }

        /// <summary>
        /// Parses the arrival text with en-GB rules. An unparsable value is logged and the current
        /// date and time are used in its place, so the enquiry is still saved.
        /// </summary>
        private DateTime ProcessArrivalDate(NewEnquiryDto enquiryDetails, DateTimeFormatInfo ukDtfi)
        {
            try
            {
                _strArrivalDate = "";
                _strArrivalDate = enquiryDetails.arrd;
                return Convert.ToDateTime(_strArrivalDate, ukDtfi);
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                LoggingManager.Error("Error occured while Processing arrival date");
                return DateTime.Now;
            }
        }

        /// <summary>
        /// Finds or creates a live city matching the request's town, ignoring case, and returns its
        /// code, or 0 when the town is blank or an error occurs. A new city is linked to the
        /// resolved country code, which may be null.
        /// </summary>
        private int ProcessCity(NewEnquiryDto enquiryDetails, int? countryCode)
        {
            var intCityCode = 0;
            try
            {
                _strCity = "";
                _strCity = enquiryDetails.town;
                if (!_strCity.IsNullOrWhiteSpace())
                {
                    var cty = _velbeVoEntities.Cities.FirstOrDefault(
                        x => x.ciDescription.ToUpper() == _strCity.ToUpper() && x.ciStatus == "L");
                    if (cty != null)
                    {
                        intCityCode = cty.ciCode;
                        _strCity = cty.ciDescription;
                    }

                    if (intCityCode == 0 && !_strCity.IsNullOrWhiteSpace())
                    {
                        var city = new City
                        {
                            ciDescription = _strCity,
                            ciStatus = "L",
                            ciCountryCode = countryCode
                        };
                        _velbeVoEntities.Cities.Add(city);
                        _velbeVoEntities.SaveChanges();

                        var cty1 = _velbeVoEntities.Cities.FirstOrDefault(
                            x => x.ciDescription.ToUpper() == _strCity.ToUpper() && x.ciStatus == "L");
                        if (cty1 != null)
                        {
                            intCityCode = cty1.ciCode;
                            _strCity = cty1.ciDescription;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                LoggingManager.Error("Error occured while Processing city");
            }
            return intCityCode;
        }

        /// <summary>
        /// Finds or creates a live country matching the request's name, ignoring case. It returns
        /// the stored name and sets the code and the time zone, which is converted from the
        /// country's time zone code. A blank country leaves the code null and the zone 0 and
        /// returns the input unchanged. An error returns null.
        /// </summary>
        private string ProcessCountryInformation(NewEnquiryDto enquiryDetails, out int? intCountryCode, out int intTimeZone)
        {
            intCountryCode = null;
            intTimeZone = 0;
            try
            { 
                var country = enquiryDetails.country;
                if (!String.IsNullOrWhiteSpace(country))
                {
                    var ctry = _velbeVoEntities.Countries.FirstOrDefault(
                        x => x.coName.ToUpper() == country.ToUpper() && x.coStatus == "L");
                    if (ctry != null)
                    {
                        intCountryCode = ctry.coCode;
                        country = ctry.coName;
                        intTimeZone = VelbeVoHelper.ConvertToInteger(ctry.coTimeZoneCode);
                    }

                    if (!intCountryCode.HasValue && !country.IsNullOrWhiteSpace())
                    {
                        var newCountry = new Country
                        {
                            coName = country,
                            coStatus = "L"
                        };
                        _velbeVoEntities.Countries.Add(newCountry);
                        _velbeVoEntities.SaveChanges();

                        var ctry1 = _velbeVoEntities.Countries.FirstOrDefault(
                            x => x.coName.ToUpper() == country.ToUpper() && x.coStatus == "L");
                        if (ctry1 != null)
                        {
                            intCountryCode = ctry1.coCode;
                            country = ctry1.coName;
                            intTimeZone = VelbeVoHelper.ConvertToInteger(ctry1.coTimeZoneCode);
                        }
                    }
                }

                return country;
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                LoggingManager.Error("Error occured while Processing country");
                return null;
            }
        }

        /// <summary>
        /// Resolves the request's source to a live source row and returns its code. On a match it
        /// also sets the white label and language id from that row, falling back to "1" and "49".
        /// An unknown name gets the same defaults and is added as a new source. The language code
        /// then comes from the language table, which builds the culture for the two "today"
        /// strings. A blank source skips all of this and returns 0.
        /// </summary>
        private int ProcessSource(NewEnquiryDto enquiryDetails)
        {
            var intSourceCode = 0;
            try
            {
                _strSource = enquiryDetails.source;
                if (!_strSource.IsNullOrWhiteSpace())
                {
                    var src = _velbeVoEntities.Sources.FirstOrDefault(
                        x => x.soDescription.ToUpper() == _strSource.ToUpper() && x.soStatus == "L");
                    if (src != null)
                    {
                        intSourceCode = src.soCode;
                        _strSource = src.soDescription;
                        _strWhiteLabelCode = src.soWhiteLabelCode.ToString();
                        _strLanguageId = src.soLanguageCode.ToString();
                        if (IsNotValidInteger(_strWhiteLabelCode))
                        {
                            _strWhiteLabelCode = "1";
                        }
                        if (IsNotValidInteger(_strLanguageId))
                        {
                            _strLanguageId = "49";
                        }
                    }
                    else
                    {
                        intSourceCode = 0;
                        _strWhiteLabelCode = "1";
                        _strLanguageId = "49";
                    }

                    // An unknown name is added as a live, non-affiliate source with language and
                    // white label code 1, and SaveChanges fills its generated soCode. The fields
                    // for this request keep the defaults set just above.
                    if (intSourceCode == 0 && !_strSource.IsNullOrWhiteSpace())
                    {
                        var newSource = new Source
                        {
                            soDescription = _strSource,
                            soLanguageCode = 1,
                            soWhiteLabelCode = 1,
                            soStatus = "L",
                            soAffiliate = "N"
                        };
                        _velbeVoEntities.Sources.Add(newSource);
                        _velbeVoEntities.SaveChanges();
                        intSourceCode = newSource.soCode;
                    }

                    // The language id is compared as text with the table's numeric id. With no
                    // match the culture falls back to "en-GB" and the id to "49".
                    var language = _velbeVoEntities.LanguageCodes.FirstOrDefault(x => x.lcID.ToString() == _strLanguageId);
                    if (language != null)
                    {
                        _strLanguageCode = language.lcCode;
                    }
                    else
                    {
                        _strLanguageCode = "en-GB";
                        _strLanguageId = "49";
                    }
                    // The long form is the weekday, a two-digit day, the month name and a
                    // four-digit year. "d" gives the culture's short date pattern.
                    _etDtfi = (new CultureInfo(_strLanguageCode ?? "en-GB", false)).DateTimeFormat;
                    _strEtTodayLong = DateTime.Now.ToString("dddd, dd MMMM yyyy", _etDtfi);
                    _strEtTodayShort = DateTime.Now.ToString("d", _etDtfi);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                LoggingManager.Error("Error occured while Processing source");
            }
            return intSourceCode;
        }

        /// <summary>
        /// Looks up a client by exact email address, or creates one when the email is blank or
        /// unknown. An existing client gets the request's name, title, company, phone, country and
        /// time zone. The client's code goes to _strClientCode for the enquiry. An error is logged
        /// and the code stays 0.
        /// </summary>
        private void LoadClient(int? countryCode, int timeZone)
        {
            try
            {
                using (var velbevoEntities = new velbeVoEntities())
                {
                    var client = string.IsNullOrEmpty(_strEmailAddress) ? null : velbevoEntities.Clients.FirstOrDefault(x => x.clEmailAddress == _strEmailAddress);

                    if (client == null)
                    {
                        var newClient = new Client
                        {
                            clFirstName = _strFirstName,
                            clLastName = _strLastName,
                            clTitle = _strTitle,
                            clEmailAddress = _strEmailAddress,
                            clTelephone1 = _strTelephone,
                            clCountryCode = countryCode,
                            clTimeZone = timeZone,
                            clCompanyName = _strCompanyName,
                            clPreviousEnqs = 1
                        };
                        velbevoEntities.Clients.Add(newClient);
                        velbevoEntities.SaveChanges();

                        _strClientCode = newClient.clCode;
                    }
                    else
                    {
                        client.clFirstName = _strFirstName;
                        client.clLastName = _strLastName;
                        client.clTitle = _strTitle;
                        client.clCompanyName = _strCompanyName;
                        client.clTelephone1 = _strTelephone;
                        client.clCountryCode = countryCode;
                        client.clTimeZone = timeZone;
                        // Each new enquiry from a known email increases the count by one, so 3
                        // becomes 4. A new client starts at 1.
                        client.clPreviousEnqs = client.clPreviousEnqs + 1;

                        velbevoEntities.SaveChanges();

                        _strClientCode = client.clCode;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                LoggingManager.Error("Error occured while loading client");
            }
        }

        /// <summary>
        /// Does the same for traveller rows that LoadClient does for client rows, keyed by the same
        /// email, and sets _strTravellerCode.
        /// </summary>
        private void LoadTraveller(int? countryCode, int timeZone)
        {
            try
            {
                using (var velbevoEntities = new velbeVoEntities())
                {
                    var traveller = string.IsNullOrEmpty(_strEmailAddress) ? null : velbevoEntities.Travellers.FirstOrDefault(x => x.trEmailAddress == _strEmailAddress);

                    if (traveller == null)
                    {
                        var newTraveller = new Traveller
                        {
                            trFirstName = _strFirstName,
                            trLastName = _strLastName,
                            trTitle = _strTitle,
                            trEmailAddress = _strEmailAddress,
                            trTelephone1 = _strTelephone,
                            trCountryCode = countryCode,
                            trTimeZone = timeZone,
                            trCompanyName = _strCompanyName,
                            trPreviousEnqs = 1
                        };
                        velbevoEntities.Travellers.Add(newTraveller);
                        velbevoEntities.SaveChanges();

                        _strTravellerCode = newTraveller.trCode;
                    }
                    else
                    {
                        traveller.trFirstName = _strFirstName;
                        traveller.trLastName = _strLastName;
                        traveller.trTitle = _strTitle;
                        traveller.trCompanyName = _strCompanyName;
                        traveller.trTelephone1 = _strTelephone;
                        traveller.trCountryCode = countryCode;
                        traveller.trTimeZone = timeZone;
                        traveller.trPreviousEnqs = traveller.trPreviousEnqs + 1;

                        velbevoEntities.SaveChanges();

                        _strTravellerCode = traveller.trCode;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                LoggingManager.Error("Error occured while loading traveller");
            }
        }

        /// <summary>
        /// Returns true when an enquiry already exists with the same country, email, company and
        /// last name, ignoring case. It must also arrive no more than 7 days before this arrival,
        /// depart no later than 7 days after it, and have a night count within 7 of this one. For 5
        /// nights, stored counts from -2 to 12 pass both night tests. Any error gives false.
        /// </summary>
        public bool IsValidDuplicateEmail(DateTime datArrivalDate, string country)
        {
            try
            {
                if (_strNights.IsNullOrWhiteSpace())
                {
                    _strNights = "0";
                }

                if (_strCompanyName.IsNullOrWhiteSpace())
                {
                    _strCompanyName = "";
                }

                var enEdDateOfArrival = datArrivalDate.AddDays(-7);
                var enEdDepartureDate = datArrivalDate.AddDays(7);
                var nightsTo = int.Parse(_strNights);
                var nightsFrom = int.Parse(_strNights);

                var countryCode = _velbeVoEntities.Countries.FirstOrDefault(x => x.coName.ToUpper() == country.ToUpper())
                    ?.coCode;

                var duplicates = _velbeVoEntities.Enquiries.Where(x => x.enEDCountryCode == countryCode
                            && x.enCDEmailAddress.ToUpper() == _strEmailAddress.ToUpper()
                            && x.enCDCompanyName.ToUpper() == _strCompanyName.ToUpper()
                            && x.enED1LastName.ToUpper() == _strLastName.ToUpper()
                            && x.enEDDateOfArrival >= enEdDateOfArrival
                            && x.enEDDepartureDate <= enEdDepartureDate && x.enEDNights + 7 >= nightsTo &&
                            x.enEDNights - 7 <= nightsFrom).ToList();

                if (duplicates.Count != 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                LoggingManager.Error("Error occured while checking for duplicate email");
            }

            return false;
        }

        /// <summary>
        /// Returns true for blank or non-integer text and false for text int.TryParse accepts: ""
        /// and "1.5" give true, "12" gives false.
        /// </summary>
        public bool IsNotValidInteger(string inputText)
        {
            try
            {
                int val;
                if (inputText.IsNullOrWhiteSpace())
                {
                    return true;
                }
                if (int.TryParse(inputText, out val))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                LoggingManager.Error("Error occured while checking for valid integer");
            }

            return true;
        }

        /// <summary>
        /// Returns the MD5 of the DTO's ToString text as lowercase hex, or null after logging an
        /// error. The MD5 object is disposed once the hash is computed.
        /// </summary>
        private static string GetEmailHash(NewEnquiryDto enquiryDetails)
        {
            try
            {
                string hash;
                using (MD5 md5Hash = MD5.Create())
                {
                    hash = GetMd5Hash(md5Hash, enquiryDetails.ToString());
                }
                return hash;
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                LoggingManager.Error("Error occured while getting email hash");
                return null;
            }
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the input and writes each byte as two lowercase hex digits.
        /// Byte 10 becomes "0a", so the 16-byte MD5 result gives a 32-character string.
        /// </summary>
        public static string GetMd5Hash(MD5 md5Hash, string input)
        {
            try
            {
                var data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));
                var sBuilder = new StringBuilder();

                foreach (var t in data)
                {
                    sBuilder.Append(t.ToString("x2"));
                }
                return sBuilder.ToString();
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                LoggingManager.Error("Error occured while getting md5 hash");
                return null;
            }
        }

        /// <summary>
        /// Path.GetRandomFileName returns an eight-character name, a dot and a three-character
        /// extension. Removing the dot leaves 11 random characters, or null after logging an error.
        /// </summary>
        public static string RandomStr()
        {
            try
            {
                return Path.GetRandomFileName().Replace(".", "");
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                LoggingManager.Error("Error occured while getting random string");
                return null;
            }
        }
    }

    ;
}
