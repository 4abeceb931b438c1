using System;
using System.Linq;
using velbeVo.Dal.Models;
using velbeVo.ContinuousService.Common.Entities;
using velbeVo.Common;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using velbeVo.Dal.Services;
using velbeVo.Dal;

namespace velbeVo.ContinuousService.Common.AutomatedChases
{
    /// <summary>
    /// Resolve  the Email Template
    /// </summary>
    public class ResolveTemplates
    {
        /// <summary>
        /// Get Template based on Source
        /// </summary>
        /// <param name="enquiry"></param>
        /// <param name="property"></param>
        /// <param name="templateType"></param>
        /// <returns></returns>
        public LandlordEmail GetTemplateBasedOnSource(Enquiry enquiry, Property property, string templateType, int? templateId = null)
        {
            try
            {
                // The whole lookup is inside try, so a null enquiry or any database or regex
                // failure is logged below and the method returns null rather than throwing.
                LoggingManager.Info("Get Template Based On Source of enqref: " + enquiry.enCode.ToString());

                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // Get Source information from Source Master
                    string currentSource = db.Sources.Where(x => x.soCode == enquiry.enEDSourceCode).FirstOrDefault()?.soDescription.ToUpper();
                    // Take the existing EmailTemplate Table data, as a fallback if no match found
                    EmailTemplate matchedEmailTemplate = new EmailTemplate();

                    // templateType is compared as given against an upper-cased, trimmed column, so
                    // callers must pass it upper-case with no padding or nothing is found.
                    List<EmailTemplate> findTemplates = db.EmailTemplates.Where(x => x.etTemplateType.ToUpper().Trim() == templateType).ToList();

                    bool foundPerfectMatch = false;

                    // An explicit template id skips source matching entirely; if that id is not
                    // live ("L") the result is null and the default lookup below takes over.
                    if (templateId != null)
                    {
                        matchedEmailTemplate = db.EmailTemplates.FirstOrDefault(x => x.ID == templateId && x.etStatus == "L");
                    }
                    else
                    {
                        // Iterate through our db List<EmailTemplate> - templateDb - this is our Templatedb 
                        foreach (EmailTemplate templateDb in findTemplates)
                        {
                            // null checking for templateDb source and current source, becuase some data in source 
                            if (templateDb.etSoCode != null && currentSource != null && templateDb.etStatus=="L")
                            {
                                // get the source name based on code
                                string templateDbSource = SourceService.GetSourceName(templateDb.etSoCode).ToUpper();
                                // Check source with wildcard char, Like 'AgencySoftware|STA|GetAgent|CAUTIOUS|'
                                if (templateDbSource.Any())
                                {
                                    // The stored source name is used as a pattern, so a value like
                                    // "STA|GETAGENT" matches any current source containing either
                                    // word; both sides are upper-cased first so the match ignores
                                    // case.
                                    Regex myRegex = new Regex(templateDbSource);
                                    Match m = myRegex.Match(currentSource);

                                    // Check source with exact match
                                    if (Regex.Match(templateDbSource, "^" + currentSource + "$").Success)
                                    {
                                        // An exact match stops the loop, while a partial match is
                                        // kept but later templates may overwrite it, so the last
                                        // partial match in list order wins.
                                        LoggingManager.Debug("Source exact Match Success");
                                        matchedEmailTemplate = templateDb;
                                        foundPerfectMatch = true;
                                    }
                                    // if source not matched with exact match condition, check wildcards
                                    else if (m.Success)
                                    {
                                        LoggingManager.Debug("Source Match Success");
                                        matchedEmailTemplate = templateDb;
                                    }
                                }
                            }

                            // Checked outside the source test so the loop ends on the same pass
                            // the exact match was found.
                            if (foundPerfectMatch == true)
                            {
                                break;
                            }
                        }
                    }

                    // A fresh EmailTemplate has an empty body, so this also catches the case where
                    // nothing in the list matched.
                    if (matchedEmailTemplate == null || string.IsNullOrWhiteSpace(matchedEmailTemplate.etTemplate))
                    {
                        // if loop does not find match use existing template(source default)
                        int? defaultSourceCode = SourceService.GetSourceId("DEFAULT");
                        // if string empty select template with source null
                        matchedEmailTemplate = db.EmailTemplates.Where(x => x.etSoCode == defaultSourceCode && x.etTemplateType == templateType && x.etStatus=="L").FirstOrDefault();
                    }


                    // Parse email template
                    return ParseEmailTemplate(matchedEmailTemplate, enquiry, property);
                }
            }
            catch (Exception err)
            {
                // Callers get null on any failure and must check for it before sending.
                LoggingManager.Error("Error occured while getting template based on source" + err?.ToString());
            }
            return null;
        }

        /// <summary>
        /// Parse Email template and its enquirytags and property tags
        /// </summary>
        /// <param name="template"></param>
        /// <param name="enquiry"></param>
        /// <param name="property"></param>
        /// <returns></returns>
        private LandlordEmail ParseEmailTemplate(EmailTemplate template, Enquiry enquiry, Property property)
        {
            try
            {
                LoggingManager.Info("Parse Email String");
                // A null template from the default lookup throws here and is logged below, giving
                // a null result.
                LoggingManager.Info("Email Template Id: " + template.ID.ToString());
                string tmpl = EnquiryTags.ReplaceEnquiryTags(template.etTemplate, enquiry);
                tmpl = tmpl.Replace("##TodayLong##", DateTime.Now.ToLongDateString());
                tmpl = tmpl.Replace("##TodayShort##", DateTime.Now.ToShortDateString());
                // Property tags are always resolved in the "en-GB" language; if that code is
                // missing, languageId is 0.
                int languageId = new velbeVoEntities().LanguageCodes.Where(x => x.lcCode == "en-GB").Select(x => x.lcID).FirstOrDefault();
                Template resolvedTemplate = PropertyTags.ReplacePropertyTags(tmpl, property, enquiry, languageId);
                if (resolvedTemplate != null)
                {
                    // This writes the resolved text back onto the template object itself, so the
                    // returned email and the template share the same filled-in body.
                    template.etTemplate = resolvedTemplate.EmailTemplate;

                    LandlordEmail resultEmail = new LandlordEmail();
                    resultEmail.EmailTemplate = template;
                    resultEmail.EmailAddress = resolvedTemplate.EmailAddress;
                    resultEmail.PageName = resolvedTemplate.PageName;

                    // Resolve enquiry ref and tags in subject
                    template.etSubject = template.etSubject.Replace("##EnquiryRef##", enquiry.enCode.ToString());
                    template.etSubject = EnquiryTags.ReplaceEnquiryTags(template.etSubject, enquiry);

                    return resultEmail;
                }
            }
            catch (Exception err)
            {
                LoggingManager.Error("Error occured while parsing the template: " + err?.ToString());
            }
            // Reached both on error and when property tag resolution gives back null.
            return null;
        }
    }
}
