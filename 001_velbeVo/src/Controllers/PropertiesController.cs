/*
 * Shortlists properties for an enquiry by fetching them from a remote property data service into
 * the Properties table, lists email templates for an enquiry, fills property placeholders in
 * templates, and serves note pages reached through tokenized links. Most template selectors return
 * templates whose source description matches the enquiry's source, with the ALL source's templates
 * appended. When nothing matches, they return templates of the DEFAULT or ALL source instead.
 * GetPropertyDetails builds note links carrying Utilities.NotesLinkToken, and the four anonymous
 * note actions serve a request only when its token equals that value. Methods share no instance
 * state, open a database context per call where they need one, and most catch and log failures
 * instead of throwing.
 */
using velbeVo.ContinuousService.Common.Entities;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using velbeVo.Entities;
using velbeVo.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using velbeVo.Common;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace velbeVo.Controllers
{
    /// <summary>
    /// The controller keeps no fields. Data lives in the database, the remote property service and
    /// the search index updated through SolrService. Results go back as JSON text, plain strings or
    /// rendered views rather than typed action results, except SavePrivateNotes.
    /// </summary>
    public class PropertiesController : Controller
    {
        #region Actions
        /// <summary>
        /// Shortlists one property for an enquiry. If a row for the same enquiry and property code
        /// already exists, the method returns "Success" straight away, with no remote call, no
        /// tracking record and no reindex. Otherwise it fetches the property from the remote
        /// service, stores it, saves, and reindexes the enquiry. Any exception, such as a failed
        /// HTTP call or JSON that does not fit PropertyJsonEntity, is logged and turns into
        /// "Failure".
        /// </summary>
        [Authorize]
        public string AddSpecificApartment(int enqRef, int propertyId)
        {
            try
            {
                LoggingManager.Info("Add Specific Apartment of property Id: " + propertyId);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    Property queryItem = db.Properties.FirstOrDefault(x => x.prEnCode == enqRef && x.prPropertyCode == propertyId);
                    if (queryItem == null)
                    {
                        // Stored on the row as its popup link; GetPropertyDetails later puts this
                        // value in place of ##PropertyDetailsUrl##.
                        var externalLink = VelbeVoConstants.NewTasUrl + "#/property?id=" + propertyId + "?popupClass=true";
                        // This is the same endpoint GetPropertyAddressDetails reads.
                        // WebRequest.GetResponse throws a WebException when the request fails or
                        // the server answers with an error status, and the catch below turns that
                        // into "Failure".
                        var dataUrlString = VelbeVoConstants.TasUrl + "/datahub/velbevo/api/Properties/" + propertyId;
                        var req = WebRequest.Create(dataUrlString);
                        using var response = req.GetResponse();
                        var stream = response.GetResponseStream();
                        if (stream != null)
                        {
                            // The whole body is read, trimmed and mapped by Json.NET. The name,
                            // description, cancellation policy, currency, priority and deposit
                            // policy from the service all feed the new row.
                            var entity = JsonConvert.DeserializeObject<PropertyJsonEntity>(new StreamReader(stream).ReadToEnd().Trim());
                            // Tracking needs the UserName cookie. Its first value is HTML-encoded
                            // before being recorded. A missing cookie skips tracking but does not
                            // stop the insert.
                            var username = Request.Cookies["UserName"];
                            if (username != null)
                            {
                                var user = Server.HtmlEncode(username.Values[0]);
                                TrackingAPI.InsertTrackingRecord("Added Property",
                                    new Dictionary<string, string> { { "User", user }, { "PropertyName", entity.Name }, { "EnquiryCode", enqRef.ToString() } });
                            }
                            // prCurrentProposal is set to 1 because GetPropertyDetails only fills
                            // templates from rows with that value. The date added and the client
                            // requested date both take the server's local clock. prUTCDateAdded
                            // keeps the text returned by Utilities.GetUTCDifference, which
                            // GetPropertyDetails prints in brackets after both dates.
                            var property = new Property
                            {
                                prEnCode = enqRef,
                                prPropertyCode = propertyId,
                                prCurrentProposal = 1,
                                prShortDescription = entity.Name,
                                prName = entity.Name,
                                prPropertyPopUpHTML = externalLink,
                                prLongDescription = entity.Desc,
                                prDateAdded = DateTime.Now,
                                prCancellationPolicy = entity.CancellationPolicy,
                                prCurrency = entity.Currency,
                                prClientRequestedDate = DateTime.Now,
                                prPriority = entity.Priority,
                                prUTCDateAdded = Utilities.GetUTCDifference(),
                                prDepositPolicy = entity.DepositPolicy

                            };
                            db.Properties.Add(property);
                        }
                        // The save comes before the reindex, so the index update starts only after
                        // the new row has been committed.
                        db.SaveChanges();

                        //Insert
                        var sss = new SolrService();
                        // Reindexing happens only on this insert path; the early return for an
                        // already shortlisted property leaves the index untouched.
                        sss.AddEnquiry(enqRef);
                    }
                    return "Success";
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return "Failure";
        }

        /// <summary>
        /// Lists live CHECK AVAILABILITY templates for an enquiry. There are three tiers: templates
        /// whose source matches the enquiry's source exactly, then templates that match only
        /// partially, and, when neither exists, templates of the DEFAULT or ALL source. The ALL
        /// source's live templates are added to whichever matched tier is returned. The result is a
        /// JSON array, or null on any error.
        /// </summary>
        [Authorize]
        public string GetTemplatesBySourceForCheckAvailability(int enqref)
        {
            try
            {
                LoggingManager.Debug("Entering into GetTemplatesBySourceForCheckAvailability method" + enqref);
                List<EmailTemplatesEntity> emailTemplatesEntity;
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    // This is null when no enquiry has this code, and that null is passed on to
                    // SourceService.GetSourceName.
                    var sourceCode = db.Enquiries.FirstOrDefault(x => x.enCode == enqref)?.enEDSourceCode;
                    var sourceDescription = SourceService.GetSourceName(sourceCode).ToUpper();
                    // ID of the source named ALL according to SourceService; in this method it is
                    // used only by the final fallback query.
                    var allSourceCode = SourceService.GetSourceId("ALL");
                    var sourceEntity = new List<EmailTemplatesEntity>();
                    var sourceEntity1 = new List<EmailTemplatesEntity>();
                    // Deferred query: nothing runs until ToList in the loop below. A correlated
                    // subquery fetches each template's source description and upper-cases it in
                    // the database, so both sides of the matching are upper case. Templates of
                    // every status are loaded, and the live-status test happens in memory.
                    var emailTemplates = db.EmailTemplates
                        .Where(x => x.etTemplateType.ToUpper().Trim() == "CHECK AVAILABILITY")
                        .Select(x => new EmailTemplatesEntity
                        {
                            ID = x.ID,
                            etCode = x.etCode,
                            etSoCode = x.etSoCode,
                            etSoDescription = db.Sources.FirstOrDefault(y => y.soCode == x.etSoCode).soDescription.ToUpper(),
                            etStatus = x.etStatus,
                            etSubject = x.etSubject
                        });
                    foreach (var emailTemplate in emailTemplates.ToList())
                    {
                        // A template is skipped if it has no source description or is not live. If
                        // the enquiry has no source description, every template is skipped.
                        if (emailTemplate.etSoDescription != null && sourceDescription != null && emailTemplate.etStatus == "L" )
                        {
                            // The two tests run in opposite directions. m treats the template's
                            // description as a pattern searched anywhere in the enquiry's source.
                            // matchexact treats the enquiry's source as an anchored pattern over
                            // the template's description. With template "WEB|PHONE" and source
                            // "WEB", m succeeds and matchexact fails, so the template is a partial
                            // match. With template "WEB", both succeed and the exact branch takes
                            // it. A description that is not a valid pattern throws
                            // ArgumentException, which the outer catch turns into null.
                            var sourceRegex =
                                new Regex(emailTemplate.etSoDescription);
                            var matchexact = Regex.Match(emailTemplate.etSoDescription, "^" + sourceDescription + "$");
                            var m = sourceRegex.Match(sourceDescription);
                            if (matchexact.Success)
                            {
                                sourceEntity = new List<EmailTemplatesEntity>();
                                LoggingManager.Debug("Source exact match Success");
                                sourceEntity1.Add(emailTemplate);
                            }
                            else if (m.Success)
                            {
                                LoggingManager.Debug("Source Match Success");
                                sourceEntity.Add(emailTemplate);
                            }
                        }
                    }
                    // Looked up by description rather than through SourceService. These ALL
                    // templates are appended to whichever matched list is returned, and they carry
                    // only ID, code and subject.
                    var allSourceCodeValue = db.Sources.FirstOrDefault(x => x.soDescription.ToUpper() == "ALL")?.soCode;
                    var emailTemplatess = db.EmailTemplates
                        .Where(x => x.etTemplateType.ToUpper().Trim() == "CHECK AVAILABILITY" && x.etSoCode == allSourceCodeValue && x.etStatus == "L")
                        .Select(x => new EmailTemplatesEntity
                        {
                            ID = x.ID,
                            etCode = x.etCode,
                            etSubject = x.etSubject
                        }).ToList();
                    // Exact matches win over partial matches, so the two tiers never appear
                    // together in one result. Json.NET's default settings write unset properties,
                    // such as etSoCode on the appended entries, as null.
                    if (sourceEntity1.Count != 0)
                    {
                        foreach (var emailTemplateEntity in emailTemplatess)
                        {
                            sourceEntity1.Add(emailTemplateEntity);
                        }
                        var serializeObject = JsonConvert.SerializeObject(sourceEntity1);
                        return serializeObject;
                    }
                    if (sourceEntity.Count != 0)
                    {
                        foreach (var emailTemplateEntity in emailTemplatess)
                        {
                            sourceEntity.Add(emailTemplateEntity);
                        }
                        var serializeObject = JsonConvert.SerializeObject(sourceEntity);
                        return serializeObject;
                    }
                    else
                    {
                        // Fallback when no template matched. This query upper-cases the template
                        // type but does not trim it, while the queries above do both, so a stored
                        // type with surrounding spaces is treated differently here.
                        var soDefaultCode = SourceService.GetSourceId("DEFAULT");
                        emailTemplatesEntity = db.EmailTemplates
                            .Where(x => (x.etSoCode == soDefaultCode || x.etSoCode == allSourceCode) && x.etTemplateType.ToUpper() == "CHECK AVAILABILITY" &&
                                        x.etStatus == "L")
                            .Select(x => new EmailTemplatesEntity
                            {
                                ID = x.ID,
                                etCode = x.etCode,
                                etSubject = x.etSubject
                            }).ToList();
                        var serializeObject = JsonConvert.SerializeObject(emailTemplatesEntity);
                        return serializeObject;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged here, and the caller then receives null instead of JSON.
                LoggingManager.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Same three-tier selection as GetTemplatesBySourceForCheckAvailability, for GENERATE
        /// PROPOSAL templates. Here the enquiry's source description is read directly from the
        /// Sources table instead of through SourceService.
        /// </summary>
        [Authorize]
        public string GetTemplatesBySource(int enqref)
        {
            try
            {
                LoggingManager.Debug("Entering into GetTemplatesBySource method" + enqref);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    var sourceCode = db.Enquiries.FirstOrDefault(x => x.enCode == enqref)?.enEDSourceCode;
                    // Null when the enquiry or its source row is missing. The matching loop then
                    // skips every template, and the method goes straight to the DEFAULT or ALL
                    // fallback.
                    var sourceDescription = db.Sources.FirstOrDefault(x => x.soCode == sourceCode)?.soDescription.ToUpper();
                    var sourceEntity = new List<EmailTemplatesEntity>();
                    var sourceEntity1 = new List<EmailTemplatesEntity>();
                    var emailTemplates = db.EmailTemplates
                        .Where(x => x.etTemplateType.ToUpper().Trim() == "GENERATE PROPOSAL")
                        .Select(x => new EmailTemplatesEntity
                        {
                            ID = x.ID,
                            etCode = x.etCode,
                            etSoCode = x.etSoCode,
                            etSoDescription = db.Sources.FirstOrDefault(y => y.soCode == x.etSoCode).soDescription.ToUpper(),
                            etStatus = x.etStatus,
                            etSubject = x.etSubject
                        });
                    foreach (var emailTemplateEntity in emailTemplates.ToList())
                    {
                        if (emailTemplateEntity.etSoDescription != null && sourceDescription != null && emailTemplateEntity.etStatus == "L")
                        {
                            // Same pair of tests as in GetTemplatesBySourceForCheckAvailability:
                            // the template description is used as a pattern over the enquiry
                            // source, and the enquiry source as an anchored pattern over the
                            // description.
                            var m = new Regex(emailTemplateEntity.etSoDescription).Match(sourceDescription);
                            var matchexact = Regex.Match(emailTemplateEntity.etSoDescription, "^" + sourceDescription + "$");
                            if (matchexact.Success)
                            {
                                LoggingManager.Debug("Source exact match Success");
                                sourceEntity1.Add(emailTemplateEntity);
                            }
                            else if (m.Success)
                            {
                                LoggingManager.Debug("Source Match Success");
                                sourceEntity.Add(emailTemplateEntity);
                            }
                        }
                    }
                    var allSourceCodeValue = db.Sources.FirstOrDefault(x => x.soDescription.ToUpper() == "ALL")?.soCode;
                    var emailTemplatess = db.EmailTemplates
                        .Where(x => x.etTemplateType.ToUpper().Trim() == "GENERATE PROPOSAL" && x.etSoCode == allSourceCodeValue && x.etStatus == "L")
                        .Select(x => new EmailTemplatesEntity
                        {
                            ID = x.ID,
                            etCode = x.etCode,
                            etSubject = x.etSubject
                        }).ToList();
                    // Neither list is cleared in this method, so the exact and partial lists
                    // simply build up side by side, and only one of them is returned.
                    if (sourceEntity1.Count != 0)
                    {
                        foreach (var emailTemplateEntity in emailTemplatess)
                        {
                            sourceEntity1.Add(emailTemplateEntity);
                        }
                        var serializeObject = JsonConvert.SerializeObject(sourceEntity1);
                        return serializeObject;
                    }
                    if (sourceEntity.Count != 0)
                    {
                        foreach (var emailTemplateEntity in emailTemplatess)
                        {
                            sourceEntity.Add(emailTemplateEntity);
                        }
                        var serializeObject = JsonConvert.SerializeObject(sourceEntity);
                        return serializeObject;
                    }
                    else
                    {
                        // Both fallback source IDs come from SourceService. The ALL ID can
                        // therefore differ from allSourceCodeValue above if the two lookups
                        // disagree.
                        var soDefaultCode = SourceService.GetSourceId("DEFAULT");
                        var allSourceCode = SourceService.GetSourceId("ALL");
                        var emailTemplatesEntity = db.EmailTemplates
                            .Where(x => (x.etSoCode == soDefaultCode || x.etSoCode == allSourceCode) && x.etTemplateType.ToUpper() == "GENERATE PROPOSAL" &&
                                        x.etStatus == "L")
                            .Select(x => new EmailTemplatesEntity
                            {
                                ID = x.ID,
                                etCode = x.etCode,
                                etSubject = x.etSubject
                            }).ToList();
                        var serializeObject = JsonConvert.SerializeObject(emailTemplatesEntity);
                        return serializeObject;
                    }
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
            }
            return null;
        }

        /// <summary>
        /// Same three-tier selection for templates of type "Book Now", with the enquiry source read
        /// from the Sources table. Each entry carries ID, code, subject and, for matched entries,
        /// source and status.
        /// </summary>
        [Authorize]
        public string GetListOfBookNowTemplates(int enqref)
        {
            try
            {
                LoggingManager.Debug("Entering into GetListOfBookNowTemplates method" + enqref);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    var sourceCode = db.Enquiries.FirstOrDefault(x => x.enCode == enqref)?.enEDSourceCode;
                    var sourceDescription = db.Sources.FirstOrDefault(x => x.soCode == sourceCode)?.soDescription.ToUpper();
                    var sourceEntity = new List<EmailTemplatesEntity>();
                    var sourceEntity1 = new List<EmailTemplatesEntity>();
                    var emailTemplates = db.EmailTemplates
                        .Where(x => x.etTemplateType.ToUpper().Trim() == "Book Now")
                        .Select(x => new EmailTemplatesEntity
                        {
                            ID = x.ID,
                            etCode = x.etCode,
                            etSoCode = x.etSoCode,
                            etSoDescription = db.Sources.FirstOrDefault(y => y.soCode == x.etSoCode).soDescription.ToUpper(),
                            etStatus = x.etStatus,
                            etSubject = x.etSubject
                        });
                    foreach (var emailTemplateEntity in emailTemplates.ToList())
                    {
                        // Only live templates with a source description are compared, and only
                        // when the enquiry has one.
                        if (emailTemplateEntity.etSoDescription != null && sourceDescription != null && emailTemplateEntity.etStatus == "L")
                        {
                            var m = new Regex(emailTemplateEntity.etSoDescription).Match(sourceDescription);
                            var matchexact = Regex.Match(emailTemplateEntity.etSoDescription, "^" + sourceDescription + "$");
                            if (matchexact.Success)
                            {
                                LoggingManager.Debug("Source exact match Success");
                                sourceEntity1.Add(emailTemplateEntity);
                            }
                            else if (m.Success)
                            {
                                LoggingManager.Debug("Source Match Success");
                                sourceEntity.Add(emailTemplateEntity);
                            }
                        }
                    }
                    var allSourceCodeValue = db.Sources.FirstOrDefault(x => x.soDescription.ToUpper() == "ALL")?.soCode;
                    var emailTemplatess = db.EmailTemplates
                        .Where(x => x.etTemplateType.ToUpper().Trim() == "Book Now" && x.etSoCode == allSourceCodeValue && x.etStatus == "L")
                        .Select(x => new EmailTemplatesEntity
                        {
                            ID = x.ID,
                            etCode = x.etCode,
                            etSubject = x.etSubject
                        }).ToList();
                    // Exact matches plus ALL templates come first; partial matches plus ALL
                    // templates come only when there are no exact matches.
                    if (sourceEntity1.Count != 0)
                    {
                        foreach (var emailTemplateEntity in emailTemplatess)
                        {
                            sourceEntity1.Add(emailTemplateEntity);
                        }
                        var serializeObject = JsonConvert.SerializeObject(sourceEntity1);
                        return serializeObject;
                    }
                    if (sourceEntity.Count != 0)
                    {
                        foreach (var emailTemplateEntity in emailTemplatess)
                        {
                            sourceEntity.Add(emailTemplateEntity);
                        }
                        var serializeObject = JsonConvert.SerializeObject(sourceEntity);
                        return serializeObject;
                    }
                    else
                    {
                        var soDefaultCode = SourceService.GetSourceId("DEFAULT");
                        var allSourceCode = SourceService.GetSourceId("ALL");
                        var emailTemplatesEntity = db.EmailTemplates
                            .Where(x => (x.etSoCode == soDefaultCode || x.etSoCode == allSourceCode) && x.etTemplateType.ToUpper() == "Book Now" && x.etStatus == "L")
                            .Select(x => new EmailTemplatesEntity
                            {
                                ID = x.ID,
                                etCode = x.etCode,
                                etSubject = x.etSubject
                            }).ToList();
                        var serializeObject = JsonConvert.SerializeObject(emailTemplatesEntity);
                        return serializeObject;
                    }
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
            }
            return null;
        }

        /// <summary>
        /// Same three-tier selection for BOOKNOW ACKNOWLEDGEMENT templates. The entries here carry
        /// no subject. Matched and appended entries include the status, while fallback entries
        /// carry only ID and code.
        /// </summary>
        [Authorize]
        public string GetBookNowAcknowledgementTemplates(int enqref)
        {
            try
            {
                LoggingManager.Debug("Entering into GetBookNowAcknowledgementTemplates method" + enqref);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    var sourceCode = db.Enquiries.FirstOrDefault(x => x.enCode == enqref)?.enEDSourceCode;
                    var sourceDescription = db.Sources.FirstOrDefault(x => x.soCode == sourceCode)?.soDescription.ToUpper();
                    var sourceEntity = new List<EmailTemplatesEntity>();
                    var sourceEntity1 = new List<EmailTemplatesEntity>();
                    var emailTemplates = db.EmailTemplates
                        .Where(x => x.etTemplateType.ToUpper().Trim() == "BOOKNOW ACKNOWLEDGEMENT")
                        .Select(x => new EmailTemplatesEntity
                        {
                            ID = x.ID,
                            etCode = x.etCode,
                            etSoCode = x.etSoCode,
                            etSoDescription = db.Sources.FirstOrDefault(y => y.soCode == x.etSoCode).soDescription.ToUpper(),
                            etStatus = x.etStatus
                        });
                    foreach (var emailTemplateEntity in emailTemplates.ToList())
                    {
                        // Same filter and regex tests as the other selectors. An invalid pattern
                        // in a template's source description ends in the catch and a null result.
                        if (emailTemplateEntity.etSoDescription != null && sourceDescription != null && emailTemplateEntity.etStatus == "L")
                        {
                            var m = new Regex(emailTemplateEntity.etSoDescription).Match(sourceDescription);
                            var matchexact = Regex.Match(emailTemplateEntity.etSoDescription, "^" + sourceDescription + "$");
                            if (matchexact.Success)
                            {
                                LoggingManager.Debug("Source exact match Success");
                                sourceEntity1.Add(emailTemplateEntity);
                            }
                            else if (m.Success)
                            {
                                LoggingManager.Debug("Source Match Success");
                                sourceEntity.Add(emailTemplateEntity);
                            }
                        }
                    }
                    var allSourceCodeValue = db.Sources.FirstOrDefault(x => x.soDescription.ToUpper() == "ALL")?.soCode;
                    var emailTemplatess = db.EmailTemplates
                        .Where(x => x.etTemplateType.ToUpper().Trim() == "BOOKNOW ACKNOWLEDGEMENT" && x.etSoCode == allSourceCodeValue && x.etStatus == "L")
                        .Select(x => new EmailTemplatesEntity
                        {
                            ID = x.ID,
                            etCode = x.etCode,
                            etStatus = x.etStatus
                        }).ToList();
                    // As in the other selectors, exact matches take priority over partial ones.
                    if (sourceEntity1.Count != 0)
                    {
                        foreach (var emailTemplateEntity in emailTemplatess)
                        {
                            sourceEntity1.Add(emailTemplateEntity);
                        }
                        var serializeObject = JsonConvert.SerializeObject(sourceEntity1);
                        return serializeObject;
                    }
                    if (sourceEntity.Count != 0)
                    {
                        foreach (var emailTemplateEntity in emailTemplatess)
                        {
                            sourceEntity.Add(emailTemplateEntity);
                        }

                        var serializeObject = JsonConvert.SerializeObject(sourceEntity);
                        return serializeObject;
                    }
                    else
                    {
                        // Fallback when nothing matched: live templates of the DEFAULT or ALL
                        // source, carrying only ID and code.
                        var soDefaultCode = SourceService.GetSourceId("DEFAULT");
                        var allSourceCode = SourceService.GetSourceId("ALL");
                        var emailTemplatesEntity = db.EmailTemplates
                            .Where(x => (x.etSoCode == soDefaultCode || x.etSoCode == allSourceCode) && x.etTemplateType.ToUpper() == "BOOKNOW ACKNOWLEDGEMENT" && x.etStatus == "L")
                            .Select(x => new EmailTemplatesEntity
                            {
                                ID = x.ID,
                                etCode = x.etCode
                            }).ToList();
                        var serializeObject = JsonConvert.SerializeObject(emailTemplatesEntity);
                        return serializeObject;
                    }
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
            }
            return null;
        }

        /// <summary>
        /// Same three-tier selection for SECURE BOOKING FORM templates. The ALL ID from
        /// SourceService is fetched once at the top and used both for the appended ALL templates
        /// and for the fallback. The ID looked up by description is used only to label the appended
        /// entries.
        /// </summary>
        [Authorize]
        public string GetTemplatesBySecureBookingFormTemplateType(int enqref)
        {
            try
            {
                LoggingManager.Debug("Entering into GetTemplates By Secure Booking TemplateType method" + enqref);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    var sourceCode = db.Enquiries.FirstOrDefault(x => x.enCode == enqref)?.enEDSourceCode;
                    var sourceDescription = db.Sources.FirstOrDefault(x => x.soCode == sourceCode)?.soDescription.ToUpper();
                    var allSourceCode = SourceService.GetSourceId("ALL");
                    var sourceEntity = new List<EmailTemplatesEntity>();
                    var sourceEntity1 = new List<EmailTemplatesEntity>();
                    var emailTemplates = db.EmailTemplates
                        .Where(x => x.etTemplateType.ToUpper().Trim() == "SECURE BOOKING FORM")
                        .Select(x => new EmailTemplatesEntity
                        {
                            ID = x.ID,
                            etCode = x.etCode,
                            etSoCode = x.etSoCode,
                            etSoDescription = db.Sources.FirstOrDefault(y => y.soCode == x.etSoCode).soDescription.ToUpper(),
                            etStatus = x.etStatus
                        });
                    foreach (var emailTemplateEntity in emailTemplates.ToList())
                    {
                        // Templates with no source description, enquiries with no source
                        // description and templates that are not live are all left out of the
                        // matching.
                        if (emailTemplateEntity.etSoDescription != null && sourceDescription != null && emailTemplateEntity.etStatus == "L")
                        {
                            var m = new Regex(emailTemplateEntity.etSoDescription).Match(sourceDescription);
                            var matchexact = Regex.Match(emailTemplateEntity.etSoDescription, "^" + sourceDescription + "$");
                            if (matchexact.Success)
                            {
                                LoggingManager.Debug("Source exact match Success");
                                sourceEntity1.Add(emailTemplateEntity);
                            }
                            else if (m.Success)
                            {
                                LoggingManager.Debug("Source Match Success");
                                sourceEntity.Add(emailTemplateEntity);
                            }
                        }
                    }
                    // Used only to label the appended ALL templates with that source's own
                    // upper-cased description. The ALL templates themselves are selected by
                    // allSourceCode.
                    var allSourceCodeValue = db.Sources.FirstOrDefault(x => x.soDescription.ToUpper() == "ALL")?.soCode;
                    // Each appended ALL template is marked with soDescription "ALL", alongside the
                    // description read from the Sources table.
                    var emailTemplatess = db.EmailTemplates
                        .Where(x => x.etTemplateType.ToUpper().Trim() == "SECURE BOOKING FORM"&& x.etSoCode == allSourceCode && x.etStatus == "L")
                        .Select(x => new EmailTemplatesEntity
                        {
                            ID = x.ID,
                            etCode = x.etCode,
                            soDescription = "ALL",
                            etSoDescription = db.Sources.FirstOrDefault(y => y.soCode == allSourceCodeValue).soDescription.ToUpper(),
                            etStatus = x.etStatus
                        }).ToList();
                    // If any template matched exactly, the exact list plus the ALL templates is
                    // returned and the partial matches are dropped.
                    if (sourceEntity1.Count != 0)
                    {
                        foreach (var emailTemplateEntity in emailTemplatess)
                        {
                            sourceEntity1.Add(emailTemplateEntity);
                        }
                        var serializeObject = JsonConvert.SerializeObject(sourceEntity1);
                        return serializeObject;
                    }
                    if (sourceEntity.Count != 0)
                    {
                        foreach (var emailTemplateEntity in emailTemplatess)
                        {
                            sourceEntity.Add(emailTemplateEntity);
                        }

                        var serializeObject = JsonConvert.SerializeObject(sourceEntity);
                        return serializeObject;
                    }
                    else
                    {
                        // Fallback when nothing matched; it reuses the SourceService ALL ID taken
                        // at the start of the method.
                        var soDefaultCode = SourceService.GetSourceId("DEFAULT");
                        var emailTemplatesEntity = db.EmailTemplates
                            .Where(x => (x.etSoCode == soDefaultCode || x.etSoCode == allSourceCode) && x.etTemplateType.ToUpper() == "SECURE BOOKING FORM" && x.etStatus == "L")
                            .Select(x => new EmailTemplatesEntity
                            {
                                ID = x.ID,
                                etCode = x.etCode
                            }).ToList();
                        var serializeObject = JsonConvert.SerializeObject(emailTemplatesEntity);
                        return serializeObject;
                    }
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
            }
            return null;
        }

        /// <summary>
        /// Returns the stored etTemplate text serialized as a JSON string literal, so quotes and
        /// line breaks arrive escaped and the caller must parse it. An unknown ID, a null
        /// etTemplate or any error all give null.
        /// </summary>
        [Authorize]
        public string GetTemplatesFilepathbyTemplateId(int templateId)
        {
            LoggingManager.Debug("Entering into GetTemplatesFilepathbyTemplateId method" + templateId);
            try
            {
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    var header = db.EmailTemplates.FirstOrDefault(x => x.ID == templateId)?.etTemplate;
                    if (header != null)
                    {
                        LoggingManager.Debug("Exiting from GetTemplatesFilepathbyTemplateId method");
                        return JsonConvert.SerializeObject(header);
                    }
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
            }
            return null;
        }

        /// <summary>
        /// Returns the template type as JSON, and an unknown ID serializes to the text "null".
        /// There is no try block, so a database error reaches the MVC pipeline instead of being
        /// logged here.
        /// </summary>
        [Authorize]
        public string GetTemplateTypeById(int templateId)
        {
            LoggingManager.Debug("Entering into GetTemplateTypeById method" + templateId);
            var context = new velbeVoEntities();
            var header = context.EmailTemplates.FirstOrDefault(x => x.ID == templateId)?.etTemplateType;
            LoggingManager.Debug("Exiting into GetTemplateTypeById method");
            return JsonConvert.SerializeObject(header);
        }

        /// <summary>
        /// Records a tracking event only for the four exact, case-sensitive type names below; any
        /// other value records nothing. Only the Check Availability event includes the property
        /// name.
        /// </summary>
        [Authorize]
        public void TrackingEmailSending(string user, string propertyName, string templateType)
        {
            if (templateType == "Check Availability")
            {
                TrackingAPI.InsertTrackingRecord("Sent CheckAvailability Email",
                    new Dictionary<string, string> { { "User", user }, { "propertyName", propertyName }, { "TemplateType", templateType } });
            }
            else if (templateType == "Book Now")
            {
                TrackingAPI.InsertTrackingRecord("Sent BookNow Email",
                    new Dictionary<string, string> { { "User", user }, { "TemplateType", templateType } });
            }
            else if (templateType == "Generate Proposal")
            {
                TrackingAPI.InsertTrackingRecord("Sent GenerateProposal Email",
                    new Dictionary<string, string> { { "User", user }, { "TemplateType", templateType } });
            }
            else if (templateType == "Emails Tab")
            {
                TrackingAPI.InsertTrackingRecord("Sent EmailsTab Email",
                    new Dictionary<string, string> { { "User", user }, { "TemplateType", templateType } });
            }
        }

        /// <summary>
        /// Chooses live REPLY templates from the V_EmailTemplates view. Unlike the other selectors,
        /// the first exact source match returns at once with that one template and no ALL
        /// templates. Partial matches get the ALL templates appended. With no match, the live
        /// DEFAULT or ALL templates are returned. GetTemplatesByTemplateType makes the same choice
        /// but keeps every exact match.
        /// </summary>
        [Authorize]
        public string GetTemplatesForReply(int enqref)
        {
            try
            {
                LoggingManager.Debug("Entering into GetTemplatesForReply method" + enqref);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    var sourceCode = db.Enquiries.FirstOrDefault(x => x.enCode == enqref)?.enEDSourceCode;
                    var sourceDescription = db.Sources.FirstOrDefault(x => x.soCode == sourceCode)?.soDescription.ToUpper();
                    var sourceEntity = new List<EmailTemplatesEntity>();


                    // The status test is done in the query, so the loop below only checks for null
                    // descriptions. Code and subject both become the ID, a hyphen and the subject.
                    // For example, template 12 with subject Welcome shows as "12-Welcome".
                    var emailTemplates = db.V_EmailTemplates.Where(x => x.etTemplateType.ToUpper().Trim() == "REPLY" && x.etStatus == "L")
                        .Select(x => new EmailTemplatesEntity
                        {
                            ID = x.ID,
                            etCode = x.ID + "-" + x.etSubject,
                            etStatus = x.etStatus,
                            etSoCode = x.etSoCode,
                            etSoDescription = db.Sources.FirstOrDefault(y => y.soCode == x.etSoCode).soDescription.ToUpper(),
                            etSubject = x.ID + "-" + x.etSubject,
                            SelectKey = x.SelectKey
                        });
                    foreach (var emailTemplateEntity in emailTemplates.ToList())
                    {
                        if (emailTemplateEntity.etSoDescription != null && sourceDescription != null)
                        {
                            var sourceRegex =
                                new Regex(emailTemplateEntity.etSoDescription);
                            var matchexact = Regex.Match(emailTemplateEntity.etSoDescription, "^" + sourceDescription + "$");
                            var m = sourceRegex.Match(sourceDescription);
                            if (matchexact.Success)
                            {
                                // The query has no ordering, so when several templates match
                                // exactly, the one returned depends on the order in which the
                                // database yields rows.
                                sourceEntity = new List<EmailTemplatesEntity>();
                                LoggingManager.Debug("Source exact match Success");
                                sourceEntity.Add(emailTemplateEntity);
                                return JsonConvert.SerializeObject(sourceEntity);
                            }
                            else if (m.Success)
                            {
                                LoggingManager.Debug("Source Match Success");
                                sourceEntity.Add(emailTemplateEntity);
                            }
                        }
                    }
                    var allSourceCodeValue = db.Sources.FirstOrDefault(x => x.soDescription.ToUpper() == "ALL")?.soCode;
                    // Entries appended from the ALL source have no etCode, only the ID-prefixed
                    // subject, the status and the select key.
                    var emailTemplatess = db.V_EmailTemplates
                        .Where(x => x.etTemplateType.ToUpper().Trim() == "REPLY" && x.etStatus == "L" && x.etSoCode == allSourceCodeValue)
                        .Select(x => new EmailTemplatesEntity
                        {
                            ID = x.ID,
                            etStatus = x.etStatus,
                            SelectKey = x.SelectKey,
                            etSubject = x.ID + "-" + x.etSubject
                        }).ToList();
                    // Reached only when no exact match was found, because an exact match returns
                    // from inside the loop.
                    if (sourceEntity.Count != 0)
                    {
                        foreach (var emailTemplateEntity in emailTemplatess)
                        {
                            sourceEntity.Add(emailTemplateEntity);
                        }
                        return JsonConvert.SerializeObject(sourceEntity);
                    }
                    else
                    {
                        // Fallback when nothing matched: live REPLY templates of the DEFAULT or
                        // ALL source, keyed the same way as above.
                        var soDefaultCode = SourceService.GetSourceId("DEFAULT");
                        var allSourceCode = SourceService.GetSourceId("ALL");
                        var emailTemplatesEntity = db.V_EmailTemplates
                            .Where(x=>(x.etSoCode == soDefaultCode || x.etSoCode == allSourceCode) && x.etTemplateType.ToUpper().Trim() == "REPLY" && x.etStatus == "L")
                            .Select(x => new EmailTemplatesEntity
                            {
                                ID = x.ID,
                                etStatus = x.etStatus,
                                SelectKey = x.SelectKey,
                                etSubject = x.ID + "-" + x.etSubject
                            }).ToList();
                        return JsonConvert.SerializeObject(emailTemplatesEntity);
                    }
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
            }
            return null;
        }

        /// <summary>
        /// Same REPLY selection as GetTemplatesForReply, but it collects every exact match. It
        /// returns exact matches plus ALL templates, else partial matches plus ALL templates, else
        /// the DEFAULT or ALL templates, like the other three-tier selectors.
        /// </summary>
        [Authorize]
        public string GetTemplatesByTemplateType(int enqref)
            {
                try
                {
                    LoggingManager.Debug("Entering into GetTemplatesByTemplateType method" + enqref);
                    using (var db = new velbeVoLazyDisabledEntities())
                    {
                        var sourceCode = db.Enquiries.FirstOrDefault(x => x.enCode == enqref)?.enEDSourceCode;
                        var sourceDescription = db.Sources.FirstOrDefault(x => x.soCode == sourceCode)?.soDescription.ToUpper();
                        var sourceEntity = new List<EmailTemplatesEntity>();
                        var sourceEntity1 = new List<EmailTemplatesEntity>();
                        var emailTemplates = db.V_EmailTemplates.Where(x => x.etTemplateType.ToUpper().Trim() == "REPLY" && x.etStatus == "L")
                            .Select(x => new EmailTemplatesEntity
                            {
                                ID = x.ID,
                                etCode = x.ID + "-" + x.etSubject,
                                etStatus = x.etStatus,
                                etSoCode = x.etSoCode,
                                etSoDescription = db.Sources.FirstOrDefault(y => y.soCode == x.etSoCode).soDescription.ToUpper(),
                                etSubject = x.ID + "-" + x.etSubject,
                                SelectKey = x.SelectKey
                            });
                        foreach (var emailTemplate in emailTemplates.ToList())
                        {
                            // Blank descriptions are skipped as well as null ones, using an
                            // IsNullOrWhiteSpace extension method, so an empty pattern never
                            // reaches the regex.
                            if (!(emailTemplate.etSoDescription.IsNullOrWhiteSpace() || sourceDescription.IsNullOrWhiteSpace()))
                            {
                                var sourceRegex = new Regex(emailTemplate.etSoDescription);
                                if (sourceDescription != null)
                                {
                                    var m = sourceRegex.Match(sourceDescription);
                                    var matchexact = Regex.Match(emailTemplate.etSoDescription, "^" + sourceDescription + "$");
                                    if (matchexact.Success)
                                    {
                                        LoggingManager.Debug("Source exact match Success");
                                        sourceEntity1.Add(emailTemplate);
                                    }
                                    else if (m.Success)
                                    {
                                        LoggingManager.Debug("Source Match Success");
                                        sourceEntity.Add(emailTemplate);
                                    }
                                }
                            }
                        }
                        var allSourceCodeValue = db.Sources.FirstOrDefault(x => x.soDescription.ToUpper() == "ALL")?.soCode;
                        // Appended ALL entries are marked with soDescription "ALL" and the ALL
                        // source's own upper-cased description.
                        var emailTemplatess = db.V_EmailTemplates
                            .Where(x => x.etTemplateType.ToUpper().Trim() == "REPLY" && x.etStatus == "L" && x.etSoCode == allSourceCodeValue)
                            .Select(x => new EmailTemplatesEntity
                            {
                                ID = x.ID,
                                etStatus = x.etStatus,
                                SelectKey = x.SelectKey,
                                soDescription = "ALL",
                                etSoDescription = db.Sources.FirstOrDefault(y => y.soCode == allSourceCodeValue).soDescription.ToUpper(),
                                etSubject = x.ID + "-" + x.etSubject
                            }).ToList();
                        // When there are exact matches, any partial matches found in the loop are
                        // left out of the result.
                        if (sourceEntity1.Count != 0)
                        {
                            foreach (var emailTemplateEntity in emailTemplatess)
                            {
                                sourceEntity1.Add(emailTemplateEntity);
                            }
                            return JsonConvert.SerializeObject(sourceEntity1);
                        }
                        if (sourceEntity.Count != 0)
                        {
                            foreach (var emailTemplateEntity in emailTemplatess)
                            {
                                sourceEntity.Add(emailTemplateEntity);
                            }
                            return JsonConvert.SerializeObject(sourceEntity);
                        }
                        else
                        {
                            // Fallback tier: the DEFAULT and ALL IDs both come from SourceService,
                            // and the type is trimmed and upper-cased like the earlier REPLY
                            // queries.
                            var soDefaultCode = SourceService.GetSourceId("DEFAULT");
                            var allSourceCode = SourceService.GetSourceId("ALL");
                            var emailTemplatesEntity = db.V_EmailTemplates
                                .Where(x=>x.etTemplateType.ToUpper().Trim() == "REPLY" && (x.etSoCode == soDefaultCode || x.etSoCode == allSourceCode) && x.etStatus == "L")
                                .Select(x => new EmailTemplatesEntity
                                {
                                    ID = x.ID,
                                    etStatus = x.etStatus,
                                    SelectKey = x.SelectKey,
                                    etSubject = x.ID + "-" + x.etSubject
                                }).ToList();
                            return JsonConvert.SerializeObject(emailTemplatesEntity);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggingManager.Error(ex);
                }
                return null;

            }

        /// <summary>
        /// Returns live GUEST SERVICES templates whose source description in the view equals either
        /// the enquiry's source description or the ALL source's. Both of those are upper-cased,
        /// while the view column is compared as stored. If none are found, it returns live
        /// templates of the DEFAULT or ALL source codes. Errors give null.
        /// </summary>
        [Authorize]
        public string BookingConfirmation(int enqRef)
        {
            try
            {
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    var enquiry = db.Enquiries.FirstOrDefault(x => x.enCode == enqRef);
                    var allSourceCode = SourceService.GetSourceId("ALL");
                    var source = db.Sources.FirstOrDefault(x => x.soCode == enquiry.enEDSourceCode)?.soDescription.ToUpper();
                    var allSource = db.Sources.FirstOrDefault(x => x.soCode == allSourceCode)?.soDescription.ToUpper();
                    // Matching here is plain equality of descriptions; no regex is involved,
                    // unlike the REPLY selectors.
                    var templates = db.V_EmailTemplates
                        .Where(x => (x.soDescription == source || x.soDescription == allSource) && x.etTemplateType.ToUpper().Trim() == "GUEST SERVICES" && x.etStatus == "L")
                        .Select(x => new EmailTemplatesEntity
                        {
                            ID = x.ID,
                            etStatus = x.etStatus,
                            SelectKey = x.SelectKey,
                            etSubject = x.ID + "-" + x.etSubject
                        }).ToList();
                    // Any match returns at once. The fallback below runs only when the description
                    // match found nothing.
                    if (templates.Count != 0)
                    {
                        return JsonConvert.SerializeObject(templates);
                    }
                    var soDefaultCode = SourceService.GetSourceId("DEFAULT");
                    var emailTemplates = db.V_EmailTemplates
                        .Where(x => x.etTemplateType.ToUpper().Trim() == "GUEST SERVICES" && (x.etSoCode == soDefaultCode || x.etSoCode == allSourceCode) && x.etStatus == "L")
                        .Select(x => new EmailTemplatesEntity
                        {
                            ID = x.ID,
                            etStatus = x.etStatus,
                            SelectKey = x.SelectKey,
                            etSubject = x.ID + "-" + x.etSubject
                        }).ToList();
                    return JsonConvert.SerializeObject(emailTemplates);
                }
            }
            catch(Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }
        
      
        /// <summary>
        /// Returns the live REPLY templates that belong to the source SourceService calls ALL,
        /// without matching against the enquiry's source. Entries are keyed by the ID-prefixed
        /// subject like the other REPLY lists. Errors are logged with the exception text and give
        /// null.
        /// </summary>
        [Authorize]
        public string DefaultTemplates(int enqref)
        {
            try
            {
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    var soDefaultCode = SourceService.GetSourceId("ALL");
                    var emailTemplates = db.V_EmailTemplates
                        .Where(x => x.etTemplateType.ToUpper().Trim() == "REPLY" && x.etSoCode == soDefaultCode && x.etStatus == "L")
                        .Select(x => new EmailTemplatesEntity
                        {
                            ID = x.ID,
                            etStatus = x.etStatus,
                            SelectKey = x.SelectKey,
                            etSubject = x.ID + "-" + x.etSubject
                        }).ToList();
                    return JsonConvert.SerializeObject(emailTemplates);
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error("Error occurred while getting DefaultTemplates with exception: " + e);
            }
            return null;
        }

        /// <summary>
        /// This method and the three after it list the live templates of a single type that belong
        /// to the ALL source, without looking at the enquiry. Each uses the velbeVoEntities context
        /// instead of the lazy-disabled one and returns ID, code and subject.
        /// </summary>
        [Authorize]
        public string GetAllBookNowTemplates(int enqRef)
        {
            try
            {
                using (var db = new velbeVoEntities())
                {
                    LoggingManager.Info("Entered into GetAllBookNowTemplates for enqRef: " + enqRef);
                    var soDefaultCode = SourceService.GetSourceId("ALL");
                    // The type is upper-cased but not trimmed before the comparison.
                    var templates = db.EmailTemplates.Where(x => x.etSoCode == soDefaultCode && x.etTemplateType.ToUpper() == "Book Now" && x.etStatus == "L")
                        .Select(x => new EmailTemplatesEntity
                        {
                            ID = x.ID,
                            etCode = x.etCode,
                            etSubject = x.etSubject
                        }).ToList();
                    return JsonConvert.SerializeObject(templates);
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error("Error occurred in GetAllBookNowTemplate with exception: " + e);
            }
            return null;
        }

        /// <summary>
        /// ALL-source BOOKNOW ACKNOWLEDGEMENT templates, selected the same way as in
        /// GetAllBookNowTemplates.
        /// </summary>
        [Authorize]
        public string GetAllBookNowAcknowledgementTemplates(int enqRef)
        {
            try
            {
                using (var db = new velbeVoEntities())
                {
                    LoggingManager.Info("Entered into GetAllBookNowTemplates for enqRef: " + enqRef);
                    var soDefaultCode = SourceService.GetSourceId("ALL");
                    var templates = db.EmailTemplates.Where(x => x.etSoCode == soDefaultCode && x.etTemplateType.ToUpper() == "BOOKNOW ACKNOWLEDGEMENT" && x.etStatus == "L")
                        .Select(x => new EmailTemplatesEntity
                        {
                            ID = x.ID,
                            etCode = x.etCode,
                            etSubject = x.etSubject
                        }).ToList();
                    return JsonConvert.SerializeObject(templates);
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error("Error occurred in GetAllBookNowTemplate with exception: " + e);
            }
            return null;
        }

        /// <summary>
        /// ALL-source SECURE BOOKING FORM templates, selected the same way as in
        /// GetAllBookNowTemplates.
        /// </summary>
        [Authorize]
        public string GetAllSecureBookingFormTemplates(int enqRef)
        {
            try
            {
                using (var db = new velbeVoEntities())
                {
                    LoggingManager.Info("Entered into GetAllBookNowTemplates for enqRef: " + enqRef);
                    var soDefaultCode = SourceService.GetSourceId("ALL");
                    var templates = db.EmailTemplates.Where(x => x.etSoCode == soDefaultCode && x.etTemplateType.ToUpper() == "SECURE BOOKING FORM" && x.etStatus == "L")
                        .Select(x => new EmailTemplatesEntity
                        {
                            ID = x.ID,
                            etCode = x.etCode,
                            etSubject = x.etSubject
                        }).ToList();
                    return JsonConvert.SerializeObject(templates);
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error("Error occurred in GetAllBookNowTemplate with exception: " + e);
            }
            return null;
        }

        /// <summary>
        /// ALL-source CHECK AVAILABILITY templates. A stored type with trailing spaces is left out
        /// here, though GetTemplatesBySourceForCheckAvailability, which trims, would include it.
        /// </summary>
        [Authorize]
        public string GetAllCheckAvailabilityTemplates(int enqRef)
        {
            try
            {
                using (var db = new velbeVoEntities())
                {
                    LoggingManager.Info("Entered into GetAllBookNowTemplates for enqRef: " + enqRef);
                    var soDefaultCode = SourceService.GetSourceId("ALL");
                    var templates = db.EmailTemplates.Where(x => x.etSoCode == soDefaultCode && x.etTemplateType.ToUpper() == "CHECK AVAILABILITY" && x.etStatus == "L")
                        .Select(x => new EmailTemplatesEntity
                        {
                            ID = x.ID,
                            etCode = x.etCode,
                            etSubject = x.etSubject
                        }).ToList();
                    return JsonConvert.SerializeObject(templates);
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error("Error occurred in GetAllBookNowTemplate with exception: " + e);
            }
            return null;
        }

        /// <summary>
        /// Looks up properties on the remote service from free text. A value that parses as an int
        /// is treated as a property ID and fetched directly; anything else is sent as a name
        /// search. Both paths return a JSON array of PropertySearchJsonEntity. So "123" gives a
        /// one-element array, and a name gives whatever the search returns. If the service call
        /// fails or no stream comes back, the result is null.
        /// </summary>
        [Authorize]
        public string GetChosenPropertyInformation(string propertyDetails)
        {
            try
            {
                LoggingManager.Info("Entering into GetChosenPropertyInformation method");
                using (new velbeVoLazyDisabledEntities())
                {
                    if (!int.TryParse(propertyDetails, out var propertyId))
                    {
                        // The name search passes limit=10 to the service along with the text.
                        var dataUrlString = VelbeVoConstants.TasUrl + "/datahub/velbevo/api/Properties?propertyName=" + propertyDetails + "&limit=10";
                        var req = WebRequest.Create(dataUrlString);
                        using var response = req.GetResponse();
                        var stream = response.GetResponseStream();
                        if (stream != null)
                        {
                            var entity = JsonConvert.DeserializeObject<List<PropertySearchJsonEntity>>(new StreamReader(stream).ReadToEnd().Trim());
                            return JsonConvert.SerializeObject(entity);
                        }
                    }
                    else
                    {
                        var dataUrlString = VelbeVoConstants.TasUrl + "/datahub/velbevo/api/Properties/" + propertyDetails;
                        var req = WebRequest.Create(dataUrlString);
                        using var response = req.GetResponse();
                        var stream = response.GetResponseStream();
                        if (stream != null)
                        {
                            var entity =
                                JsonConvert.DeserializeObject<PropertyJsonEntity>(new StreamReader(stream).ReadToEnd()
                                    .Trim());
                            // Only the ID and name are copied, which gives the ID path the same
                            // output shape as the name search.
                            var property = new PropertySearchJsonEntity() { PropertyID = entity.PropertyId, Name = entity.Name };
                            var property1 = new List<PropertySearchJsonEntity>() { property };
                            return JsonConvert.SerializeObject(property1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Copies prPrice from each posted item onto the stored row with the same property code and
        /// enquiry code. Other posted fields are ignored, and items without a stored row are
        /// skipped. SaveChanges runs once per item, so if one item fails, earlier prices stay saved
        /// and later items are not processed. Errors are only logged, and the caller gets no
        /// result.
        /// </summary>
        [Authorize]
        public void SavePrices(List<Property> pricesList)
        {
            try
            {
                LoggingManager.Debug("Entering into SavePrices method");
                using (var dbcontext = new velbeVoLazyDisabledEntities())
                {
                    foreach (var price in pricesList)
                    {
                        var property = dbcontext.Properties.FirstOrDefault(x => x.prPropertyCode == price.prPropertyCode && x.prEnCode == price.prEnCode);
                        if (property != null)
                        {
                            property.prPrice = price.prPrice;
                        }
                        dbcontext.SaveChanges();
                    }
                    LoggingManager.Debug("Exiting into SavePrices method");
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
            }
        }

        /// <summary>
        /// Reports Check Availability emails sent for an enquiry's shortlisted properties. It
        /// returns one row per qualifying email, with the landlord's update flag and the number of
        /// days the email has waited. Properties whose landlord has not updated are sorted first.
        /// Viewing the report is tracked when the UserName cookie is present, and errors give null.
        /// </summary>
        [Authorize]
        public string CheckAvailabilitiesNotYetResponded(int enqref)
        {
            try
            {
                LoggingManager.Debug("Entering into CheckAvailabilitiesNotYetResponded method");
                using (var dbcontext = new velbeVoLazyDisabledEntities())
                {
                    // Every shortlisted property of the enquiry is checked, whatever its proposal
                    // flag.
                    var queryItem = dbcontext.Properties.Where(x => x.prEnCode == enqref).ToList();
                    var checkAvailabilityEntity = new List<CheckAvailabilitiesNotYetRespondedEntity>();
                    foreach (var property in queryItem)
                    {
                       // An email belongs to a property when it is linked to the enquiry and its
                       // body contains the property code as text. This is a plain substring test
                       // run in the database.
                       var propertyEmails = dbcontext.Emails.Where(x => x.velbeVoEnquiryID == property.prEnCode && x.Body.Contains(property.prPropertyCode.ToString()))
                            .ToList();
                        var checkAvailabilityEmails = new List<Email>();
                        foreach (var propertyEmail in propertyEmails)
                        {
                            // Only subjects containing ">#" are considered. The text between the
                            // first ">#" and the next one, if any, is trimmed and must appear
                            // inside the subject of a template typed "Check Availability". For the
                            // subject "Ref 55 >#Availability request", the text "Availability
                            // request" is looked up. One template query runs per email.
                            var subjectSplit = propertyEmail.Subject.Split(new[] { ">#" }, StringSplitOptions.None);
                            if (subjectSplit.Length < 2) continue;
                            var subject = subjectSplit[1].Trim();
                            if (dbcontext.EmailTemplates.FirstOrDefault(x => x.etTemplateType == "Check Availability" && x.etSubject.Contains(subject)) != null)
                            {
                                checkAvailabilityEmails.Add(propertyEmail);
                            }
                        }
                        foreach (var email in checkAvailabilityEmails)
                        {
                            // Emails whose received time is later than now are left out. The day
                            // difference counts whole elapsed days, so an email received 3 days
                            // and 20 hours ago gives 3.
                            var senttime = Convert.ToDateTime(email.DateTimeReceived);
                            var now = DateTime.Now;
                            if (senttime < now)
                            {
                                var hilightNotRespondedEnq = "";
                                // Only a true value counts as Yes; anything else gives No and sets
                                // the highlight marker for the client.
                                var updated = property.prHasLandLordUpdated == true ? "Yes" : "No";
                                if (property.prHasLandLordUpdated != true)
                                {
                                    hilightNotRespondedEnq = "highlight";
                                }
                                var entity = new CheckAvailabilitiesNotYetRespondedEntity
                                {
                                    landlordEmailId = email.SentTo,
                                    DateTimeReceived = senttime.ToString("dd-MMM-yyyy HH:mm"),
                                    landlordUpdated = updated,
                                    prPropertyCode = property.prPropertyCode,
                                    prPropertyName = property.prName,
                                    prPropertyPopUpHTML = property.prPropertyPopUpHTML,
                                    DifferenceBetweenTime = (now - senttime).Days,
                                    HilightNotRespondedEnq = hilightNotRespondedEnq
                                };
                                checkAvailabilityEntity.Add(entity);
                            }
                        }
                    }
                    // String order puts "No" before "Yes", so properties whose landlord has not
                    // updated come first. Within each group, the longest-waiting emails lead.
                    var checkAvailabilityEntity1 =
                        checkAvailabilityEntity.OrderBy(x => x.landlordUpdated).ThenByDescending(x => x.DifferenceBetweenTime).ToList();   
                    var username = Request.Cookies["UserName"];
                    if(username !=null)
                    {
                        // The cookie's first value is HTML-encoded before being recorded, as in
                        // AddSpecificApartment.
                        var user = Server.HtmlEncode(username.Values[0]);
                        TrackingAPI.InsertTrackingRecord("Not Responded CheckAvailbilities View",
                            new Dictionary<string, string> { { "User", user }, { "EnquiryCode", enqref.ToString() } });
                    }
                    return JsonConvert.SerializeObject(checkAvailabilityEntity1);
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
            }
            return null;
        }
        #endregion Actions

        /// <summary>
        /// Form post that updates only prPrivateNotes on the shortlisted row matching the posted
        /// enquiry and property codes, then reindexes that enquiry. The result message is set on
        /// the posted model, not on the stored row. The PrivateNotes view is rendered with that
        /// posted model on every path, including errors.
        /// </summary>
        [Authorize]
        [HttpPost]
        public ActionResult SavePrivateNotes(Property property)
        {
            try
            {
                LoggingManager.Info("PrivateNotes Method");
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    var query = db.Properties.FirstOrDefault(x => x.prEnCode == property.prEnCode && x.prPropertyCode == property.prPropertyCode);
                    if (query != null)
                    {
                        query.prPrivateNotes = property.prPrivateNotes;
                        db.SaveChanges();
                        property.prSaveSuccess = "Private Notes Saved Successfully";
                        // prEnCode is nullable on the stored row, and AddEnquiry needs a plain
                        // int, so reindexing happens only when it has a value.
                        if (query.prEnCode != null)
                        {
                            var solr = new SolrService();
                            solr.AddEnquiry(query.prEnCode.Value);
                        }
                    }
                    else
                    {
                        // No row is created when the property is not shortlisted; the user only
                        // sees this message.
                        property.prSaveSuccess = "The property with this property Id hasn't been shortlisted or else removed. Please Check...";
                    }
                    return View("PrivateNotes", property);
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
                property.prSaveSuccess = "Error while saving Private Notes";
                return View("PrivateNotes", property);
            }
        }

        /// <summary>
        /// Reached without login. The token from the link must equal Utilities.NotesLinkToken for
        /// the same enquiry and property, which is the value GetPropertyDetails puts in the
        /// ##PropertyCancPolUrl## link. A matching token renders the stored row, or the view with
        /// no model if the property is not shortlisted. A wrong token ends in HTTP 401.
        /// </summary>
        [AllowAnonymous]
        public ViewResult CancellationPolicy(int enqref, int propertyId, string token)
        {
            var IsHttpError = false;
            try
            {
                LoggingManager.Info("CancellationPolicy Method");
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    if (token == Utilities.NotesLinkToken(enqref, propertyId))
                    {
                        var query = db.Properties.FirstOrDefault(x => x.prEnCode == enqref && x.prPropertyCode == propertyId);
                        if (query != null)
                        {
                            return View(query);
                        }
                        return View();
                    }
                    // The flag lets the catch below tell the deliberate 401 apart from other
                    // failures. Without it, the catch-all would log the 401 and render an empty
                    // view instead of refusing the request.
                    IsHttpError = true;
                    throw new HttpException(401, "Unauthorized access");
                }
            }
            catch (Exception e)
            {
                if (IsHttpError)
                {
                    throw new HttpException(401, "Unauthorized access");
                }

                // Any other failure, such as a database error, is logged, and the view renders
                // without a model.
                LoggingManager.Error(e);
                return View();
            }
        }

        /// <summary>
        /// Same token check and 401 handling as CancellationPolicy, for the
        /// ##PropertyOfferNotesUrl## link.
        /// </summary>
        [AllowAnonymous]
        public ViewResult OfferNotes(int enqref, int propertyId, string token)
        {
            var isHttpError = false;
            try
            {
                LoggingManager.Info("OfferNotes Method");
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    if (token == Utilities.NotesLinkToken(enqref, propertyId))
                    {
                        var query = db.Properties.FirstOrDefault(x => x.prEnCode == enqref && x.prPropertyCode == propertyId);
                        if (query != null)
                        {
                            return View(query);
                        }
                        return View();
                    }
                    // Setting the flag before throwing makes the catch rethrow a 401 instead of
                    // rendering the view.
                    isHttpError = true;
                    throw new HttpException(401, "Unauthorized access");
                }
            }
            catch (Exception e)
            {
                if (isHttpError)
                {
                    throw new HttpException(401, "Unauthorized access");
                }

                LoggingManager.Error(e);
                return View();
            }
        }

        /// <summary>
        /// Same token check and 401 handling as CancellationPolicy, for the
        /// ##PropertyPrivateNotesUrl## link. With no view name given, MVC renders the PrivateNotes
        /// view, the same view SavePrivateNotes returns after a post.
        /// </summary>
        [AllowAnonymous]
        public ViewResult PrivateNotes(int enqref, int propertyId, string token)
        {
            var isHttpError = false;
            try
            {
                LoggingManager.Info("PrivateNotes Method");
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    if (token == Utilities.NotesLinkToken(enqref, propertyId))
                    {
                        Property query = db.Properties.FirstOrDefault(x => x.prEnCode == enqref && x.prPropertyCode == propertyId);
                        if (query != null)
                        {
                            return View(query);
                        }
                        return View();
                    }
                    isHttpError = true;
                    throw new HttpException(401, "Unauthorized access");
                }
            }
            catch (Exception e)
            {
                if (isHttpError)
                {
                    throw new HttpException(401, "Unauthorized access");
                }

                LoggingManager.Error(e);
                return View();
            }
        }

        /// <summary>
        /// Same token check and 401 handling as CancellationPolicy, for the ##PropertyTaxNotesUrl##
        /// link.
        /// </summary>
        [AllowAnonymous]
        public ViewResult TaxNotes(int enqref, int propertyId, string token)
        {
            var isHttpError = false;
            try
            {
                LoggingManager.Info("TaxNotes Method");
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    if (token == Utilities.NotesLinkToken(enqref, propertyId))
                    {
                        var query = db.Properties.FirstOrDefault(x => x.prEnCode == enqref && x.prPropertyCode == propertyId);
                        if (query != null)
                        {
                            return View(query);
                        }
                        return View();
                    }
                    isHttpError = true;
                    throw new HttpException(401, "Unauthorized access");
                }
            }
            catch (Exception e)
            {
                if (isHttpError)
                {
                    throw new HttpException(401, "Unauthorized access");
                }

                LoggingManager.Error(e);
                return View();
            }
        }

        /// <summary>
        /// Fills a template's ## placeholders with one shortlisted property's data. Only a row for
        /// this property and enquiry with prCurrentProposal set to 1 is used; with no such row, or
        /// on any error, the result is null. A blank template is returned as it is, though the
        /// remote address call is still made. The link placeholders read velbeVoUrl, which needs
        /// HttpContext.Current, so filling a template works only while a request is being handled.
        /// </summary>
        [Authorize]
        public static string GetPropertyDetails(int? propertId, string template, int? enqRef)
        {
            try
            {
                LoggingManager.Info("Get all enquiry details of id: " + propertId);
                using (var dbcontext = new velbeVoLazyDisabledEntities())
                {
                    var query =
                        dbcontext.Properties.FirstOrDefault(
                            x => x.prPropertyCode == propertId && x.prEnCode == enqRef && x.prCurrentProposal == 1);
                    if (query != null)
                    {
                        // A second call to the remote property service. If it fails,
                        // GetPropertyAddressDetails returns null, and the address and contact
                        // placeholders become empty strings.
                        string add = GetPropertyAddressDetails(propertId);
                        var addressString = "";
                        List<Contact> contacts = null;

                        if (add != null)
                        {
                            var address = JsonConvert.DeserializeObject<PropertyJsonEntity>(add);
                            // Address1, Address2 and PostCode are joined in that order, with
                            // nothing added between them.
                            addressString = address.Address1 + address.Address2 + address.PostCode;
                            contacts = address.Contacts;
                        }

                        string reservationsName = "";
                        var reservationsPhone = "";
                        var reservationsEmail = "";
                        var SalesAndMarketingName = "";
                        var SalesAndMarketingPhone = "";
                        var SalesAndMarketingEmail = "";
                        if (contacts != null)
                        {
                            // When several contacts share a type, the last one in the list fills
                            // that type's placeholders. Contacts of other types are ignored.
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
                                    SalesAndMarketingName = contact.Name;
                                    SalesAndMarketingPhone = contact.Phone;
                                    SalesAndMarketingEmail = contact.Email;
                                }
                            }
                        }
                        // These conversions change the loaded entity only in memory; SaveChanges
                        // is never called, so the stored values stay as they were. A stored "1"
                        // shows as Yes, and anything else, including null, shows as No.
                        query.prTaxIncluded = query.prTaxIncluded == "1" ?
                                        "Yes" :
                                        "No";
                        // A rate without a decimal point gets ".00", so "120" prints as "120.00"
                        // while "99.5" stays "99.5". A blank rate becomes "0" and prints as
                        // "0.00".
                        var decimalValueRatePer = ".00";
                        if (string.IsNullOrWhiteSpace(query.prRatePerNight))
                        {
                            query.prRatePerNight = "0";
                        }

                        if (!string.IsNullOrWhiteSpace(query.prRatePerNight) && query.prRatePerNight.Contains("."))
                        {
                            decimalValueRatePer = "";
                        }

                        // A tax rate without a percent sign gets one, so "20" prints as "20%"
                        // while "20%" stays as it is. A blank rate prints as "0%".
                        var decimalValue = "%";
                        if (string.IsNullOrWhiteSpace(query.prTaxRate))
                        {
                            query.prTaxRate = "0";
                        }

                        if (!string.IsNullOrWhiteSpace(query.prTaxRate) && query.prTaxRate.Contains("%"))
                        {
                            decimalValue = "";
                        }
                        // Formatted once here and used for the held-until placeholder below.
                        var helduntildate = Utilities.ConvertToDateTimeString(query.prHeldUntilDate);
                        #region gettingproperty details

                        if (!string.IsNullOrWhiteSpace(template) && query != null)
                        {
                            // Generic tags are expanded first. Each ##word## token found in the
                            // incoming template is replaced with the HTML of the live generic tag
                            // of exactly that name; tokens without such a tag are left for the
                            // replacements below. Because this step runs first, property
                            // placeholders inside a generic tag's HTML are filled too. Tokens that
                            // appear only inside the inserted HTML are not themselves looked up as
                            // generic tags.
                            var tags = dbcontext.GenericTemplatetags.Where(x => x.gtStatus == "L").ToList();
                            foreach (var tag in Regex.Matches(template, "##\\w*##").Cast<Match>().Select(m => m.Value).ToList())
                            {
                                var genericTag = tags.FirstOrDefault(x => x.gtTagName == tag);
                                if (genericTag != null)
                                {
                                    template = template.Replace(tag, genericTag.gtHtml);
                                }
                            }

                            // string.Replace treats a null replacement as empty, so a placeholder
                            // whose property field is null is simply removed from the text.
                            template = template.Replace("##PropertyId##", query.prPropertyCode.ToString());
                            template = template.Replace("##PropertyName##", query.prName);
                            template = template.Replace("##RealPropertyName##", query.prRealPropertyName);

                            template = template.Replace("##PropertyAddress##", addressString);

                            template = template.Replace("##Currency##", query.prCurrency);
                            template = template.Replace("##CommissionIncluded##", query.prCommissionIncluded);
                            template = template.Replace("##PropertyApartmentType##", query.prApartmentType);
                            template = template.Replace("##PropertyServices##", query.prLongDescription);
                            template = template.Replace("##PropertyCancellationPolicy##", query.prCancellationPolicy);
                            template = template.Replace("##OfferNote##", query.prOfferDetails);
                            template = template.Replace("##TaxIncluded##", query.prTaxIncluded);
                            // The held-until date comes first, then the UTC text in brackets when
                            // prHeldUntilUTC is not blank.
                            template = template.Replace("##HeldUntilDate##",
                                helduntildate +
                                (string.IsNullOrWhiteSpace(query.prHeldUntilUTC) ? "" : $" ({query.prHeldUntilUTC})"));
                            template = template.Replace("##PropertyTaxRates##", query.prTaxRate + decimalValue);
                            template = template.Replace("##PropertyRatePerNight##", query.prRatePerNight + decimalValueRatePer);
                            template = template.Replace("##TaxNotes##", query.prTaxNotes);
                            template = template.Replace("##PropertyImage##", query.prPropertyImageUrl);
                            template = template.Replace("##PropertyDetailsUrl##", query.prPropertyPopUpHTML);
                            // Both shortlist dates use prUTCDateAdded for their bracketed text. A
                            // null date empties the placeholder completely.
                            template = template.Replace("##Clientrequested##",
                                    query.prClientRequestedDate == null ? "" :
                                    Utilities.ConvertToDateTimeString(query.prClientRequestedDate) +
                                    (string.IsNullOrWhiteSpace(query.prUTCDateAdded) ? "" :
                                    $" ({query.prUTCDateAdded})"));
                            template = template.Replace("##Addedtoshortlist##", query.prDateAdded == null ? "" :
                                    Utilities.ConvertToDateTimeString(query.prDateAdded) +
                                    (string.IsNullOrWhiteSpace(query.prUTCDateAdded) ? "" :
                                    $" ({query.prUTCDateAdded})"));
                            template = template.Replace("##PrivateNotes##", query.prPrivateNotes);
                            template = template.Replace("##YourName##", query.prHolderName);
                            template = template.Replace("##Yourintref##", query.prInternalReference);
                            template = template.Replace("##TaxAppliedAllNights##", query.prTaxAppliedAllNights);
                            template = template.Replace("##PhoneNumber##", query.prTelephoneNumber);
                            template = template.Replace("##ReservationsName##", reservationsName);
                            template = template.Replace("##ReservationsPhone##", reservationsPhone);
                            template = template.Replace("##ReservationsEmail##", reservationsEmail);
                            template = template.Replace("##SalesAndMarketingName##", SalesAndMarketingName);
                            template = template.Replace("##SalesAndMarketingPhone##", SalesAndMarketingPhone);
                            template = template.Replace("##SalesAndMarketingEmail##", SalesAndMarketingEmail);
                            // Each link is velbeVoUrl, then a path named after one of the
                            // anonymous note actions, the enquiry code, the property code, and
                            // NotesLinkToken for that pair. The action recomputes the token, and
                            // the two must match.
                            template = template.Replace("##PropertyCancPolUrl##",
                                        velbeVoUrl + "/Properties/CancellationPolicy/" + query.prEnCode + "/" +
                                        query.prPropertyCode + "/" +
                                        Utilities.NotesLinkToken(query.prEnCode, query.prPropertyCode));
                            template = template.Replace("##PropertyOfferNotesUrl##",
                                        velbeVoUrl + "/Properties/OfferNotes/" + query.prEnCode + "/" +
                                        query.prPropertyCode + "/" +
                                        Utilities.NotesLinkToken(query.prEnCode, query.prPropertyCode));
                            template = template.Replace("##PropertyPrivateNotesUrl##",
                                        velbeVoUrl + "/Properties/PrivateNotes/" + query.prEnCode + "/" +
                                        query.prPropertyCode + "/" +
                                        Utilities.NotesLinkToken(query.prEnCode, query.prPropertyCode));
                            template = template.Replace("##PropertyTaxNotesUrl##",
                                        velbeVoUrl + "/Properties/TaxNotes/" + query.prEnCode + "/" +
                                        query.prPropertyCode + "/" +
                                        Utilities.NotesLinkToken(query.prEnCode, query.prPropertyCode));
                            template = template.Replace("##PropertyTerminationPolicy##",
                                                query.prEarlyTerminationPolicy);
                            template = template.Replace("##PropertySecurityDeposit##", query.prSecurityDeposit);
                            template = template.Replace("##PropertyParking##", query.prParking);
                            template = template.Replace("##PropertyPaymentTerms##", query.prPaymentTerms);
                            template = template.Replace("##PropertyDepositPolicy##", query.prDepositPolicy);
                            template = template.Replace("##PropertyChainName##", query.prChainName);
                            // Empty when there is no booked date; otherwise it is formatted with
                            // Utilities.ConvertToDateTimeString like the other dates.
                            template = template.Replace("##PropertyBookedDate##", query.prBookedDate == null ? "" :
                                    Utilities.ConvertToDateTimeString(query.prBookedDate));
                        }

                        // Reached whether or not the template was blank, so a blank template comes
                        // back unchanged.
                        return template;

                        #endregion
                    }
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
            }
            return null;
        }

        /// <summary>
        /// Substitutes per-enquiry client variable values into an email text. A live variable is
        /// used only when the enquiry has a detail row pointing at it, and its tag is then replaced
        /// everywhere by that row's value. With no detail rows for the enquiry, the text comes back
        /// unchanged. After an error, whatever was replaced so far is returned, and a null text
        /// comes back as null.
        /// </summary>
        [HttpPost]
        public string ReplaceClientVariables(string emailTemplate, int enqRef)
        {
            try
            {
                using (var dbcontext = new velbeVoLazyDisabledEntities())
                {
                    var enquiryRelatedValues = dbcontext.ClientVariableDetails.Where(p => p.cvdEnquiryId == enqRef).ToList();
                    if (enquiryRelatedValues.Count > 0)
                    {
                        // The status filter runs in the database. The check against the loaded
                        // detail rows runs in memory after ToList.
                        foreach (var clientVariable in dbcontext.ClientVariables.Where(p => p.cvStatus == "L").ToList().Where(x => enquiryRelatedValues.Any(y => y.cvdRefId == x.cvId)))
                            {
                                if (emailTemplate.Contains(clientVariable.cvTag))
                                {
                                    // This lookup always finds a row, because the loop visits only
                                    // variables with a matching detail row and every loaded row
                                    // belongs to this enquiry. If several rows point at one
                                    // variable, the first one is used.
                                    emailTemplate = emailTemplate.Replace(clientVariable.cvTag, enquiryRelatedValues.FirstOrDefault(p => p.cvdEnquiryId == enqRef && p.cvdRefId == clientVariable.cvId).cvdFieldValue);
                                }
                            }
                    }
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
            }
            return emailTemplate;
        }
        
        /// <summary>
        /// Returns the trimmed JSON text for one property from the remote service, or null on any
        /// failure. GetPropertyDetails treats a null result as having no address and no contacts.
        /// </summary>
        [Authorize]
        public static string GetPropertyAddressDetails(int? propertId)
        {
            try
            {
                using var reader = new StreamReader(WebRequest.Create(VelbeVoConstants.TasUrl + "/datahub/velbevo/api/Properties/" + propertId).GetResponse().GetResponseStream());
                return reader.ReadToEnd().Trim();
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
            }
            return null;
        }

        /// <summary>
        /// Records the event with the values the client sends, and makes no database lookup.
        /// </summary>
        [Authorize]
        public void CreateTrackingEntryForShortListedProperty(string user, string prName, string prEncode)
        {
            TrackingAPI.InsertTrackingRecord("Added Property",
                        new Dictionary<string, string> { { "User", user }, { "EnquiryCode", prEncode }, { "PropertyName", prName } });
        }

        [Authorize]
        public void CreateTrackingEntryForViewingProperty(string user, string prName)
        {
            TrackingAPI.InsertTrackingRecord("Viewed Property From SearchTab",
                        new Dictionary<string, string> { { "User", user }, { "PropertyName", prName } });
        }

        /// <summary>
        /// Looks the property up by property code alone, across all enquiries, to fill in its
        /// enquiry code and name. If no row has that code, nothing is recorded. Errors are logged
        /// and otherwise ignored.
        /// </summary>
        [Authorize]
        public void CreateTrackingEntryForDeletingProperty(string user, int prCode)
        {
            try
            {
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    var properties = db.Properties.FirstOrDefault(x => x.prPropertyCode == prCode);
                    if (properties != null)
                    {
                        TrackingAPI.InsertTrackingRecord("Removed ShortListed Property",
                            new Dictionary<string, string> { { "User", user }, { "EnquiryCode", properties.prEnCode.ToString() }, { "PropertyName", properties.prName } });
                    }
                }
            }
            catch(Exception ex)
            {
                LoggingManager.Error(ex);
            }
        }

        /// <summary>
        /// Records the event with the values the client sends, and the specific apartment text goes
        /// into PropertyName.
        /// </summary>
        [Authorize]
        public void CreateTrackingEntryForSpecficApartment(string user, string enqRef, string specificApartment)
        {
            TrackingAPI.InsertTrackingRecord("Added Specific Apartment",
                        new Dictionary<string, string> { { "User", user }, { "EnquiryCode", enqRef }, { "PropertyName", specificApartment } });
        }

        [Authorize]
        public void CreateTrackingEntryForCheckAvailability(string user, string enqRef, string propertyName)
        {
            TrackingAPI.InsertTrackingRecord("Viewed CheckAvailability",
                        new Dictionary<string, string> { { "User", user }, { "EnquiryCode", enqRef }, { "PropertyName", propertyName } });
        }

        /// <summary>
        /// Only the user and enquiry code are recorded; no property name is included.
        /// </summary>
        [Authorize]
        public void CreateTrackingEntryForGenerateProposal(string user, string enqRef)
        {
            TrackingAPI.InsertTrackingRecord("Viewed GenerateProposal",
                        new Dictionary<string, string> { { "User", user }, { "EnquiryCode", enqRef } });
        }

        [Authorize]
        public void CreateTrackingEntryForBookNowAcknowledgement(string user, string enqRef)
        {
            TrackingAPI.InsertTrackingRecord("Viewed BookNow",
                        new Dictionary<string, string> { { "User", user }, { "EnquiryCode", enqRef } });
        }

        public static string velbeVoUrl
        {
            get
            {
                var context = System.Web.HttpContext.Current;
                if (context.Request.ApplicationPath != null)
                    return context.Request.Url.Scheme + "://" + context.Request.Url.Authority + context.Request.ApplicationPath.TrimEnd('/') + "/";
                return "https://v2.bookingdesk.example";
            }
        }
    }
}
