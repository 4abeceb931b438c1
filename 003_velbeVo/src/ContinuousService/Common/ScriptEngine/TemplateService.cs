/*
 * Finds an email template row for an enquiry and fills its ##...## placeholder tags with enquiry,
 * booking and property values. Resolve picks one of three lookups, depending on whether a source
 * code, a template name or neither is given. Each lookup can fall back to rows whose source is the
 * one named "DEFAULT". The chosen row goes to ParseEmailTemplate together with the still-open
 * entity context. ParseEmailTemplate rewrites the row's etTemplate and etSubject in place, in a
 * fixed order of replacements, and may call a remote property endpoint when booking details carry
 * a property id. Both methods log to "ScriptsLog" and turn any exception into a null result.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using velbeVo.Common;
using velbeVo.ContinuousService.Common.Entities;
using log4net;
using Newtonsoft.Json;
using velbeVo.WindowsService.Services;

namespace velbeVo.ContinuousService.Common.ScriptEngine
{
    /// <summary>
    /// The class holds no fields. Each Resolve call opens and disposes its own entity context, so
    /// one instance can be reused across enquiries.
    /// </summary>
    public class TemplateService: IDisposable
    {
        /// <summary>
        /// Returns the parsed template, or null when no branch finds a template or when anything
        /// throws. templateSource and templateLanguageCode are numeric ids passed as strings, and
        /// an empty value means "not given". Type and name are compared after upper-casing the
        /// stored columns.
        /// </summary>
        public EmailTemplate Resolve(string templateType, string templateLanguageCode,string templateName, string templateSource,
            Enquiry currentEnquiry, Property property, ScriptContext scriptContext)
        {
            // The logger is fetched before the try so the catch block can still log when the first
            // statement fails.
            var enquiryLogger = LogManager.GetLogger("ScriptsLog");
            try
            {
                // currentEnquiry is dereferenced here without a check. A null enquiry throws at
                // once, is caught below, and the method returns null.
                enquiryLogger.Info("entered into TemplateService for enquiry: " + currentEnquiry.enCode);
                // ParseEmailTemplate receives this context and queries it. So every call to it
                // must happen inside this using block, before the context is disposed.
                using (var velbeVoEntities = new velbeVoLazyDisabledEntities())
                {
                    // Zero stands for "no language" and "no source" until parsing. int.Parse
                    // throws on text such as "12a", which ends in the catch and a null result.
                    var languageCode = 0;
                    var sourceCode = 0;

                    // Convert Ids to Integer
                    if (!string.IsNullOrWhiteSpace(templateSource))
                    {
                        // This check uses IsNullOrWhiteSpace, but the branch test below uses
                        // IsNullOrEmpty. A source of " " therefore enters the source branch with
                        // sourceCode still 0.
                        sourceCode = int.Parse(templateSource);
                    }
                    if (!string.IsNullOrWhiteSpace(templateLanguageCode))
                    {
                        // The language id is taken as given. It is not checked against the
                        // LanguageCodes table.
                        languageCode = int.Parse(templateLanguageCode);
                        enquiryLogger.Info("languageCode is: " + languageCode);
                    }
                    else
                    {
                        // With no language given, the id of the "en-GB" row is used. If that row
                        // is absent, FirstOrDefault yields 0 and no language-filtered query will
                        // match.
                        languageCode = (from x in velbeVoEntities.LanguageCodes where x.lcCode == "en-GB" select x.lcID)
                            .FirstOrDefault();
                        enquiryLogger.Info("languageCode is: " + languageCode);
                    }
                    //get enquiry source id
                    var sentSourceDescription = velbeVoEntities.Sources.FirstOrDefault(x => x.soCode == currentEnquiry.enEDSourceCode)?.soDescription.ToUpper();
                    // sourceId is looked up from the upper-cased description of the enquiry's own
                    // source. It is null when no Sources row matches the enquiry's source code,
                    // because the ?. short-circuits. Only the template-name branch uses it.
                    int? sourceId = SourceService.GetSourceId(sentSourceDescription);
                    // Branch order is: explicit source first, then template name, then a pattern
                    // search over all templates of the type.
                    if (!string.IsNullOrEmpty(templateSource))
                    {
                        // All three lookups in this branch also require status "L" and the
                        // resolved language id.
                        enquiryLogger.Info("Template source is: " + templateSource);
                        //check whether the template is present for provided source and template type and active status. if yes, return the template.
                        var template =
                           velbeVoEntities.EmailTemplates.FirstOrDefault(
                                x =>
                                    x.etTemplateType.ToUpper().Trim() == templateType.ToUpper() &&
                                    x.etCode.ToUpper() == templateName.ToUpper() && x.etStatus == "L" &&
                                    x.etLanguageCode == languageCode && x.etSoCode == sourceCode);
                        // The first row matching type, name, language and the given source wins.
                        // If several match, database order decides.
                        if (template != null)
                        {
                            enquiryLogger.Info("getting template based on source");
                            return ParseEmailTemplate(template, languageCode, currentEnquiry, property, velbeVoEntities, scriptContext);
                        }
                        //if not present, check for default source. if yes return the template
                        int? soDefaultCode = SourceService.GetSourceId("DEFAULT");
                        // The same query is run again with the DEFAULT source id in place of the
                        // given one.
                        enquiryLogger.Info("searching for default source of template templateSource");
                        template =
                             velbeVoEntities.EmailTemplates.FirstOrDefault(
                                x =>
                                    x.etTemplateType.ToUpper().Trim() == templateType.ToUpper() &&
                                    x.etCode.ToUpper() == templateName.ToUpper() && x.etStatus == "L" &&
                                    x.etLanguageCode == languageCode && x.etSoCode == soDefaultCode);
                        // If neither query matches, control leaves this branch and reaches the
                        // final return null. The other branches are never tried.
                        if (template != null)
                        {                           
                            return ParseEmailTemplate(template, languageCode, currentEnquiry, property, velbeVoEntities, scriptContext);
                        }
                    }
                    else if (!string.IsNullOrEmpty(templateName))
                    {
                        // Here templateType is compared with the upper-cased column without being
                        // upper-cased itself. A match therefore needs the caller to pass the type
                        // in upper case, for example "GUEST SERVICES".
                        enquiryLogger.Info("Template name is: " + templateName);
                        //if source is null, check for the template based on template type, tempale name and code and active status. if yes, return the first template
                        var template =
                            velbeVoEntities.EmailTemplates.FirstOrDefault(
                                x =>
                                    x.etTemplateType.ToUpper().Trim() == templateType && x.etCode.ToUpper() == templateName.ToUpper() &&
                                    x.etStatus == "L" && x.etLanguageCode == languageCode && x.etSoCode == sourceId);
                        // The first try uses the source derived from the enquiry itself. If
                        // sourceId is null, the query compares etSoCode with null.
                        if (template != null)
                        {
                            enquiryLogger.Info("exact match of provided template name with source for enquiry: "+ currentEnquiry.enCode);
                            return ParseEmailTemplate(template, languageCode, currentEnquiry, property, velbeVoEntities, scriptContext);
                        }
                        //  if null, check for default source
                        int? soDefaultCode = SourceService.GetSourceId("DEFAULT");
                        // The fallback to DEFAULT keeps the name and language filters. Only the
                        // source changes.
                        enquiryLogger.Info("searching for default source of template templateName");
                        template =
                             velbeVoEntities.EmailTemplates.FirstOrDefault(
                               x =>
                                    x.etTemplateType.ToUpper().Trim() == templateType && x.etCode.ToUpper() == templateName.ToUpper() &&
                                    x.etStatus == "L" && x.etLanguageCode == languageCode && x.etSoCode == soDefaultCode);

                        // When both lookups miss, the method only logs and falls through to return
                        // null.
                        if (template != null)
                        {
                            return ParseEmailTemplate(template, languageCode, currentEnquiry, property, velbeVoEntities, scriptContext);
                        }

                        //if null, log that the template is not found.
                        if (template == null)
                        {
                            enquiryLogger.Info("Template name - " + templateName + " is not found");
                        }
                    }
                    else
                    {
                        //fetch all the templates by template type, language code and active status
                        var templates =
                            velbeVoEntities.EmailTemplates.Where(
                                x => x.etTemplateType.ToUpper().Trim() == templateType && x.etLanguageCode == languageCode && x.etStatus == "L").ToList();
                        //if no templates found, fetch all the templates by template type
                        if (!templates.Any())
                        {
                            // The second query drops the language and status filters. Inside the
                            // loop, only rows with a source are still skipped when their status is
                            // not "L".
                            templates =
                            velbeVoEntities.EmailTemplates.Where(
                                x => x.etTemplateType.ToUpper().Trim() == templateType).ToList();
                        }
                        // Starting from an empty object whose etTemplate is null lets the check
                        // after the loop tell "nothing matched" apart from a real match.
                        var templateResolved = new EmailTemplate();
                        // Once this is set, the loop stops at the end of the current iteration.
                        var exactMatchTemplates = false;

                        var sentSource = sentSourceDescription;
                        foreach (var template in templates)
                        {
                            // Rows without a source, or any row when the enquiry has no source
                            // description, are never picked by the loop.
                            if (template.etSoCode.HasValue && sentSource!=null)
                            {
                                if (template.etStatus != "L")
                                    continue;
                                //check the source code match.
                                var templateSourceName = SourceService.GetSourceName(template.etSoCode).ToUpper();
                                // Any() on the upper-cased name is true only when the string has
                                // at least one character.
                                if (templateSourceName.Any())
                                {
                                    // The template's source name is used as a regex and may match
                                    // anywhere in the enquiry's description. For example, a
                                    // template source "MAIL" matches a sent source "EMAIL".
                                    var regex = new Regex(templateSourceName);
                                    var match = regex.Match(sentSource);
                                    // The exact test swaps the roles: the sent description,
                                    // anchored with ^ and $, is matched against the template's
                                    // source name. So "EMAIL" against "EMAIL" succeeds. A later
                                    // partial match overwrites an earlier one, so the last partial
                                    // match wins unless an exact match ends the loop first.
                                    if (Regex.Match(templateSourceName, "^" + sentSource + "$").Success)
                                    {
                                        enquiryLogger.Info("Source exact Match Success");
                                        templateResolved = template;
                                        exactMatchTemplates = true;
                                    }
                                    else if (match.Success)
                                    {
                                        enquiryLogger.Info("Source Match Success");
                                        templateResolved = template;
                                    }
                                }
                            }
                            // Stopping here keeps the exact match from being overwritten by later
                            // partial matches.
                            if (exactMatchTemplates) // if Exact match found , toss to parse and return resolved template
                                break;
                        }
                        //Template resolved using generic search pattern.Otherwise we check for default template by Default Source
                        if (!string.IsNullOrWhiteSpace(templateResolved.etTemplate))
                            return ParseEmailTemplate(templateResolved, languageCode, currentEnquiry, property,
                                velbeVoEntities, scriptContext);
                        //template not found for given pattern and hence we resolve for default source
                        int? soDefaultCode = SourceService.GetSourceId("DEFAULT");
                        // This last resort ignores the template name and compares etTemplateType
                        // without trimming or case change. It takes the first active
                        // DEFAULT-source row of that type and language. If none exists, a null
                        // reaches ParseEmailTemplate, which throws on it, catches the error and
                        // returns null.
                        var defaultTemplate =
                             velbeVoEntities.EmailTemplates.FirstOrDefault(
                                 x =>
                                     x.etSoCode == soDefaultCode && x.etTemplateType == templateType && x.etStatus == "L" && x.etLanguageCode == languageCode);
                        return ParseEmailTemplate(defaultTemplate, languageCode, currentEnquiry, property,
                            velbeVoEntities, scriptContext);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure in the lookup, including parse errors and a null enquiry, ends
                // here and returns null.
                enquiryLogger.Error("error occurred in TemplateService with exception: " + ex);
            }
            return null;
        }

        
        //Replaces the property tags with corresponding values
        private static EmailTemplate ParseEmailTemplate(EmailTemplate template, int languageCode, Enquiry enquiry, Property property, velbeVoEntities velbeVoEntities, ScriptContext scriptContext)
        {
            // The template object passed in is changed in place: etTemplate and etSubject are
            // overwritten. Its own exceptions are caught, so Resolve sees only null.
            var enquiryLogger = LogManager.GetLogger("ScriptsLog");
            try
            {
                // A blank template text skips all replacement and returns null, so Resolve treats
                // an empty row the same as a missing one.
                if (!string.IsNullOrWhiteSpace(template.etTemplate))
                {
                    // The enquiry is null-checked here but used directly further down, so a null
                    // enquiry ends in the catch.
                    enquiryLogger.Debug("Entered into Parse Email Template Method for enquiry reference: " + enquiry?.enCode +
                                       " and property code is: " + property?.prPropertyCode);
                    // Remove user footer
                    template.etTemplate = template.etTemplate.Replace("##UserFooter##", "");
                    // The type check ignores case. Only the Assignee Email type gets a fixed
                    // salutation; other types keep the tag for later replacers.
                    if (string.Equals("Assignee Email", template.etTemplateType, StringComparison.InvariantCultureIgnoreCase))
                    {
                        template.etTemplate = template.etTemplate.Replace("##Salutation##", "User");
                    }
                    // Replace Today, Todaylong, TodayShort
                    template.etTemplate = template.etTemplate.Replace("##TodayLong##", DateTime.Now.ToLongDateString());
                    template.etTemplate = template.etTemplate.Replace("##TodayShort##", DateTime.Now.ToShortDateString());

                    //replace enquiry fields with values for guest service templates
                    if (template.etTemplateType.ToUpper() == "GUEST SERVICES")
                    {
                        enquiryLogger.Info("template type is: Guest Services");
                        // Each guest name falls back from the ED1 field to the TR field when the
                        // ED1 field is blank. If both are null, String.Replace with a null value
                        // removes the tag.
                        string guestFirstName = !string.IsNullOrWhiteSpace(enquiry.enED1FirstName)
                            ? enquiry.enED1FirstName
                            : enquiry.enTRFirstName;
                        string guestLastName = !string.IsNullOrWhiteSpace(enquiry.enED1LastName)
                            ? enquiry.enED1LastName
                            : enquiry.enTRLastName;
                        enquiryLogger.Info("guest first name is: " + guestFirstName);
                        enquiryLogger.Info("guest last name: " + guestLastName);
                        template.etTemplate = template.etTemplate.Replace("##Guest1FirstName##", guestFirstName);
                        template.etTemplate = template.etTemplate.Replace("##Guest1LastName##", guestLastName);
                    }
                    //FiveStarRef
                    var fiveStarRefCode = scriptContext.BookingDetails?.BookingCode;
                    // When there is no booking code, the ##FiveStarRef## tag stays in the text for
                    // later replacers or the reader.
                    if (!string.IsNullOrEmpty(fiveStarRefCode))
                    {
                        enquiryLogger.Info("Replacing fiveStarRef tag value: " + fiveStarRefCode);
                        template.etTemplate = template.etTemplate.Replace("##FiveStarRef##", fiveStarRefCode);
                    }

                    // Replace Enquiry Fields
                    var emailTemplate = EnquiryTags.ReplaceEnquiryTags(template.etTemplate, enquiry);

                    #region Replace apartment verification info

                    //Check and Replace Apartment Verification Page Name
                    if (emailTemplate.Contains("##ApartmentVerificationPage##"))
                    {
                        // The verification row is matched by enquiry code. It is queried only when
                        // the tag is present, which avoids a database call for most templates.
                        var emailApartmentVerification =
                            velbeVoEntities.EmailApartmentVerifications.FirstOrDefault(x => x.avEnquiryRef == enquiry.enCode);

                        // With no matching row, the page name is empty and the link ends in
                        // "PageName=#/". The base address comes from the velbeVoUrl app setting.
                        emailTemplate = emailTemplate.Replace("##ApartmentVerificationPage##",
                            ConfigurationManager.AppSettings["velbeVoUrl"] + "/LandlordEmail/index?PageName=" +
                            emailApartmentVerification?.avPageName + "#/");
                    }

                    #endregion Replace apartment verification info

                    #region Replace Fivewin info

                    //Check Template for Booking Result. Replace Fivewin Tags.
                    if (emailTemplate.Contains("##Fivewin"))
                    {
                        // This inner try keeps a failure in the booking section from losing the
                        // replacements already made. Processing goes on to the property tags.
                        try
                        {
                            // The Contains test is case-sensitive and needs the "##Fivewin"
                            // prefix. "##FivewinArrivalDate##" triggers it, but "##FiveStarRef##"
                            // does not.
                            enquiryLogger.Info("Template contains ##FiveWin");
                            enquiryLogger.Info("Replacing fivewin tags");
                            // Fivewin Additional Info
                            emailTemplate = emailTemplate.Replace("##FivewinAdditionalNotes##",
                                scriptContext.BookingDetails?.AdditionalInfo);
                            // Fivewin Arrival Date
                            emailTemplate = emailTemplate.Replace("##FivewinArrivalDate##",
                                Utilities.ConvertDateTime(scriptContext.BookingDetails?.ArrivalDate));
                            // Fivewin Departure Date
                            emailTemplate = emailTemplate.Replace("##FivewinDepartureDate##",
                                Utilities.ConvertDateTime(scriptContext.BookingDetails?.DepartureDate));
                            // Fivewin Property Address
                            if (!string.IsNullOrWhiteSpace(scriptContext.BookingDetails?.PropertyName))
                            {
                                enquiryLogger.Info("booked property name is: " +
                                                   scriptContext.BookingDetails?.PropertyName);
                                // The property name is preferred. The address is used only when
                                // the name is null or whitespace.
                                emailTemplate = emailTemplate.Replace("##FivewinPropertyAddress##", scriptContext.BookingDetails?.PropertyName);
                            }
                            else
                            {
                                enquiryLogger.Info("property name is null");
                                emailTemplate = emailTemplate.Replace("##FivewinPropertyAddress##", scriptContext.BookingDetails?.PropertyAddress);
                            }

                            // Fivewin Property Details
                            if (!string.IsNullOrEmpty(scriptContext.BookingDetails?.PropertyId?.ToString()))
                            {
                                // The id is known to be non-empty here, because the check above
                                // compares its string form with empty.
                                var propId = scriptContext.BookingDetails?.PropertyId;
                                enquiryLogger.Info("Property id value from fivewin booking details: " +
                                                   propId);
                                try
                                {
                                    enquiryLogger.Info("API for getting property details from TAS: " +
                                                       VelbeVoConstants.TasUrl + "/datahub/velbevo/api/Properties/" + propId);
                                    // The request blocks the current thread until the remote
                                    // property endpoint answers. The id is appended directly to
                                    // the path.
                                    WebRequest request =
                                    WebRequest.Create(VelbeVoConstants.TasUrl + "/datahub/velbevo/api/Properties/" + propId);
                                    // This replaces the default system proxy setting for this one
                                    // request.
                                    request.Proxy = new WebProxy();
                                    string responseText;
                                    // GetResponse throws on error status codes and network
                                    // failures. The catch below logs that and leaves all
                                    // ##FivewinProperty...## tags unreplaced.
                                    using (var response = request.GetResponse())
                                    using (var sr = new StreamReader(response.GetResponseStream()))
                                    {
                                        responseText = sr.ReadToEnd();
                                    }
                                    enquiryLogger.Info("getting property details");
                                    var resultValue =
                                        JsonConvert.DeserializeObject<PropertyJsonEntity>(responseText.Trim());
                                    if (resultValue != null)
                                    {
                                        enquiryLogger.Info("property details are not null");
                                        // Each tag takes the matching field of the returned
                                        // property. A null field removes its tag from the text.
                                        emailTemplate = emailTemplate.Replace("##FivewinPropertyAddress1##", resultValue.Address1);
                                        emailTemplate = emailTemplate.Replace("##FivewinPropertyAddress2##", resultValue.Address2);
                                        emailTemplate = emailTemplate.Replace("##FivewinPropertyCancellationPolicy##", resultValue.CancellationPolicy);
                                        emailTemplate = emailTemplate.Replace("##FivewinPropertyChainName##", resultValue.Chain);
                                        emailTemplate = emailTemplate.Replace("##FivewinPropertyCheckinPolicy##", resultValue.CheckinPolicy);
                                        emailTemplate = emailTemplate.Replace("##FivewinPropertyCity##", resultValue.City);
                                        emailTemplate = emailTemplate.Replace("##FivewinPropertyDepositPolicy##", resultValue.DepositPolicy);
                                        emailTemplate = emailTemplate.Replace("##FivewinPropertyDescription##", resultValue.Desc);
                                        emailTemplate = emailTemplate.Replace("##FivewinPropertyName##", resultValue.Name);
                                        emailTemplate = emailTemplate.Replace("##FivewinPropertyPostalCode##", resultValue.PostCode);
                                        emailTemplate = emailTemplate.Replace("##FivewinPropertyAmenities##",resultValue.PropertyAmenities);
                                        emailTemplate = emailTemplate.Replace("##FivewinPropertyCountry##", resultValue.County);
                                        // Fivewin Property Map Url
                                        if ((resultValue.Lat != 0) && (resultValue.Long !=0))
                                        {
                                            decimal lat = resultValue.Lat;
                                            decimal lon = resultValue.Long;
                                            enquiryLogger.Info("latitude and longitude values are " + lat + lon + " for property id " + propId);
                                            // Latitude 51.5 and longitude -0.12 give
                                            // ".../maps/place/51.5,-0.12".
                                            var googleMapUrl = "http://www.google.com/maps/place/" + lat + "," + lon;
                                            enquiryLogger.Info("fivewin map url is: " + googleMapUrl);
                                            emailTemplate = emailTemplate.Replace("##FivewinPropertyMapUrl##",
                                            googleMapUrl);
                                        }

                                    }
                                }
                                catch (Exception ex)
                                {
                                    enquiryLogger.Error("Error occurred in replacing fivewin property details with exception: " + ex);
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            enquiryLogger.Error("Error occurred while replacing fivewintags with exception: " + ex);
                        }
                    }

                    #endregion Replace Fivewin info

                    // Replace Property Tags
                    if (template.etCode == "Automatic Email Confirmation (for scripts)")
                    {
                        // Only this exact template code uses the multi-property replacer, which
                        // works from the enquiry and the database context instead of the single
                        // property passed in.
                        emailTemplate = PropertyTags.ReplaceMultiplePropertyTags(emailTemplate, enquiry, velbeVoEntities,
                            languageCode);
                    }
                    else
                    {
                        // The weekend autoresponder type skips property tags entirely. For other
                        // types, a null result from the replacer makes the final template text
                        // null.
                        if (template.etTemplateType != "Autoresponder For Weekend Received Emails")
                            emailTemplate = PropertyTags.ReplacePropertyTags(emailTemplate, property, enquiry, languageCode)?.EmailTemplate;

                    }

                    //replace enquiry tags for subject also
                    template.etSubject = EnquiryTags.ReplaceEnquiryTags(template.etSubject, enquiry);
                    //assign resolved template to template.etTemplate;
                    template.etTemplate = emailTemplate;
                    // The subject gets enquiry tags only. Date, booking and property tags in a
                    // subject stay as written.
                    return template;
                }
            }
            catch (Exception ex)
            {
                // Errors from tag replacement, including a null template passed in by Resolve, are
                // logged here and give a null result.
                enquiryLogger.Error("Error occurred while getting template from template type: " + ex);
            }
            return null;
        }


        /// <summary>
        /// There is nothing to release. The entity context lives only inside each Resolve call.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
