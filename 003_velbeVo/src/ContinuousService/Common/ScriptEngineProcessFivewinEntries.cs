/*
 * Runs this node's child script nodes once for every booking reference listed on the current
 * enquiry. The comma-separated reference field is split. For each reference and each child, the
 * booking details are fetched as JSON over HTTP, deserialized and placed on the shared
 * ScriptContext.BookingDetails before the child is executed, so children read the booking from the
 * context rather than from arguments. A failure for one child is logged and may trigger a
 * notification mail, and processing then continues with the next child and reference.
 */
using velbeVo.Common;
using velbeVo.ContinuousService.Common.Models;
using velbeVo.ContinuousService.Common.ScriptEngine;
using log4net;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;


namespace velbeVo.ContinuousService.Common
{
    /// <summary>
    /// script engine process fivewin entries
    /// </summary>
    public class ScriptEngineProcessFivewinEntries: ScriptEngineBaseNode
    {
        /// <summary>
        /// script engine process fivewin entries constructor
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="saveAuditRecord"></param>
        public ScriptEngineProcessFivewinEntries(XmlNode xmlNode, Action<string, int> saveAuditRecord)
            : base(xmlNode, saveAuditRecord)
        {
        }

        /// <summary>
        ///  Excecution of Script Engine Process Fivewin Entries 
        /// </summary>
        /// <param name="scriptContext"></param>
        public override void Execute(ScriptEngine.ScriptContext scriptContext)
        {
            ILog log = log4net.LogManager.GetLogger("ScriptsLog");
            log.Debug("Started Executing ScriptEngine Process Multiple FivewinEntries");
            try
            {
               // Without a current enquiry there are no references to read, so no child runs and
               // only an info line is written.
               if (scriptContext.CurrentEnquiry != null)
                {
                    log.Info("Current enquiry in ScriptEngineProcessFivewinEntries is: " + scriptContext.CurrentEnquiry.enCode.ToString());
                    string fivewinRef = scriptContext.CurrentEnquiry.enECFiveStarRef;
                    log.Info("FiveStar reference value is: " + fivewinRef);
                    if (!string.IsNullOrEmpty(fivewinRef))
                    {
                        // Splitting keeps spaces and empty pieces: "A1, B2,," gives "A1", " B2",
                        // "" and "". The spaces are removed by Trim when the URL is built, and
                        // blank pieces are skipped by the whitespace check inside the child loop.
                        var fivewinRefList = fivewinRef.Split(',').ToList();
                        foreach (var fivewinRefValue in fivewinRefList.ToList())
                        {
                            try
                            {
                                log.Info("Executing fivewin reference value " + fivewinRefValue + " in ProcessFivewinDetails");
                                // The booking is requested again for each child, so two references
                                // and three children make six requests, and each child runs with
                                // the booking just fetched for the current reference.
                                foreach (var child in Children.ToList())
                                {
                                    try
                                    {
                                        if (!string.IsNullOrWhiteSpace(fivewinRefValue))
                                        {
                                            var Fivewinurl = ConfigurationManager.AppSettings["FivewinUrl"];
                                            log.Info("Fivewin url: " + Fivewinurl);
                                            log.Info("Getting fivewin details for fivewin booking reference: " + fivewinRefValue);
                                            // The Token app setting travels as a query parameter;
                                            // the line logged below leaves it out.
                                            var reqUrl = Fivewinurl + "/FivewinApi/GetBookingDetails?fiveStarRef=" + fivewinRefValue.Trim() + "&token=" + ConfigurationManager.AppSettings["Token"];
                                            log.Info(Fivewinurl + "/FivewinApi/GetBookingDetails?fiveStarRef=" + fivewinRefValue.Trim());
                                            WebRequest request = WebRequest.Create(reqUrl);
                                            // A WebProxy with no address sends the request
                                            // straight to the host instead of through the system
                                            // default proxy.
                                            request.Proxy = new WebProxy();// added this statement because if not will hang on some network
                                            BookingDetails fivewinBookingDetails;
                                            string result;
                                            // GetResponse throws for HTTP error statuses and
                                            // network failures, and that lands in the per-child
                                            // catch below; the response and the reader are both
                                            // disposed before the body is parsed.
                                            using (var response = request.GetResponse())
                                            using (var reader = new StreamReader(response.GetResponseStream()))
                                            {
                                                result = reader.ReadToEnd();
                                            }
                                            result = result.Trim();
                                            fivewinBookingDetails = Newtonsoft.Json.JsonConvert.DeserializeObject<BookingDetails>(result);

                                            // When the body deserializes to null, the child is
                                            // skipped with no log entry and no error.
                                            if (fivewinBookingDetails != null)
                                            {
                                                log.Info("assigning the fivewin booking details to script variable for velbevo enquiry: " + scriptContext.CurrentEnquiry.enCode.ToString());
                                                // This value is never cleared here, so after the
                                                // loops the context still holds the last booking
                                                // that was fetched and deserialized successfully.
                                                scriptContext.BookingDetails = fivewinBookingDetails;
                                                child.Execute(scriptContext);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any failure in fetching, parsing or running the child
                                        // ends only this child's attempt, and the loops go on.
                                        log.Error("error occurred in ScriptEngineIterate with exception: " + ex);
                                        log.Info("SendFivewinErrorNotifications value: " + ConfigurationManager.AppSettings["SendFivewinErrorNotifications"]);
                                        // The notification is sent only when the setting is
                                        // exactly the lower-case string "true" and the enquiry's
                                        // enFivewinReminder has no value.
                                        if (ConfigurationManager.AppSettings["SendFivewinErrorNotifications"] == "true")
                                        {
                                            log.Info("checking fivewin reminder value for enquiry: " + scriptContext.CurrentEnquiry.enFivewinReminder.ToString());
                                            if (!scriptContext.CurrentEnquiry.enFivewinReminder.HasValue)
                                            {
                                                log.Info("Sending fivewin notification mail");
                                                ScriptEngineSendMail.SendFivewinNotificationMail(scriptContext);
                                            }
                                        }
                                    }
                                }
                            }
                            catch(Exception ex)
                            {
                                // Catches failures outside the per-child handler, such as copying
                                // Children, and moves on to the next reference.
                                log.Error("Error occurred in ScriptEngineProcessFivewinEntries with exception: "+ex);
                            }

                        }

                    }
                }
                else
                {
                    log.Info("Enquiry in ScriptEngineProcessFivewinEntries is null");
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the caller carries on as if the node
                // finished normally.
                log.Error("Error occurred in iterating fivewin entries in ScriptEngineProcessFivewinEntries with exception: " + ex);
            }
        }

    }
}
