/*
 * Polls an Exchange mailbox, turns unread Inbox messages into database records, and moves each
 * message to a Spam, SuspectedDuplicates or Processed folder. GetEmails drives the work: it binds
 * the mailbox root, caches folder ids, reads up to ten unread messages, and stores an Emails row
 * for each message that is neither spam nor a duplicate. A web-form body then becomes a new
 * Enquiries row, with client, traveller and lookup rows and an acknowledgement mail; any other
 * message is treated as a reply to an existing enquiry and produces tracking records. The Process*
 * parsers fill instance fields in a fixed order, and LoadEnquiryIntoVelbevo, ParseEmailString and
 * SendAcknowledgementMail read those fields later, so one instance carries state from message to
 * message. The folder ids are static and shared by every instance in the process.
 */
namespace velbeVo.ContinuousService.Common.Services
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Linq;
    using System.IO;
    using System.Threading.Tasks;
    using System.Xml.Serialization;
    using SearchLibrary.Solr.Entities;
    using SolrNet;
    using Microsoft.Exchange.WebServices.Data;
    using CommonServiceLocator;
    using System.Text.RegularExpressions;
    using System.Configuration;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;
    using velbeVo.Common;
    using velbeVo.Helpers;
    using velbeVo.WindowsService.Services;
    using velbeVo.ContinuousService.Common.Entities;
    using velbeVo.Dal.Models;
    using Newtonsoft.Json;
    using System.IO.Compression;
    
    public class EmailReceiver
    {
        /// <summary>
        /// Column list for each received message. SendAcknowledgementMail writes sent
        /// acknowledgements into the same table with a shorter insert that has no CC, BCC,
        /// IsAutoResponded or Attachments columns.
        /// </summary>
        private const string InsertIntoEmailsSqlCommand = "INSERT INTO Emails " +
                                                          "(EmailID,Action,SentTo,DisplayTo,DisplayFrom,CameFrom,CC,BCC,Subject,DateTimeReceived,IsAutoResponded,Body,Attachments,velbeVoEnquiryID) " +
                                                          "VALUES (@EmailID,@Action,@SentTo, @DisplayTo, @DisplayFrom,@CameFrom, @CC,@BCC,@Subject,@DateTimeReceived,@IsAutoResponded,@Body,@Attachments,@velbeVoEnquiryID)";
        /// <summary>
        /// ProcessSource uses this only when a source description from the form has no live row.
        /// The new row always gets language code 1, white label 1, status 'L' and affiliate "N", as
        /// bound where the parameters are added.
        /// </summary>
        private const string InsertIntoSourcesSqlCommand = "INSERT INTO Sources " +
                                                           "(soDescription,soLanguageCode,soWhiteLabelCode,soStatus,soAffiliate) " +
                                                           "VALUES (@soDescription, @soLanguageCode, @soWhiteLabelCode,@soStatus, @soAffiliate)";
        /// <summary>
        /// Countries added through ProcessCountryInformation get time zone code 2, so a newly
        /// created country reports zone 2 when it is read back.
        /// </summary>
        private const string InsertIntoCountriesSqlCommand = "INSERT INTO Countries " +
                                                             "(coName,coStatus,coTimeZoneCode) " +
                                                             "VALUES (@coName, @coStatus, @coTimeZoneCode)";
        /// <summary>
        /// ProcessCity binds the country code found earlier for the same message, so one city name
        /// can exist once per country.
        /// </summary>
        private const string InsertIntoCitiesSqlCommand = "INSERT INTO Cities " +
                                                          "(ciDescription,ciStatus,ciCountryCode) " +
                                                          "VALUES (@ciDescription, @ciStatus,@ciCountryCode)";
        /// <summary>
        /// Apartment types and budget categories hold only a description and a status; their
        /// Process methods always insert status 'L' so the follow-up select, which filters on 'L',
        /// finds the new row.
        /// </summary>
        private const string InsertIntoApartmentTypesSqlCommand = "INSERT INTO ApartmentTypes " +
                                                                  "(atDescription,atStatus) " +
                                                                  "VALUES (@atDescription, @atStatus)";
        private const string InsertIntoBudgetCategoriesSqlCommand = "INSERT INTO BudgetCategories " +
                                                                    "(bcDescription,bcStatus) " +
                                                                    "VALUES (@bcDescription, @bcStatus)";
        /// <summary>
        /// The {0} placeholder is filled by string.Format with the MD5 body hash. Newest row first,
        /// because nothing stops the same hash from being stored more than once.
        /// </summary>
        private const string GetIdByEmailIdWithHashComparision = "SELECT ID FROM Emails WITH(NOLOCK)  WHERE EmailID = '{0}' ORDER BY ID DESC";

        private const string UpdateEmailBody = @"UPDATE Emails SET Body = '{0}'  WHERE EmailID = '{1}'";

        private const string StrEmailTemplateName = "Automatic Email Confirmation";

        /// <summary>
        /// First of the two tracking-record shapes written by InsertTrackingRecords. It has no
        /// next-action columns and records the email event itself.
        /// </summary>
        private const string InsertIntoTrackingRecordsSqlCommandText = "INSERT INTO TrackingRecords " +
                                                                       "(                       trenCode,                       trEmailID,                       trStatus,                       trDateStamp,                       trTimeStamp,                       trUserCode,                       trType,                       trDescription ) " +
                                                                       " VALUES " +
                                                                       "(                       @trenCode,                       @trEmailID,                       @trStatus,                       @trDateStamp,                       @trTimeStamp,                       @trUserCode,                       @trType,                       @trDescription )";

        /// <summary>
        /// Second shape, adding trNextActionDate and trNextActionTime. InsertTrackingRecords always
        /// writes it after the first one, for the follow-up action on the enquiry.
        /// </summary>
        private const string InsertIntoTrackingRecordsNextActionDateSqlCommandText = "INSERT INTO TrackingRecords " +
                                                                                   "(                       trenCode,                       trEmailID,                       trStatus,                       trDateStamp,                       trTimeStamp,                       trUserCode,                       trType,                       trDescription,                       trNextActionDate,                       trNextActionTime ) " +
                                                                                   " VALUES " +
                                                                                   "(                       @trenCode,                       @trEmailID,                       @trStatus,                       @trDateStamp,                       @trTimeStamp,                       @trUserCode,                       @trType,                       @trDescription,                       @trNextActionDate,                       @trNextActionTime )";

        /// <summary>
        /// Read once, when the type is first used. A missing "velbeVoSQLConn" entry shows up as a
        /// TypeInitializationException on first access, not as a null string.
        /// SendAcknowledgementMail reads the same entry again instead of using this field.
        /// </summary>
        private static readonly string VelbevoSqlConnectionString = ConfigurationManager.ConnectionStrings["velbeVoSQLConn"].ConnectionString;

        /// <summary>
        /// Parsed form values for the message being handled. Most Process* methods clear their own
        /// field before searching, so a missing key leaves an empty string instead of the previous
        /// message's text. _strWhiteLabelCode, _strLanguageId and _strLanguageCode are the
        /// exception: ProcessSource assigns them only inside its matched branches, so they can keep
        /// values from an earlier message.
        /// </summary>
        private string _strSource = string.Empty;
        private string _strWhiteLabelCode = string.Empty;
        private string _strLanguageId = string.Empty;
        private string _strLanguageCode = string.Empty;
        private string _strLeadPassengerName = string.Empty;
        private string _strTitle = string.Empty;
        private string _strFirstName = string.Empty;
        private string _strGroupName = String.Empty;
        private string _strLastName = string.Empty;
        private string _strCompanyName = string.Empty;
        private string _strArrivalDate = string.Empty;
        private string _strDepartureDate = string.Empty;
        private string _strNights = string.Empty;
        private string _strNumberOfAdults = string.Empty;
        private string _strNumberOfChildren = string.Empty;
        private string _strPax = string.Empty;
        private string _strReason = string.Empty;
        private string _strBudgetCode = string.Empty;
        private string _strCity = string.Empty;
        private string _strComments = String.Empty;
        private string _strPrivateNotes = String.Empty;
        private string _strEmailAddress = string.Empty;
        /// <summary>
        /// Today's date written in the source's culture. ProcessSource fills it, and
        /// ParseEmailString uses it for the ##TodayLong## and ##TodayShort## tokens.
        /// </summary>
        private string _strEtTodayLong = string.Empty;
        private string _strEtTodayShort = string.Empty;
        private string _strApartmentType = string.Empty;
        private string _strSpecificApartment = string.Empty;
        private string _strTelephone = string.Empty;
        private string _strPreferredMethodOfContact = string.Empty;
        /// <summary>
        /// Date format of the culture named by the source's language row. It is set only when a
        /// "source:" section was found.
        /// </summary>
        private DateTimeFormatInfo _etDtfi;
        /// <summary>
        /// Date stamp used for ##EnquiryAddedDate## and for trDateStamp in tracking records.
        /// ProcessDepartureDate sets it on the form path and GetEmails sets it on the reply path,
        /// and one of them must run before InsertTrackingRecords.
        /// </summary>
        private DateTime _datDateAdded;
        private class MailReplacements
        {
            public string ToReplace { get; set; }
            public string Path { get; set; }
        }
        /// <summary>
        /// Keys of the client and traveller rows, written by LoadClient and LoadTraveller and read
        /// by LoadEnquiryIntoVelbevo. A client code of 0 is stored as NULL in the enquiry; the
        /// traveller code is stored as it is.
        /// </summary>
        private int _strClientCode;
        private int _strTravellerCode;
        /// <summary>
        /// Static, so FetchFolderIdentifiersIfNotAlreadyExist searches the mailbox only while an id
        /// is still empty, and one successful lookup serves every instance for the life of the
        /// process.
        /// </summary>
        static string _processedFolderId = string.Empty;
        static string _spamFolderId = string.Empty;
        static string _duplicateFolderId = string.Empty;
        /// <summary>
        /// Assigned inside InitializeExchangeService as a side effect. GetEmails, ReadEmails,
        /// GetEmailMessage and the acknowledgement sender all use this field, not the service value
        /// returned by the retry.
        /// </summary>
        private ExchangeService _exchangeService;
        /// <summary>
        /// Mailbox root loaded by GetEmails. GetProcessedFolderId searches its child folders, so
        /// the root must be bound before any folder id is fetched.
        /// </summary>
        private Folder _rootfolder;
        private ISolrOperations<EnquirySolrEntity> _solr;

        /// <summary>
        /// Handles one polling pass. Each message runs in its own try block, and marking it read
        /// and moving it come last. A message that throws midway therefore stays unread in the
        /// Inbox and is listed again on the next pass, even though its Emails row may already be
        /// stored. A failure while binding the mailbox or listing items is logged and passed to
        /// EmailCommon.CreateMarkerFileOnError.
        /// </summary>
        public void GetEmails()
        {
            LoggingManager.Info("EmailsReceiver: ping at ..." + System.DateTime.Now.ToString("h:mm:ss tt"));

            // offset stays 0, so every pass starts from the newest unread message. intDuplicate
            // also stays 0 and reaches LoadEnquiryIntoVelbevo unchanged.
            var offset = 0;
            var intDuplicate = 0;

            try
            {
                // The inner Retry.Do builds a new ExchangeService and the outer one binds the
                // mailbox root with it. Both calls pass a 1 ms TimeSpan and a count of 50. The
                // inner call also sets _exchangeService, which the rest of the pass uses.
                _rootfolder = Retry.Do(() =>
                    {
                        var emailService = Retry.Do(InitializeExchangeService, TimeSpan.FromMilliseconds(1), 50);
                        return Folder.Bind(emailService, WellKnownFolderName.MsgFolderRoot);
                    },
                    TimeSpan.FromMilliseconds(1), 50);
                // Loads the root folder's properties before FindFolders is called on it during the
                // folder-id lookup.
                _rootfolder.Load();

                // Must follow the root bind, because every id is found by searching the children
                // of _rootfolder.
                FetchFolderIdentifiersIfNotAlreadyExist();

                // ReadEmails is passed a 10 s TimeSpan and a count of 20. Its result holds at most
                // ten unread Inbox items, newest first.
                var findResults = Retry.Do(() => ReadEmails(offset, _exchangeService), TimeSpan.FromSeconds(10),
                    20);
                LoggingManager.Info("Found " + findResults.Items.Count + " emails.");
                // Select is lazy, so each item is bound with its HTML body only when the loop
                // reaches it. A bind failure is raised by the foreach itself, outside the
                // per-message try block, and ends the whole pass in the outer catch.
                var emailMessages = findResults.Items.Select(item => GetEmailMessage(_exchangeService, item));
                
                foreach (var emailMessage in emailMessages)
                {
                   try
                   {
                    LoggingManager.Info("Reading email properties at " + DateTime.Now.ToString("h:mm:ss tt"));
                    // "SMTP:" is removed and text from the character before "<" onward is cut off,
                    // so a value such as "Name <address>" keeps only "Name". An empty sender
                    // becomes "none". The result is stored as both DisplayFrom and CameFrom and is
                    // passed to the duplicate check.
                    var fromAddress = GetTextBeforeLessThanSymbol(string.IsNullOrWhiteSpace(emailMessage.From?.Address) ? "none" : (emailMessage.From?.Address).Replace("SMTP:", ""));
                    emailMessage.ToRecipients?.ToString();
                    // The display list stands in for both SentTo and DisplayTo and feeds the
                    // duplicate check. An empty list becomes "none".
                    var toAddressesDisplay = string.IsNullOrWhiteSpace(emailMessage.DisplayTo) ? "none" : emailMessage.DisplayTo;
                    var emailMessageSubject = string.IsNullOrWhiteSpace(emailMessage.Subject) ? "" : emailMessage.Subject;
                    LoggingManager.Info("Subject in the emailReceiver is: "+emailMessageSubject);
                    // Takes the number between "#<" and ">#" in the subject. A missing or
                    // non-numeric reference gives 0, which becomes an empty string here, so later
                    // tests use IsNullOrWhiteSpace. For example, "Re: stay #<1234>#" gives
                    // enquiryRef 1234 and enquiryReference "1234".
                    var enquiryRef = PullEnquiryReferenceOutOfSubject(ref emailMessageSubject);
                    var enquiryReference = enquiryRef.ToString() == "0" ? string.Empty : enquiryRef.ToString();
                    // Combines reference, received time, display-to, subject, body and item id.
                    // The spam test below searches this combined text for "source:" and "#", so a
                    // '#' in the subject alone is enough to keep a message out of Spam.
                    var fullEmailContent = "Found :" + enquiryReference + ":" + emailMessage.DateTimeReceived + ":" + emailMessage.DisplayTo + ":" + emailMessage.Subject + ":" + (string)emailMessage.Body + Environment.NewLine + emailMessage.Id;
                    LoggingManager.Info("Full Email Content:"+ fullEmailContent);

                    // The spam and duplicate tests run before anything is stored. A message moved
                    // by either one is never inserted into Emails, gets no tracking record and
                    // skips the Processed move.
                    if (MoveEmailMessageToSpamAsApplicable(enquiryReference, fullEmailContent, emailMessage))
                    {
                        LoggingManager.Info("MoveEmailMessageToSpamAsApplicable");
                        continue;
                    }
                    if (MoveEmailMessageToDuplicateAsApplicable(fromAddress, toAddressesDisplay, emailMessageSubject, emailMessage))
                    {
                        LoggingManager.Info("MoveEmailMessageToDuplicateAsApplicable");
                        continue;
                    }
                    // The MD5 of the body becomes the EmailID. It later links the Emails row to a
                    // new enquiry in LoadEnquiryIntoVelbevo and identifies repeated bodies in
                    // MoveEmailMessageToDuplicateAsApplicable.
                    var emailHash = GetEmailHash(emailMessage);
                    LoggingManager.Info("emailHash: "+emailHash);
                    var emailId = emailHash;
                    // The async insert is waited on with GetAwaiter().GetResult(), so the Emails
                    // row and any attachment uploads are finished before parsing starts.
                    InsertEmailIntoVelbeVoDatabase(emailId,toAddressesDisplay, toAddressesDisplay, fromAddress, emailMessage, emailMessageSubject, enquiryReference).GetAwaiter().GetResult();
                    LoggingManager.Info("InsertEmailIntoVelbeVoDatabase completed.");

                    // The branch test below treats 0 as "no enquiry reference", which is what the
                    // empty string from the subject parse is expected to convert to.
                    var velbeVoEnquiryId = VelbeVoHelper.ConvertToInteger(enquiryReference);
                    LoggingManager.Info("velbeVoEnquiryId found to be :"+velbeVoEnquiryId);

                    var body = (emailMessage.Body).ToString();
                       
                    LoggingManager.Info("body found to be :"+body);
                    
                    // Web-form path: only a body with the "allapwiz" marker, in any case, and no
                    // enquiry reference is parsed as a new enquiry. The parsers expect keys in
                    // this order, each value ending where the next key starts: source, realname,
                    // titl, fname, lname, company, emad, tel1, town, country, arrd, depd, nights,
                    // adult, child, pax, apartment, budget, reason, comments, Preferred method of
                    // contact, then apdetail or propname.
                    if (body.IndexOf("allapwiz", StringComparison.CurrentCultureIgnoreCase) != -1 && velbeVoEnquiryId==0)
                       {
                           LoggingManager.Info("allapwiz body");

                           // Form bodies arrive as HTML. Flattening them puts Environment.NewLine
                           // (CR LF on Windows) between fields, and the fixed offsets in the
                           // Process* methods subtract exactly those two characters before each
                           // following key.
                           body = ConvertToPlainText(body);
                           // The en-US TextInfo is used only for title-casing. The en-GB date
                           // format makes arrival and departure read the day before the month, so
                           // "03/04" is the third day of the fourth month.
                           var myTextInfo = new CultureInfo("en-US", false).TextInfo;

                           var ukDtfi = new CultureInfo("en-GB", false).DateTimeFormat;

                           // Cleared here because ProcessSource assigns _strSource only when both
                           // "source:" and "realname:" are present; otherwise the previous
                           // message's source would remain.
                           _strSource = "";
                           // Call order matters. ProcessSource sets the language and today strings
                           // used by the acknowledgement. Country comes before city because the
                           // city lookup filters by country code. Arrival comes before departure
                           // because departure rewrites the arrival text. Adults come before pax
                           // because pax defaults to the adult count. Names, email, company and
                           // nights must all be set before IsValidDuplicateEmail, LoadClient and
                           // LoadTraveller read them.
                           int intSourceCode = ProcessSource(body);
                           ProcessTitle(body, myTextInfo);
                           ProcessFirstName(body, myTextInfo);
                           ProcessLastName(body, myTextInfo);

                           ProcessCompanyName(body, myTextInfo);
                           ProcessEmailAddress(body);
                           ProcessTelephone(body);
                           int intCountryCode, intTimeZone;
                           var country = ProcessCountryInformation(body, myTextInfo, out intCountryCode, out intTimeZone);
                           int intCityCode = ProcessCity(body, myTextInfo, intCountryCode);

                           var datArrivalDate = ProcessArrivalDate(body, ukDtfi);
                           DateTime datNextActionDate, datDepartureDate;
                           string strNextActionTime;
                           var strTimeAdded = ProcessDepartureDate(datArrivalDate, body, ukDtfi, out datNextActionDate,
                               out strNextActionTime, out datDepartureDate);
                           var intNights = ProcessNights(body);
                           // With no usable nights value, nights come from the date difference:
                           // arrival on the 10th and departure on the 14th of the same month give
                           // 4. _strNights is updated too, because the template and the duplicate
                           // query read the text form.
                           if (intNights == 0)
                           {
                               intNights = (datDepartureDate - datArrivalDate).Days;
                               _strNights = intNights.ToString();
                           }

                           var intAdults = ProcessAdults(body);
                           ProcessChildren(body);
                           var intPax = ProcessPax(body);
                           // Children are derived rather than read: pax 5 and adults 2 give 3,
                           // overwriting whatever ProcessChildren took from "child:". With no pax
                           // value, ProcessPax returns the adult count and children become 0.
                           var intChildren = intPax - intAdults;
                           _strNumberOfChildren = intChildren.ToString();
                           var intApartmentTypeCode = ProcessApartmentType(body);
                           var intBudgetCategoryCode = ProcessBudget(body);
                           ProcessComments(body);
                           ProcessReason(body);
                           ProcessPreferredMethodOfContact(body);

                           ProcessApartmentDetail(body);
                           // Looks for an earlier enquiry with the same email, company, first
                           // three letters of the last name and first five of the country, with
                           // arrival within seven days and nights within seven. It runs before the
                           // new client, traveller and enquiry rows are written.
                           var isValidDuplicate = IsValidDuplicateEmail(datArrivalDate, country);
                           LoadClient(intCountryCode, intTimeZone);
                           LoadTraveller(intCountryCode, intTimeZone);
                           // Returns the new enquiry code as text, or "99999999" when the inserted
                           // row cannot be read back. The acknowledgement and tracking records
                           // below are keyed on this value.
                           enquiryReference = LoadEnquiryIntoVelbevo(isValidDuplicate, intDuplicate, strTimeAdded, intCountryCode,
                               intTimeZone,
                               intSourceCode, intCityCode, datArrivalDate, datDepartureDate, intNights, intAdults, intPax,
                               intChildren, intApartmentTypeCode, intBudgetCategoryCode, emailHash);
                           // Returns the random EmailID of the stored acknowledgement, or an empty
                           // string if the mail step failed before that id was made. It becomes
                           // the email id of the first tracking record.
                           var emailSend = SendAcknowledgementMail(_exchangeService, enquiryReference, country,
                               intSourceCode);

                           InsertTrackingRecords(datNextActionDate, strNextActionTime, emailMessage, enquiryReference, emailSend, emailMessageSubject);
                    }
                       else
                       {
                           // Reply path. A non-empty subject containing '#' together with a parsed
                           // reference is treated as mail about an existing enquiry. Other
                           // non-empty subjects are passed on as unprocessed, and an empty subject
                           // sends the message to Spam.
                           var db = new velbeVoEntities();
                           LoggingManager.Info("not allapwiz body");
                           if (!string.IsNullOrWhiteSpace(emailMessageSubject))
                           {
                               LoggingManager.Info("subject not empty and is " + emailMessageSubject);
                               if (emailMessageSubject.Contains("#"))
                               {
                                   LoggingManager.Info("subject contains #");
                                   if (!string.IsNullOrWhiteSpace(enquiryReference))
                                   {
                                       LoggingManager.Info("enquiryReference is not null and is " + enquiryReference);

                                       // Next action is today with the current time. _datDateAdded
                                       // is set here because InsertTrackingRecords stamps its rows
                                       // with it, and its form-path setter, ProcessDepartureDate,
                                       // has not run for this message.
                                       var nextActionDate = DateTime.Today;
                                       var localtimenow = DateTime.Now;
                                       var strTime = localtimenow.ToString("h:mm tt");
                                       _datDateAdded = DateTime.Now.Date;
                                       // enquiryRef is the integer parsed from the subject, so it
                                       // can be compared with enCode directly.
                                       var enquiry= db.Enquiries.FirstOrDefault(x => x.enCode == enquiryRef);

                                       // Unknown reference: an EmailSend row addressed to the
                                       // configured unassigned mailbox explains the problem and
                                       // appends the original body. No tracking record is written,
                                       // and the message still goes to Processed.
                                       if (enquiry == null && emailMessageSubject.Contains("#"))
                                       {
                                           var email = new EmailSend()
                                           {
                                               seFrom = ConfigurationManager.AppSettings["FromAddressForAssigneeEmail"],
                                               seDisplayTo = ConfigurationManager.AppSettings["UnassignedEmail"],
                                               seTo = ConfigurationManager.AppSettings["UnassignedEmail"],
                                               seSubject = emailMessageSubject,
                                               seBody =
                                                   "Thank you for your email, however, our automated enquiry system cannot process you email due to one of the following problems: " +
                                                   "\n1. Enquiry number is not valid one" + "\n2. Enquiry contains special characters or single quotes in the names of city, country, apartment." +
                                                   "\n3. Enquiry number is not in correct format" + "\n" + body,
                                               seEnquiryRef = int.Parse(enquiryReference),
                                               seDateSent = DateTime.Now
                                           };
                                           db.EmailSends.Add(email);
                                           db.SaveChanges();
                                       } 
                                       //checking for status I of the assigned user
                                       if (enquiry !=null)
                                       {
                                           // If the user, the is the enquiry is assigned to is Inactive, then the enquiry needs to be moved to unassigned
                                           if (!string.IsNullOrWhiteSpace(enquiry.enEDUserAssigned))
                                           {
                                               // A missing user gives a null status, and the mail
                                               // is not forwarded. Only status "I" triggers the
                                               // forward. Tracking records are written in every
                                               // case once the enquiry exists.
                                               var status = db.Users.FirstOrDefault(x => x.usCode == enquiry.enEDUserAssigned)?.usStatus;
                                               LoggingManager.Info("status of assigned user is " + status);
                                               if (status == "I")
                                               {
                                                   SendMailForIStatusUser(emailMessageSubject,body,enquiry);
                                                   LoggingManager.Info("forwarding mail to unassigned");
                                               }
                                           }
                                           // The tracking rows here carry the body hash as their
                                           // email id. The form path passes the acknowledgement's
                                           // id instead.
                                           InsertTrackingRecords(nextActionDate, strTime , emailMessage, enquiryReference,
                        emailId, emailMessageSubject);
                                           LoggingManager.Info("Tracking record completed.");
                                       }

                                       
                                   }
                                   else
                                   {
                                       // Reached when the subject has a '#' but no parsable
                                       // "#<n>#" reference. The else below covers subjects with no
                                       // '#' at all.
                                       SendUnprocessedEmails(emailMessageSubject, body, fromAddress, toAddressesDisplay);
                                   }
                               }
                               else
                               {
                                   SendUnprocessedEmails(emailMessageSubject,body,fromAddress,toAddressesDisplay);
                               }
                           }
                           else
                           {
                               LoggingManager.Info("Email doesn't contains any text in subject field");
                               // Empty-subject messages are marked read and moved to Spam.
                               // continue skips the Processed move below, which would otherwise
                               // try to move the message a second time.
                               emailMessage.IsRead = true;
                               emailMessage.Update(ConflictResolutionMode.AutoResolve);
                               emailMessage.Move(_spamFolderId);
                               continue;
                           }
                       }

                        LoggingManager.Info("processing completed.");
                        // Shared end of both paths. The read flag is saved before the move, so a
                        // message whose move throws is already read and is not listed again by
                        // ReadEmails, which asks only for unread items.
                        emailMessage.IsRead = true;
                        emailMessage.Update(ConflictResolutionMode.AutoResolve);
                        emailMessage.Move(_processedFolderId);
                        LoggingManager.Info("email message moved to the respective folder: "+_processedFolderId);
                   }
                   catch (Exception ex)
                   {
                       // Per-message errors are only logged. The loop goes on with the next
                       // message, and the failed one stays in the Inbox.
                       LoggingManager.Error("Error occurred while processing mail with exception: "+ex);
                   }
                } // end foreach


                LoggingManager.Debug(" Finished email grab " + DateTime.Now.ToString("h:mm:ss tt"));
            }
            catch (Exception err)
            {
                // Reached for failures outside the per-message block: binding the root, looking up
                // folders, listing items, or binding an item while the foreach advances.
                EmailCommon.CreateMarkerFileOnError(err);
                LoggingManager.Error(err);
            }
        }
        /// <summary>
        /// Adds an EmailSend row for the configured unassigned address, describing a message the
        /// system could not match. From, To and Subject are HTML-encoded because they go inside an
        /// HTML body; the original body is appended unchanged because it was bound as HTML.
        /// </summary>
        public void SendUnprocessedEmails(string subject, string body, string fromAddress, string toAddresses)
        {
            var db = new velbeVoEntities();

            var email = new EmailSend()
            {
                seFrom = ConfigurationManager.AppSettings["FromAddressForAssigneeEmail"],
                seDisplayTo = ConfigurationManager.AppSettings["UnassignedEmail"],
                seTo = ConfigurationManager.AppSettings["UnassignedEmail"],
                seSubject = subject,
                seBody = "This message was sent to velbeVo but the system does not recognise it. Please process manually <br/> <br/> <b> Details of the email are as follows... </b> <br/> From: "
                          + WebUtility.HtmlEncode(fromAddress) + "<br/>  To: " + WebUtility.HtmlEncode(toAddresses) + "<br/>  Subject: "
                          + WebUtility.HtmlEncode(subject) + "<br/> <br/> Email Body: <br/> <br/>  " + body,
                seDateSent = DateTime.Now
            };
            db.EmailSends.Add(email);
            db.SaveChanges();
        }

        /// <summary>
        /// Adds an EmailSend row for IStatusAssigneeMail. Its body is IStatusAssigneeMessage1, the
        /// enquiry code, IStatusAssigneeMessage2, a newline and the original body. Errors are
        /// logged and not rethrown, so the caller still writes its tracking records.
        /// </summary>
        public void SendMailForIStatusUser(string subject, string body, Enquiry enquiry)
        {
            try
            {
                LoggingManager.Info("forwarding mail to unassigned as the assigned user status is I");
                var db = new velbeVoEntities();

                var email = new EmailSend()
                {
                    seFrom = ConfigurationManager.AppSettings["FromAddressForAssigneeEmail"],
                    seDisplayTo = ConfigurationManager.AppSettings["IStatusAssigneeMail"],
                    seTo = ConfigurationManager.AppSettings["IStatusAssigneeMail"],
                    seSubject = subject,
                    seBody = ConfigurationManager.AppSettings["IStatusAssigneeMessage1"] 
                             + enquiry.enCode+ ConfigurationManager.AppSettings["IStatusAssigneeMessage2"] + "\n" + body,
                    seEnquiryRef = enquiry.enCode,
                    seDateSent = DateTime.Now
                };
                db.EmailSends.Add(email);
                db.SaveChanges();
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred in SendMailForIStatusUser with exception: "+ex);
            }
        }
        /// <summary>
        /// Entities are decoded first. Runs of non-word characters between a tag end and the next
        /// tag are then collapsed, so layout whitespace between elements disappears. Each br tag
        /// becomes a line break, and every remaining tag is removed. For example, "titl:
        /// mr&lt;br/&gt;fname: alex" becomes "titl: mr" CR LF "fname: alex". Because decoding comes
        /// first, text written as &amp;lt;b&amp;gt; becomes a tag and is removed too.
        /// </summary>
        private string ConvertToPlainText(string body)
        {
            // Matches <br>, <BR>, <br/> and <br /> in those two exact cases; other casings are
            // left for htmlTag, which removes them without adding a line break.
            var lineBreak = new Regex("<(br|BR)\\s{0,1}\\/{0,1}>", RegexOptions.Multiline);
            // With Multiline, "$" lets an unclosed "<" be removed up to the end of its line.
            var htmlTag = new Regex("<[^>]*(>|$)", RegexOptions.Multiline);
            var emptyGapBetweenHtmlTags = new Regex("(>|$)(\\W|\\n|\\r)+<", RegexOptions.Multiline);

            var s = body;
            s = WebUtility.HtmlDecode(s);
            s = emptyGapBetweenHtmlTags.Replace(s, @"><");
            s = lineBreak.Replace(s, Environment.NewLine);
            s = htmlTag.Replace(s, string.Empty);
            return s;
        }

        /// <summary>
        /// Reads the text between "town:" and "country:", title-cases it, and looks up a live city
        /// of that name within the given country. When none is found, a row is inserted and read
        /// back for its code. Returns 0 when either key is missing, and the enquiry then stores
        /// NULL for the city.
        /// </summary>
        private int ProcessCity(string body, TextInfo myTextInfo, int countryCode)
        {
            using (SqlConnection sqlConnection = new SqlConnection(VelbevoSqlConnectionString))
            {
                sqlConnection.Open();

                _strCity = "";
                var intCityCode = 0;
                var intCity = body.IndexOf("town:", StringComparison.CurrentCultureIgnoreCase);
                if (intCity != -1)
                {
                    var intCountry = body.IndexOf("country:", StringComparison.CurrentCultureIgnoreCase);
                    if (intCountry != -1)
                    {
                        // +5 skips "town:", and the length stops two characters before "country:".
                        // For "town: london" followed by CR LF and "country:" at index 14, the
                        // length is 14 - 0 - 7 = 7, giving " london" and then "London".
                        _strCity = myTextInfo.ToTitleCase(GetSubString(body, intCity + 5, intCountry - intCity - 7).Trim().ToLower());

                        var sqlCommand = new System.Data.SqlClient.SqlCommand(
                            "SELECT ciCode,ciDescription FROM Cities WITH(NOLOCK) WHERE ciStatus = 'L' AND UPPER(ciDescription) = @cityName AND ciCountryCode = " + countryCode + " ", sqlConnection);
                        // Apostrophes become spaces only in the lookup parameter. UPPER on the
                        // column makes the comparison case-insensitive.
                        sqlCommand.Parameters.AddWithValue("@cityName", _strCity.ToUpper().Trim().Replace("'", " "));
                        using (var sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            if (sqlDataReader.HasRows)
                            {
                                sqlDataReader.Read();
                                // The stored spelling replaces the parsed one, so the enquiry and
                                // the acknowledgement show the database form.
                                intCityCode = (int)sqlDataReader[0];
                                _strCity = sqlDataReader[1].ToString();
                            }
                            else
                            {
                                intCityCode = 0;
                            }
                        }

                        // Insert and read back on the same connection. The second select repeats
                        // the first, so the new row is found only if its stored description
                        // matches the same normalised parameter.
                        if (intCityCode == 0 && _strCity != "")
                        {
                            using (SqlCommand command = new SqlCommand())
                            {
                                command.Connection = sqlConnection;
                                command.CommandText = InsertIntoCitiesSqlCommand;
                                command.Parameters.AddWithValue("@ciDescription", _strCity);
                                command.Parameters.AddWithValue("@ciStatus", 'L');
                                command.Parameters.AddWithValue("@ciCountryCode", countryCode);
                                command.ExecuteNonQuery();

                            var sqlCommand1 = new System.Data.SqlClient.SqlCommand(
                                "SELECT ciCode,ciDescription FROM Cities WITH(NOLOCK) WHERE ciStatus = 'L' AND UPPER(ciDescription) = @cityName AND ciCountryCode = " + countryCode + " ", sqlConnection);
                                sqlCommand1.Parameters.AddWithValue("@cityName", _strCity.ToUpper().Trim().Replace("'", " "));
                                using (var sqlDataReader = sqlCommand1.ExecuteReader())
                                {
                                    if (sqlDataReader.HasRows)
                                    {
                                        sqlDataReader.Read();
                                        intCityCode = (int)sqlDataReader[0];
                                        _strCity = sqlDataReader[1].ToString();
                                    }
                                }
                            }

                        }
                    }
                }
                return intCityCode;
            }
        }

        /// <summary>
        /// "tel1:" to "town:", using the same +5 / -7 arithmetic as the title. A gap that is not
        /// positive, such as "town:" appearing before "tel1:", leaves the telephone empty rather
        /// than passing a negative length.
        /// </summary>
        private void ProcessTelephone(string body)
        {
            _strTelephone = "";
            var intTel1 = body.IndexOf("tel1:", StringComparison.CurrentCultureIgnoreCase);
            if (intTel1 != -1)
            {
                var intTown = body.IndexOf("town:", StringComparison.CurrentCultureIgnoreCase);
                if (intTown != -1)
                {
                    if (intTown - intTel1 - 7 > 0)
                    {
                        _strTelephone = GetSubString(body, intTel1 + 5, intTown - intTel1 - 7).Trim();
                    }
                }
            }
        }

        /// <summary>
        /// "emad:" to "tel1:", +5 / -7, with a positive-length guard. The address is only trimmed,
        /// not title-cased, so its case is kept as typed.
        /// </summary>
        private void ProcessEmailAddress(string body)
        {
            _strEmailAddress = "";
            var intEmail = body.IndexOf("emad:", StringComparison.CurrentCultureIgnoreCase);
            if (intEmail != -1)
            {
                var intTel1 = body.IndexOf("tel1:", StringComparison.CurrentCultureIgnoreCase);
                if (intTel1 != -1)
                {
                    if (intTel1 - intEmail - 7 > 0)
                    {
                        _strEmailAddress = GetSubString(body, intEmail + 5, intTel1 - intEmail - 7).Trim();
                    }
                }
            }
        }


        /// <summary>
        /// The key is searched with a leading "\n", so "company:" counts only at a line start. +9
        /// skips the nine characters of "\ncompany:", and -10 also drops the CR before "emad:".
        /// </summary>
        private void ProcessCompanyName(string body, TextInfo myTextInfo)
        {
            _strCompanyName = "";
            var intComp = body.IndexOf("\ncompany:", StringComparison.CurrentCultureIgnoreCase);
            if (intComp != -1)
            {
                var intEmail = body.IndexOf("emad:", StringComparison.CurrentCultureIgnoreCase);
                if (intEmail != -1)
                {
                    _strCompanyName = myTextInfo.ToTitleCase(GetSubString(body, intComp + 9, intEmail - intComp - 10).Trim().ToLower());
                }
            }
        }


        /// <summary>
        /// "\nlname:" is seven characters. The end is "company:", or "emad:" when the form has no
        /// company line. For "\nlname: smith" CR LF "company:", the "\n" is at 0 and "company:" at
        /// 15, so the length is 15 - 0 - 8 = 7, giving " smith" plus a CR that Trim removes, then
        /// "Smith".
        /// </summary>
        private void ProcessLastName(string body, TextInfo myTextInfo)
        {

            _strLastName = "";
            var intLast = body.IndexOf("\nlname:", StringComparison.CurrentCultureIgnoreCase);
            if (intLast != -1)
            {
                var intComp = body.IndexOf("company:", StringComparison.CurrentCultureIgnoreCase);
                if (intComp == -1)
                {
                    intComp = body.IndexOf("emad:", StringComparison.CurrentCultureIgnoreCase);
                }
                if (intComp != -1)
                {
                    _strLastName = myTextInfo.ToTitleCase(GetSubString(body, intLast + 7, intComp - intLast - 8).Trim().ToLower());
                }
            }
        }

        /// <summary>
        /// Also clears _strGroupName. "fname:" is six characters, and the end is the "\n" of the
        /// next line, so -7 also drops the CR. For "fname: alex" CR LF "lname:", the "\n" is at 12
        /// and the length is 5, giving " alex" and then "Alex".
        /// </summary>
        private void ProcessFirstName(string body, TextInfo myTextInfo)
        {
            _strFirstName = "";
            _strGroupName = "";
            var intFirst = body.IndexOf("fname:", StringComparison.CurrentCultureIgnoreCase);
            if (intFirst != -1)
            {
                var intLast = body.IndexOf("\nlname:", StringComparison.CurrentCultureIgnoreCase);
                if (intLast != -1)
                {
                    _strFirstName = myTextInfo.ToTitleCase(GetSubString(body, intFirst + 6, intLast - intFirst - 7).Trim().ToLower());
                }
            }

            // The group check compares upper case, so "[group " typed in any case is caught. The
            // text after the first "]" becomes the first name.
            if (_strFirstName.ToUpper().Contains("[GROUP "))
            {
                string[] group = _strFirstName.Split(']');
                int startpos = _strFirstName.IndexOf("[GROUP ", StringComparison.Ordinal) + "[GROUP ".Length;
                int endpos = _strFirstName.IndexOf("]", StringComparison.Ordinal);
                _strGroupName = _strFirstName.Substring(startpos, endpos - startpos).Trim();
                _strFirstName = group[1].Trim();
            }
        }


        /// <summary>
        /// "titl:" to "fname:". +5 skips the key, and -7 removes the key length plus the CR LF
        /// before "fname:". For "titl: mr" CR LF "fname:", "fname:" is at 10, the length is 3, and
        /// the result is " mr", then "Mr".
        /// </summary>
        private void ProcessTitle(string body, TextInfo myTextInfo)
        {
            _strTitle = "";
            var intTitle = body.IndexOf("titl:", StringComparison.CurrentCultureIgnoreCase);
            if (intTitle != -1)
            {
                var intFirst = body.IndexOf("fname:", StringComparison.CurrentCultureIgnoreCase);
                if (intFirst != -1)
                {
                    if (intFirst - intTitle - 7 > 0)
                    {
                        _strTitle =
                            myTextInfo.ToTitleCase(
                                GetSubString(body, intTitle + 5, intFirst - intTitle - 7).Trim().ToLower());
                    }
                }
            }
        }

        /// <summary>
        /// Reads the text between "source:" and "realname:" (+7, -9) and looks up a live source by
        /// case-insensitive description, taking its white-label code and language id. An unknown
        /// source is inserted, and the white label and language id become "1" and "49". The
        /// language id then selects a culture name that sets _etDtfi and the two today strings. If
        /// either key is missing, nothing is set and 0 is returned.
        /// </summary>
        private int ProcessSource(string body)
        {
            using (SqlConnection sqlConnection = new SqlConnection(VelbevoSqlConnectionString))
            {
                sqlConnection.Open();
                var intSourceCode = 0;
                var intSource = body.IndexOf("source:", StringComparison.CurrentCultureIgnoreCase);
                if (intSource != -1)
                {
                    var intName = body.IndexOf("realname:", StringComparison.CurrentCultureIgnoreCase);
                    if (intName != -1)
                    {
                        // Stored untrimmed; only the lookup parameter is trimmed. A matched or
                        // newly inserted row then replaces it with the database spelling.
                        _strSource = GetSubString(body, intSource + 7, intName - intSource - 9);
                        var sqlCommand = new System.Data.SqlClient.SqlCommand("SELECT soCode,soDescription,soWhiteLabelCode,soLanguageCode FROM Sources  WITH(NOLOCK) WHERE soStatus = 'L' AND UPPER(soDescription) = @sourceName", sqlConnection);
                        sqlCommand.Parameters.AddWithValue("@sourceName", _strSource.ToUpper().Trim());
                        LoggingManager.Info(sqlCommand.CommandText);
                        using (var sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            if (sqlDataReader.HasRows)
                            {
                                sqlDataReader.Read();
                                intSourceCode = (int)sqlDataReader[0];
                                _strSource = sqlDataReader[1].ToString();
                                _strWhiteLabelCode = sqlDataReader[2].ToString();
                                _strLanguageId = sqlDataReader[3].ToString();
                                // Blank or non-integer values from the source row are replaced
                                // with "1" and "49", so the language query below and the
                                // default-template query in SendAcknowledgementMail receive
                                // integer text.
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
                        }

                        // Runs only for a non-empty description with no live row. The read-back
                        // select returns the new code, while the white label and language id keep
                        // the "1" and "49" from the else branch above.
                        if (intSourceCode == 0 && _strSource != "")
                        {
                            using (SqlCommand command = new SqlCommand())
                            {
                                command.Connection = sqlConnection;
                                command.CommandText = InsertIntoSourcesSqlCommand;
                                command.Parameters.AddWithValue("@soDescription", _strSource);
                                command.Parameters.AddWithValue("@soLanguageCode", 1);
                                command.Parameters.AddWithValue("@soWhiteLabelCode", 1);
                                command.Parameters.AddWithValue("@soStatus", 'L');
                                command.Parameters.AddWithValue("@soAffiliate", "N");
                                command.ExecuteNonQuery();

                                var sqlCommand1 = new System.Data.SqlClient.SqlCommand("SELECT soCode,soDescription FROM Sources  WITH(NOLOCK) WHERE soStatus = 'L' AND UPPER(soDescription) = @sourceName", sqlConnection);
                                sqlCommand1.Parameters.AddWithValue("@sourceName", _strSource.ToUpper().Trim());
                                using (var sqlDataReader = sqlCommand1.ExecuteReader())
                                {
                                    if (sqlDataReader.HasRows)
                                    {
                                        sqlDataReader.Read();
                                        intSourceCode = (int)sqlDataReader[0];
                                        _strSource = sqlDataReader[1].ToString();
                                    }
                                }
                            }
                        }

                        // The language row whose lcID equals the language id gives lcCode, which
                        // is used below as a CultureInfo name. It must therefore be a culture
                        // name, and "en-GB" with id "49" is used when there is no row.
                        var sqlCommand2 = new System.Data.SqlClient.SqlCommand("SELECT lcCode,lcCultureCode FROM [dbo].[LanguageCodes]  WITH(NOLOCK) WHERE lcID  = '" + _strLanguageId + "'", sqlConnection);
                        using (var sqlDataReader = sqlCommand2.ExecuteReader())
                        {
                            if (sqlDataReader.HasRows)
                            {
                                sqlDataReader.Read();
                                if (sqlDataReader.FieldCount > 0)
                                {
                                    _strLanguageCode = sqlDataReader[0]?.ToString();
                                }
                                else
                                {
                                    _strLanguageCode = "en-GB";
                                    _strLanguageId = "49";
                                }
                            }
                            else
                            {
                                _strLanguageCode = "en-GB";
                                _strLanguageId = "49";
                            }
                        }
                        // "dddd, dd MMMM yyyy" gives the day name, a two-digit day, the month name
                        // and the year in that culture; "d" gives the culture's short date
                        // pattern.
                        _etDtfi = new CultureInfo(_strLanguageCode ?? "en-GB", false).DateTimeFormat;
                        _strEtTodayLong = DateTime.Now.ToString("dddd, dd MMMM yyyy", _etDtfi);
                        _strEtTodayShort = DateTime.Now.ToString("d", _etDtfi);
                    }
                }
                return intSourceCode;
            }
        }

        /// <summary>
        /// Writes one Emails row for the received message, keyed by the body hash in emailHash. It
        /// then uploads file attachments through BlobService and records each returned path in
        /// EmailAttachments against the new row's identity value. Attachment errors are logged
        /// here; only the Emails insert and its connection errors reach the caller.
        /// </summary>
        private async Task<string> InsertEmailIntoVelbeVoDatabase(string emailHash, string toAddresses, string toAddressesDisplay, string fromAddress, EmailMessage emailMessage, string subject, string enquiryReference)
        {
            using (var connection = new SqlConnection(VelbevoSqlConnectionString))
            {
                using (var sqlCommand = new SqlCommand())
                {
                    sqlCommand.Connection = connection;
                    sqlCommand.CommandText = InsertIntoEmailsSqlCommand;
                    sqlCommand.Parameters.AddWithValue("@EmailID", emailHash);
                    sqlCommand.Parameters.AddWithValue("@Action", "Received");
                    sqlCommand.Parameters.AddWithValue("@SentTo", toAddressesDisplay.Trim());
                    sqlCommand.Parameters.AddWithValue("@DisplayTo", toAddressesDisplay.Trim());
                    sqlCommand.Parameters.AddWithValue("@DisplayFrom", fromAddress.Trim());
                    sqlCommand.Parameters.AddWithValue("@CameFrom", fromAddress);
                    // An empty CC list is stored as a single space. Otherwise the addresses are
                    // joined with ';', so two CC recipients give "a;b". BCC is always a single
                    // space.
                    if (emailMessage.CcRecipients.Count == 0)
                    {
                        sqlCommand.Parameters.AddWithValue("@CC", " ");
                    }
                    else
                    {
                        var strCc = "";
                        foreach (var recepient in emailMessage.CcRecipients)
                        {
                            if (strCc.Length > 0)
                            {
                                strCc += ";";
                            }
                            strCc += recepient.Address;
                        }
                        sqlCommand.Parameters.AddWithValue("@CC", strCc);
                    }
                    sqlCommand.Parameters.AddWithValue("@BCC", " ");
                    sqlCommand.Parameters.AddWithValue("@Subject", subject);
                    sqlCommand.Parameters.AddWithValue("@DateTimeReceived", emailMessage.DateTimeReceived);
                    // "dddd" uses the current culture, so these tests match only when it gives
                    // English day names. Mail from Friday 19:00 through Monday 09:59 is flagged as
                    // not auto-responded: Friday 18:30 gives true, Friday 19:00 false, Monday
                    // 09:45 false and Monday 10:00 true.
                    var strWeekDayReceived = emailMessage.DateTimeReceived.ToString("dddd");
                    var strHourReceived = int.Parse(emailMessage.DateTimeReceived.ToString("%H"));

                    if ((strWeekDayReceived == "Friday" && strHourReceived >= 19) || (strWeekDayReceived == "Saturday") || (strWeekDayReceived == "Sunday") || (strWeekDayReceived == "Monday" && strHourReceived <= 9))
                    {
                        sqlCommand.Parameters.AddWithValue("@IsAutoResponded", false);
                    }
                    else
                    {
                        sqlCommand.Parameters.AddWithValue("@IsAutoResponded", true);
                    }
                    var strbd = "";
                    // For replies, Body.Text is split at the first "From:", and a bold "Original
                    // Email" label is inserted before the quoted part. "Thanks" followed by "From:
                    // x" becomes "Thanks", then the label, then "From: x". A second fixed marker
                    // is tried when there is no "From:". A null Body.Text stores an empty string.
                    if (subject.Contains("#"))
                    {
                        if (emailMessage.Body.Text != null)
                        {
                            if (emailMessage.Body.Text.Contains("From:"))
                            {
                                var delimiter = new[] { "From:" };
                                var bd = emailMessage.Body.Text.Split(delimiter, 2, StringSplitOptions.None);
                                var strbody2 = bd[1].Insert(0, "<b> Original Email: </b> <br/> From:");
                                strbd = bd[0] + strbody2;
                            }
                            else if (emailMessage.Body.Text.Contains("[Contoso Residences]"))
                            {
                                var delimiter1 = new[] { "[Contoso Residences]" };
                                var bd1 = emailMessage.Body.Text.Split(delimiter1, 2, StringSplitOptions.None);
                                var strbody21 = bd1[1].Insert(0, "<b> Original Email: </b> <br/> [Contoso Residences]");
                                strbd = bd1[0] + strbody21;
                            }

                            else
                            { strbd = emailMessage.Body.Text; }
                        }
                        sqlCommand.Parameters.AddWithValue("@Body", strbd);
                    }
                    else
                    {
                        // Messages without '#' in the subject store the whole body unchanged.
                        sqlCommand.Parameters.AddWithValue("@Body", (emailMessage.Body).ToString());
                    }
                    sqlCommand.Parameters.AddWithValue("@Attachments", "");
                    sqlCommand.Parameters.AddWithValue("@velbeVoEnquiryID", enquiryReference);
                    // @@IDENTITY is read on the same open connection right after the insert, so it
                    // gives the identity value just created. The attachment rows are linked to
                    // that id.
                    var sqlCommand2 = "Select @@Identity";
                    connection.Open();
                    sqlCommand.ExecuteNonQuery();
                    try
                    {
                        sqlCommand.CommandText = sqlCommand2;
                        var emailId = Convert.ToInt32(sqlCommand.ExecuteScalar());
                        var velbeVoEntity = new velbeVoEntities();
                        // Only FileAttachment items are collected; other attachment kinds are
                        // skipped. Load fetches each file's content before it is copied into a
                        // MemoryStream.
                        if (emailMessage.Attachments.Count() > 0)
                        {
                            var attachementUploadModels = new List<AttachementUploadModel>();
                            foreach (var attachment in emailMessage.Attachments)
                            {
                                if (attachment is FileAttachment)
                                {
                                    LoggingManager.Info("File attachment loading started");
                                    var fileAttachment = attachment as FileAttachment;
                                    fileAttachment.Load();
                                    var fileAttachmentName = fileAttachment.Name;
                                    // Decoded in this order, with '#' and ',' then turned into
                                    // spaces. "a%2523b" becomes "a%23b", then "a#b", then "a b".
                                    // Decoding %25 before %23 means double-encoded hashes also end
                                    // up as spaces.
                                    fileAttachmentName = fileAttachmentName.Replace("%20", " ");
                                    fileAttachmentName = fileAttachmentName.Replace("%25", "%");
                                    fileAttachmentName = fileAttachmentName.Replace("%23", "#");
                                    fileAttachmentName = fileAttachmentName.Replace("%5E", "^");
                                    fileAttachmentName = fileAttachmentName.Replace("%7B", "{");
                                    fileAttachmentName = fileAttachmentName.Replace("%7D", "}");
                                    fileAttachmentName = fileAttachmentName.Replace("%5B", "[");
                                    fileAttachmentName = fileAttachmentName.Replace("%5D", "]");
                                    fileAttachmentName = fileAttachmentName.Replace("#", " ");
                                    fileAttachmentName = fileAttachmentName.Replace(",", " ");
                                    LoggingManager.Info("File attachment loading completed" + fileAttachment.Name);
                                    var attachementUploadModel = new AttachementUploadModel()
                                    {
                                        ContentId = fileAttachment.ContentId,
                                        FileName = fileAttachmentName,
                                        MemoryBytes = new MemoryStream(fileAttachment.Content)
                                    };
                                    attachementUploadModels.Add(attachementUploadModel);
                                }
                            }

                            // Saving Blobs Here in Array of string
                            var blobService = new BlobService();
                            // Returns the stored blob paths. This await is where the caller's
                            // GetResult waits.
                            var blobPaths = await blobService.UploadReceivedAttachmentFromEmail(attachementUploadModels, emailId);
                            if (blobPaths != null && blobPaths.Length > 0)
                            {
                                // now check blobpaths count and attachment count are same
                                if (blobPaths.Length < attachementUploadModels.Count())
                                {
                                    var unsavedfiles ="";

                                    for (var i1 = 0; i1 < blobPaths.Length; i1++)
                                    {
                                        attachementUploadModels.ForEach(x =>
                                        {
                                            if (!x.FileName.Contains(blobPaths[i1]))
                                            {
                                                unsavedfiles =
                                                    unsavedfiles + (unsavedfiles != "" ? "," : "") + x.FileName;
                                            }
                                        });
                                    }
                                    LoggingManager.Debug("Unsave files:- " + unsavedfiles);
                                }
                                else
                                {
                                    LoggingManager.Debug("Saved all files:- " + blobPaths +" attachments count " +attachementUploadModels.Count() + " save count " +blobPaths.Length);
                                }
                                
                                // Each path fills both the full-path and file-name columns. All
                                // attachment rows are saved together by one SaveChanges.
                                foreach (var blobPath in blobPaths)
                                {
                                    var atatchmentModel = new EmailAttachment()
                                    {
                                        emailID = emailId,
                                        AttachmentsFullPath = blobPath,
                                        AttachmentsFileName = blobPath
                                    };
                                    velbeVoEntity.EmailAttachments.Add(atatchmentModel);
                                }
                                LoggingManager.Info("Completed saving blob paths "+blobPaths);
                                velbeVoEntity.SaveChanges();
                                LoggingManager.Info("Completed saving blob paths into database");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingManager.Error("Email Exception:"+ex);
                        LoggingManager.Error(ex);
                    }
                    using(var viewInboxIdSqlCommand = new SqlCommand(string.Format(GetIdByEmailIdWithHashComparision, emailHash), connection))
                    {
                        using(var sqlReader = viewInboxIdSqlCommand.ExecuteReader())
                        {
                            if (sqlReader.HasRows)
                            {
                                sqlReader.Read();
                            }
                            return null;
                        }
                    }
                }   
            }
        }
        /// <summary>
        /// MD5 of the body's string form, as 32 lowercase hex characters. Identical bodies give
        /// identical ids whatever the sender or subject, and the duplicate check depends on that.
        /// </summary>
        private static string GetEmailHash(EmailMessage emailMessage)
        {
            using (var md5Hash = MD5.Create())
            {
                var hash = GetMd5Hash(md5Hash, emailMessage.Body.ToString());
                return hash;
            }
        }

        /// <summary>
        /// Processing hte date of the arrival from email
        /// </summary>
        private DateTime ProcessArrivalDate(string body, DateTimeFormatInfo ukDtfi)
        {
            // Reads "arrd:" to "depd:" with +5 / -7. A missing key or empty value leaves today's
            // date. Text that en-GB cannot parse throws a FormatException, which the per-message
            // handler in GetEmails catches.
            _strArrivalDate = "";
            var datArrivalDate = DateTime.Now.Date;
            var intArrival = body.IndexOf("arrd:", StringComparison.CurrentCultureIgnoreCase);
            if (intArrival != -1)
            {
                var intDeparture = body.IndexOf("depd:", StringComparison.CurrentCultureIgnoreCase);
                if (intDeparture != -1)
                {
                    if (intDeparture - intArrival - 7 > 0)
                    {
                        _strArrivalDate = GetSubString(body, intArrival + 5, intDeparture - intArrival - 7).Trim();
                        datArrivalDate = Convert.ToDateTime(_strArrivalDate, ukDtfi);
                    }
                }
            }
            return datArrivalDate;
        }

        /// <summary>
        /// Returns the added time as "h:mm tt". It sets _datDateAdded and the next-action date to
        /// today, and the next-action time to two hours from now. The departure date defaults to
        /// today when it cannot be read.
        /// </summary>
        private string ProcessDepartureDate(DateTime datArrivalDate, string body, DateTimeFormatInfo ukDtfi, out DateTime datNextActionDate, out string strNextActionTime, out DateTime datDepartureDate)
        {
            _datDateAdded = DateTime.Now.Date;
            var strTimeAdded = DateTime.Now.ToString("h:mm tt");
            datNextActionDate = DateTime.Now.Date;
            strNextActionTime = DateTime.Now.AddHours(2).ToString("h:mm tt");
            // Rewrites _strArrivalDate as a long date in the current culture. ParseEmailString
            // parses it back with DateTime.Parse, so both steps rely on the same culture.
            _strArrivalDate = datArrivalDate.ToLongDateString();
            _strDepartureDate = "";
            datDepartureDate = DateTime.Now.Date;
            var intDeparture = body.IndexOf("depd:", StringComparison.CurrentCultureIgnoreCase);
            if (intDeparture != -1)
            {
                var intNights = body.IndexOf("nights:", StringComparison.CurrentCultureIgnoreCase);
                // The departure value ends at "nights:" (-7, the key length plus CR LF). Without a
                // usable nights key it ends at "adult:" (-6). Either way the result is stored back
                // as a long date string.
                if (intNights != -1 && intNights - intDeparture - 7 > 0)
                {
                    _strDepartureDate = GetSubString(body, intDeparture + 5, intNights - intDeparture - 7).Trim();
                    datDepartureDate = Convert.ToDateTime(_strDepartureDate, ukDtfi);
                    _strDepartureDate = datDepartureDate.ToLongDateString();
                }
                else
                {
                    var intAdults = body.IndexOf("adult:", StringComparison.CurrentCultureIgnoreCase);
                    if (intAdults != -1)
                    {
                        if (intAdults - intDeparture - 6 > 0)
                        {
                            _strDepartureDate = GetSubString(body, intDeparture + 5, intAdults - intDeparture - 6).Trim();
                            datDepartureDate = Convert.ToDateTime(_strDepartureDate, ukDtfi);
                            _strDepartureDate = datDepartureDate.ToLongDateString();
                        }
                    }
                }
            }
            return strTimeAdded;
        }

        /// <summary>
        /// "nights:" to "adult:", +7 / -9. For "nights: 4" CR LF "adult:", "adult:" is at 11, the
        /// length is 2, and " 4" gives 4. A non-numeric value throws and ends this message's
        /// processing.
        /// </summary>
        private int ProcessNights(string body)
        {
            _strNights = "";
            var intNights = 0;
            var intNightsStart = body.IndexOf("nights:", StringComparison.CurrentCultureIgnoreCase);
            if (intNightsStart != -1)
            {
                var intDepartureEnd = body.IndexOf("adult:", StringComparison.CurrentCultureIgnoreCase);
                if (intDepartureEnd != -1)
                {
                    if (intDepartureEnd - intNightsStart - 9 > 0)
                    {
                        _strNights = GetSubString(body, intNightsStart + 7, intDepartureEnd - intNightsStart - 9).Trim();
                        intNights = Convert.ToInt32(_strNights);
                    }
                }
            }
            return intNights;
        }

        /// <summary>
        /// "adult:" to "child:", or to "pax:" when there is no child line, +6 / -8. For "adult: 2"
        /// CR LF "child:", the length is 10 - 0 - 8 = 2, giving 2.
        /// </summary>
        private int ProcessAdults(string body)
        {
            _strNumberOfAdults = "";
            var intAdults = 0;
            var intAdultsStart = body.IndexOf("adult:", StringComparison.CurrentCultureIgnoreCase);
            if (intAdultsStart != -1)
            {
                var intAdultsEnd = body.IndexOf("child:", StringComparison.CurrentCultureIgnoreCase);
                if (intAdultsEnd == -1)
                {
                    intAdultsEnd = body.IndexOf("pax:", StringComparison.CurrentCultureIgnoreCase);
                }
                if (intAdultsEnd != -1)
                {
                    if (intAdultsEnd - intAdultsStart - 8 > 0)
                    {
                        _strNumberOfAdults = GetSubString(body, intAdultsStart + 6, intAdultsEnd - intAdultsStart - 8).Trim();
                        intAdults = Convert.ToInt32(_strNumberOfAdults);
                    }
                }
            }
            return intAdults;
        }

        /// <summary>
        /// "child:" to "pax:", +6 / -8. GetEmails replaces this value with pax minus adults before
        /// anything reads it.
        /// </summary>
        private void ProcessChildren(string body)
        {
            _strNumberOfChildren = "";
            var intChildrenStart = body.IndexOf("child:", StringComparison.CurrentCultureIgnoreCase);
            if (intChildrenStart != -1)
            {
                var intChildrenEnd = body.IndexOf("pax:", StringComparison.CurrentCultureIgnoreCase);
                if (intChildrenEnd != -1)
                {
                    if (intChildrenEnd - intChildrenStart - 8 > 0)
                    {
                        _strNumberOfChildren = GetSubString(body, intChildrenStart + 6, intChildrenEnd - intChildrenStart - 8).Trim();
                    }
                }
            }
        }

        /// <summary>
        /// Starts from the adult count, so a form without "pax:" reports pax equal to adults. The
        /// end marker is the first of apartment:, budget:, reason: and comments: that exists.
        /// "pax:" is four characters, hence +4 / -6.
        /// </summary>
        private int ProcessPax(string body)
        {
            _strPax = _strNumberOfAdults;
            var intPax = _strNumberOfAdults == "" ? 0 : Convert.ToInt32(_strNumberOfAdults);
            var intPaxStart = body.IndexOf("pax:", StringComparison.CurrentCultureIgnoreCase);
            if (intPaxStart != -1)
            {
                var intPaxEnd = body.IndexOf("apartment:", StringComparison.CurrentCultureIgnoreCase);
                if (intPaxEnd == -1)
                {
                    intPaxEnd = body.IndexOf("apartment:", StringComparison.CurrentCultureIgnoreCase);
                }

                if (intPaxEnd == -1)
                {
                    intPaxEnd = body.IndexOf("budget:", StringComparison.CurrentCultureIgnoreCase);
                }

                if (intPaxEnd == -1)
                {
                    intPaxEnd = body.IndexOf("reason:", StringComparison.CurrentCultureIgnoreCase);
                }

                if (intPaxEnd == -1)
                {
                    intPaxEnd = body.IndexOf("comments:", StringComparison.CurrentCultureIgnoreCase);
                }

                if (intPaxEnd != -1)
                {
                    if (intPaxEnd - intPaxStart - 6 > 0)
                    {
                        _strPax = GetSubString(body, intPaxStart + 4, intPaxEnd - intPaxStart - 6).Trim();
                        intPax = Convert.ToInt32(_strPax);
                    }
                }
            }
            return intPax;
        }

        /// <summary>
        /// "reason:" to "comments:", then "apdetail:", then the end of the body, +7 / -9. When the
        /// reason is the last field, the length stops two characters short of the end, dropping a
        /// trailing CR LF. The result is stored as the trip type.
        /// </summary>
        private void ProcessReason(string body)
        {
            _strReason = "";

            var intReasonStart = body.IndexOf("reason:", StringComparison.CurrentCultureIgnoreCase);
            if (intReasonStart != -1)
            {
                var intReasonEnd = body.IndexOf("comments:", StringComparison.CurrentCultureIgnoreCase);
                if (intReasonEnd == -1)
                {
                    intReasonEnd = body.IndexOf("apdetail:", StringComparison.CurrentCultureIgnoreCase);
                    if (intReasonEnd == -1)
                    {
                        intReasonEnd = body.Length;
                    }
                }

                if (intReasonEnd != -1)
                {
                    if (intReasonEnd - intReasonStart - 9 > 0)
                    {
                        _strReason = GetSubString(body, intReasonStart + 7, intReasonEnd - intReasonStart - 9).Trim();
                    }
                }
            }
        }

        /// <summary>
        /// "budget:" to "reason:" or "comments:", +7 / -9. The value is then matched or inserted in
        /// BudgetCategories like the other lookups, and the code is read with Convert.ToInt32 so
        /// any integer column type converts.
        /// </summary>
        private int ProcessBudget(string body)
        {
            using (SqlConnection sqlConnection = new SqlConnection(VelbevoSqlConnectionString))
            {
                sqlConnection.Open();
                _strBudgetCode = "";
                var intBudgetCategoryCode = 0;
                var intBudget = body.IndexOf("budget:", StringComparison.CurrentCultureIgnoreCase);
                if (intBudget != -1)
                {
                    var intReason = body.IndexOf("reason:", StringComparison.CurrentCultureIgnoreCase);
                    if (intReason == -1)
                    {
                        intReason = body.IndexOf("reason:", StringComparison.CurrentCultureIgnoreCase);
                    }
                    if (intReason == -1)
                    {
                        intReason = body.IndexOf("comments:", StringComparison.CurrentCultureIgnoreCase);
                    }
                    if (intReason != -1)
                    {
                        _strBudgetCode = GetSubString(body, intBudget + 7, intReason - intBudget - 9).Trim();
                        var sqlCommand = new System.Data.SqlClient.SqlCommand("SELECT bcCode,bcDescription FROM BudgetCategories  WITH(NOLOCK) WHERE bcStatus = 'L' AND UPPER(bcDescription) = @budgetName", sqlConnection);
                        sqlCommand.Parameters.AddWithValue("@budgetName", _strBudgetCode.ToUpper().Trim());
                        using (var sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            if (sqlDataReader.HasRows)
                            {
                                sqlDataReader.Read();
                                intBudgetCategoryCode = Convert.ToInt32(sqlDataReader[0]);
                                _strBudgetCode = sqlDataReader[1].ToString();
                            }
                            else
                            {
                                intBudgetCategoryCode = 0;
                            }
                        }

                        if (intBudgetCategoryCode == 0 && _strBudgetCode != "")
                        {
                            using (SqlCommand command = new SqlCommand())
                            {
                                command.Connection = sqlConnection;
                                command.CommandText = InsertIntoBudgetCategoriesSqlCommand;
                                command.Parameters.AddWithValue("@bcDescription", _strBudgetCode);
                                command.Parameters.AddWithValue("@bcStatus", 'L');
                                command.ExecuteNonQuery();

                                var sqlCommand1 = new System.Data.SqlClient.SqlCommand("SELECT bcCode,bcDescription FROM BudgetCategories  WITH(NOLOCK) WHERE bcStatus = 'L' AND UPPER(bcDescription) = @budgetName ", sqlConnection);
                                sqlCommand1.Parameters.AddWithValue("@budgetName", _strBudgetCode.ToUpper().Trim());
                                using (var sqlDataReader = sqlCommand1.ExecuteReader())
                                {
                                    if (sqlDataReader.HasRows)
                                    {
                                        sqlDataReader.Read();
                                        intBudgetCategoryCode = Convert.ToInt32(sqlDataReader[0]);
                                        _strBudgetCode = sqlDataReader[1].ToString();
                                    }
                                }
                            }

                        }
                    }
                }
                return intBudgetCategoryCode;
            }
        }

        /// <summary>
        /// "apartment:" is ten characters, hence +10 / -12. The end is the first of budget:,
        /// reason:, comments: and apdetail: that exists. Lookup and insert follow the same pattern
        /// as budgets and cities.
        /// </summary>
        private int ProcessApartmentType(string body)
        {
            using (SqlConnection sqlConnection = new SqlConnection(VelbevoSqlConnectionString))
            {
                sqlConnection.Open();
                _strApartmentType = "";
                var intApartmentTypeCode = 0;
                var intApartmentType = body.IndexOf("apartment:", StringComparison.CurrentCultureIgnoreCase);
                if (intApartmentType != -1)
                {
                    var intBudget = body.IndexOf("budget:", StringComparison.CurrentCultureIgnoreCase);
                    if (intBudget == -1)
                    {
                        intBudget = body.IndexOf("budget:", StringComparison.CurrentCultureIgnoreCase);
                    }
                    if (intBudget == -1)
                    {
                        intBudget = body.IndexOf("reason:", StringComparison.CurrentCultureIgnoreCase);
                    }
                    if (intBudget == -1)
                    {
                        intBudget = body.IndexOf("comments:", StringComparison.CurrentCultureIgnoreCase);
                    }
                    if (intBudget == -1)
                    {
                        intBudget = body.IndexOf("apdetail:", StringComparison.CurrentCultureIgnoreCase);
                    }

                    if (intBudget != -1)
                    {
                        _strApartmentType = GetSubString(body, intApartmentType + 10, intBudget - intApartmentType - 12).Trim();
                        var sqlCommand = new System.Data.SqlClient.SqlCommand("SELECT atCode,atDescription FROM ApartmentTypes  WITH(NOLOCK) WHERE atStatus = 'L' AND UPPER(atDescription) = @apartmentTypeName", sqlConnection);
                        sqlCommand.Parameters.AddWithValue("@apartmentTypeName", _strApartmentType.ToUpper().Trim());
                        using (var sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            if (sqlDataReader.HasRows)
                            {
                                sqlDataReader.Read();
                                intApartmentTypeCode = Convert.ToInt32(sqlDataReader[0]);
                                _strApartmentType = sqlDataReader[1].ToString();
                            }
                            else
                            {
                                intApartmentTypeCode = 0;
                            }
                        }

                        if (intApartmentTypeCode == 0 && _strApartmentType != "")
                        {
                            using (SqlCommand command = new SqlCommand())
                            {
                                command.Connection = sqlConnection;
                                command.CommandText = InsertIntoApartmentTypesSqlCommand;
                                command.Parameters.AddWithValue("@atDescription", _strApartmentType);
                                command.Parameters.AddWithValue("@atStatus", 'L');
                                command.ExecuteNonQuery();

                                var sqlCommand1 = new System.Data.SqlClient.SqlCommand("SELECT atCode,atDescription FROM ApartmentTypes  WITH(NOLOCK) WHERE atStatus = 'L' AND UPPER(atDescription) = @apartmentTypeName ", sqlConnection);
                                sqlCommand1.Parameters.AddWithValue("@apartmentTypeName", _strApartmentType.ToUpper().Trim());
                                using (var sqlDataReader = sqlCommand1.ExecuteReader())
                                {
                                    if (sqlDataReader.HasRows)
                                    {
                                        sqlDataReader.Read();
                                        intApartmentTypeCode = Convert.ToInt32(sqlDataReader[0]);
                                        _strApartmentType = sqlDataReader[1].ToString();
                                    }
                                }
                            }

                        }
                    }
                }
                return intApartmentTypeCode;
            }
        }

        /// <summary>
        /// "propname:" takes priority over "apdetail:". Both are nine characters, and the value
        /// runs to the end of the body minus two characters. LoadEnquiryIntoVelbevo later uses this
        /// text to look up a property by name.
        /// </summary>
        private void ProcessApartmentDetail(string body)
        {
            _strSpecificApartment = "";
            var intDetail = body.IndexOf("propname:", StringComparison.CurrentCultureIgnoreCase);
            if (intDetail != -1)
            {
                var intQuit = body.Length;
                if (intQuit != -1)
                {
                    if (intQuit - intDetail - 11 > 0)
                    {
                        _strSpecificApartment = GetSubString(body, intDetail + 9, intQuit - intDetail - 11).Trim();
                    }
                }
            }
            else
            {
                intDetail = body.IndexOf("apdetail:", StringComparison.CurrentCultureIgnoreCase);
                if (intDetail != -1)
                {
                    var intQuit = body.Length;
                    if (intQuit != -1)
                    {
                        if (intQuit - intDetail - 11 > 0)
                        {
                            _strSpecificApartment = GetSubString(body, intDetail + 9, intQuit - intDetail - 11).Trim();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The key "Preferred method of contact:" is 28 characters. +29 also skips the space after
        /// it, and -31 drops that space plus the CR LF before "apdetail:", or before the end of the
        /// body when there is no such key. Errors leave the field empty and are logged.
        /// </summary>
        private void ProcessPreferredMethodOfContact(string body)
        {
            try
            {
                _strPreferredMethodOfContact = "";
                var intPreferredMethodOfContact = body.IndexOf("Preferred method of contact:", StringComparison.CurrentCultureIgnoreCase);
                if (intPreferredMethodOfContact != -1)
                {
                    var intQuit = body.IndexOf("apdetail:", StringComparison.CurrentCultureIgnoreCase);
                    if (intQuit == -1)
                    {
                        intQuit = body.Length;
                    }
                    if (intQuit != -1)
                    {
                        if (intQuit - intPreferredMethodOfContact - 31 > 0)
                        {
                            _strPreferredMethodOfContact = GetSubString(body, intPreferredMethodOfContact + 29, intQuit - intPreferredMethodOfContact - 31).Trim();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Info("Error while processing the preferred method of contact");
                LoggingManager.Error(ex);
            }
        }

        /// <summary>
        /// "comments:" ends at "Preferred method", then "apdetail:", then the end of the body, +9 /
        /// -11. Quotes and braces become spaces. The two-character text backslash-n becomes a real
        /// line break and backslash-r becomes a space. Text containing " Abandoned Cart booking -"
        /// goes to the private notes instead, leaving the comments empty.
        /// </summary>
        private void ProcessComments(string body)
        {
            _strComments = "";
            _strPrivateNotes = "";
            var intCommentsStart = body.IndexOf("comments:", StringComparison.CurrentCultureIgnoreCase);
            if (intCommentsStart != -1)
            {
                var intCommentsEnd = body.IndexOf("Preferred method", StringComparison.CurrentCultureIgnoreCase);
                if (intCommentsEnd == -1)
                {
                    intCommentsEnd = body.IndexOf("apdetail:", StringComparison.CurrentCultureIgnoreCase);
                }
                if (intCommentsEnd == -1)
                {
                    intCommentsEnd = body.Length;
                }
                if (intCommentsEnd != -1)
                {
                    if (intCommentsEnd - intCommentsStart - 11 > 0)
                    {
                        Regex regexJsonToss = new Regex("[\"{}]");
                        var s = GetSubString(body, intCommentsStart + 9, intCommentsEnd - intCommentsStart - 11).Trim();
                        _strComments = regexJsonToss.Replace(s, " ").Replace("\\r", " ").Replace("\\n", "\n");

                        if (_strComments.Contains(@" Abandoned Cart booking -"))
                        {
                            _strPrivateNotes = _strComments;
                            _strComments = "";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static and free of instance fields; results come back through the out values and the
        /// returned name. It reads "country:" to "arrd:" with +8 / -10. ORDER BY coCode picks the
        /// lowest code when names repeat. An unknown country is inserted with zone 2 and read back;
        /// a missing key returns an empty name with code and zone 0.
        /// </summary>
        private static string ProcessCountryInformation(string body, TextInfo myTextInfo, out int intCountryCode, out int intTimeZone)
        {


            using (SqlConnection sqlConnection = new SqlConnection(VelbevoSqlConnectionString))
            {
                sqlConnection.Open();
                var country = string.Empty;
                intCountryCode = 0;
                intTimeZone = 0;
                var intCountry = body.IndexOf("country:", StringComparison.CurrentCultureIgnoreCase);
                if (intCountry != -1)
                {
                    var intArrival = body.IndexOf("arrd:", StringComparison.CurrentCultureIgnoreCase);
                    if (intArrival != -1)
                    {
                        country = myTextInfo.ToTitleCase(GetSubString(body, intCountry + 8, intArrival - intCountry - 10).Trim().ToLower());

                        var sqlCommand = new System.Data.SqlClient.SqlCommand("SELECT coCode,coName,coTimeZoneCode FROM Countries  WITH(NOLOCK) WHERE coStatus = 'L' AND UPPER(coName) = @countryName ORDER BY coCode", sqlConnection);
                        sqlCommand.Parameters.AddWithValue("@countryName", country.ToUpper());
                        using (var sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            if (sqlDataReader.HasRows)
                            {
                                sqlDataReader.Read();
                                intCountryCode = (int)sqlDataReader[0];
                                country = sqlDataReader[1].ToString();
                                // The zone is converted through VelbeVoHelper here, but cast
                                // directly after an insert, where the inserted value 2 is read
                                // back.
                                intTimeZone = VelbeVoHelper.ConvertToInteger(sqlDataReader[2]?.ToString());
                            }
                            else
                            {
                                intTimeZone = 0;
                            }
                        }

                        if (intCountryCode == 0 && country != string.Empty)
                        {
                            using (SqlCommand command = new SqlCommand())
                            {
                                command.Connection = sqlConnection;
                                command.CommandText = InsertIntoCountriesSqlCommand;
                                command.Parameters.AddWithValue("@coName", country);
                                command.Parameters.AddWithValue("@coStatus", 'L');
                                command.Parameters.AddWithValue("@coTimeZoneCode", 2);
                                command.ExecuteNonQuery();

                                var sqlCommand1 = new System.Data.SqlClient.SqlCommand("SELECT coCode,coName,coTimeZoneCode FROM Countries  WITH(NOLOCK)  WHERE coStatus = 'L' AND UPPER(coName) = @countryName", sqlConnection);
                                sqlCommand1.Parameters.AddWithValue("@countryName", country.ToUpper());
                                using (var sqlDataReader = sqlCommand1.ExecuteReader())
                                {
                                    if (sqlDataReader.HasRows)
                                    {
                                        sqlDataReader.Read();
                                        intCountryCode = (int)sqlDataReader[0];
                                        country = sqlDataReader[1].ToString();
                                        intTimeZone = (int)sqlDataReader[2];
                                    }
                                    else
                                    {
                                        intCountryCode = 0;
                                        intTimeZone = 0;
                                    }
                                }
                            }
                        }
                    }
                }
                return country;
            }
        }

        /// <summary>
        /// Moving email message to duplicate folder if detected
        /// </summary>
        private static bool MoveEmailMessageToDuplicateAsApplicable(string fromAddress, string toAddressesDisplay, string subject, EmailMessage emailMessage)
        {
            // Two-stage test. The FindDuplicateEmailMessage procedure gets the upper-cased sender,
            // display-to and subject with apostrophes removed, and the last row's Emailcount is
            // kept. Any error there is logged and counts as no duplicate. Only a nonzero count
            // leads to the second stage, which counts Emails rows whose EmailID equals this body's
            // MD5. Because the current message is not stored yet, a hit means an earlier message
            // with the same body.
            using(var sqlConnection = new SqlConnection(VelbevoSqlConnectionString))
            {
                var duplicateEmailMessageCount = 0;
                var fromAddressCommand = new SqlCommand("FindDuplicateEmailMessage", sqlConnection) { CommandType = CommandType.StoredProcedure };

                fromAddressCommand.Parameters.Add("@FromAddress", SqlDbType.VarChar, 1000).Value = fromAddress.Replace("'", "").ToUpper();
                fromAddressCommand.Parameters.Add("@DisplayTo", SqlDbType.VarChar, 1000).Value = toAddressesDisplay?.Trim().ToUpper().Replace("'", "");
                fromAddressCommand.Parameters.Add("@Subject ", SqlDbType.VarChar, 1000).Value = subject?.ToUpper().Replace("'", "");

                try
                {
                    if(fromAddressCommand.Connection.State== ConnectionState.Closed)
                        fromAddressCommand.Connection.Open();
                    using (var sqlReaderCommand = fromAddressCommand.ExecuteReader())
                    {
                        if (sqlReaderCommand.HasRows)
                        {
                            while (sqlReaderCommand.Read())
                            {
                                duplicateEmailMessageCount = Utilities.ConvertToIntOnly(sqlReaderCommand["Emailcount"]);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggingManager.Error("Error while checking fro duplicate email message::"+ex.Message);
                }
               
                var isDuplicate = duplicateEmailMessageCount != 0;

                if (isDuplicate)
                {
                    // Check based on online if duplicated
                    string hash;
                    using (var md5Hash = MD5.Create())
                    {
                        hash = GetMd5Hash(md5Hash, emailMessage.Body.ToString());
                    }
                    isDuplicate =
                        (int)
                            new SqlCommand(
                                    "SELECT count(*) from Emails  WITH(NOLOCK)  where      EmailID      = '" + hash + "' AND EmailID <> ''",
                                    sqlConnection)
                                .ExecuteScalar() != 0;
                }


                // A duplicate is marked read only if it is still unread, saving an update call,
                // and is then moved to SuspectedDuplicates.
                if (isDuplicate)
                {
                    if (!emailMessage.IsRead)
                    {
                        emailMessage.IsRead = true;
                        emailMessage.Update(ConflictResolutionMode.AutoResolve);
                    }
                    emailMessage.Move(_duplicateFolderId);
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// A message counts as spam only when all three hold: no enquiry reference, no "source:"
        /// and no "#" anywhere in the combined content. Both searches are ordinal and
        /// case-sensitive, so "Source:" alone does not count. Spam is marked read and moved before
        /// returning true.
        /// </summary>
        private static bool MoveEmailMessageToSpamAsApplicable(string enquiryReference, string fullEmailContent, EmailMessage emailMessage)
        {
            LoggingManager.Info(fullEmailContent);
            LoggingManager.Info("Into the spam processing unit...");
            if (string.IsNullOrWhiteSpace(enquiryReference) && fullEmailContent.IndexOf("source:", StringComparison.Ordinal) == -1 && fullEmailContent.IndexOf("#", StringComparison.Ordinal) == -1)
            {
                LoggingManager.Info("Email found to be spam...");
                emailMessage.IsRead = true;
                emailMessage.Update(ConflictResolutionMode.AutoResolve);
                emailMessage.Move(_spamFolderId);
                LoggingManager.Info("Email found to be spam... and has been moved into spam folder");
                return true;
            }
            LoggingManager.Info("Email is not a spam message..");
            return false;
        }

        /// <summary>
        /// Returns the integer between "#&lt;" and "&gt;#" in the subject, or 0 when there is no
        /// match or the text is not a number; parse errors are logged. The ref subject is left
        /// unchanged.
        /// </summary>
        private static int PullEnquiryReferenceOutOfSubject(ref string subject)
        {
            var enquiryReference = string.Empty;
            var beginPattern = "#<";
            var endPattern = ">#";
            // None of "#", "<" or ">" is in the escaped character set, so the pattern is
            // effectively #<, optional spaces, one or more characters not starting either
            // delimiter, optional spaces, >#. The delimiters are then stripped. "#< 77 >#" leaves
            // " 77 ", which int.Parse accepts as 77.
            var enquiryRef = Regex.Match(subject,
                    Regex.Replace(beginPattern, @"[][{}()*+?.\\^$|]", @"\$0")
                    + @"\s*(((?!" + Regex.Replace(beginPattern, @"[][{}()*+?.\\^$|]", @"\$0")
                    + "|" + Regex.Replace(endPattern, @"[][{}()*+?.\\^$|]", @"\$0") + @").)+)\s*"
                    + Regex.Replace(endPattern, @"[][{}()*+?.\\^$|]", @"\$0")
                    , RegexOptions.IgnoreCase)
                .Value.Replace(beginPattern, "")
                .Replace(endPattern, "");
           
            if (!string.IsNullOrEmpty(enquiryRef))
            {
                enquiryReference = enquiryRef;
                try
                {
                    return int.Parse(enquiryReference);
                }
                catch (Exception ex)
                {
                    LoggingManager.Error(ex);
                }
            }
            else
            {
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// A "&lt;" at index 5 in "Name &lt;x&gt;" keeps GetSubString(0, 4), which is "Name",
        /// dropping the separating space. A "&lt;" at index 0, or no "&lt;" at all, returns the
        /// text unchanged.
        /// </summary>
        private static string GetTextBeforeLessThanSymbol(string fromAddress)
        {
            var lessThanSymbol = fromAddress.IndexOf("<", StringComparison.Ordinal);
            if (lessThanSymbol > 0)
            {
                fromAddress = GetSubString(fromAddress, 0, lessThanSymbol - 1);
            }
            return fromAddress;
        }

        /// <summary>
        /// FindItems results do not carry message bodies, so each item is bound again with
        /// first-class properties and the body requested as HTML, which the parsers and
        /// ConvertToPlainText work on.
        /// </summary>
        private static EmailMessage GetEmailMessage(ExchangeService emailService, Item item)
        {

            var properties = new PropertySet
            {
                RequestedBodyType = BodyType.HTML,
                BasePropertySet = BasePropertySet.FirstClassProperties
            };
            var emailMessage = EmailMessage.Bind(emailService, item.Id, properties);
            return emailMessage;
        }

        /// <summary>
        /// Each id is looked up only while empty. A folder that is not found stays null, so the
        /// search runs again on the next pass.
        /// </summary>
        private void FetchFolderIdentifiersIfNotAlreadyExist()
        {
            if (string.IsNullOrWhiteSpace(_spamFolderId))
            {
                _spamFolderId = Retry.Do(() => GetProcessedFolderId("Spam"),
                    TimeSpan.FromMilliseconds(1), 50);
            }

            if (string.IsNullOrWhiteSpace(_processedFolderId))
            {
                _processedFolderId = Retry.Do(() => GetProcessedFolderId("Processed"),
                    TimeSpan.FromMilliseconds(1), 50);
            }

            if (string.IsNullOrWhiteSpace(_duplicateFolderId))
            {
                _duplicateFolderId = Retry.Do(() => GetProcessedFolderId("SuspectedDuplicates"),
                    TimeSpan.FromMilliseconds(1), 50);
            }
            
        }

        /// <summary>
        /// True for null, blank or non-integer text: "12" gives false, while "x" and "" give true.
        /// </summary>
        private bool IsNotValidInteger(string inputText)
        {
            if (string.IsNullOrWhiteSpace(inputText))
            {
                return true;
            }
            int returnValue;
            return !Int32.TryParse(inputText.ToUpper(), out returnValue);
        }

        /// <summary>
        /// One page of ten unread Inbox items starting at the offset, newest first. GetEmails
        /// always passes 0, so each pass sees the ten most recent unread messages.
        /// </summary>
        private static FindItemsResults<Item> ReadEmails(int offset, ExchangeService emailService)
        {
            LoggingManager.Info("eMail Offset  - " + offset + " : " + DateTime.Now);
            var view = new ItemView(10, offset, OffsetBasePoint.Beginning)
            {
                OrderBy = { { ItemSchema.DateTimeReceived, SortDirection.Descending } }
            };

            var filter = new SearchFilter.IsEqualTo(EmailMessageSchema.IsRead, false);
            return emailService.FindItems(WellKnownFolderName.Inbox, filter, view);
        }

        /// <summary>
        /// Searches only the first 100 direct children of the mailbox root. If several folders
        /// share the display name, the last one wins; null comes back when none matches.
        /// </summary>
        private string GetProcessedFolderId(string folderName)
        {
            string processedFolderId = null;
            var folderview1 = new FolderView(100);
            var workingFolders = _rootfolder.FindFolders(folderview1);

            foreach (var folder in workingFolders)
            {
                if (folder.DisplayName == folderName)
                {
                    processedFolderId = folder.Id.ToString();
                    LoggingManager.Info("folder found with the name: "+folder.DisplayName);
                }
            }
            return processedFolderId;
        }

        /// <summary>
        /// Creates a service for the Exchange2007_SP1 schema with the configured credentials and
        /// tracing off, and points it at the Office 365 EWS endpoint. The same instance is stored
        /// in _exchangeService and returned.
        /// </summary>
        private ExchangeService InitializeExchangeService()
        {

            var emailService = new ExchangeService(ExchangeVersion.Exchange2007_SP1)
            {
                    Credentials = new WebCredentials(AppSettings.StrEmailExchangeEmail, AppSettings.StrEmailExchangePassword),
                TraceEnabled = false,
                TraceFlags = TraceFlags.All
            };
            _exchangeService = emailService;
            try
            {
                _exchangeService.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
            }
            catch (AutodiscoverLocalException ex)
            {
                _exchangeService.Url = new Uri(@"https://connect.emailsrvr.com");
                LoggingManager.Error(ex);
            }

            return _exchangeService;
        }

        /// <summary>
        /// Finds the client by email address, so an empty address always creates a new client. A
        /// new client starts with 1 previous enquiry. A found client has name, title, company,
        /// telephone, country and zone overwritten and its previous-enquiry count raised by one.
        /// Either way _strClientCode gets the key for the enquiry insert.
        /// </summary>
        private void LoadClient(int countryCode, int timeZone)
        {
            var model = new velbeVoEntities();
            var clients = string.IsNullOrEmpty(_strEmailAddress) ? null : model.Clients.FirstOrDefault(x => x.clEmailAddress == _strEmailAddress);
            if (clients == null)
            {
                var client = new Client()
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
                model.Clients.Add(client);
                model.SaveChanges();
                _strClientCode = client.clCode;
            }
            else
            {
                clients.clFirstName = _strFirstName;
                clients.clLastName = _strLastName;
                clients.clTitle = _strTitle;
                clients.clCompanyName = _strCompanyName;
                clients.clTelephone1 = _strTelephone;
                clients.clCountryCode = countryCode;
                clients.clTimeZone = timeZone;
                clients.clPreviousEnqs = clients.clPreviousEnqs + 1;
                model.SaveChanges();
                _strClientCode = clients.clCode;
            }
        }

        /// <summary>
        /// Same matching and update rules as LoadClient, applied to Travellers, setting
        /// _strTravellerCode.
        /// </summary>
        private void LoadTraveller(int countryCode, int timeZone)
        {
            var model = new velbeVoEntities();
            var traveller = string.IsNullOrEmpty(_strEmailAddress) ? null : model.Travellers.FirstOrDefault(x => x.trEmailAddress == _strEmailAddress);
            if (traveller == null)
            {
                var travellerEntity = new Traveller()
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
                model.Travellers.Add(travellerEntity);
                model.SaveChanges();
                _strTravellerCode = travellerEntity.trCode;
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
                model.SaveChanges();
                _strTravellerCode = traveller.trCode;
            }
        }

        /// <summary>
        /// Inserts the enquiry from the parsed fields, finds its new code again through a random
        /// duplicate-check key, and indexes it in Solr. It then links the stored Emails row to the
        /// code, tries to attach a catalogue property named in the form, and adds a tracking
        /// record. The code is returned as text.
        /// </summary>
        private string LoadEnquiryIntoVelbevo(bool isValidDuplicate, int intDuplicate, string strTimeAdded, int intCountryCode,
            int intTimeZone, int intSourceCode, int intCityCode, DateTime datArrivalDate, DateTime datDepartureDate,
            int intNights, int intAdults, int intPax, int intChildren, int intApartmentTypeCode, int intBudgetCategoryCode,
            string emailId)
        {
            using (var sqlConnection = new SqlConnection(VelbevoSqlConnectionString))
            {
                sqlConnection.Open();
                // Four 11-character random strings give a 44-character key. It is written into the
                // row so the row can be found after the insert and its enCode read back.
                var strDuplicateCheckKey = RandomStr() + RandomStr() + RandomStr() + RandomStr();
                var isDuplicate = false;
                var duplicatesEnquiryEmails = string.Empty;
                // GetDuplicateStatus returns bool?, so comparing with true treats a missing
                // settings row (null) the same as false.
                if (GetDuplicateStatus() == true)
                {
                   var duplicatesList=CheckForDuplicatesAndHighlightTheEnquiry(_strEmailAddress, intCityCode, datArrivalDate);
                    duplicatesEnquiryEmails = JsonConvert.SerializeObject(duplicatesList);
                    if (duplicatesList.Count() > 0)
                     isDuplicate = true;
                }
                
                var strInsertEnquiriesSqlCommand = "INSERT INTO Enquiries " +
                                                   "(enProgress,                       enUserAdded,                       enPrimaryContactName,                       enPrimarySalutation,                       enDuplicateCheckKey,                       enEDDateAdded,                       enEDUTCDateAdded,                       enEDTimeAdded,                       enEDDateNextAction,                       enEDUTCNextActioned,                       enEDTimeNextAction,                       enEDDateLastActioned,                       enEDUTCLastActioned,                       enEDTimeLastActioned,                       enCDCompanyName,                       enCDClientCode,                       enCDTitle,                       enCDFirstName,                       enGroupName,                       enCDGroupName,                       enTRGroupName,                       enCDLastName,                       enCDEmailAddress,                       enCDTelephone1,                       enCDCountryCode,                       enCDTimeZone,                       enTRCompanyName,                       enTRClientCode,                       enTRTitle,                       enTRFirstName,                       enTRLastName,                       enTREmailAddress,                       enTRTelephone1,                       enTRCountryCode,                       enTRTimeZone,                       enTRPrimaryContact,                       enED1Title,                       enED1FirstName,                       enED1LastName,                       enED1EmailAddress,                       enEDSourceCode,                       enEDCityCode,                       enEDCityName,                       enEDCountryCode,                       enEDDateOfArrival,                       enEDDepartureDate,                       enEDNights,                       enEDNoAdultPassengers,                       enEDTotalPassengers,                       enEDNoChildren,                       enEDTripType,                       enEDBudgetCategoryCode,                       enEDApartmentTypeCode,                       enEDPreferredContact,                       enEDComments,                       enEnquiryNotes,                       enEDSpecificApartment,                        enSourceReadOnly,                        enECDeadReasonCode,                        enDuplicateWarning,                        enDuplicates) " +
                                                   "VALUES (@enProgress,@enUserAdded,@enPrimaryContactName,@enPrimarySalutation,@enDuplicateCheckKey,@enEDDateAdded,@enEDUTCDateAdded,@enEDTimeAdded, @enEDDateNextAction,@enEDUTCNextActioned,@enEDTimeNextAction, @enEDDateLastActioned,@enEDUTCLastActioned,@enEDTimeLastActioned,                       @enCDCompanyName,@enCDClientCode, @enCDTitle,@enCDFirstName,@enGroupName,@enCDGroupName,@enTRGroupName,@enCDLastName,@enCDEmailAddress,@enCDTelephone1,@enCDCountryCode,@enCDTimeZone,                       @enTRCompanyName,@enTRClientCode, @enTRTitle,@enTRFirstName,@enCDLastName,@enTREmailAddress,@enTRTelephone1,@enTRCountryCode,@enTRTimeZone,                       @enTRPrimaryContact,@enED1Title,@enED1FirstName, @enED1LastName,@enED1EmailAddress,                       @enEDSourceCode,@enEDCityCode,@enEDCityName,@enEDCountryCode,@enEDDateOfArrival,@enEDDepartureDate,@enEDNights,@enEDNoAdultPassengers,@enEDTotalPassengers,@enEDNoChildren,@enEDTripType,@enEDBudgetCategoryCode,                       @enEDApartmentTypeCode,@enEDPreferredContact,@enEDComments,@enEnquiryNotes,@enEDSpecificApartment,@enSourceReadOnly,@enECDeadReasonCode,@enDuplicateWarning,@enDuplicates)";
                string strEnquiryCode;
                using (SqlCommand sqlCommand = new SqlCommand())
                {
                    sqlCommand.Connection = sqlConnection;
                    sqlCommand.CommandText = strInsertEnquiriesSqlCommand;
                    // Sets progress, dead reason and warning. GetEmails passes intDuplicate 0, so
                    // the last branch applies there: progress "80" when DuplicatesSearch found
                    // matches, otherwise "10", with no warning and dead reason 0. The first two
                    // branches apply only when intDuplicate is above 0.
                    if (isValidDuplicate == false && intDuplicate > 0)
                    {
                        if (isDuplicate)
                        {
                            sqlCommand.Parameters.AddWithValue("@enProgress", "80");
                        }
                        else
                        {
                            sqlCommand.Parameters.AddWithValue("@enProgress", "40");
                        }
                        sqlCommand.Parameters.AddWithValue("@enECDeadReasonCode", "8");
                        LoggingManager.Info("Email Receive Closed Reasoncode-8");
                        sqlCommand.Parameters.AddWithValue("@enDuplicateWarning", "See " + intDuplicate + Environment.NewLine);
                    }
                    else if (isValidDuplicate && intDuplicate > 0)
                    {
                        if (isDuplicate)
                        {
                            sqlCommand.Parameters.AddWithValue("@enProgress", "80");
                        }
                        else
                        {
                            sqlCommand.Parameters.AddWithValue("@enProgress", "10");
                        }
                        sqlCommand.Parameters.AddWithValue("@enDuplicateWarning", "See " + intDuplicate + Environment.NewLine);
                        sqlCommand.Parameters.AddWithValue("@enECDeadReasonCode", 0);
                        LoggingManager.Info("Email Receive Closed Reasoncode-0");
                    }
                    else
                    {
                        if (isDuplicate)
                        {
                            sqlCommand.Parameters.AddWithValue("@enProgress", "80");
                        }
                        else
                        {
                            sqlCommand.Parameters.AddWithValue("@enProgress", "10");
                        }
                        sqlCommand.Parameters.AddWithValue("@enDuplicateWarning", "");
                        sqlCommand.Parameters.AddWithValue("@enECDeadReasonCode", 0);
                        LoggingManager.Info("Email Receive Closed Reasoncode-0");
                    }
                    sqlCommand.Parameters.Add("@enEDDateAdded", SqlDbType.DateTime);
                    sqlCommand.Parameters["@enEDDateAdded"].Value = DateTime.Now.ToLongTimeString(); ;
                    sqlCommand.Parameters.AddWithValue("@enEDUTCDateAdded", Utilities.GetUTCDifference());
                    sqlCommand.Parameters.AddWithValue("@enEDTimeAdded", strTimeAdded);
                    sqlCommand.Parameters.Add("@enEDDateNextAction", SqlDbType.DateTime);
                    sqlCommand.Parameters["@enEDDateNextAction"].Value = DateTime.Now.AddHours(2).ToLongTimeString();
                    sqlCommand.Parameters.AddWithValue("@enEDUTCNextActioned", Utilities.GetUTCDifference());
                    sqlCommand.Parameters.AddWithValue("@enEDTimeNextAction", strTimeAdded);
                    sqlCommand.Parameters.Add("@enEDDateLastActioned", SqlDbType.DateTime);
                    sqlCommand.Parameters["@enEDDateLastActioned"].Value = DateTime.Now.ToLongTimeString();
                    sqlCommand.Parameters.AddWithValue("@enEDUTCLastActioned", Utilities.GetUTCDifference());
                    sqlCommand.Parameters.AddWithValue("@enEDTimeLastActioned", strTimeAdded);
                    sqlCommand.Parameters.AddWithValue("@enDuplicateCheckKey", strDuplicateCheckKey);
                    // Contact name is "Title First / Last" and salutation is "Title First Last",
                    // trimmed. With no title and the names Alex and Lee, they become " Alex / Lee"
                    // and "Alex Lee".
                    sqlCommand.Parameters.AddWithValue("@enPrimaryContactName", _strTitle + " " + _strFirstName + " / " + _strLastName);
                    var enPrimarySalutation = _strTitle + " " + _strFirstName + " " + _strLastName;
                    enPrimarySalutation = enPrimarySalutation.Trim();
                    sqlCommand.Parameters.AddWithValue("@enPrimarySalutation", enPrimarySalutation);
                    sqlCommand.Parameters.AddWithValue("@enUserAdded", "EMAIL");
                    sqlCommand.Parameters.AddWithValue("@enCDCompanyName", _strCompanyName);
                    // Codes of 0 are stored as NULL for client, source, city, country, budget and
                    // apartment type, each through an explicitly typed Int parameter.
                    if (_strClientCode != 0)
                    {
                        sqlCommand.Parameters.AddWithValue("@enCDClientCode", _strClientCode);
                    }
                    else
                    {
                        sqlCommand.Parameters.Add("@enCDClientCode", SqlDbType.Int);
                        sqlCommand.Parameters["@enCDClientCode"].Value = DBNull.Value;
                    }
                    sqlCommand.Parameters.AddWithValue("@enDuplicates", duplicatesEnquiryEmails);
                    sqlCommand.Parameters.AddWithValue("@enCDTitle", _strTitle);
                    sqlCommand.Parameters.AddWithValue("@enCDFirstName", _strFirstName);
                    sqlCommand.Parameters.AddWithValue("@enGroupName", _strGroupName);
                    sqlCommand.Parameters.AddWithValue("@enCDGroupName", _strGroupName);
                    sqlCommand.Parameters.AddWithValue("@enTRGroupName", _strGroupName);
                    sqlCommand.Parameters.AddWithValue("@enCDLastName", _strLastName);
                    sqlCommand.Parameters.AddWithValue("@enCDEmailAddress", _strEmailAddress);
                    sqlCommand.Parameters.AddWithValue("@enCDTelephone1", _strTelephone);
                    // The CD and TR country codes are stored as 0; only enEDCountryCode receives
                    // the resolved country.
                    sqlCommand.Parameters.AddWithValue("@enCDCountryCode", 0);
                    sqlCommand.Parameters.AddWithValue("@enCDTimeZone", intTimeZone);
                    sqlCommand.Parameters.AddWithValue("@enTRCompanyName", _strCompanyName);
                    sqlCommand.Parameters.AddWithValue("@enTRClientCode", _strTravellerCode);
                    sqlCommand.Parameters.AddWithValue("@enTRTitle", _strTitle);
                    sqlCommand.Parameters.AddWithValue("@enTRFirstName", _strFirstName);
                    sqlCommand.Parameters.AddWithValue("@enTRLastName", _strLastName);
                    sqlCommand.Parameters.AddWithValue("@enTREmailAddress", _strEmailAddress);
                    sqlCommand.Parameters.AddWithValue("@enTRTelephone1", _strTelephone);
                    sqlCommand.Parameters.AddWithValue("@enTRCountryCode", 0);
                    sqlCommand.Parameters.AddWithValue("@enTRTimeZone", intTimeZone);
                    sqlCommand.Parameters.AddWithValue("@enTRPrimaryContact", 1);
                    sqlCommand.Parameters.AddWithValue("@enED1Title", _strTitle);
                    sqlCommand.Parameters.AddWithValue("@enED1FirstName", _strFirstName);
                    sqlCommand.Parameters.AddWithValue("@enED1LastName", _strLastName);
                    sqlCommand.Parameters.AddWithValue("@enED1EmailAddress", _strEmailAddress);
                    if (intSourceCode != 0)
                    {
                        sqlCommand.Parameters.AddWithValue("@enEDSourceCode", intSourceCode);
                    }
                    else
                    {
                        sqlCommand.Parameters.Add("@enEDSourceCode", SqlDbType.Int);
                        sqlCommand.Parameters["@enEDSourceCode"].Value = DBNull.Value;
                    }
                    if (intCityCode != 0)
                    {
                        sqlCommand.Parameters.AddWithValue("@enEDCityCode", intCityCode);
                    }
                    else
                    {
                        sqlCommand.Parameters.Add("@enEDCityCode", SqlDbType.Int);
                        sqlCommand.Parameters["@enEDCityCode"].Value = DBNull.Value;
                    }
                    sqlCommand.Parameters.AddWithValue("@enEDCityName", _strCity);
                    if (intCountryCode != 0)
                    {
                        sqlCommand.Parameters.AddWithValue("@enEDCountryCode", intCountryCode);
                    }
                    else
                    {
                        sqlCommand.Parameters.Add("@enEDCountryCode", SqlDbType.Int);
                        sqlCommand.Parameters["@enEDCountryCode"].Value = DBNull.Value;
                    }
                    sqlCommand.Parameters.Add("@enEDDateOfArrival", SqlDbType.DateTime);
                    sqlCommand.Parameters["@enEDDateOfArrival"].Value = datArrivalDate;
                    sqlCommand.Parameters.Add("@enEDDepartureDate", SqlDbType.DateTime);
                    sqlCommand.Parameters["@enEDDepartureDate"].Value = datDepartureDate;
                    sqlCommand.Parameters.AddWithValue("@enEDNights", intNights);
                    sqlCommand.Parameters.AddWithValue("@enEDNoAdultPassengers", intAdults);
                    sqlCommand.Parameters.AddWithValue("@enEDTotalPassengers", intPax);
                    sqlCommand.Parameters.AddWithValue("@enEDNoChildren", intChildren);
                    sqlCommand.Parameters.AddWithValue("@enEDTripType", _strReason);
                    if (intBudgetCategoryCode != 0)
                    {
                        sqlCommand.Parameters.AddWithValue("@enEDBudgetCategoryCode", intBudgetCategoryCode);
                    }
                    else
                    {
                        sqlCommand.Parameters.Add("@enEDBudgetCategoryCode", SqlDbType.Int);
                        sqlCommand.Parameters["@enEDBudgetCategoryCode"].Value = DBNull.Value;
                    }
                    if (intApartmentTypeCode != 0)
                    {
                        sqlCommand.Parameters.AddWithValue("@enEDApartmentTypeCode", intApartmentTypeCode);
                    }
                    else
                    {
                        sqlCommand.Parameters.Add("@enEDApartmentTypeCode", SqlDbType.Int);
                        sqlCommand.Parameters["@enEDApartmentTypeCode"].Value = DBNull.Value;
                    }
                    sqlCommand.Parameters.AddWithValue("@enEDPreferredContact", _strPreferredMethodOfContact);
                    sqlCommand.Parameters.AddWithValue("@enEDComments", _strComments);
                    sqlCommand.Parameters.AddWithValue("@enEnquiryNotes", _strPrivateNotes);
                    sqlCommand.Parameters.AddWithValue("@enEDSpecificApartment", _strSpecificApartment);
                    // true whenever a source was found or created for the form.
                    sqlCommand.Parameters.AddWithValue("@enSourceReadOnly", intSourceCode != 0);
                    LoggingManager.Info("Enquiry details while loading enquiry: " + sqlCommand.CommandText);
                    sqlCommand.ExecuteNonQuery();
                    // Reads the row back by its random key, highest enCode first. If no row is
                    // found the code is "99999999", and that code is still passed to the Solr
                    // update.
                    var sqlCommand2 = new System.Data.SqlClient.SqlCommand("SELECT enCode FROM Enquiries  WITH(NOLOCK) WHERE enDuplicateCheckKey = '" + strDuplicateCheckKey + "' ORDER BY enCode DESC", sqlConnection);
                    using (var sqlDataReader = sqlCommand2.ExecuteReader())
                    {
                        if (sqlDataReader.HasRows)
                        {
                            sqlDataReader.Read();
                            strEnquiryCode = sqlDataReader[0].ToString();
                        }
                        else
                        {
                            strEnquiryCode = "99999999";
                        }
                        _solr = ServiceLocator.Current.GetInstance<ISolrOperations<EnquirySolrEntity>>();
                        var si = new SolrService();
                        si.AddEnquiry(Convert.ToInt32(strEnquiryCode));
                    }
                    // Links the Emails row stored for this message, keyed by its body hash, to the
                    // new enquiry.
                    strInsertEnquiriesSqlCommand = "UPDATE Emails SET velbeVoEnquiryID = " + strEnquiryCode + " WHERE EmailID = '" + emailId + "'";
                    using (SqlCommand command = new SqlCommand())
                    {
                        command.Connection = sqlConnection;
                        command.CommandText = strInsertEnquiriesSqlCommand;
                        command.ExecuteNonQuery();
                    }
                    // Unless the apartment text itself contains "propname:", the name is searched
                    // through the property API under VelbeVoConstants.TasUrl. The first result's
                    // id fetches full details, which are stored as the enquiry's current proposal,
                    // and the enquiry's specific apartment takes the catalogue name. Property
                    // errors are logged without undoing the enquiry, and Solr is updated again
                    // afterwards.
                    if (!string.IsNullOrWhiteSpace(_strSpecificApartment))
                    {
                        try
                        {
                            var endingIndexForPropResult = _strSpecificApartment.IndexOf("propname:", StringComparison.Ordinal);

                            if (endingIndexForPropResult == -1)
                            {
                                    try
                                {
                                    var urlProp = VelbeVoConstants.TasUrl + "/datahub/velbevo/api/Properties?propertyName=" + _strSpecificApartment + "&limit=10";
                                    var req = WebRequest.Create(urlProp);
                                    req.Proxy = new WebProxy();
                                    var reponseStream = req.GetResponse().GetResponseStream();
                                    var streamReader = new StreamReader(reponseStream);
                                    var jsonBody = streamReader.ReadToEnd().Trim();

                                    var propertyData =
                                       JsonConvert.DeserializeObject<List<PropertySearchJsonEntity>>(jsonBody);

                                    if (propertyData.Count >= 1)
                                    {
                                        var pid = propertyData[0].PropertyID.ToString();
                                        var model = new velbeVoEntities();

                                        var url = VelbeVoConstants.TasUrl + "/propertyid" + pid + "?popupClass=true";
                                        
                                        var feedURL = VelbeVoConstants.TasUrl + "/datahub/velbevo/api/Properties/" + pid;
                                        var req1 = WebRequest.Create(feedURL);
                                        req1.Proxy = new WebProxy();
                                        var resp = req1.GetResponse();
                                        var rs = resp.GetResponseStream();

                                        var reader = new StreamReader(rs);
                                        var resData = reader.ReadToEnd().Trim();
                                        var propertyData1 =
                                            JsonConvert.DeserializeObject<PropertyJsonEntity>(resData);

                                        var prDetails = new Property
                                        {
                                            prEnCode = Convert.ToInt32(strEnquiryCode),
                                            prPropertyCode = Convert.ToInt32(pid),
                                            prCurrentProposal = 1,
                                            prShortDescription = propertyData1.Name,
                                            prName = propertyData1.Name,
                                            prPropertyPopUpHTML = url,
                                            prLongDescription = propertyData1.Desc,
                                            prDateAdded = DateTime.Now,
                                            prUTCDateAdded = Utilities.GetUTCDifference(),
                                            prCancellationPolicy = propertyData1.CancellationPolicy,
                                            prCurrency = propertyData1.Currency,
                                            prClientRequestedDate = DateTime.Now,
                                            prPriority = propertyData1.Priority
                                        };
                                        model.Properties.Add(prDetails);
                                        var encode = Convert.ToInt32(strEnquiryCode);
                                        var enquiry = model.Enquiries.FirstOrDefault(x => x.enCode == encode);

                                        if (enquiry != null)
                                        {
                                            enquiry.enEDSpecificApartment = propertyData1.Name;
                                        }

                                        model.SaveChanges();
                                    }
                                    else
                                    {
                                        LoggingManager.Error("Property could not be found for url "+ urlProp);
                                    }

                                }
                                    catch (Exception ex)
                                    {
                                        LoggingManager.Error(ex);
                                    }
                            }
                            _solr = ServiceLocator.Current.GetInstance<ISolrOperations<EnquirySolrEntity>>();
                            var s = new SolrService();
                            s.AddEnquiry(Convert.ToInt32(strEnquiryCode));
                        }
                        catch (Exception ex)
                        {
                            LoggingManager.Error("Unexpected error occured loading property into properties table");
                            LoggingManager.Error(ex);
                        }
                    }
                }
                // Appends "See" and the enquiry's own code to its duplicate warning. Runs only
                // when a matching earlier enquiry exists and intDuplicate is above 0.
                if (isValidDuplicate && intDuplicate > 0)
                {
                    strInsertEnquiriesSqlCommand = "UPDATE ENQUIRIES SET " +
                                                   " enDuplicateWarning = enDuplicateWarning + 'See " + strEnquiryCode + System.Environment.NewLine + " ' WHERE enCode = " + strEnquiryCode + " ";
                    using (SqlCommand sqlCommand1 = new SqlCommand())
                    {
                        sqlCommand1.Connection = sqlConnection;
                        sqlCommand1.CommandText = strInsertEnquiriesSqlCommand;
                        sqlCommand1.ExecuteNonQuery();
                    }
                }

                TrackingRecordAPI.InsertTrackingRecord("Sent AutoAcknowledgement", new Dictionary<string, string> { { "EnquiryCode", strEnquiryCode } });

                return strEnquiryCode;
            }
        }

        

        /// <summary>
        /// Reads the flag from the first DuplicatesStatus row. No row gives null, and an error is
        /// logged and gives false.
        /// </summary>
        private bool? GetDuplicateStatus()
        {
            try
            {
                return new velbeVoEntities().DuplicatesStatus.FirstOrDefault()?.dsDuplicateStatus;
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred while checking for duplicate status: "+ex);
            }
            return false;
        }

        /// <summary>
        /// The parameter hides the field of the same name. The address is passed twice to
        /// DuplicatesSearch, and errors are logged with null returned.
        /// </summary>
        private List<int?> CheckForDuplicatesAndHighlightTheEnquiry(string _strEmailAddress, int intCityCode, DateTime datArrivalDate)
        {
            try
            {
                return new velbeVoEntities().DuplicatesSearch(_strEmailAddress, _strEmailAddress,intCityCode,datArrivalDate).ToList();
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred while checking for duplicate enquiries: "+ex);
            }
            return null;
        }

        /// <summary>
        /// True when an existing enquiry has the same upper-cased email and company, the same first
        /// three letters of the last name and first five of the country, an arrival within seven
        /// days either side, and nights within seven. SQL SUBSTRING(x,0,4) returns three characters
        /// because position 0 comes before the first one, so "Smith" gives "Smi", matching
        /// GetSubString("Smith", 0, 3).
        /// </summary>
        private bool IsValidDuplicateEmail(DateTime datArrivalDate, string country)
        {
            using (SqlConnection sqlConnection = new SqlConnection(VelbevoSqlConnectionString))
            {
                sqlConnection.Open();
                // Empty nights become "0" so the nights comparison spliced into the SQL text still
                // has a number.
                if (_strNights == "")
                {
                    _strNights = "0";
                }
                // The date window is compared as yyyyMMdd text, which sorts in date order. Arrival
                // on the 15th gives a range from the 8th to the 22nd.
                var sqlCommand = new System.Data.SqlClient.SqlCommand("SELECT a.enCode FROM ENQUIRIES a WITH(NOLOCK) " +
                                                                       ",COUNTRIES b WITH(NOLOCK)  " +
                                                                       "WHERE b.coCode = a.enEDCountryCode    AND UPPER(a.enCDEmailAddress) = @emailAddress    " +
                                                                       "AND UPPER(a.enCDCompanyName) = @companyName    " +
                                                                       "AND UPPER(SUBSTRING(a.enED1LastName,0,4)) = @lastName    " +
                                                                       "AND UPPER(SUBSTRING(b.coName,0,6)) = @countryName    AND (" +
                                                                       " CONVERT(char(10), a.enEDDateOfArrival,112)  >= '" + datArrivalDate.AddDays(-7).ToString("yyyyMMdd") +
                                                                       "'         AND CONVERT(char(10), a.enEDDateOfArrival,112)<='" + datArrivalDate.AddDays(7).ToString("yyyyMMdd") + "')" +
                                                                       "   AND (" +
                                                                       " a.enEDNights + 7 >=" + _strNights +
                                                                       " AND a.enEDNights - 7 <=" + _strNights + " )  " +
                                                                       "ORDER BY enCode DESC ", sqlConnection);
                sqlCommand.Parameters.AddWithValue("@emailAddress", _strEmailAddress.ToUpper());
                sqlCommand.Parameters.AddWithValue("@companyName", _strCompanyName.ToUpper());
                sqlCommand.Parameters.AddWithValue("@lastName", GetSubString(_strLastName, 0, 3).ToUpper());
                sqlCommand.Parameters.AddWithValue("@countryName", GetSubString(country, 0, 5).ToUpper());
                using (var sqlDataReader = sqlCommand.ExecuteReader())
                {
                    if (sqlDataReader.HasRows)
                    {
                        sqlDataReader.Read();
                        return true;
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Returns empty text for null or blank input, and the rest of the string when from +
        /// length reaches or passes its end. GetSubString("abc", 1, 5) gives "bc", and
        /// GetSubString("abcdef", 1, 2) gives "bc".
        /// </summary>
        private static string GetSubString(string str, int from, int length)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return string.Empty;
            }
            return str.Length <= from + length ? str.Substring(from) : str.Substring(from, length);
        }
        /// <summary>
        /// Writes two tracking rows in order: an "NE" row for the email and an "AC" row for the
        /// next action. For replies, whose subject contains '#', it also reopens or refreshes the
        /// enquiry and updates Solr. Every error is logged with the reference and is not rethrown.
        /// </summary>
        private void InsertTrackingRecords(DateTime datNextActionDate, string strNextActionTime, Item item, string enquiryReference, string emailId, string subject)
        {
            try
            {
                LoggingManager.Info("Entered into InsertTrackingRecords Method");
                var model = new velbeVoEntities();
                using (SqlConnection sqlConnection = new SqlConnection(VelbevoSqlConnectionString))
                {
                    sqlConnection.Open();

                    using (SqlCommand command = new SqlCommand())
                    {
                        command.Connection = sqlConnection;
                        command.CommandText = InsertIntoTrackingRecordsSqlCommandText;
                        command.Parameters.AddWithValue("@trenCode", enquiryReference);
                        command.Parameters.AddWithValue("@trEmailID", emailId);
                        command.Parameters.AddWithValue("@trStatus", "L");
                        command.Parameters.AddWithValue("@trDateStamp", _datDateAdded);
                        command.Parameters.AddWithValue("@trTimeStamp", DateTime.Now.ToString("HH:mm"));
                        command.Parameters.AddWithValue("@trUserCode", "EMAIL");
                        command.Parameters.AddWithValue("@trType", "NE");
                        command.Parameters.AddWithValue("@trUTCNextAction", Utilities.GetUTCDifference());

                        // The enquiry is found by comparing enCode as text with the reference, so
                        // "1234" matches code 1234 and an empty reference matches none.
                        if (subject.Contains("#"))
                        {
                            command.Parameters.AddWithValue("@trDescription", "Replied an email, with subject: " + subject);
                            var enquiry =
                                model.Enquiries.FirstOrDefault(x => x.enCode.ToString() == enquiryReference);

                            if (enquiry != null)
                            {
                                LoggingManager.Debug("enquiry reference value is: " + enquiry.enCode);
                                LoggingManager.Debug("enECDeadReasonCode: " + enquiry.enECDeadReasonCode);
                                LoggingManager.Debug("enProgress: " + enquiry.enProgress);
                                LoggingManager.Debug("enManualStatus: " + enquiry.enManualStatus);
                                // A closed enquiry is reopened: a dead reason that is neither 0
                                // nor null is cleared, progress becomes "30" and the manual status
                                // "Email In".
                                if (enquiry.enECDeadReasonCode != 0)
                                {
                                    if (enquiry.enECDeadReasonCode != null)
                                    {
                                        LoggingManager.Debug("enECDeadReasonCode before update: " + enquiry.enECDeadReasonCode);
                                        LoggingManager.Debug("enProgress before update: " + enquiry.enProgress);
                                        LoggingManager.Debug("enManualStatus before update: " + enquiry.enManualStatus);
                                        LoggingManager.Info("Assigning the deadreason code value to: null for enquiry " + enquiry.enCode);
                                        enquiry.enECDeadReasonCode = null;
                                        LoggingManager.Info("Assigning progress value to: 30 for enquiry " + enquiry.enCode);
                                        enquiry.enProgress = "30";
                                        LoggingManager.Info("Assigning the manual status to Email In for enquiry " + enquiry.enCode);
                                        enquiry.enManualStatus = "Email In";
                                        LoggingManager.Debug("enECDeadReasonCode after update: " + enquiry.enECDeadReasonCode);
                                        LoggingManager.Debug("enProgress after update: " + enquiry.enProgress);
                                        LoggingManager.Debug("enManualStatus after update: " + enquiry.enManualStatus);
                                    }
                                }


                                // Unless the subject mentions "Booking Confirmation" or the status
                                // is already "Book Now", the status becomes "Email In", last
                                // actioned becomes now and the next action moves two hours ahead.
                                // Changes are saved before the Solr update.
                                if (!subject.Contains("Booking Confirmation"))
                                {
                                    LoggingManager.Debug("subject doesn't contains Booking Confirmation");
                                    LoggingManager.Debug("Enquiry manual status is: "+enquiry.enManualStatus);
                                    if (enquiry.enManualStatus != "Book Now")
                                    {
                                        LoggingManager.Debug("Enquiry status is not equal to BOOK NOW");
                                        LoggingManager.Debug("enManualStatus before update: " + enquiry.enManualStatus);
                                        LoggingManager.Debug("enEDDateLastActioned before update: " + enquiry.enEDDateLastActioned);
                                        LoggingManager.Debug("enEDDateNextAction before update: " + enquiry.enEDDateNextAction);
                                        LoggingManager.Info("Assigning the manual status to Email In for enquiry " + enquiry.enCode);
                                        enquiry.enManualStatus = "Email In";
                                        enquiry.enEDDateLastActioned = DateTime.Now;
                                        enquiry.enEDDateNextAction = DateTime.Now.AddHours(2);
                                        LoggingManager.Debug("enManualStatus after update: " + enquiry.enManualStatus);
                                        LoggingManager.Debug("enEDDateLastActioned after update: " + enquiry.enEDDateLastActioned);
                                        LoggingManager.Debug("enEDDateNextAction after update: " + enquiry.enEDDateNextAction);
                                    }
                                }
                                model.SaveChanges();
                                LoggingManager.Debug("enECDeadReasonCode after saving into db: " + enquiry.enECDeadReasonCode);
                                LoggingManager.Debug("enProgress after saving into db: " + enquiry.enProgress);
                                LoggingManager.Debug("enManualStatus after saving into db: " + enquiry.enManualStatus);
                                LoggingManager.Debug("enEDDateLastActioned after saving into db:: "+enquiry.enEDDateLastActioned);
                                LoggingManager.Debug("enEDDateNextAction after saving into db:: "+enquiry.enEDDateNextAction);
                                _solr = ServiceLocator.Current.GetInstance<ISolrOperations<EnquirySolrEntity>>();
                                var si= new SolrService();
                                si.AddEnquiry(enquiry.enCode);
                            }
                        }
                        else
                        {
                            command.Parameters.AddWithValue("@trDescription", "New enquiry added from email, with subject: " + subject);
                        }
                        command.ExecuteNonQuery();
                    }
                    // Records the follow-up with the next-action date and time from the caller.
                    // Its email id is the Exchange item id, not the body hash used by the first
                    // row.
                    using (SqlCommand command = new SqlCommand())
                    {
                        command.Connection = sqlConnection;
                        command.CommandText = InsertIntoTrackingRecordsNextActionDateSqlCommandText;
                        command.Parameters.AddWithValue("@trUserCode", "EMAIL");
                        command.Parameters.AddWithValue("@trType", "AC");
                        command.Parameters.AddWithValue("@trDescription", "Assign to user by " + datNextActionDate.ToLongDateString() + " " + DateTime.Now.AddHours(2).ToString("HH:mm"));
                        command.Parameters.AddWithValue("@trNextActionDate", datNextActionDate);
                        command.Parameters.AddWithValue("@trNextActionTime", strNextActionTime);
                        command.Parameters.AddWithValue("@trenCode", enquiryReference);
                        command.Parameters.AddWithValue("@trEmailID", item.Id.ToString());
                        command.Parameters.AddWithValue("@trStatus", "L");
                        command.Parameters.AddWithValue("@trDateStamp", _datDateAdded);
                        command.Parameters.AddWithValue("@trTimeStamp", DateTime.Now.ToString("HH:mm"));
                        command.Parameters.AddWithValue("@trUTCNextAction", Utilities.GetUTCDifference());
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred while inserting the tracking record for enquiry reference: " + enquiryReference + "is" + ex);
            }
        }

        /// <summary>
        /// Fills ##Token## placeholders from the parsed fields. The arrival date must already be
        /// the long date written by ProcessDepartureDate; the departure date falls back to now when
        /// empty. Dates are written as "dd-MMM-yyyy" and the added date as "dd-MMM-yyyy HH:mm".
        /// Token names must match the templates exactly, including ##BudgetCategeory##.
        /// </summary>
        private string ParseEmailString(string parseString, string enquiryReference, string country)
        {
            _strLeadPassengerName = _strTitle + " " + _strFirstName + " " + _strLastName;

            var parsedArrivalDate = DateTime.Parse(_strArrivalDate);
            var parsedDepartureDate = DateTime.Now;
            if (!string.IsNullOrEmpty(_strDepartureDate))
            {
                parsedDepartureDate = DateTime.Parse(_strDepartureDate);
            }
            var parsedDateAdded = DateTime.Parse(_datDateAdded.ToString());

            parseString = parseString.Replace("##EnquiryRef##", enquiryReference)
                                     .Replace("##Salutation##", _strLeadPassengerName)
                                        .Replace("##LeadPassengerName##", _strLeadPassengerName);

            parseString = parseString.Replace("##Title##", _strTitle)
                .Replace("##FirstName##", _strFirstName);
            parseString = parseString.Replace("##LastName##", _strLastName);

            parseString = parseString.Replace("##CompanyName##", _strCompanyName)
                                    .Replace("##EnquirySource##", _strSource);
            parseString = parseString.Replace("##ArrivalDate##", parsedArrivalDate.ToString("dd-MMM-yyyy"))
                                     .Replace("##DepartureDate##", parsedDepartureDate.ToString("dd-MMM-yyyy"));
            parseString = parseString.Replace("##Nights##", _strNights)
                .Replace("##AdultPassengersCount##", _strNumberOfAdults);
            parseString = parseString.Replace("##ChildrenCount##", _strNumberOfChildren)
                .Replace("##TotalPassengers##", _strPax);
            parseString = parseString.Replace("##EnquiryCity##", _strCity)
                .Replace("##EnquiryCountry##", country);
            parseString = parseString.Replace("##BudgetCategeory##", _strBudgetCode);

            parseString = parseString.Replace("##EmailAddress##", _strEmailAddress)
                .Replace("##EnquiryAddedDate##", parsedDateAdded.ToString("dd-MMM-yyyy HH:mm"));
            parseString = parseString.Replace("##EnquiryApartmentType##", _strApartmentType)
                .Replace("##SpecificApartment##", _strSpecificApartment);

            parseString = parseString.Replace("##Telephone##", _strTelephone)
                .Replace("##PreferredContact##", _strPreferredMethodOfContact);
            parseString = parseString.Replace("##TripType##", _strReason)
                .Replace("##SpecialRequestNotes##", _strComments);
            
            // The arrival-time token always becomes empty.
            parseString = parseString.Replace("##TimeOfArrival##", "");
            parseString = parseString.Replace("##TodayLong##", _strEtTodayLong)
                .Replace("##TodayShort##", _strEtTodayShort);
            return parseString;
        }

        /// <summary>
        /// Chooses an acknowledgement template by the enquiry's source, fills it with
        /// ParseEmailString, and sends it first to the configured default address and then to the
        /// client. It stores the sent mail as an Emails row, flags the enquiry as acknowledged,
        /// updates Solr and adds a tracking record. Errors are logged, and the return value stays
        /// empty if the failure came before the row id was made.
        /// </summary>
        private string SendAcknowledgementMail(ExchangeService exchangeService, string enquiryReference,
            string country, int intSourceCode)
        {
            var model = new velbeVoEntities();
            var strEmailId = "";
            try
            {
                LoggingManager.Info("Entering into auto acknowledgement email..");
                var encode = enquiryReference;
                LoggingManager.Info("Enquiry Reference number: " + enquiryReference);
                var mailConnectionString = ConfigurationManager.ConnectionStrings["velbeVoSQLConn"].ConnectionString;
                using (SqlConnection sqlConnection = new SqlConnection(mailConnectionString))
                {
                    try
                    {
                        LoggingManager.Info("_strWhiteLabelCode=" + _strWhiteLabelCode + " and _strLanguageId  = " + _strLanguageId);
                        if (IsNotValidInteger(_strWhiteLabelCode))
                        {
                            _strWhiteLabelCode = "1";
                        }
                        if (IsNotValidInteger(_strLanguageId))
                        {
                            _strLanguageId = "49";
                        }
                        // Upper-cased description of the enquiry's source. It is null when no row
                        // has this code, and then no template row can match.
                        var strSource = model.Sources.FirstOrDefault(x => x.soCode == intSourceCode)?.soDescription.ToUpper();
                        var sqlCommand = new System.Data.SqlClient.SqlCommand("SELECT etCode,etLanguage,etTemplate,etSubject,etStatus,soDescription,etSoCode from V_EmailTemplates where etTemplateType = 'Automatic Email Confirmation' and etStatus = 'L'", sqlConnection);
                        LoggingManager.Info("Command to receive the email templates: " + sqlCommand.CommandText);
                        sqlConnection.Open();
                        LoggingManager.Info("Database connection opened successfully.");
                        using (var sqldDataReader = sqlCommand.ExecuteReader())
                        {
                            string strBody = string.Empty, strSubject = string.Empty;

                            if (sqldDataReader.HasRows)
                            {
                                while (sqldDataReader.Read())
                                {
                                    // Each template row's source text is tried as a regex against
                                    // the enquiry's source. An exact match stops the loop. A
                                    // partial match keeps that row, but a later partial or exact
                                    // match replaces it. A template source "HOTEL" partly matches
                                    // "HOTEL WEB", while a template "HOTEL WEB" matches it
                                    // exactly.
                                    var sourceCodeName = sqldDataReader[5].ToString().ToUpper();
                                    var isExactMatch = false;
                                    if (!string.IsNullOrWhiteSpace(sourceCodeName) && !string.IsNullOrEmpty(strSource))
                                    {

                                        var sourceMatch = new Regex(sourceCodeName).Match(strSource);
                                        var isSourceSame = Regex.Match(sourceCodeName, "^" + strSource + "$").Success;
                                        if (isSourceSame)
                                        {
                                            LoggingManager.Debug("Source exact Match Success");
                                            strBody = sqldDataReader[2].ToString();
                                            strSubject = sqldDataReader[3].ToString();
                                            isExactMatch = true;
                                        }
                                        else if (sourceMatch.Success)
                                        {
                                            LoggingManager.Debug("Source Match Success");
                                            strBody = sqldDataReader[2].ToString();
                                            strSubject = sqldDataReader[3].ToString();
                                        }
                                    }

                                    if (isExactMatch)
                                    {
                                        break;
                                    }
                                }
                            }

                            sqldDataReader.Close();

                            string strSql;
                            // With no match, the DEFAULT source's template for language 49 and
                            // white label 1 is used, and the language and white-label fields are
                            // reset to those values. If that row does not exist, reading the empty
                            // reader throws, the catch below logs it and no mail is sent.
                            if (string.IsNullOrEmpty(strBody) && string.IsNullOrEmpty(strSubject))
                            {
                                _strWhiteLabelCode = "1";
                                _strLanguageId = "49";
                                var defaultCode = model.Sources.FirstOrDefault(x => x.soDescription.ToUpper() == "DEFAULT")?.soCode;
                                strSql = "SELECT etCode,etLanguage,etTemplate,etSubject,etStatus from EmailTemplates WITH(NOLOCK)  " +
                                                        "where etTemplateType = 'Automatic Email Confirmation' and etLanguageCode = " + _strLanguageId +" and etSoCode = " + defaultCode + " and etWhiteLabelCode = " + _strWhiteLabelCode + " and etStatus = 'L'";
                                var sqlCommand1 = new System.Data.SqlClient.SqlCommand(strSql, sqlConnection);
                                var sqlDataReader = sqlCommand1.ExecuteReader();
                                sqlDataReader.Read();
                                strBody = sqlDataReader[2].ToString();
                                strSubject = sqlDataReader[3].ToString();
                                sqlDataReader.Close();
                            }
                            
                            strSubject = ParseEmailString(strSubject, enquiryReference, country);
                            var strBody2 = ParseEmailString(strBody, enquiryReference, country);

                            var strMailSendToSelf = AppSettings.StrDefaultEmailAddress;

                            // The copy to the configured default address goes first. Both sends
                            // pass Retry.Do a 1000 ms TimeSpan and a count of 10. If the client
                            // send fails, the copy has already gone but no Emails row is written.
                            Retry.Do(() =>
                            {
                                return SendEmailUsingExchangeServer(exchangeService, strSubject, strBody2,
                                    strMailSendToSelf);
                            }, TimeSpan.FromMilliseconds(1000), 10);
                            LoggingManager.Info("Past the email sending state in acknowledge email step 1.");
                            //Sending an email to client
                            var strMailSendToClient = _strEmailAddress;

                            Retry.Do(() =>
                            {
                                return SendEmailUsingExchangeServer(exchangeService, strSubject, strBody2,
                                    strMailSendToClient);
                            }, TimeSpan.FromMilliseconds(1000), 10);
                            LoggingManager.Info("Past the email sending state in acknowledge email step 2.");
                            strSql = "INSERT INTO Emails " +
                                     "        (EmailID,Action,SentTo,DisplayTo,DisplayFrom,CameFrom,Subject,DateTimeReceived,Body,velbeVoEnquiryID) " +
                                     "VALUES (@EmailID,@Action,@SentTo, @DisplayTo, @DisplayFrom,@CameFrom, @Subject,@DateTimeReceived,@Body,@velbeVoEnquiryID)";
                            LoggingManager.Info("Command to insert into database: "+ strSql);
                            using (var command = new SqlCommand())
                            {
                                command.Connection = sqlConnection;
                                command.CommandText = strSql;
                                // A new random 44-character id identifies the sent mail in Emails
                                // and is returned to the caller as the tracking email id.
                                strEmailId = RandomStr() + RandomStr() + RandomStr() + RandomStr();
                                command.Parameters.AddWithValue("@EmailID", strEmailId);
                                command.Parameters.AddWithValue("@Action", "Sent");
                                command.Parameters.AddWithValue("@SentTo", strMailSendToClient);
                                command.Parameters.AddWithValue("@DisplayTo", strMailSendToClient);
                                command.Parameters.AddWithValue("@DisplayFrom", "velbevo@contoso-residences.example");
                                command.Parameters.AddWithValue("@CameFrom", AppSettings.StrEmailExchangeEmail);
                                command.Parameters.AddWithValue("@Subject", strSubject);
                                command.Parameters.AddWithValue("@DateTimeReceived", DateTime.Now);
                                command.Parameters.AddWithValue("@Body", strBody2);
                                command.Parameters.AddWithValue("@velbeVoEnquiryID", encode);
                                command.ExecuteNonQuery();
                            }

                            // The flag is saved in the same context that read the source names.
                            // The Solr update and the tracking record happen only when the enquiry
                            // exists.
                            var enquiry = model.Enquiries.Where(x => x.enCode.ToString() == enquiryReference).FirstOrDefault();
                            if (enquiry != null)
                            {
                                enquiry.enAcknowledgementSent = true;
                            }
                            model.SaveChanges();
                            if (enquiry != null)
                            {
                                _solr = ServiceLocator.Current.GetInstance<ISolrOperations<EnquirySolrEntity>>();
                                var si = new SolrService();
                                si.AddEnquiry(enquiry.enCode);
                                TrackingRecordAPI.InsertTrackingRecord("Sent AutoAcknowledgement",new Dictionary<string, string> { { "EnquiryCode", enquiry.enCode.ToString() } } );
                            }
                            
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingManager.Error("Unexpected error occured while processing the auto acknowledge step of enquiry" + ex);
                        LoggingManager.Error(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Email Exception:" + ex);
                LoggingManager.Error(ex);
            }
            return strEmailId;
        }

        /// <summary>
        /// Builds a message with the given subject and body, adds the single recipient, and sends
        /// it while saving a copy in the mailbox. Returns the recipient address.
        /// </summary>
        private string SendEmailUsingExchangeServer(ExchangeService emailService, string strSubject, string strBody, string strMailSendTo)
        {
            LoggingManager.Info("Email setup has been completed: " + AppSettings.StrEmailExchangeEmail);
            var email = new EmailMessage(emailService)
            {
                Subject = strSubject,
                Body = strBody
            };
            LoggingManager.Info("Subject is : "+strSubject);
            if (!string.IsNullOrWhiteSpace(strBody))
            {
                // Bodies longer than 1010 characters are logged as their first 1000 characters
                // only.
                if (strBody.Length > 1010)
                {
                    LoggingManager.Debug("Body is : "+strBody.Substring(0,1000));
                }
                else
                {
                    LoggingManager.Debug("Body is : "+strBody);
                }
            }
            LoggingManager.Debug("strDefaultTo is : "+AppSettings.StrDefaultEmailAddress);
            LoggingManager.Debug("strMailSendTo is : "+strMailSendTo);
            email.ToRecipients.Add(strMailSendTo);

            email.SendAndSaveCopy();
            
            return strMailSendTo;
        }

        /// <summary>
        /// Accepts a redirection URL only when its scheme is https. Text that is not an absolute
        /// URI makes the Uri constructor throw.
        /// </summary>
        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            bool result = false;
            Uri redirectionUri = new Uri(redirectionUrl);

            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Formats each hash byte as two lowercase hex digits, so MD5's 16 bytes give 32
        /// characters.
        /// </summary>
        private static string GetMd5Hash(MD5 md5Hash, string input)
        {
            var data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));
            var sb = new StringBuilder();
            foreach (var b in data)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
        /// <summary>
        /// GetRandomFileName returns a random 8.3-style name, and removing the dot leaves 11
        /// characters.
        /// </summary>
        private static string RandomStr()
        {
            return Path.GetRandomFileName().Replace(".", "");
        }
    }
}
