using velbeVo.Common;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using velbeVo.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;

namespace velbeVo.Controllers
{
    public class GdprDetailsController : Controller
    {
        // GET: GdprDetails
        /// <summary>
        /// Auto delete.
        /// </summary>
        /// <param name="token">Token.</param>
        /// <param name="source">Source.</param>
        /// <param name="createdDate">Created date.</param>
        /// <param name="lastUpdatedDate">Last updated date.</param>
        /// <param name="lastDays">Last days.</param>
        /// <param name="email">Email.</param>
        public ActionResult Autodelete(string token, string source, DateTime? createdDate, DateTime? lastUpdatedDate, int? lastDays, string email)
        {
            bool isUnauthorizedRequest = false;
            try
            {
                // The token is masked in the log; the other parameters are logged as given.
                LoggingManager.Info($"Entering GDPR controller with token = {(token == null ? null : "***")}, source = {source}, cretedDate = {createdDate}, lastUpdatedDate = {lastUpdatedDate}, lastdays = {lastDays}, email = {email}");
                var roleCookie = Request.Cookies["Role"];
                if (roleCookie != null)
                {
                    // Only the cookie's first value is read, and it is HTML-encoded before the
                    // role comparison.
                    var role = Server.HtmlEncode(roleCookie.Values[0]);
                    if (role == "Admin" || role == "SuperAdmin")
                    {
                        if (token == ConfigurationManager.AppSettings["Token"])
                        {
                            DateTime? lastActionedDate = DateTime.Today.AddDays(-30);


                            velbeVoEntities db = new velbeVoEntities();
                            // CommandTimeout is in seconds and covers the long unfiltered enquiry
                            // query.
                            db.Database.CommandTimeout = 10000;

                            List<Enquiry> enquires = null;

                            if (!string.IsNullOrEmpty(email))
                            {
                                LoggingManager.Info("Getting enquires with respect to email - " + email + " at " + DateTime.Now.ToString("h:mm tt"));
                                // Case-insensitive substring match, so a partial address can match
                                // many enquiries.
                                enquires = db.Enquiries.Where(x => x.enTREmailAddress.ToLower().Contains(email.ToLower())).ToList();
                                LoggingManager.Info("Got " + enquires.Count + " enquires with respect to email - " + email + " at " + DateTime.Now.ToString("h:mm tt"));
                            }
                            // A null or zero lastDays means 30 days. Otherwise the cutoff is today
                            // minus lastDays, e.g. 7 keeps enquiries actioned in the past week.
                            lastActionedDate = lastDays == 0 || !lastDays.HasValue ? DateTime.Today.AddDays(-30) : DateTime.Today.AddDays(-lastDays.Value);
                            LoggingManager.Info("Getting enquires between " + DateTime.Now.ToString() + " and " + lastActionedDate.ToString() + " at " + DateTime.Now.ToString("h:mm tt"));
                            // When the email step ran, its list is narrowed in memory; otherwise
                            // the date filter runs as a database query.
                            enquires = enquires == null ? db.Enquiries.Where(x => x.enEDDateLastActioned >= lastActionedDate).ToList() : enquires.Where(x => x.enEDDateLastActioned >= lastActionedDate).ToList();
                            LoggingManager.Info("Got " + enquires.Count + " enquires between " + DateTime.Now.ToString() + " and " + lastActionedDate.ToString() + " at " + DateTime.Now.ToString("h:mm tt"));

                            if (createdDate.HasValue && lastUpdatedDate.HasValue)
                            {
                                LoggingManager.Info("Getting enquires between " + createdDate.ToString() + " and " + lastUpdatedDate.ToString() + " at " + DateTime.Now.ToString("h:mm tt"));
                                // Applies only when both dates are given. lastUpdatedDate is
                                // compared with the last-actioned date, not the added date.
                                enquires = enquires.Where(x => x.enEDDateAdded >= createdDate && x.enEDDateLastActioned >= lastUpdatedDate).ToList();
                                LoggingManager.Info("Got " + enquires.Count + " enquires between " + createdDate.ToString() + " and " + lastUpdatedDate.ToString() + " at " + DateTime.Now.ToString("h:mm tt"));
                            }

                            if (!string.IsNullOrEmpty(source))
                            {
                                var effectiveEnquires = new List<Enquiry>();
                                LoggingManager.Info("Getting enquires with respect to the source" + source + " at " + DateTime.Now.ToString("h:mm tt"));
                                // A '*' in source means every id that SourceService.GetSourceIds
                                // returns for the text with stars removed. Without it a single
                                // exact id must be found.
                                if (source.Contains('*'))
                                {
                                    source = source.Replace("*", "");
                                    var sourceIds = SourceService.GetSourceIds(source);
                                    if (sourceIds.Count() > 0)
                                    {
                                        foreach (var sourceId in sourceIds)
                                        {
                                            effectiveEnquires.AddRange(enquires.Where(x => x.enEDSourceCode == sourceId).ToList());
                                        }
                                    }
                                }
                                else
                                {
                                    var sourceId = SourceService.GetSourceId(source);
                                    if (sourceId != null && sourceId > 0)
                                    {
                                        effectiveEnquires.AddRange(enquires.Where(x => x.enEDSourceCode == sourceId).ToList());
                                    }
                                }

                                // When no source id matches, the result is an empty list, not the
                                // unfiltered one.
                                enquires = effectiveEnquires;
                                LoggingManager.Info("Got " + enquires.Count + " enquires with respect to the source" + source + " at " + DateTime.Now.ToString("h:mm tt"));
                            }

                            List<GdprDetails> listGdprDetails = new List<GdprDetails>();
                            foreach (var enquireObject in enquires)
                            {
                                var gdprObj = new GdprDetails { EnquiryRef = enquireObject.enCode.ToString(), TravellerEmail = enquireObject.enTREmailAddress, Source = SourceService.GetSourceName(enquireObject.enEDSourceCode), EnquiryStatus = enquireObject.enManualStatus, DepartureDate = enquireObject.enEDDepartureDate, FivestarRef = enquireObject.enECFiveStarRef,
                                    FileName = db.tbl_UserStatus.Where(x => x.Email == enquireObject.enTREmailAddress && x.FileName != null).OrderByDescending(x => x.ID).Select(x => x.FileName).FirstOrDefault() };
                                listGdprDetails.Add(gdprObj);
                            }

                            foreach (var gdprObject in listGdprDetails)
                            {
                                if (!string.IsNullOrEmpty(gdprObject.FivestarRef))
                                {
                                    try
                                    {
                                        // FivestarRef holds comma-separated numeric ids, e.g.
                                        // "12,34" yields "StatusA, StatusB". A non-numeric id
                                        // throws in int.Parse, stops the rest of this record's ids
                                        // and keeps what was appended so far; other records carry
                                        // on.
                                        List<string> fiveStarRefIds = gdprObject.FivestarRef.Split(',').ToList();
                                        for (int i = 1; i <= fiveStarRefIds.Count; i++)
                                        {
                                            LoggingManager.Info("Getting fivestar status for Id = " + fiveStarRefIds[i - 1] + " at " + DateTime.Now.ToString("h:mm tt"));
                                            gdprObject.FiveStarStatus += GetFiveStarStatus(int.Parse(fiveStarRefIds[i - 1]));
                                            // The separator goes only between entries, never after
                                            // the last.
                                            if (i != fiveStarRefIds.Count)
                                            {
                                                gdprObject.FiveStarStatus += ", ";
                                            }
                                            LoggingManager.Info("Got fivestar status for Id = " + fiveStarRefIds[i - 1] + " at " + DateTime.Now.ToString("h:mm tt"));
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LoggingManager.Error(ex.Message + " Error occured while getting fivestar status for Id = " + gdprObject.FivestarRef);
                                    }
                                }
                            }


                            ViewBag.Source = source;
                            ViewBag.Token = token;
                            // Day without zero padding, then abbreviated month and four-digit
                            // year, e.g. day 5 of March gives "5Mar" followed by the year.
                            ViewBag.CreatedDate = createdDate != null ? createdDate.Value.Day + createdDate.Value.ToString("MMM") + createdDate.Value.ToString("yyyy") : null;
                            ViewBag.LastUpdatedDate = lastUpdatedDate != null ? lastUpdatedDate.Value.Day + lastUpdatedDate.Value.ToString("MMM") + lastUpdatedDate.Value.ToString("yyyy") : null;
                            ViewBag.LastDays = lastDays;
                            ViewBag.Email = email;

                            return View(listGdprDetails);
                        }
                        else
                        {
                            LoggingManager.Info("Invalid token value");
                            // Set before throwing so the catch below can tell this 401 apart from
                            // other errors.
                            isUnauthorizedRequest = true;
                            throw new HttpException(401, "Unauthorized access");
                        }
                    }
                    else
                    {
                        // A role cookie holding any role other than Admin or SuperAdmin is sent to
                        // login.
                        return RedirectToAction("Login", "Account");
                    }
                }
            }
            catch (Exception ex)
            {
                // The flag separates the token failure thrown above from any other error: only
                // that case leaves as a 401, and every other exception is logged and falls through
                // to the login redirect.
                if (isUnauthorizedRequest)
                {
                    LoggingManager.Info("Unauthorized access in FormSubmit method");
                    throw new HttpException(401, "Unauthorized access");
                }
                LoggingManager.Error("Error occurred in gdpr with exception: " + ex);
            }
            // Reached when there is no role cookie, or after a logged non-401 error.
            return RedirectToAction("Login", "Account");
        }

        /// <summary>
        /// Returns an empty string when the call fails or the body deserializes to null, so the
        /// caller still appends its ", " separator for that reference.
        /// </summary>
        private string GetFiveStarStatus(int refId)
        {
            try
            {
                LoggingManager.Info("Getting five star details with refernceId " + refId.ToString() + " in GDPR details controller");
                string fivestarUrl = ConfigurationManager.AppSettings["FivewinUrl"];
                LoggingManager.Info("Fivewin url: " + fivestarUrl);
                WebRequest wrGETURL = WebRequest.Create(fivestarUrl + "/FivewinApi/GetBookingDetails?fiveStarRef=" + refId.ToString() + "&token=" + ConfigurationManager.AppSettings["Token"]);
                // A WebProxy with no address sends the request directly instead of through the
                // default proxy.
                wrGETURL.Proxy = new WebProxy();
                StreamReader objReader = new StreamReader(wrGETURL.GetResponse().GetResponseStream());
                string output = objReader.ReadToEnd().Trim();
                GDPRBookingDetails fiveStarBookingDetails = JsonConvert.DeserializeObject<GDPRBookingDetails>(output);
                if (fiveStarBookingDetails != null)
                {
                    LoggingManager.Info("assigning the fivewin booking status ");
                    return fiveStarBookingDetails.BookingStatus;
                }
                else
                {
                    LoggingManager.Info("fivewin booking status was not found");
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("error occurred while getting fivestar status with exception: " + ex);
            }
            return "";
        }

        /// <summary>
        /// Returns the property codes linked to this id as a JSON array, "[]" when there are none.
        /// </summary>
        public string GetVelbeVoShortlistedProperties(int? velbeVoId)
        {
            using (velbeVoEntities db = new velbeVoEntities())
            {
                var velbeVoShortlistedProperties = db.Properties.Where(p => p.prEnCode == velbeVoId).Select(p => p.prPropertyCode).ToList();
                return JsonConvert.SerializeObject(velbeVoShortlistedProperties);
            }
        }
    }

    /// <summary>
    /// Shape of the GetBookingDetails JSON; this controller reads only BookingStatus.
    /// </summary>
    public class GDPRBookingDetails
    {
        public string BookingCode { get; set; }
        public string BookingStatus { get; set; }
        public DateTime? ArrivalDate { get; set; }
        public DateTime? DepartureDate { get; set; }
        public string NumberOfNights { get; set; }
        public string GuestName { get; set; }
        public string VelbevoRef { get; set; }
        public string AdditionalInfo { get; set; }
        public string PropertyAddress { get; set; }
        public string PropertyCode { get; set; }
        public string PropertyReference { get; set; }
        public string PropertyName { get; set; }
        public string PropertyType { get; set; }
    }
}
