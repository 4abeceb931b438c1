using velbeVo.Common;
using velbeVo.Dal.Models;
using velbeVo.Entities;
using System;
using System.Linq;
using System.Net;
using System.Web.Http;
using System.Web.Mvc;
using AllowAnonymousAttribute = System.Web.Mvc.AllowAnonymousAttribute;
using Client = velbeVo.Dal.Models.Client;
using EmailApartmentVerification = velbeVo.Dal.Models.EmailApartmentVerification;
using Enquiry = velbeVo.Dal.Models.Enquiry;
using HttpPostAttribute = System.Web.Mvc.HttpPostAttribute;
using PaymentDetail = velbeVo.Dal.Models.PaymentDetail;
using Traveller = velbeVo.Dal.Models.Traveller;

namespace velbeVo.Controllers
{
    public partial class MatchFormApiController : System.Web.Mvc.Controller
    {

        /// <summary>
        /// Turns the ID list built by GeteTrakData into XML, with one wrapper per table in a fixed
        /// order: Users, Enquiries, Clients, Travellers, ClientGroups, PropertyVerification,
        /// Payments. The result can have several top-level elements and no root; GetGDPRData wraps
        /// it in VelbevoData before parsing. It is empty when no entry resolves to a row.
        /// </summary>
        [System.Web.Mvc.AllowAnonymous]
        public static string GetVelbevoInformation(string velbevoIds)
        {
            //String to append information
            string higherResult = "";


            using (var db = new velbeVoEntities())
            {
                // 1000 seconds, applied to every lookup below, since each entry costs its own
                // query on this context.
                db.Database.CommandTimeout = 1000;
                // velbevoIds must not be null, because Split would throw before any lookup runs.
                var values = velbevoIds.Split(',');
                var userString = "";
                var enquiryString = "";
                var clientString = "";
                var travellerString = "";
                var clientgroupString = "";
                var propertyConfirmationString = "";
                var paymentString = "";
                var usersStart = "<UsersData>";
                var enquiriesStart = "<EnquiriesData>";
                var clstart = "<ClientsData>";
                var travelstart = "<TravellersData>";
                var cgstart = "<ClientGroupsData>";
                var pstart = "<PropertyVerificationData>";
                var paystart = "<PaymentsData>";
                // Entries are collected per type and joined only after the loop, so the output
                // order does not depend on the input order. Entries whose prefix matches no branch
                // are skipped silently. The prefixes are tested with Contains, so they must stay
                // distinct from one another.
                foreach (var id in values)
                {
                    if (id.Contains("Users.usID"))
                    {

                        // Every entry splits into at least three parts, with the key at index 2.
                        // For example, "Clients.clCode.88" gives "88".
                        var details = id.Split('.');
                        var usId = details[2];
                        // The key is compared in its string form, so details[2] must be exactly
                        // the text ToString produced when GeteTrakData built the list. An entry
                        // whose row has since gone is dropped without output.
                        var model = db.Users.FirstOrDefault(x => x.usID.ToString() == usId);
                        if (model != null)
                        {
                            userString = userString + "<User>" + "<Code>" + EscapeXmlValue(model.usCode) + "</Code>" +
                                         "<Description>" + EscapeXmlValue(model.usDescription) + "</Description>" +
                                         "<FirstName>" + EscapeXmlValue(model.usFirstName) + "</FirstName>" +
                                         "<LastName>" + EscapeXmlValue(model.usLastName) + "</LastName>" + "<Password>" +
                                         EscapeXmlValue(model.usPassword) + "</Password>" + "<Telephone1>" + EscapeXmlValue(model.usTelephone1) +
                                         "</Telephone1>" + "<Telephone2>" + EscapeXmlValue(model.usTelephone2) + "</Telephone2>" +
                                         "<HomeTelephone>" + EscapeXmlValue(model.usHomeTelephone) + "</HomeTelephone>" +
                                         "<MobileTelephone>" + EscapeXmlValue(model.usMobileTelephone) + "</MobileTelephone>" +
                                         "<EmailAddress>" + EscapeXmlValue(model.usEmailAddress) + "</EmailAddress></User>";
                        }
                    }
                    else if (id.Contains("Enquiries.enCode"))
                    {

                        var details = id.Split('.');
                        var code = details[2];
                        var model = db.Enquiries.FirstOrDefault(x => x.enCode.ToString() == code);
                        if (model != null)
                        {
                            enquiryString = enquiryString + "<Enquiry>" +
                                            "<enCode>" + EscapeXmlValue(model.enCode) + "</enCode>" +
                                             "<isCC>" + details[5] + "</isCC>" +
                                            "<enCDTitle>" + EscapeXmlValue(model.enCDTitle) + "</enCDTitle>" +
                                                  "<enCDClientName>" + EscapeXmlValue(model.enCDClientName) + "</enCDClientName>" +
                                                  "<enCDFirstName>" + EscapeXmlValue(model.enCDFirstName) + "</enCDFirstName>" +
                                                  "<enCDMiddleName>" + EscapeXmlValue(model.enCDMiddleName) + "</enCDMiddleName>" +
                                                  "<enCDLastName>" + EscapeXmlValue(model.enCDLastName) + "</enCDLastName>" +
                                                  "<enCDCompanyName>" + EscapeXmlValue(model.enCDCompanyName) + "</enCDCompanyName>" +
                                                  "<enCDJobTitle>" + EscapeXmlValue(model.enCDJobTitle) + "</enCDJobTitle>" +
                                                  "<enCDTelephone1>" + EscapeXmlValue(model.enCDTelephone1) + "</enCDTelephone1>" +
                                                  "<enCDTelephone2>" + EscapeXmlValue(model.enCDTelephone2) + "</enCDTelephone2>" +
                                                  "<enCDTelephone3>" + EscapeXmlValue(model.enCDTelephone3) + "</enCDTelephone3>" +
                                                  "<enCDSkype>" + EscapeXmlValue(model.enCDSkype) + "</enCDSkype>" +
                                                  "<enCDFaxNo>" + EscapeXmlValue(model.enCDFaxNo) + "</enCDFaxNo>" +
                                                  "<enCDEmailAddress>" + EscapeXmlValue(model.enCDEmailAddress) + "</enCDEmailAddress>" +
                                                  "<Address1>" + EscapeXmlValue(model.enCDAddress1) + "</Address1>" +
                                                  "<Address2>" + EscapeXmlValue(model.enCDAddress2) + "</Address2>" +
                                                  "<Address3>" + EscapeXmlValue(model.enCDAddress3) + "</Address3>" +
                                                  "<Address4>" + EscapeXmlValue(model.enCDAddress4) + "</Address4>" +
                                                  "<Address5>" + EscapeXmlValue(model.enCDAddress5) + "</Address5>" +
                                                  "<enCDPostCode>" + EscapeXmlValue(model.enCDPostCode) + "</enCDPostCode>" +
                                                  "<enCDClientDescription>" + EscapeXmlValue(model.enCDClientDescription) + "</enCDClientDescription>" +

                                                  "<enTRTitle>" + EscapeXmlValue(model.enTRTitle) + "</enTRTitle>" +
                                                  "<enTRClientName>" + EscapeXmlValue(model.enTRClientName) + "</enTRClientName>" +
                                                  "<enTRFirstName>" + EscapeXmlValue(model.enTRFirstName) + "</enTRFirstName>" +
                                                  "<enTRMiddleName>" + EscapeXmlValue(model.enTRMiddleName) + "</enTRMiddleName>" +
                                                  "<enTRLastName>" + EscapeXmlValue(model.enTRLastName) + "</enTRLastName>" +
                                                  "<enTRCompanyName>" + EscapeXmlValue(model.enTRCompanyName) + "</enTRCompanyName>" +
                                                  "<enTRJobTitle>" + EscapeXmlValue(model.enTRJobTitle) + "</enTRJobTitle>" +
                                                  "<enTRTelephone1>" + EscapeXmlValue(model.enTRTelephone1) + "</enTRTelephone1>" +
                                                  "<enTRTelephone2>" + EscapeXmlValue(model.enTRTelephone2) + "</enTRTelephone2>" +
                                                  "<enTRTelephone3>" + EscapeXmlValue(model.enTRTelephone3) + "</enTRTelephone3>" +
                                                  "<enTRSkype>" + EscapeXmlValue(model.enTRSkype) + "</enTRSkype>" +
                                                  "<enTRFaxNo>" + EscapeXmlValue(model.enTRFaxNo) + "</enTRFaxNo>" +
                                                  "<enTREmailAddress>" + EscapeXmlValue(model.enTREmailAddress) + "</enTREmailAddress>" +
                                                  "<enTRAddress1>" + EscapeXmlValue(model.enTRAddress1) + "</enTRAddress1>" +
                                                  "<enTRAddress2>" + EscapeXmlValue(model.enTRAddress2) + "</enTRAddress2>" +
                                                  "<enTRAddress3>" + EscapeXmlValue(model.enTRAddress3) + "</enTRAddress3>" +
                                                  "<enTRAddress4>" + EscapeXmlValue(model.enTRAddress4) + "</enTRAddress4>" +
                                                  "<enTRAddress5>" + EscapeXmlValue(model.enTRAddress5) + "</enTRAddress5>" +
                                                  "<enTRPostCode>" + EscapeXmlValue(model.enTRPostCode) + "</enTRPostCode>" +
                                                  "<enTRClientDescription>" + EscapeXmlValue(model.enTRClientDescription) + "</enTRClientDescription>" +

                                                  "<enEDCityName>" + EscapeXmlValue(model.enEDCityName) + "</enEDCityName>" +

                                                  "<enED1Title>" + EscapeXmlValue(model.enED1Title) + "</enED1Title>" +
                                                  "<enED1FirstName>" + EscapeXmlValue(model.enED1FirstName) + "</enED1FirstName>" +
                                                  "<enED1LastName>" + EscapeXmlValue(model.enED1LastName) + "</enED1LastName>" +
                                                  "<enED1Age>" + EscapeXmlValue(model.enED1Age) + "</enED1Age>" +
                                                  "<enED1EmailAddress>" + EscapeXmlValue(model.enED1EmailAddress) + "</enED1EmailAddress>" +
                                                  "<enED1Relationship>" + EscapeXmlValue(model.enED1Relationship) + "</enED1Relationship>" +
                                                  "<enED2Title>" + EscapeXmlValue(model.enED2Title) + "</enED2Title>" +
                                                  "<enED2FirstName>" + EscapeXmlValue(model.enED2FirstName) + "</enED2FirstName>" +
                                                  "<enED2LastName>" + EscapeXmlValue(model.enED2LastName) + "</enED2LastName>" +
                                                  "<enED2Age>" + EscapeXmlValue(model.enED2Age) + "</enED2Age>" +
                                                  "<enED2EmailAddress>" + EscapeXmlValue(model.enED2EmailAddress) + "</enED2EmailAddress>" +
                                                  "<enED2Relationship>" + EscapeXmlValue(model.enED2Relationship) + "</enED2Relationship>" +
                                                  "<enEDLeadPassengerName>" + EscapeXmlValue(model.enEDLeadPassengerName) + "</enEDLeadPassengerName>" +


                                                  "</Enquiry>";
                        }
                    }
                    else if (id.Contains("Clients.clCode"))
                    {

                        var details = id.Split('.');
                        var ccode = details[2];
                        var model = db.Clients.FirstOrDefault(x => x.clCode.ToString() == ccode);
                        if (model != null)
                        {
                            clientString = clientString +
                                           "<Client>" +

                                           "<clTitle>" + EscapeXmlValue(model.clTitle) + "</clTitle>" +

                                           "<clFirstName>" + EscapeXmlValue(model.clFirstName) + "</clFirstName>" +
                                           "<clLastName>" + EscapeXmlValue(model.clLastName) + "</clLastName>" +
                                           "<clMiddleName>" + EscapeXmlValue(model.clMiddleName) + "</clMiddleName>" +
                                           "<clCompanyName>" + EscapeXmlValue(model.clCompanyName) + "</clCompanyName>" +
                                           "<clJobTitle>" + EscapeXmlValue(model.clJobTitle) + "</clJobTitle>" +


                                           "<clAddress1>" + EscapeXmlValue(model.clAddress1) + "</clAddress1>" +
                                           "<clAddress2>" + EscapeXmlValue(model.clAddress2) + "</clAddress2>" +
                                           "<clAddress3>" + EscapeXmlValue(model.clAddress3) + "</clAddress3>" +
                                           "<clAddress4>" + EscapeXmlValue(model.clAddress4) + "</clAddress4>" +
                                           "<clAddress5>" + EscapeXmlValue(model.clAddress5) + "</clAddress5>" +
                                           "<clPostCode>" + EscapeXmlValue(model.clPostCode) + "</clPostCode>" +

                                           "<clTelephone1>" + EscapeXmlValue(model.clTelephone1) + "</clTelephone1>" +
                                           "<clTelephone2>" + EscapeXmlValue(model.clTelephone2) + "</clTelephone2>" +
                                           "<clTelephone3>" + EscapeXmlValue(model.clTelephone3) + "</clTelephone3>" +
                                           "<clFaxNo>" + EscapeXmlValue(model.clFaxNo) + "</clFaxNo>" +
                                           "<clEmailAddress>" + EscapeXmlValue(model.clEmailAddress) + "</clEmailAddress>" +
                                           "<clWholeName>" + EscapeXmlValue(model.clWholeName) + "</clWholeName></Client>";
                        }
                    }
                    else if (id.Contains("Travellers.trCode"))
                    {

                        var details = id.Split('.');
                        var tcode = details[2];
                        var model = db.Travellers.FirstOrDefault(x => x.trCode.ToString() == tcode);
                        if (model != null)
                        {
                            travellerString = travellerString +
                                              "<Traveller>" +

                                              "<trTitle>" + EscapeXmlValue(model.trTitle) + "</trTitle>" +

                                              "<trFirstName>" + EscapeXmlValue(model.trFirstName) + "</trFirstName>" +
                                              "<trLastName>" + EscapeXmlValue(model.trLastName) + "</trLastName>" +
                                              "<trMiddleName>" + EscapeXmlValue(model.trMiddleName) + "</trMiddleName>" +
                                              "<trCompanyName>" + EscapeXmlValue(model.trCompanyName) + "</trCompanyName>" +
                                              "<trJobTitle>" + EscapeXmlValue(model.trJobTitle) + "</trJobTitle>" +


                                              "<trAddress1>" + EscapeXmlValue(model.trAddress1) + "</trAddress1>" +
                                              "<trAddress2>" + EscapeXmlValue(model.trAddress2) + "</trAddress2>" +
                                              "<trAddress3>" + EscapeXmlValue(model.trAddress3) + "</trAddress3>" +
                                              "<trAddress4>" + EscapeXmlValue(model.trAddress4) + "</trAddress4>" +
                                              "<trAddress5>" + EscapeXmlValue(model.trAddress5) + "</trAddress5>" +
                                              "<trPostCode>" + EscapeXmlValue(model.trPostCode) + "</trPostCode>" +

                                              "<trTelephone1>" + EscapeXmlValue(model.trTelephone1) + "</trTelephone1>" +
                                              "<trTelephone2>" + EscapeXmlValue(model.trTelephone2) + "</trTelephone2>" +
                                              "<trTelephone3>" + EscapeXmlValue(model.trTelephone3) + "</trTelephone3>" +
                                              "<trFaxNo>" + EscapeXmlValue(model.trFaxNo) + "</trFaxNo>" +
                                              "<trEmailAddress>" + EscapeXmlValue(model.trEmailAddress) + "</trEmailAddress>" +
                                              "<trWholeName>" + EscapeXmlValue(model.trWholeName) + "</trWholeName></Traveller>";
                        }
                    }
                    else if (id.Contains("EmailApartmentVerification.ID"))
                    {

                        var details = id.Split('.');
                        var landid = details[2];
                        var model = db.EmailApartmentVerifications.FirstOrDefault(x => x.ID.ToString() == landid);
                        if (model != null)
                        {

                            // For a landlord verification, only the property name is exported.
                            propertyConfirmationString = propertyConfirmationString +
                                                         "<Property>" + EscapeXmlValue(model.avPropertyName) + "</Property>";

                        }
                    }
                    else if (id.Contains("ClientGroups.cgCode"))
                    {
                        var details = id.Split('.');
                        var clientCode = details[2];
                        var model = db.ClientGroups.FirstOrDefault(x => x.cgCode.ToString() == clientCode);
                        if (model != null)
                        {
                            clientgroupString = clientgroupString +
                                                "<ClientGroup>" +
                                                "<cgTitle>" + EscapeXmlValue(model.cgTitle) + "</cgTitle>" +
                                                "<cgFirstName>" + EscapeXmlValue(model.cgFirstName) + "</cgFirstName>" +
                                                "<cgLastName>" + EscapeXmlValue(model.cgLastName) + "</cgLastName>" +
                                                "<cgMiddleName>" + EscapeXmlValue(model.cgMiddleName) + "</cgMiddleName>" +
                                                "<cgAddress1>" + EscapeXmlValue(model.cgAddress1) + "</cgAddress1>" +
                                                "<cgAddress2>" + EscapeXmlValue(model.cgAddress2) + "</cgAddress2>" +
                                                "<cgAddress3>" + EscapeXmlValue(model.cgAddress3) + "</cgAddress3>" +
                                                "<cgAddress4>" + EscapeXmlValue(model.cgAddress4) + "</cgAddress4>" +
                                                "<cgAddress5>" + EscapeXmlValue(model.cgAddress5) + "</cgAddress5>" +
                                                "<cgPostCode>" + EscapeXmlValue(model.cgPoCode) + "</cgPostCode>" +
                                                "<cgTelephone1>" + EscapeXmlValue(model.cgTelephone1) + "</cgTelephone1>" +
                                                "<cgTelephone2>" + EscapeXmlValue(model.cgTelephone2) + "</cgTelephone2>" +
                                                "<cgTelephone3>" + EscapeXmlValue(model.cgTelephone3) + "</cgTelephone3>" +
                                                "<cgFaxNo>" + EscapeXmlValue(model.cgFaxNo) + "</cgFaxNo>" +
                                                "<cgEmailAddress>" + EscapeXmlValue(model.cgEmailAddress) + "</cgEmailAddress>" +
                                                "</ClientGroup>";
                        }
                    }

                    else if (id.Contains("PaymentDetails.pdID"))
                    {
                        var details = id.Split('.');
                        var paymentId = details[2];
                        var model = db.PaymentDetails.FirstOrDefault(x => x.pdID.ToString() == paymentId);
                        if (model != null)
                        {
                            paymentString = paymentString + "<Payment>" +
                                            "<pdTrEmailAddress>" + EscapeXmlValue(model.pdTrEmailAddress) + "</pdTrEmailAddress>" +
                                            "<isCC>" + details[5] + "</isCC>" +
                                            "<pdTrContactNumber>" + EscapeXmlValue(model.pdTrContactNumber) + "</pdTrContactNumber>" +
                                            "<pdTrFlightDetails>" + EscapeXmlValue(model.pdTrFlightDetails) + "</pdTrFlightDetails>" +
                                            "<pdTrArrivalTime>" + EscapeXmlValue(model.pdTrArrivalTime) + "</pdTrArrivalTime>" +
                                            "<pdOtherGuestNames>" + EscapeXmlValue(model.pdOtherGuestNames) + "</pdOtherGuestNames>" +
                                            "<pdCardHolderName>" + EscapeXmlValue(model.pdCardHolderName) + "</pdCardHolderName>" +
                                            "<pdCardHolderAddress>" + EscapeXmlValue(model.pdCardHolderAddress) + "</pdCardHolderAddress></Payment>";
                        }
                    }




                }
                // Empty sections are left out entirely rather than written as empty wrappers,
                // which is what lets callers test the result for emptiness.
                if (userString != "")
                {
                    userString = usersStart + userString + "</UsersData>";
                }
                if (enquiryString != "")
                {
                    enquiryString = enquiriesStart + enquiryString + "</EnquiriesData>";
                }
                if (clientString != "")
                {
                    clientString = clstart + clientString + "</ClientsData>";
                }
                if (travellerString != "")
                {
                    travellerString = travelstart + travellerString + "</TravellersData>";
                }
                if (clientgroupString != "")
                {
                    clientgroupString = cgstart + clientgroupString + "</ClientGroupsData>";
                }
                if (propertyConfirmationString != "")
                {
                    propertyConfirmationString = pstart + propertyConfirmationString + "</PropertyVerificationData>";
                }
                if (paymentString != "")
                {
                    paymentString = paystart + paymentString + "</PaymentsData>";
                }
                // Sections are concatenated in the fixed order listed above.
                higherResult = userString + enquiryString + clientString + travellerString + clientgroupString + propertyConfirmationString + paymentString;
            }

            //Return String
            return higherResult;
        }

        /// <summary>
        /// Replaces &lt; &gt; " ' &amp; with their entities and turns null into an empty element.
        /// For example, "Smith &amp; Sons" becomes "Smith &amp;amp; Sons", which the '&amp;'
        /// pattern in GetGDPRData then leaves as it is.
        /// </summary>
        private static string EscapeXmlValue(object value)
        {
            return value == null ? "" : System.Security.SecurityElement.Escape(value.ToString());
        }

        /// <summary>
        /// Sends the stored TAS ID list and returns the raw reply body. On any failure it logs only
        /// at Debug level and returns "".
        /// </summary>
        private static String GetTASInformation(String tasIds)
        {
            //String to store information
            try
            {
                LoggingManager.Info("Entered into GetTASInformation Method");
                var tasUrl = System.Configuration.ConfigurationManager.AppSettings["TasUrl"];
                var token = System.Configuration.ConfigurationManager.AppSettings["Token"];
                tasUrl = tasUrl + "/UserData/GetTasInformation?tasIds=";
                //Sending request to external API for getting tas information
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(tasUrl + tasIds);
                LoggingManager.Info(tasUrl);
                httpWebRequest.Headers.Add("Token", token);
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";

                // Opening and closing the request stream sends an empty POST body. All input
                // travels in the query string.
                using (var streamWriter = new System.IO.StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (var streamReader = new System.IO.StreamReader(httpResponse.GetResponseStream()))
                {
                    //String that we received from tas
                    var result = streamReader.ReadToEnd();
                    LoggingManager.Info("Exited from GetTASInformation Method");
                    return result;


                }
            }
            catch (Exception e)
            {
                LoggingManager.Debug("Exception occured while getting TAS Information" + e.Message);
            }
            return "";

        }

        /// <summary>
        /// Returns the Response field of the JSON reply. Any failure, including a reply that
        /// deserializes to null, is logged and returns null.
        /// </summary>
        private static string GetFivewinInformation(string fivewinids)
        {
            try
            {
                LoggingManager.Info("Entered into GetFivewinInformation Method");
                var fivewinurl = System.Configuration.ConfigurationManager.AppSettings["FivewinUrl"];
                var token = System.Configuration.ConfigurationManager.AppSettings["Token"];
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(fivewinurl + "/FivewinApi/GetFivewinInformation?fivewinids=" + fivewinids);
                httpWebRequest.Headers.Add("Token", token);
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";

                using (var streamWriter = new System.IO.StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Flush();
                    streamWriter.Close();

                }

                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                using (var streamReader1 = new System.IO.StreamReader(httpResponse.GetResponseStream()))
                {
                    LoggingManager.Info("Fivewin Received");
                    var result = streamReader1.ReadToEnd();
                    // The full reply body is written to the log before parsing.
                    LoggingManager.Info(result);
                    FivewinResponseEntity fentity = Newtonsoft.Json.JsonConvert.DeserializeObject<FivewinResponseEntity>(result);
                    LoggingManager.Info(fentity.Response);
                    LoggingManager.Info("Exited from GetFivewinInformation Method");
                    return fentity.Response;

                }
            }

            catch (Exception e)
            {
                LoggingManager.Error(e);

            }
            return null;
        }


        /// <summary>
        /// For each address, the first status row is used whatever its Status, and addresses with
        /// no row are skipped. No catch exists here, so an exception from any step ends the whole
        /// request.
        /// </summary>
        [System.Web.Mvc.AllowAnonymous]
        [System.Web.Mvc.HttpPost]
        public static string DeleteInformation(string userEmails)
        {
            LoggingManager.Info("Entered into DeleteInformation Method");
            using (var db = new velbeVoEntities())
            {
                // Addresses are split on ',' without trimming, so a space after a comma becomes
                // part of the next address.
                var updateEmails = userEmails.Split(',');
                LoggingManager.Info(userEmails);
                foreach (var email in updateEmails)
                {
                    LoggingManager.Info("Email is " + email);
                    var data = db.tbl_UserStatus.FirstOrDefault(x => x.Email == email);
                    if (data != null)
                    {
                        LoggingManager.Info("EmailId " + data.Email);
                        LoggingManager.Info("RecordId " + data.ID);
                        var velbeVoUserIDs = data.velbeVoUserID;
                        var TasUserIDs = data.TasUserID;
                        var FivewinUserIDs = data.FivewinUserID;
                        Random random = new Random();
                        // Six zero-padded digits from 000000 to 999999; for example, 4821 gives
                        // "004821". One suffix is drawn per email and shared by the three delete
                        // calls.
                        var randominstance = random.Next(0, 1000000);
                        var suffix = randominstance.ToString("000000");
                        LoggingManager.Info("Gathering Information to delete");
                        LoggingManager.Info(velbeVoUserIDs);
                        GetVelbevoInformationToDelete(velbeVoUserIDs, suffix);
                        GetTASInformationToDelete(TasUserIDs, suffix);
                        GetFivewinInformationToDelete(FivewinUserIDs, suffix);
                        // NextAction is cleared only after all three calls return. If one throws,
                        // this row keeps its NextAction.
                        data.NextAction = null;
                        // Saved per email, so rows already handled stay cleared when a later
                        // address fails.
                        db.SaveChanges();
                        LoggingManager.Info("Exited from DeleteInformation Method");
                    }

                }
            }
            return null;
        }

    }
}
