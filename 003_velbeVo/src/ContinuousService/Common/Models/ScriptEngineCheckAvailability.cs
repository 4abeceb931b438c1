/*
 * Sends a check-availability email for the current enquiry, but only while the script's program
 * query is running and not paused. Before sending, it saves an EmailApartmentVerification row and
 * then a LandlordChaseAudit row linked to that row's ID, both through
 * scriptContext.VelbeVoEntities. The landlord address stored on the verification row comes from
 * the property's contacts, which are fetched over HTTP from the TAS datahub. The email itself goes
 * to the ScriptLandlordEmail app setting. The template attributes read in the constructor are
 * resolved at execution time and passed to TemplateService.
 */
using velbeVo.Common;
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal.Models;
using log4net;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineCheckAvailability : ScriptEngineBaseNode
    {
        public ScriptEngineCheckAvailability(XmlNode xmlNode, Action<string, int> saveAuditRecord) : base(xmlNode, saveAuditRecord)
        {
            ILog logger = LogManager.GetLogger("ScriptsLog");

            // Each attribute is optional and stays null when it is absent.
            if (xmlNode.Attributes?["TemplateLanguage"] != null)
            {
                this.TemplateLanguage = xmlNode.Attributes["TemplateLanguage"].Value;
                logger.Info($"Template language in scriptEngineCheckAvailability is: {TemplateLanguage}");
            }

            if (xmlNode.Attributes?["TemplateName"] != null)
            {
                this.TemplateName = xmlNode.Attributes["TemplateName"].Value;
                logger.Info($"Template name in scriptEngineCheckAvailability is: {TemplateName}");
            }

            if (xmlNode.Attributes?["TemplateSource"] != null)
            {
                this.TemplateSource = xmlNode.Attributes["TemplateSource"].Value;
                logger.Info($"TemplateSource in scriptEngineCheckAvailability is: {TemplateSource}");
            }
        }

        public string TemplateLanguage { get; set; }
        public string TemplateName { get; set; }
        public string TemplateSource { get; set; }

        public override void Execute(ScriptContext scriptContext)
        {
            ILog logger = LogManager.GetLogger("ScriptsLog");
            try
            {
                logger.Info("Entered into ScriptEngine CheckAvailability");
                // A fresh entities context is used for this lookup, separate from
                // scriptContext.VelbeVoEntities. A missing program query skips everything without
                // logging.
                var programQuery = new velbeVoEntities().ProgramQueries.FirstOrDefault(x => x.pqProgramId == scriptContext.ProgramId);
                if (programQuery != null && programQuery.pqIsRunning == true && programQuery.pqIsPaused != true)
                {
                    logger.Info("Executing check availability with program query id: " + programQuery.pqProgramId);
                    // PostEmailApartmentVerification handles its own errors, so the email below is
                    // still sent when saving the verification rows fails.
                    PostEmailApartmentVerification(scriptContext);
                    var landlordEmail = ConfigurationManager.AppSettings["ScriptLandlordEmail"];
                    logger.Info("ScriptLandlordEmail address is: " + landlordEmail);
                    // The sender address and unique ID are passed to SendEmail as empty strings.
                    var fromEmail = "";
                    var uniqueId = "";
                    var templateFrom = new ResolutionService(scriptContext).Resolve("$CheckAvailability$");
                    var templateLanguage = new ResolutionService(scriptContext).Resolve(TemplateLanguage);
                    var templateName = new ResolutionService(scriptContext).Resolve(TemplateName);
                    var templateSource = new ResolutionService(scriptContext).Resolve(TemplateSource);
                    var template = new TemplateService().Resolve(templateFrom, templateLanguage, templateName, templateSource, scriptContext.CurrentEnquiry, scriptContext.Property, scriptContext);
                    // The recipient is the configured address, not the landlord address that
                    // GetLandlordEmailAddress found for the verification row.
                    ScriptEngineSendMail.SendEmail("", landlordEmail, template, scriptContext.CurrentEnquiry, SaveAuditRecord, scriptContext.ProgramId, fromEmail, uniqueId);
                    logger.Info("Exiting from ScriptEngine CheckAvailability method");
                }
                else if (programQuery != null)
                {
                    logger.Info("Exiting from ScriptEngine CheckAvailability method as the program query with id: " + programQuery.pqProgramId + " is not in running state");
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error occurred while executing ScriptEngineCheckAvailability with exception: " + ex?.ToString());
            }
        }

        /// <summary>
        /// Saves the verification row and then its chase audit. Saving the row first is what gives
        /// it a generated ID for the audit to reference.
        /// </summary>
        private void PostEmailApartmentVerification(ScriptContext scriptContext)
        {
            ILog logger = LogManager.GetLogger("ScriptsLog");

            try
            {
                logger.Info("Save EmailApartmentVerification");
                var emailApartmentVerification = new EmailApartmentVerification
                {
                    avFrom = ConfigurationManager.AppSettings["FromAddressForAssigneeEmail"],
                    avDisplayTo = scriptContext.CurrentEnquiry.enLastEmailSentTo,
                    avTo = scriptContext.CurrentEnquiry.enLastEmailSentTo,
                    avCC = scriptContext.CurrentEnquiry.enLastEmailCCTo,
                    avSubject = "ENQ = #<" + scriptContext.CurrentEnquiry.enCode + "># An enquiry has been received for your property",
                    avEnquiryRef = scriptContext.CurrentEnquiry.enCode,
                    avDraft = 0,
                    avActionRequired = 1,
                    avUserAssigned = scriptContext.CurrentEnquiry.enEDUserAssigned,
                    avDateSent = DateTime.Now,
                    avPageName = RandomString(50),
                    avDateFrom = DateTime.Now,
                    avDateTo = DateTime.Now,
                    avDateHeldUntil = DateTime.Now,
                    avDayRate = "Day Rate to be inserted",
                    avCancellationPolicy = "Cancellation Policy to be inserted",
                    avComments = "",
                    avPropertyId = scriptContext.Property.prPropertyCode,
                    avLandLordEmailAddress = GetLandlordEmailAddress(scriptContext),
                    avPropertyName = scriptContext.Property.prName,
                    avTCAccepted = 0
                };
                scriptContext.VelbeVoEntities.EmailApartmentVerifications.Add(emailApartmentVerification);
                scriptContext.VelbeVoEntities.SaveChanges();

                // The ID is read after SaveChanges, which is when Entity Framework fills in the
                // store-generated key.
                InsertLandlordChaseAudit(emailApartmentVerification.ID, scriptContext);
            }
            catch (Exception ex)
            {
                logger.Error("Error occurred in PostEmailApartmentVerification in scripts with exception: " + ex);
            }
        }

        /// <summary>
        /// Scans every contact of type "Reservations" and keeps the last one found. It returns an
        /// empty string when none match.
        /// </summary>
        private string GetLandlordEmailAddress(ScriptContext scriptContext)
        {
            ILog logger = LogManager.GetLogger("ScriptsLog");
            logger.Info("entered into GetLandlordEmailAddress method");
            var contactDetails = JsonConvert.DeserializeObject<WindowsService.Services.PropertyJsonEntity>(GetPropertyAddressDetails(scriptContext.Property.prPropertyCode)).Contacts;
            var landlordEmail = "";
            foreach (var item in contactDetails)
            {
                if (item.Type == "Reservations")
                {
                    landlordEmail = item.Email;
                }
            }
            logger.Info("landlord email address for enquiry reference " + scriptContext.CurrentEnquiry.enCode + " is: " + landlordEmail);
            return landlordEmail;
        }

        /// <summary>
        /// Returns the trimmed response body, or null if the request fails or there is no stream.
        /// </summary>
        private string GetPropertyAddressDetails(int? propertyCode)
        {
            ILog logger = LogManager.GetLogger("ScriptsLog");
            try
            {
                logger.Info("Entered into GetPropertyAddressDetails in scripts for propertyCode: " + propertyCode);
                var receiveStream = System.Net.WebRequest.Create(VelbeVoConstants.TasUrl + "/datahub/velbevo/api/Properties/" + propertyCode).GetResponse().GetResponseStream();
                if (receiveStream != null)
                    return new StreamReader(receiveStream).ReadToEnd().Trim();
            }
            catch (Exception ex)
            {
                logger.Error("Error occurrred in GetPropertyAddressDetails method with exception: " + ex);
            }
            return null;
        }

        private static readonly RandomNumberGenerator RandomGenerator = RandomNumberGenerator.Create();
        private string RandomString(int size)
        {
            ILog logger = LogManager.GetLogger("ScriptsLog");
            logger.Info("entered into RandomString method");
            var builder = new StringBuilder();
            var buffer = new byte[4];
            for (var i = 0; i < size; i++)
            {
                RandomGenerator.GetBytes(buffer);
                // Maps four random bytes to one of the 26 letters A–Z. For example, a value of 27
                // gives 27 % 26 = 1, which is 65 + 1, the letter 'B'.
                var ch = Convert.ToChar(65 + (int)(BitConverter.ToUInt32(buffer, 0) % 26));
                builder.Append(ch);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Links the audit to the verification ID and records the time sent. A failure here is
        /// logged and swallowed, which leaves the verification row saved without an audit.
        /// </summary>
        private void InsertLandlordChaseAudit(int verificationId, ScriptContext scriptContext)
        {
            ILog logger = LogManager.GetLogger("ScriptsLog");
            try
            {
                logger.Debug("Entered into Insert Landlord Chase Audit Method");
                logger.Debug("Verification Id: " + verificationId);
                var landlordChaseAudit = new LandlordChaseAudit
                {
                    lc_VerificationId = verificationId,
                    lc_CheckAvailabilityDateSent = DateTime.Now
                };
                scriptContext.VelbeVoEntities.LandlordChaseAudits.Add(landlordChaseAudit);
                scriptContext.VelbeVoEntities.SaveChanges();
            }
            catch (Exception ex)
            {
                logger.Error("Error occurred in InsertLandlordChaseAudit method with exception: " + ex);
            }
        }
    }
}
