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

        [System.Web.Mvc.AllowAnonymous]
        public static string GetVelbevoInformation(string velbevoIds)
        {
            //String to append information
            string higherResult = "";


            using (var db = new velbeVoEntities())
            {
                db.Database.CommandTimeout = 1000;
                var values = velbevoIds.Split(',');
                var userString = "";
                var enquiryString = "";
                var clientString = "";
                var travellerString = "";
                var clientgroupString = "";
                var propertyConfirmationString = "";
                var paymentString = "";
                var start = "<UsersData>";
                var end = "<EnquiriesData>";
                var clstart = "<ClientsData>";
                var travelstart = "<TravellersData>";
                var cgstart = "<ClientGroupsData>";
                var pstart = "<PropertyVerificationData>";
                var paystart = "<PaymentsData>";
                foreach (var id in values)
                {
                    if (id.Contains("Users.usID"))
                    {

                        var details = id.Split('.');
                        var usId = details[2];
                        var model = db.Users.FirstOrDefault(x => x.usID.ToString() == usId);
                        if (model != null)
                        {
                            userString = userString + "<User>" + "<Code>" + model.usCode + "</Code>" +
                                         "<Description>" + model.usDescription + "</Description>" +
                                         "<FirstName>" + model.usFirstName + "</FirstName>" +
                                         "<LastName>" + model.usLastName + "</LastName>" + "<Password>" +
                                         model.usPassword + "</Password>" + "<Telephone1>" + model.usTelephone1 +
                                         "</Telephone1>" + "<Telephone2>" + model.usTelephone2 + "</Telephone2>" +
                                         "<HomeTelephone>" + model.usHomeTelephone + "</HomeTelephone>" +
                                         "<MobileTelephone>" + model.usMobileTelephone + "</MobileTelephone>" +
                                         "<EmailAddress>" + model.usEmailAddress + "</EmailAddress></User>";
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
                                            "<enCode>" + model.enCode + "</enCode>" +
                                             "<isCC>" + details[5] + "</isCC>" +
                                            "<enCDTitle>" + model.enCDTitle + "</enCDTitle>" +
                                                  "<enCDClientName>" + model.enCDClientName + "</enCDClientName>" +
                                                  "<enCDFirstName>" + model.enCDFirstName + "</enCDFirstName>" +
                                                  "<enCDMiddleName>" + model.enCDMiddleName + "</enCDMiddleName>" +
                                                  "<enCDLastName>" + model.enCDLastName + "</enCDLastName>" +
                                                  "<enCDCompanyName>" + model.enCDCompanyName + "</enCDCompanyName>" +
                                                  "<enCDJobTitle>" + model.enCDJobTitle + "</enCDJobTitle>" +
                                                  "<enCDTelephone1>" + model.enCDTelephone1 + "</enCDTelephone1>" +
                                                  "<enCDTelephone2>" + model.enCDTelephone2 + "</enCDTelephone2>" +
                                                  "<enCDTelephone3>" + model.enCDTelephone3 + "</enCDTelephone3>" +
                                                  "<enCDSkype>" + model.enCDSkype + "</enCDSkype>" +
                                                  "<enCDFaxNo>" + model.enCDFaxNo + "</enCDFaxNo>" +
                                                  "<enCDEmailAddress>" + model.enCDEmailAddress + "</enCDEmailAddress>" +
                                                  "<Address1>" + model.enCDAddress1 + "</Address1>" +
                                                  "<Address2>" + model.enCDAddress2 + "</Address2>" +
                                                  "<Address3>" + model.enCDAddress3 + "</Address3>" +
                                                  "<Address4>" + model.enCDAddress4 + "</Address4>" +
                                                  "<Address5>" + model.enCDAddress5 + "</Address5>" +
                                                  "<enCDPostCode>" + model.enCDPostCode + "</enCDPostCode>" +
                                                  "<enCDClientDescription>" + model.enCDClientDescription + "</enCDClientDescription>" +

                                                  "<enTRTitle>" + model.enTRTitle + "</enTRTitle>" +
                                                  "<enTRClientName>" + model.enTRClientName + "</enTRClientName>" +
                                                  "<enTRFirstName>" + model.enTRFirstName + "</enTRFirstName>" +
                                                  "<enTRMiddleName>" + model.enTRMiddleName + "</enTRMiddleName>" +
                                                  "<enTRLastName>" + model.enTRLastName + "</enTRLastName>" +
                                                  "<enTRCompanyName>" + model.enTRCompanyName + "</enTRCompanyName>" +
                                                  "<enTRJobTitle>" + model.enTRJobTitle + "</enTRJobTitle>" +
                                                  "<enTRTelephone1>" + model.enTRTelephone1 + "</enTRTelephone1>" +
                                                  "<enTRTelephone2>" + model.enTRTelephone2 + "</enTRTelephone2>" +
                                                  "<enTRTelephone3>" + model.enTRTelephone3 + "</enTRTelephone3>" +
                                                  "<enTRSkype>" + model.enTRSkype + "</enTRSkype>" +
                                                  "<enTRFaxNo>" + model.enTRFaxNo + "</enTRFaxNo>" +
                                                  "<enTREmailAddress>" + model.enTREmailAddress + "</enTREmailAddress>" +
                                                  "<enTRAddress1>" + model.enTRAddress1 + "</enTRAddress1>" +
                                                  "<enTRAddress2>" + model.enTRAddress2 + "</enTRAddress2>" +
                                                  "<enTRAddress3>" + model.enTRAddress3 + "</enTRAddress3>" +
                                                  "<enTRAddress4>" + model.enTRAddress4 + "</enTRAddress4>" +
                                                  "<enTRAddress5>" + model.enTRAddress5 + "</enTRAddress5>" +
                                                  "<enTRPostCode>" + model.enTRPostCode + "</enTRPostCode>" +
                                                  "<enTRClientDescription>" + model.enTRClientDescription + "</enTRClientDescription>" +

                                                  "<enEDCityName>" + model.enEDCityName + "</enEDCityName>" +

                                                  "<enED1Title>" + model.enED1Title + "</enED1Title>" +
                                                  "<enED1FirstName>" + model.enED1FirstName + "</enED1FirstName>" +
                                                  "<enED1LastName>" + model.enED1LastName + "</enED1LastName>" +
                                                  "<enED1Age>" + model.enED1Age + "</enED1Age>" +
                                                  "<enED1EmailAddress>" + model.enED1EmailAddress + "</enED1EmailAddress>" +
                                                  "<enED1Relationship>" + model.enED1Relationship + "</enED1Relationship>" +
                                                  "<enED2Title>" + model.enED2Title + "</enED2Title>" +
                                                  "<enED2FirstName>" + model.enED2FirstName + "</enED2FirstName>" +
                                                  "<enED2LastName>" + model.enED2LastName + "</enED2LastName>" +
                                                  "<enED2Age>" + model.enED2Age + "</enED2Age>" +
                                                  "<enED2EmailAddress>" + model.enED2EmailAddress + "</enED2EmailAddress>" +
                                                  "<enED2Relationship>" + model.enED2Relationship + "</enED2Relationship>" +
                                                  "<enEDLeadPassengerName>" + model.enEDLeadPassengerName + "</enEDLeadPassengerName>" +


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

                                           "<clTitle>" + model.clTitle + "</clTitle>" +

                                           "<clFirstName>" + model.clFirstName + "</clFirstName>" +
                                           "<clLastName>" + model.clLastName + "</clLastName>" +
                                           "<clMiddleName>" + model.clMiddleName + "</clMiddleName>" +
                                           "<clCompanyName>" + model.clCompanyName + "</clCompanyName>" +
                                           "<clJobTitle>" + model.clJobTitle + "</clJobTitle>" +


                                           "<clAddress1>" + model.clAddress1 + "</clAddress1>" +
                                           "<clAddress2>" + model.clAddress2 + "</clAddress2>" +
                                           "<clAddress3>" + model.clAddress3 + "</clAddress3>" +
                                           "<clAddress4>" + model.clAddress4 + "</clAddress4>" +
                                           "<clAddress5>" + model.clAddress5 + "</clAddress5>" +
                                           "<clPostCode>" + model.clPostCode + "</clPostCode>" +

                                           "<clTelephone1>" + model.clTelephone1 + "</clTelephone1>" +
                                           "<clTelephone2>" + model.clTelephone2 + "</clTelephone2>" +
                                           "<clTelephone3>" + model.clTelephone3 + "</clTelephone3>" +
                                           "<clFaxNo>" + model.clFaxNo + "</clFaxNo>" +
                                           "<clEmailAddress>" + model.clEmailAddress + "</clEmailAddress>" +
                                           "<clWholeName>" + model.clWholeName + "</clWholeName></Client>";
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

                                              "<trTitle>" + model.trTitle + "</trTitle>" +

                                              "<trFirstName>" + model.trFirstName + "</trFirstName>" +
                                              "<trLastName>" + model.trLastName + "</trLastName>" +
                                              "<trMiddleName>" + model.trMiddleName + "</trMiddleName>" +
                                              "<trCompanyName>" + model.trCompanyName + "</trCompanyName>" +
                                              "<trJobTitle>" + model.trJobTitle + "</trJobTitle>" +


                                              "<trAddress1>" + model.trAddress1 + "</trAddress1>" +
                                              "<trAddress2>" + model.trAddress2 + "</trAddress2>" +
                                              "<trAddress3>" + model.trAddress3 + "</trAddress3>" +
                                              "<trAddress4>" + model.trAddress4 + "</trAddress4>" +
                                              "<trAddress5>" + model.trAddress5 + "</trAddress5>" +
                                              "<trPostCode>" + model.trPostCode + "</trPostCode>" +

                                              "<trTelephone1>" + model.trTelephone1 + "</trTelephone1>" +
                                              "<trTelephone2>" + model.trTelephone2 + "</trTelephone2>" +
                                              "<trTelephone3>" + model.trTelephone3 + "</trTelephone3>" +
                                              "<trFaxNo>" + model.trFaxNo + "</trFaxNo>" +
                                              "<trEmailAddress>" + model.trEmailAddress + "</trEmailAddress>" +
                                              "<trWholeName>" + model.trWholeName + "</trWholeName></Traveller>";
                        }
                    }
                    else if (id.Contains("EmailApartmentVerification.ID"))
                    {

                        var details = id.Split('.');
                        var landid = details[2];
                        var model = db.EmailApartmentVerifications.FirstOrDefault(x => x.ID.ToString() == landid);
                        if (model != null)
                        {

                            propertyConfirmationString = propertyConfirmationString +
                                                         "<Property>" + model.avPropertyName + "</Property>";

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
                                                "<cgTitle>" + model.cgTitle + "</cgTitle>" +
                                                "<cgFirstName>" + model.cgFirstName + "</cgFirstName>" +
                                                "<cgLastName>" + model.cgLastName + "</cgLastName>" +
                                                "<cgMiddleName>" + model.cgMiddleName + "</cgMiddleName>" +
                                                "<cgAddress1>" + model.cgAddress1 + "</cgAddress1>" +
                                                "<cgAddress2>" + model.cgAddress2 + "</cgAddress2>" +
                                                "<cgAddress3>" + model.cgAddress3 + "</cgAddress3>" +
                                                "<cgAddress4>" + model.cgAddress4 + "</cgAddress4>" +
                                                "<cgAddress5>" + model.cgAddress5 + "</cgAddress5>" +
                                                "<cgPostCode>" + model.cgPoCode + "</cgPostCode>" +
                                                "<cgTelephone1>" + model.cgTelephone1 + "</cgTelephone1>" +
                                                "<cgTelephone2>" + model.cgTelephone2 + "</cgTelephone2>" +
                                                "<cgTelephone3>" + model.cgTelephone3 + "</cgTelephone3>" +
                                                "<cgFaxNo>" + model.cgFaxNo + "</cgFaxNo>" +
                                                "<cgEmailAddress>" + model.cgEmailAddress + "</cgEmailAddress>" +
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
                                            "<pdTrEmailAddress>" + model.pdTrEmailAddress + "</pdTrEmailAddress>" +
                                            "<isCC>" + details[5] + "</isCC>" +
                                            "<pdTrContactNumber>" + model.pdTrContactNumber + "</pdTrContactNumber>" +
                                            "<pdTrFlightDetails>" + model.pdTrFlightDetails + "</pdTrFlightDetails>" +
                                            "<pdTrArrivalTime>" + model.pdTrArrivalTime + "</pdTrArrivalTime>" +
                                            "<pdOtherGuestNames>" + model.pdOtherGuestNames + "</pdOtherGuestNames>" +
                                            "<pdCardHolderName>" + model.pdCardHolderName + "</pdCardHolderName>" +
                                            "<pdCardHolderAddress>" + model.pdCardHolderAddress + "</pdCardHolderAddress></Payment>";
                        }
                    }




                }
                if (userString != "")
                {
                    userString = start + userString + "</UsersData>";
                }
                if (enquiryString != "")
                {
                    enquiryString = end + enquiryString + "</EnquiriesData>";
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
                higherResult = userString + enquiryString + clientString + travellerString + clientgroupString + propertyConfirmationString + paymentString;
            }

            //Return String
            return higherResult;
        }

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


        [System.Web.Mvc.AllowAnonymous]
        [System.Web.Mvc.HttpPost]
        public static string DeleteInformation(string userEmails)
        {
            LoggingManager.Info("Entered into DeleteInformation Method");
            using (var db = new velbeVoEntities())
            {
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
                        var randominstance = random.Next(0, 1000000);
                        var suffix = randominstance.ToString("000000");
                        LoggingManager.Info("Gathering Information to delete");
                        LoggingManager.Info(velbeVoUserIDs);
                        GetVelbevoInformationToDelete(velbeVoUserIDs, suffix);
                        GetTASInformationToDelete(TasUserIDs, suffix);
                        GetFivewinInformationToDelete(FivewinUserIDs, suffix);
                        data.NextAction = null;
                        db.SaveChanges();
                        LoggingManager.Info("Exited from DeleteInformation Method");
                    }

                }
            }
            return null;
        }

    }
}
