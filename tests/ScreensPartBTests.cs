using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using Xunit;

using static velbeVo.Tests.TestSupport;

namespace velbeVo.Tests
{
    /// <summary>
    /// The lookup screens (availability reasons, black list, generic template tags, guest service
    /// reasons, Selrovan cities, sources, white labels) served by the running app on
    /// 127.0.0.1:8080 (started by tests/run.sh), signed in as admin.
    /// </summary>
    public class ScreensPartBTests
    {
        private static readonly HttpClient Web = SignIn();

        private static string Get(string url)
        {
            var response = Web.GetAsync(url).Result;
            var html = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.StatusCode == HttpStatusCode.OK, url + " answered " + response.StatusCode + ": " + html);
            return html;
        }

        /// <summary>Posts a screen's form back with the anti-forgery token its page carries.</summary>
        private static void Post(string url, Dictionary<string, string> fields)
        {
            // The pattern relies on the attribute order name, type, value. If the markup differs,
            // no token is found.
            fields["__RequestVerificationToken"] = Regex.Match(Get(url), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
            var response = Web.PostAsync(url, new FormUrlEncodedContent(fields)).Result;
            // Only the status is checked here. Callers verify the effect in the database.
            Assert.True(response.StatusCode == HttpStatusCode.OK, url + " answered " + response.StatusCode + ": " + response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void EveryListScreenShowsItsRowsFromTheDatabase()
        {
            var value = Unique("Row");
            using (var db = new velbeVoEntities())
            {
                // Add returns the entity, which is kept so the finally block can delete it.
                var rows = new object[]
                {
                    db.AvailabilityReasons.Add(new AvailabilityReason { av_Reason = value }),
                    db.EmailsBlackLists.Add(new EmailsBlackList { blEmail = value + "@x.io", blStatus = "L" }),
                    db.GenericTemplatetags.Add(new GenericTemplatetag { gtTagName = value, gtDescription = "Footer", gtHtml = "<p>x</p>", gtStatus = "L", gtLanguage = "English" }),
                    db.GuestServiceReasons.Add(new GuestServiceReason { GsrDescription = value, GsrStatus = "L" }),
                    db.SelrovanCities.Add(new SelrovanCity { rciDescription = value, rciStatus = "L" }),
                    db.Sources.Add(new Source { soDescription = value, soStatus = "L", soAffiliate = "N", soWhiteLabelCode = 1 }),
                    db.WhiteLabels.Add(new WhiteLabel { wlName = value, wlLanguageCode = 49, wlURL = "http://x.io", wlStatus = "L" }),
                };
                db.SaveChanges();
                try
                {
                    // Only the cell's start is matched, so cells may hold more text after the
                    // value.
                    foreach (var screen in new[] { "AvailabilityReasons", "BlackList", "GenericTemplateTags", "GuestServiceReason", "SelrovanCities", "Sources", "WhiteLabels" })
                        Assert.Contains("<td>" + value, Get(screen + "/Index"));
                }
                finally
                {
                    // Deleting even when an assertion fails keeps these rows off the list screens
                    // in later runs.
                    foreach (var row in rows)
                        db.Entry(row).State = EntityState.Deleted;
                    db.SaveChanges();
                }
            }
        }

        [Fact]
        public void TemplateTagHoldingHtmlIsCreatedEditedAndDeletedThroughItsForms()
        {
            var name = Unique("Tag");
            Post("GenericTemplateTags/Create", new Dictionary<string, string>
            {
                { "gtTagName", name }, { "gtDescription", "Footer" }, { "gtHtml", "<p>Kind regards ##UserFooter##</p>" },
                { "gtStatus", "L" }, { "gtLanguage", "English" }, { "gtLanguageCode", "49" },
            });
            int id;
            using (var db = new velbeVoEntities())
            {
                var created = db.GenericTemplatetags.Single(t => t.gtTagName == name);
                Assert.Equal("<p>Kind regards ##UserFooter##</p>", created.gtHtml);
                id = created.gtId;
            }
            // ##UserFooter## is replaced with admin's footer, which is expected to be empty.
            Assert.Contains("<p>Kind regards </p>", Get("GenericTemplateTags/Preview/" + id + "?userCode=admin"));

            Post("GenericTemplateTags/Edit/" + id, new Dictionary<string, string>
            {
                { "gtId", id.ToString() }, { "gtTagName", name }, { "gtDescription", "Signature" }, { "gtHtml", "<b>Bye</b>" },
                { "gtStatus", "I" }, { "gtLanguage", "English" }, { "gtLanguageCode", "49" },
            });
            using (var db = new velbeVoEntities())
            {
                var edited = db.GenericTemplatetags.Single(t => t.gtId == id);
                Assert.Equal(new[] { "Signature", "<b>Bye</b>", "I" }, new[] { edited.gtDescription, edited.gtHtml, edited.gtStatus });
            }

            // Only the anti-forgery token is posted. The id in the URL picks the row.
            Post("GenericTemplateTags/Delete/" + id, new Dictionary<string, string>());
            using (var db = new velbeVoEntities())
                Assert.False(db.GenericTemplatetags.Any(t => t.gtId == id));
        }
    }
}
