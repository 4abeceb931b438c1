/*
 * Serves an admin GDPR page and its AJAX endpoints. Index checks a "Role" cookie and shows the
 * view only for Admin or SuperAdmin; otherwise it sends the user to the login page.
 * ValidateEmailsFromDb checks a comma-separated email list against the newest tbl_UserStatus row
 * for each address and returns per-email results as JSON. SubmitConfirmation and
 * SubmitGDPRConfirmation map an exact status phrase to MatchFormApiController calls that send a
 * copy of the data, delete it, or both. Errors are logged and not rethrown.
 */
using Newtonsoft.Json;
using velbeVo.Common;
using velbeVo.Dal.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web;
using System.Web.Mvc;

namespace velbeVo.Controllers
{
    public class GdprDataController : Controller
    {
        //
        // GET: //GdprData
        public ActionResult Index()
        {
            try
            {
                LoggingManager.Info("GdprData List");
                HttpCookie CheckCookie = Request.Cookies["Role"];
                if (CheckCookie != null)
                {
                    // Only the first value in the cookie is read, and it is HTML-encoded before
                    // the exact, case-sensitive role comparison.
                    string RoleId = Server.HtmlEncode(CheckCookie.Values[0]);
                    if (RoleId == "Admin" || RoleId == "SuperAdmin")
                    {
                        return View();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // Reached when the cookie is missing, the role is anything else, or an exception was
            // logged.
            return RedirectToAction("Login", "Account");
        }
        
        [HttpPost]
        [Authorize(Roles = "Admin,SuperAdmin")]
        public string ValidateEmailsFromDb(SubmitInfo info)
        {
            try
            {
                using (velbeVoEntities dbContext = new Dal.Models.velbeVoEntities())
                {
                    var arrEmails = info.usersemails.Split(',');
                    List<EmailRecord> listStatus = new List<EmailRecord>();
                  
                    foreach (var email in arrEmails)
                    {
                        if (!string.IsNullOrEmpty(email))
                        {                          
                            // Ordering by ID descending makes FirstOrDefault return the most
                            // recent status row for the address, so older rows are ignored.
                            var user = dbContext.tbl_UserStatus.OrderByDescending(x => x.ID).FirstOrDefault(x => x.Email == email);
                            if (user != null)
                            {
                                if (user.Status == info.status)
                                {
                                    // A matching status still counts as not found when it is a
                                    // delete status and NextAction is null. For example, status
                                    // "Delete my Information" with NextAction null gives "No
                                    // Record is found".
                                    if (!((info.status.Contains("Delete")) && (user.NextAction == null))) //check if record marke deletion or not? 
                                    {
                                        // The found branch reports the stored email, while the
                                        // other branches echo the input email.
                                        EmailRecord entity = new EmailRecord { Email = user.Email, Message = "Record existed with this EmailId" };
                                        listStatus.Add(entity);
                                    }
                                    else
                                    {
                                        EmailRecord entity = new EmailRecord { Email = email, Message = "No Record is found with this EmailId" };
                                        listStatus.Add(entity);
                                    }
                                }
                                else
                                {
                                    EmailRecord entity = new EmailRecord { Email = email, Message = "No Record is found with this EmailId" };
                                    listStatus.Add(entity);
                                }
                            }
                            else
                            {
                                EmailRecord entity = new EmailRecord { Email = email, Message = "No Record is found with this EmailId" };
                                listStatus.Add(entity);
                            }
                        }
                    }
                    // Output is a JSON array of {Message, Email} objects, one for each non-empty
                    // input entry, in input order.
                    return JsonConvert.SerializeObject(listStatus);
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error("Error occurred in ValidateEmailsFromDb" + e);
                LoggingManager.Error(e);
            }
            // Null is returned only after an exception, so callers must handle an empty response.
            return null;
        }

            [HttpPost]
            [Authorize(Roles = "Admin,SuperAdmin")]
            public string SubmitConfirmation(SubmitInfo info)
            {
            {
                try
                {
                    using (velbeVoEntities dbContext = new Dal.Models.velbeVoEntities())
                        {
                            // Status must match one of three exact phrases; any other value does
                            // nothing and still returns null.
                            if (info.status == "Retain my Information AND Send me a copy")
                            {
                                MatchFormApiController.SendCopyOfInformation(info.usersemails);
                        }
                        else if (info.status == "Delete my Information")
                            {
                                MatchFormApiController.DeleteInformation(info.usersemails);
                        }

                        else if (info.status == "Delete my Information but also send me a copy")
                        {
                            // The copy is requested first and deletion second for the combined
                            // option.
                            MatchFormApiController.SendCopyOfInformation(info.usersemails);
                            MatchFormApiController.DeleteInformation(info.usersemails);
                        }
                    }               
                }
                catch (Exception e)
                {
                    LoggingManager.Error("Error occurred in SubmitConfirmation" + e);
                    LoggingManager.Error(e);
                }
                // Null is returned on success and on failure alike.
                return null;
            }
            }

        [HttpPost]
        [Authorize(Roles = "Admin,SuperAdmin")]
        public string SubmitGDPRConfirmation(List<MatchFormApiController.GDPRData> gDPRs, string status)
        {
            {
            
        try
            {
                if (gDPRs != null)
                {
                    // Only rows the admin marked as selected are acted on; unselected rows are
                    // dropped before both sending and deleting.
                    gDPRs = gDPRs.Where(x => x.IsSelected == true).ToList();
                    string emails = "";
                    // Builds a comma-joined list, with a comma added only once the string is
                    // non-empty. For example, a@x and b@y give "a@x,b@y".
                    gDPRs.ForEach(x => emails += (string.IsNullOrEmpty(emails) ? "" : ",") + x.Email);
                    LoggingManager.Info(emails.ToString());
                    if (status == "Retain my Information AND Send me a copy")
                    {
                        // Sending takes the GDPRData objects, while deletion below takes the
                        // joined email string.
                        MatchFormApiController.SendGDPRData(gDPRs);
                    }
                    else if (status == "Delete my Information")
                    {
                        MatchFormApiController.DeleteInformation(emails.ToString());
                    }

                    else if (status == "Delete my Information but also send me a copy")
                    {

                        MatchFormApiController.SendGDPRData(gDPRs);
                        MatchFormApiController.DeleteInformation(emails.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, not the full exception.
                LoggingManager.Error(ex.Message);
            }
            // An empty string is returned whether or not the work succeeded.
            return "";
        }

            }
        #region Classes

        /// <summary>
        /// Request model: usersemails holds comma-separated addresses and status holds one of the
        /// exact status phrases.
        /// </summary>
        public class SubmitInfo
        {
            public string usersemails { get; set; }
            public string status { get; set; }
        }
        /// <summary>
        /// One result row for ValidateEmailsFromDb, pairing an email with its found or not-found
        /// message.
        /// </summary>
        public class EmailRecord
        {
            public string Message { get; set; }
            public string Email { get; set; }
        }
            #endregion
        }
}
