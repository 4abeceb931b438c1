/*
 * Drives the admin screens of the hosted app over HTTP. Each test writes its own rows with the
 * Entity Framework context, then requests the page or posts the form through the shared signed-in
 * client and checks the returned HTML, text or JSON. Where a post should change data, the test
 * rereads the database afterwards. Send is the single request path and fails the test on any
 * status other than 200. Shortlist builds the enquiry-with-property fixture that most tests start
 * from. Row names come from Unique, and the assertions use Single on them, so each test relies on
 * its generated name matching no row left by other tests or runs.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using velbeVo.Dal.Models;
using Xunit;

using static velbeVo.Tests.TestSupport;

namespace velbeVo.Tests
{
    /// <summary>
    /// The dashboard, booking, client, GDPR, landlord, program, property-note and query-schedule screens
    /// served by the running app on 127.0.0.1:8080 (started by tests/run.sh), signed in as admin.
    /// Each renders rows put into the database here; a view that does not compile answers 500.
    /// </summary>
    public class ScreensPartATests
    {
        /// <summary>
        /// Being static readonly, SignIn runs once, when the class is first used, so every test in
        /// the class shares this client and its session cookies.
        /// </summary>
        private static readonly HttpClient Web = SignIn();
        /// <summary>
        /// Read from the test process's app settings; it is passed in URLs where a request carries
        /// the token instead of a session, as in the GDPR autodelete link and the refused
        /// private-notes request.
        /// </summary>
        private static readonly string Token = ConfigurationManager.AppSettings["Token"];

        /// <summary>
        /// Sends a GET when form is null and a POST of URL-encoded fields otherwise, so an empty
        /// dictionary still posts. The body is read before the status check, so a failure message
        /// includes the server's page, such as the error text behind a 500.
        /// </summary>
        private static string Send(string url, Dictionary<string, string> form = null)
        {
            var response = form == null ? Web.GetAsync(url).Result : Web.PostAsync(url, new FormUrlEncodedContent(form)).Result;
            var html = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.StatusCode == HttpStatusCode.OK, url + " answered " + response.StatusCode + ": " + html);
            return html;
        }

        /// <summary>An enquiry with Riverside Apartments (101, known to the TAS stand-in) shortlisted.</summary>
        private static Property Shortlist(velbeVoEntities db, string name)
        {
            // The enquiry is saved first so that the database assigns enCode, which the property
            // then references through prEnCode.
            var enquiry = db.Enquiries.Add(new Enquiry { enCDFirstName = name, enTREmailAddress = name + "@client.example", enEDSourceCode = 1, enEDDateLastActioned = DateTime.Now });
            db.SaveChanges();
            // Each note field is the name plus its own suffix, so a test can tell which field a
            // screen shows. The rate of 150 is what the landlord page later shows as avDayRate.
            var property = db.Properties.Add(new Property
            {
                prEnCode = enquiry.enCode, prPropertyCode = 101, prName = name, prCurrentProposal = 1, prRatePerNight = "150",
                prCancellationPolicy = name + " cancel", prOfferDetails = name + " offer", prTaxNotes = name + " tax", prPrivateNotes = name + " private",
                prHeldUntilDate = DateTime.Now.AddDays(3)
            });
            db.SaveChanges();
            // After the second SaveChanges the returned entity has its ID filled in, which tests
            // use to reread the same row.
            return property;
        }

        [Fact]
        public void DashboardShowsSavedQueriesAndTheCurrentEnquiry()
        {
            var name = Unique("Dash");
            int enCode;
            using (var db = new velbeVoEntities())
            {
                // A Global query stored under the generated name; the dashboard is expected to
                // list it in a table cell.
                db.UserQueries.Add(new UserQuery { QueryName = name + "Query", QueryType = "Global" });
                var enquiry = db.Enquiries.Add(new Enquiry { enCDFirstName = name });
                db.SaveChanges();
                enCode = enquiry.enCode;
            }

            // The enCode in the query string chooses which enquiry fills the dashboard form. The
            // enCDFirstName input carrying the first name shows that the right one was loaded.
            var page = Send("Partials/Page1AdvancedSearchEnquiriesDashboard?enCode=" + enCode);
            Assert.Contains("<td>" + name + "Query</td>", page);
            Assert.Contains("name=\"enCDFirstName\" value=\"" + name + "\"", page);
        }

        [Fact]
        public void BookingFormBuiltFromTheTemplatesSavesTheCardDetails()
        {
            var name = Unique("Book");
            Property property;
            EmailTemplate template;
            using (var db = new velbeVoEntities())
            {
                property = Shortlist(db, name);
                // The body holds the client placeholder and every card and consent placeholder
                // back to back, so rendering covers each of them. Source 1 matches the
                // enEDSourceCode that Shortlist gave the enquiry.
                template = db.EmailTemplates.Add(new EmailTemplate
                {
                    etCode = name, etSubject = name, etLanguage = "English", etStatus = "L", etSoCode = 1, etLanguageCode = 49, etTemplateType = "Secure Booking Form",
                    etTemplate = "<p>Dear ##ClientFirstName##</p>##CardHolderName####CardHolderAddress####CardType####CardNumber####CardExpiryDate##"
                                 + "##CardSecurityCode####HasAgreedEsig####TermsAndConditionsIn####GdprIn####SubmitCCDetails##"
                });
                db.SaveChanges();
            }

            // The template is chosen by its ID. The assertions check that ##ClientFirstName##
            // became the enquiry's first name and that the terms link uses source 1.
            var page = Send($"Booking/Index?enqRef={property.prEnCode}&propertyId=101&templateId={template.ID}");
            Assert.Contains("Dear " + name, page);
            Assert.Contains("Booking/EsigTerms?soCode=1", page);
            // The card form posts the enquiry and property codes with the card and consent fields.
            // The action answers the plain text True and stores a PaymentDetails row keyed by the
            // enquiry, which is read back for its cardholder name.
            var answer = Send("Booking/ValidatingCardDetails", new Dictionary<string, string>
            {
                { "bkEnCode", property.prEnCode.ToString() }, { "bkPrCode", "101" }, { "bkCardHolderName", name }, { "bkCardHolderBillingAddress", "1 Road" },
                { "bkCardType", "VISA credit" }, { "bkCardNo", "4111 1111 1111 1111" }, { "bkExpiryDate", "12/30" }, { "bkSecurityCode", "123" },
                { "bkHasAgreedEsig", "true" }, { "bkTermsAndConditions", "true" }, { "bkGdpr", "true" }
            });
            Assert.Equal("True", answer);
            using (var db = new velbeVoEntities())
                Assert.Equal(name, db.PaymentDetails.Single(p => p.pdEnCode == property.prEnCode).pdCardHolderName);
        }

        [Fact]
        public void PropertyNotesShowTheShortlistedPropertyAndPrivateNotesSave()
        {
            var name = Unique("Note");
            Property property;
            using (var db = new velbeVoEntities())
                property = Shortlist(db, name);

            var query = $"/{property.prEnCode}/101/{velbeVo.Common.Utilities.NotesLinkToken(property.prEnCode, 101)}"; // as the links mailed to landlords and clients give them
            // Each notes screen must show its own field's suffixed text, so a screen that reads
            // the wrong column fails here.
            Assert.Contains(name + " cancel", Send("Properties/CancellationPolicy" + query));
            Assert.Contains(name + " offer", Send("Properties/OfferNotes" + query));
            Assert.Contains(name + " tax", Send("Properties/TaxNotes" + query));
            Assert.Contains(name + " private", Send("Properties/PrivateNotes" + query));
            // A fresh client with no cookies that does not follow redirects, so the status for an
            // unsigned request is seen directly. It passes the configured Token where the link
            // token belongs and must be answered 401.
            using (var anonymous = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = Web.BaseAddress })
                Assert.Equal(HttpStatusCode.Unauthorized, anonymous.GetAsync($"Properties/PrivateNotes/{property.prEnCode}/101/{Token}").Result.StatusCode);
            // Saving private notes is keyed by enquiry and property code, not by row ID. The
            // reread by ID confirms that the Shortlist row itself changed.
            Assert.Contains("Private Notes Saved Successfully", Send("Properties/SavePrivateNotes", new Dictionary<string, string>
            {
                { "prEnCode", property.prEnCode.ToString() }, { "prPropertyCode", "101" }, { "prPrivateNotes", name + " changed" }
            }));
            using (var db = new velbeVoEntities())
                Assert.Equal(name + " changed", db.Properties.Single(p => p.ID == property.ID).prPrivateNotes);
        }

        [Fact]
        public void ShortlistGivesTheSupplierEmailTheUnansweredAvailabilityChecksAndTheLiveTemplates()
        {
            var name = Unique("Supplier");
            Property property;
            int withoutProperties;
            using (var db = new velbeVoEntities())
            {
                property = Shortlist(db, name);
                // A sent email linked to the enquiry and mentioning property 101. The
                // availability-check list for the enquiry is still expected to be empty.
                db.Emails.Add(new Email { EmailID = name, velbeVoEnquiryID = property.prEnCode, Subject = "Your stay", Body = "About property 101", DateTimeReceived = DateTime.Now, Action = "Sent" });
                // A second enquiry with no shortlisted property gives the case where no supplier
                // address exists, answered as a null email.
                var enquiry = db.Enquiries.Add(new Enquiry { enCDFirstName = name, enEDSourceCode = 1 });
                db.SaveChanges();
                withoutProperties = enquiry.enCode;
                // The ALL source is looked up by its description rather than assumed to have a
                // fixed code.
                var all = db.Sources.Single(x => x.soDescription == "ALL").soCode;
                // Three BookNow Acknowledgement templates: live for source 1, live for ALL, and
                // status D for ALL. The list for the enquiry must include the live ALL one and
                // leave out the D one.
                foreach (var (code, source, status) in new[] { ("Own", 1, "L"), ("All", all, "L"), ("Dead", all, "D") })
                    db.EmailTemplates.Add(new EmailTemplate { etCode = name + code, etSubject = name, etLanguage = "English", etTemplate = name, etSoCode = source, etStatus = status, etTemplateType = "BookNow Acknowledgement" });
                db.SaveChanges();
            }

            // Takes int? because prEnCode is nullable. The code goes into the form as text, and a
            // null would become an empty string.
            string SupplierEmail(int? enCode) => Send("MatchFormApi/GetSupplierEmailByType", new Dictionary<string, string> { { "emailType", "Reservations" }, { "enCode", enCode.ToString() } });
            // The reservations address comes from the property shortlisted under code 101. The
            // JSON is compared as exact text, so key casing and spacing matter.
            Assert.Equal("{\"email\":\"reservations@riverside.example\"}", SupplierEmail(property.prEnCode));
            Assert.Equal("{\"email\":null}", SupplierEmail(withoutProperties));
            Assert.Equal("[]", Send("Properties/CheckAvailabilitiesNotYetResponded?enqref=" + property.prEnCode));
            var templates = Send("Properties/GetBookNowAcknowledgementTemplates?enqref=" + property.prEnCode);
            Assert.Contains(name + "All", templates);
            Assert.DoesNotContain(name + "Dead", templates);
        }

        [Fact]
        public void GdprScreensListTheTravellersEnquiries()
        {
            var name = Unique("Gdpr");
            using (var db = new velbeVoEntities())
                Shortlist(db, name);

            // The index needs no seeded rows; it must render the usersemails field.
            Assert.Contains("name=\"usersemails\"", Send("GdprData/Index"));
            // Autodelete is given the configured token and only the name part of the address. The
            // Shortlist enquiry's full address must still come back as an input value, so the
            // lookup does not need the whole address.
            Assert.Contains("value=\"" + name + "@client.example\"", Send($"GdprDetails/Autodelete?token={Token}&email={name}"));
        }

        [Fact]
        public void LandlordPageShowsTheRequestAndItsShortlistedPropertyAndKeepsItsNotes()
        {
            var name = Unique("Land");
            int id, enCode;
            using (var db = new velbeVoEntities())
            {
                var property = Shortlist(db, name);
                // Set before the verification row is saved, so the later update has existing notes
                // to keep in front of what it adds.
                property.prNotes = name + " keys";
                // The verification row ties a page name to the enquiry and property 101; the
                // landlord page is then requested by that page name alone.
                var verification = db.EmailApartmentVerifications.Add(new EmailApartmentVerification { avEnquiryRef = property.prEnCode, avPropertyId = 101, avPageName = name, avPropertyName = name + " flat" });
                db.SaveChanges();
                (id, enCode) = (verification.ID, property.prEnCode.Value);
            }

            var page = Send("LandLordEmail/Index?PageName=" + name);
            // The heading joins the supplier name for property 101 with avPropertyName in
            // brackets. The day rate shown is the property's prRatePerNight of 150.
            Assert.Contains("Riverside Apartments Ltd (" + name + " flat)", page);
            Assert.Contains("name=\"avDayRate\" value=\"150\"", page);

            // Posts a new day rate and both consents. The property's rate must become 175, and the
            // notes must keep the earlier text first, followed by a newline and the acceptance
            // line.
            Send("LandLordEmail/UpdateLandLordEmailInformation", new Dictionary<string, string>
                { { "ID", id.ToString() }, { "avPageName", name }, { "termsAndConditions", "true" }, { "gdpr", "true" }, { "avDayRate", "175" }, { "heldUntilInDays", "5days" } });
            using (var db = new velbeVoEntities())
            {
                // Single by enquiry code holds because Shortlist added exactly one property to
                // this enquiry.
                var property = db.Properties.Single(p => p.prEnCode == enCode);
                Assert.Equal("175", property.prRatePerNight);
                Assert.StartsWith(name + " keys\nTerms and Conditions are accepted", property.prNotes);
            }
        }

        [Fact]
        public void ProgramScreensShowTheProgramAndItsQuery()
        {
            var name = Unique("Prog");
            int id;
            using (var db = new velbeVoEntities())
            {
                var program = db.Programs.Add(new Program { pgProgramName = name, pgSyntax = "<Program/>", pgIsActive = true });
                db.SaveChanges();
                id = program.pgId;
                // The query text contains angle brackets, so the ProgramQuery screen must show it
                // HTML-encoded, hence the &lt; check below.
                db.ProgramQueries.Add(new ProgramQuery { pqProgramId = id, pqQuery = "<Program>" + name + "</Program>" });
                db.SaveChanges();
            }

            Assert.Contains("<td>" + name + "</td>", Send("Programs/Index"));
            Assert.Contains("&lt;Program&gt;" + name, Send("Programs/ProgramQuery/" + id));
            // The Create screen needs no rows; it is checked for a selectedrole input with value
            // 2.
            Assert.Contains("name=\"selectedrole\" value=\"2\"", Send("Programs/Create"));
        }

        [Fact]
        public void QueriesScheduleListsTheUsersSchedulesAndDeletesOne()
        {
            var name = Unique("Sched");
            int id;
            using (var db = new velbeVoEntities())
            {
                var schedule = db.QueriesSchedules.Add(new QueriesSchedule { qs_ScheduleName = name, qs_QueryName = "Nightly", qs_UserCode = 1 });
                db.SaveChanges();
                id = schedule.qs_ID;
            }

            Assert.Contains("<td>" + name + "</td>", Send("QueriesSchedule/Index"));
            // The delete is a POST with an empty form, because Send posts whenever a dictionary is
            // given. The Index is then read again to confirm the row is gone.
            Send("QueriesSchedule/DeleteSchedule/" + id, new Dictionary<string, string>());
            Assert.DoesNotContain("<td>" + name + "</td>", Send("QueriesSchedule/Index"));
        }

        [Fact]
        public void ClientAndTravellerJoinTheStoredGroupWhoseNameDiffersInCaseAndSpaces()
        {
            // The group name contains spaces. The traveller is then sent the same name
            // lower-cased, with spaces removed and a leading space added, so 'Ab Cd 7' would
            // become ' abcd7'.
            var group = Unique("Gamma Group ");
            Assert.Equal("Success", Send("Clients/AddNewClient", new Dictionary<string, string> { { "clClientName", group }, { "clLastName", group } }));
            var sameGroup = " " + group.ToLowerInvariant().Replace(" ", "");
            Assert.Equal("Success", Send("Clients/AddNewTraveller", new Dictionary<string, string> { { "trClientName", sameGroup }, { "trLastName", group } }));
            using (var db = new velbeVoEntities())
            {
                // The client and the traveller must both point at the one group stored under the
                // original name, so the traveller's differently written name matched it.
                var code = db.ClientGroups.Single(g => g.cgOrganisationName == group).cgCode;
                Assert.Equal(code, db.Clients.Single(c => c.clLastName == group).clClientGroup);
                Assert.Equal(code, db.Travellers.Single(t => t.trLastName == group).trClientGroup);
            }

            int trCode;
            using (var db = new velbeVoEntities())
                trCode = db.Travellers.Single(t => t.trLastName == group).trCode;
            // A GET to SaveTraveller must not answer 200. The POST that follows answers the
            // traveller code as text and stores the new last name.
            Assert.NotEqual(HttpStatusCode.OK, Web.GetAsync($"Clients/SaveTraveller?trCode={trCode}&trLastName=Renamed").Result.StatusCode);
            Assert.Equal(trCode.ToString(), Send("Clients/SaveTraveller", new Dictionary<string, string> { { "trCode", trCode.ToString() }, { "trLastName", group + "Saved" } }));
            using (var db = new velbeVoEntities())
                Assert.Equal(group + "Saved", db.Travellers.Single(t => t.trCode == trCode).trLastName);
        }
    }
}
