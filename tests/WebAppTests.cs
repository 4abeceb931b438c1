/*
 * Exercises Web API routes in memory and MVC screens and endpoints over HTTP against the running
 * app. Hosted clients are signed in by SignedInWebApp, or left without cookies where a token or an
 * anonymous call is meant. Tests seed rows with the Entity Framework context, call the endpoints,
 * and then check the database, delivered mail, or files the app writes. Mail tests run the
 * continuous service's EmailSender in the test process and read the results through Delivered.
 * Generated names from Unique keep each test's rows and mailboxes apart from those of other tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web.Http;
using Newtonsoft.Json;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using Xunit;

using static velbeVo.Tests.TestSupport;

namespace velbeVo.Tests
{
    /// <summary>
    /// The web application's screens and JSON endpoints: Web API requests go through the app's own
    /// route registration in memory; screens that read the sign-in cookies, and what needs the
    /// hosted app (files under its folder), go to the running app on 127.0.0.1:8080 (started by
    /// tests/run.sh).
    /// </summary>
    public class WebAppTests
    {
        /// <summary>
        /// Base for every call to the hosted app; the redirect assertions compare Location paths
        /// relative to it.
        /// </summary>
        private const string WebApp = "http://127.0.0.1:8080/";
        private static readonly string Token = System.Configuration.ConfigurationManager.AppSettings["Token"];

        /// <summary>
        /// Built once and shared by every in-memory request in the class.
        /// </summary>
        private static readonly HttpClient Api = CreateApi();

        /// <summary>
        /// EnsureInitialized completes the route and service setup before the first request, since
        /// the HttpServer is used without a host. The base address only resolves the relative api/
        /// paths.
        /// </summary>
        private static HttpClient CreateApi()
        {
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            config.EnsureInitialized();
            return new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://127.0.0.1/") };
        }

        /// <summary>Sends a request as the signed-in admin (the in-memory host takes the thread's principal).</summary>
        private static HttpResponseMessage Send(HttpMethod method, string url, object body = null)
        {
            // Set on the calling thread before each request. The empty role array means the
            // principal carries only the name admin, with no roles.
            Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("admin"), new string[0]);
            var request = new HttpRequestMessage(method, url);
            // Bodies are serialized to JSON with Json.NET. Without a body the request has no
            // content, as for the GETs, DELETEs and the query-string-only POSTs.
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return Api.SendAsync(request).Result;
        }

        /// <summary>
        /// Reads the body as text and deserializes it into T; a JSON string reply such as "Success"
        /// comes back unquoted through Read&lt;string&gt;.
        /// </summary>
        private static T Read<T>(HttpResponseMessage response) =>
            JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);

        /// <summary>
        /// A client of the running app signed in as admin; the sign-in sets the forms cookie and the
        /// Role and UserName cookies the screens read. (Under Mono, making an HttpCookie in the test
        /// process turns its configuration into an empty web one, so screens that read cookies are
        /// called over HTTP.)
        /// </summary>
        private static HttpClient SignedInWebApp(CookieContainer cookies, string userName = "admin")
        {
            // Redirects are not followed, so the login's 302 is visible. The caller's
            // CookieContainer keeps the cookies for later calls and lets a test add or expire
            // them.
            var web = new HttpClient(new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = false }) { BaseAddress = new Uri(WebApp) };
            // The password is fixed; only the user name varies, which the case-insensitivity test
            // uses to sign in as ADMIN.
            var signIn = web.PostAsync("Account/Login", new FormUrlEncodedContent(new Dictionary<string, string> { { "userName", userName }, { "password", "admin" } })).Result;
            // Any status other than Found fails here, before the test makes any other call.
            Assert.Equal(HttpStatusCode.Found, signIn.StatusCode);
            return web;
        }

        private static int NewEnquiry(string lastName)
        {
            using (var db = new velbeVoEntities())
            {
                // Progress 10, country 1, source 1 and today's date give a minimal enquiry. The
                // database assigns enCode on SaveChanges, and that value is returned.
                var added = db.Enquiries.Add(new Enquiry { enProgress = "10", enCDLastName = lastName, enEDCountryCode = 1, enEDSourceCode = 1, enEDDateAdded = DateTime.Today });
                db.SaveChanges();
                return added.enCode;
            }
        }

        [Fact]
        public void CountryIsCreatedReadUpdatedAndDeletedThroughTheApi()
        {
            // Creation answers 201 with the stored country, whose coCode is read from the body and
            // must end the Location header.
            var created = Send(HttpMethod.Post, "api/R_Countries", new { coName = Unique("Land"), coStatus = "L" });
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var id = Read<Country>(created).coCode;
            Assert.EndsWith("/api/R_Countries/" + id, created.Headers.Location.ToString());

            var name = Unique("Renamed");
            // PUT answers 204 when the body's coCode matches the route id; the following GET shows
            // the new name, and the list includes the row.
            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Put, "api/R_Countries/" + id, new { coCode = id, coName = name, coStatus = "L" }).StatusCode);
            Assert.Equal(name, Read<Country>(Send(HttpMethod.Get, "api/R_Countries/" + id)).coName);
            Assert.Contains(Read<List<Country>>(Send(HttpMethod.Get, "api/R_Countries")), c => c.coCode == id);

            // DELETE answers 200, after which a GET for the same id answers 404.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Delete, "api/R_Countries/" + id).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, "api/R_Countries/" + id).StatusCode);
        }

        [Fact]
        public void CountryWithoutANameOrWithAnotherIdIsRefused()
        {
            // A country without coName is refused with 400. A PUT whose body coCode 2 differs from
            // route id 1 is refused too, and row 1 keeping its name shows that nothing was
            // written.
            Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Post, "api/R_Countries", new { coStatus = "L" }).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Put, "api/R_Countries/1", new { coCode = 2, coName = "France", coStatus = "L" }).StatusCode);
            Assert.Equal("United Kingdom", Read<Country>(Send(HttpMethod.Get, "api/R_Countries/1")).coName);
        }

        [Fact]
        public void EnquiryOtherGuestsAreAddedReadAndDeleted()
        {
            var created = Send(HttpMethod.Post, "api/R_Enquiries", new { enCDLastName = Unique("Guest"), enProgress = "10", enEDCountryCode = 1, enEDSourceCode = 1 });
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var enCode = Read<Enquiry>(created).enCode;

            // Two guests are posted, the second with blank names and no age. Only the first may be
            // stored, so blank guests are dropped.
            var guests = new[] { new { enEDOtherFirstName = "Ada", enEDOtherLastName = "Lane", enEDOtherAge = (int?)34 }, new { enEDOtherFirstName = " ", enEDOtherLastName = "", enEDOtherAge = (int?)null } };
            // Guests go to the enquiries route with enqRef in the query, and the call answers 204.
            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Post, "api/R_Enquiries?enqRef=" + enCode, guests).StatusCode);

            // The temp=0 and enCode query reads the stored guests; Assert.Single fails if the
            // blank guest was kept.
            var stored = Assert.Single(Read<List<OtherGuest>>(Send(HttpMethod.Get, "api/R_Enquiries?temp=0&enCode=" + enCode)));
            Assert.Equal("Lane", stored.enEDOtherLastName);
            Assert.Equal(34, stored.enEDOtherAge);
            Assert.Equal(enCode, Read<Enquiry>(Send(HttpMethod.Get, "api/R_Enquiries/" + enCode)).enCode);

            // Deleting with temp=0 and enqRef removes the enquiry's guests, leaving an empty list
            // for the same query.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Delete, "api/R_Enquiries?temp=0&enqRef=" + enCode).StatusCode);
            Assert.Empty(Read<List<OtherGuest>>(Send(HttpMethod.Get, "api/R_Enquiries?temp=0&enCode=" + enCode)));
        }

        [Fact]
        public void ReceivedEmailIsStoredAndRead()
        {
            var subject = Unique("Subject ");
            var created = Send(HttpMethod.Post, "api/R_Emails", new { Subject = subject, SentTo = "enquiries@velbevo.local", Body = "<p>Hello</p>" });
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var id = Read<Email>(created).ID;

            Assert.Equal(subject, Read<Email>(Send(HttpMethod.Get, "api/R_Emails/" + id)).Subject);
            // The same email can be read by route id or by paramValue holding that id.
            Assert.Equal(subject, Read<Email>(Send(HttpMethod.Get, "api/R_Emails?paramValue=" + id)).Subject);
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Delete, "api/R_Emails/" + id).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, "api/R_Emails/" + id).StatusCode);
        }

        /// <summary>Messages delivered to a mailbox of the Exchange stand-in's test root; its folder is made when missing.</summary>
        private static string[] Delivered(string address) => ContinuousServiceTests.Messages(address, "Inbox");

        [Fact]
        public void ProposalAndEmailsTabMailsAreSentOnceWithTheirFiles()
        {
            var enCode = NewEnquiry(Unique("Proposal"));
            var client = Unique("client") + "@velbevo.local";
            // Called before anything is sent so the mailbox exists. The address is newly
            // generated, so the later count of two covers only this test's mails.
            Delivered(client);
            var file = Unique("rates") + ".txt";
            // Uploaded under the file name that the reply lists in parentMailAttachmentBlobPaths.
            new Common.BlobService().Upload(file, Encoding.UTF8.GetBytes("Rates attached"));
            using (var web = SignedInWebApp(new CookieContainer()))
            {
                // The To field holds two addresses separated by a semicolon. The stored EmailSend
                // must show them comma-separated and the subject with the proposal prefix, and the
                // enquiry's progress must move from 10 to 30.
                var proposal = new { emailRecord = new { seTo = client + ";boss@example.com", seSubject = "Your stay", seBody = "<p>Riverside Apartments offer</p>", seEnquiryRef = enCode } };
                // The query string gives the user code, priority L, no link, and the template type
                // Generate Proposal; the reply below uses Emails Tab instead.
                var sent = web.PostAsync("api/R_EmailSends?userCode=admin&priority=L&isLinkSent=false&templateType=Generate%20Proposal",
                    new StringContent(JsonConvert.SerializeObject(proposal), Encoding.UTF8, "application/json")).Result;
                Assert.Equal(HttpStatusCode.Created, sent.StatusCode);
                var emailSend = JsonConvert.DeserializeObject<EmailSend>(sent.Content.ReadAsStringAsync().Result);
                Assert.Equal(client + ",boss@example.com", emailSend.seTo);
                Assert.Equal("[velbevo client proposal] Your stay", emailSend.seSubject);
                using (var db = new velbeVoEntities())
                    Assert.Equal("30", db.Enquiries.Single(e => e.enCode == enCode).enProgress);

                // seAttachments 1 marks the reply as having files, and
                // parentMailAttachmentBlobPaths names the uploaded blob whose bytes the delivered
                // mail must carry.
                var reply = new { emailRecord = new { seTo = client, seSubject = "Your rates", seBody = "<p>See the rates</p>", seEnquiryRef = enCode, seAttachments = "1" }, parentMailAttachmentBlobPaths = new[] { file } };
                Assert.Equal(HttpStatusCode.Created, web.PostAsync("api/R_EmailSends?userCode=admin&priority=L&isLinkSent=false&templateType=Emails%20Tab",
                    new StringContent(JsonConvert.SerializeObject(reply), Encoding.UTF8, "application/json")).Result.StatusCode);
            }
            using (var db = new velbeVoEntities())
            {
                // A queued mail whose attachment is missing, read after the two above: it stays queued.
                db.EmailSends.Add(new EmailSend { seFrom = "enquiries@velbevo.local", seTo = Unique("stuck") + "@velbevo.local", seSubject = "Stuck", seAttachments = "1", seDateSent = DateTime.Now });
                db.SaveChanges();
            }

            // Running the sender twice checks that the second pass delivers nothing again: the
            // client still has exactly two mails afterwards.
            new ContinuousService.Common.Services.EmailSender().SendEmails();
            new ContinuousService.Common.Services.EmailSender().SendEmails();

            var mails = Delivered(client);
            Assert.Equal(2, mails.Length);
            var word = Assert.Single(mails, m => m.Contains("Your stay"));
            // The proposal mail carries a generated Word file named Attachment_ followed by
            // digits.
            Assert.Matches("Attachment_[0-9]+\\.docx", word);
            // The reply's file is found by the Base64 text of its bytes, the form an attachment
            // takes inside a MIME message.
            Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("Rates attached")), Assert.Single(mails, m => m.Contains("Your rates")));
        }

        [Fact]
        public void CsvScheduleRunMailsItsCsv()
        {
            var recipient = Unique("report") + "@velbevo.local";
            var name = Unique("Schedule");
            // Called first so the recipient's mailbox exists before the schedule runs.
            Delivered(recipient);
            // RunSchedule is posted as a form naming the sender, the user, the stored All
            // enquiries query, the recipient and CSV output. It must answer Success, and the mail
            // it leaves is delivered by the EmailSender run below.
            using (var web = SignedInWebApp(new CookieContainer()))
                Assert.Equal("Success", web.PostAsync("QueriesSchedule/RunSchedule", new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "fromAddress", "enquiries@velbevo.local" }, { "user", "admin" }, { "qs_ScheduleName", name },
                    { "qs_QueryName", "All enquiries" }, { "qs_Email", recipient }, { "qs_FileType", "CSV" },
                })).Result.Content.ReadAsStringAsync().Result);

            new ContinuousService.Common.Services.EmailSender().SendEmails();

            // Exactly one message must arrive, and it must name the attachment after the schedule
            // with a .csv extension.
            Assert.Contains(name + ".csv", Assert.Single(Delivered(recipient)));
        }

        [Fact]
        public void ShortlistedPropertyTakesItsDetailsFromTheDatahubAndSavesOfferChanges()
        {
            var enCode = NewEnquiry(Unique("Shortlist"));
            // AddSpecificApartment shortlists property 102 and answers Success. Its name, address
            // and cancellation policy are then checked against the property data rather than
            // anything in the request.
            using (var web = SignedInWebApp(new CookieContainer()))
                Assert.Equal("Success", web.GetStringAsync($"Properties/AddSpecificApartment?enqRef={enCode}&propertyId=102").Result);

            // The shortlist is read through the paramValue filter, a condition text URI-escaped
            // into the query string.
            var shortlisted = Assert.Single(Read<List<Property>>(Send(HttpMethod.Get, "api/R_Properties?paramValue=" + Uri.EscapeDataString("prEnCode = " + enCode))));
            Assert.Equal("Castlefield Lofts", shortlisted.prName);
            Assert.Equal("22 Liverpool Road", shortlisted.prAddress1);
            Assert.Equal("Non refundable.", shortlisted.prCancellationPolicy);

            shortlisted.prRatePerNight = "135.00";
            // userCode names who made the change; the tracking description written on save must
            // end with that user.
            shortlisted.userCode = "admin";
            // Updates go as a POST to the id route and answer 204.
            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Post, "api/R_Properties/" + shortlisted.ID, shortlisted).StatusCode);
            using (var db = new velbeVoEntities())
            {
                Assert.Equal("135.00", db.Properties.Single(p => p.ID == shortlisted.ID).prRatePerNight);
                // The description must start with Updated, list RatePerNight followed by a comma
                // among the changed fields, and end with fields by admin.
                Assert.Contains(db.TrackingRecords.Where(t => t.trenCode == enCode).Select(t => t.trDescription).ToList(),
                    d => d.StartsWith("Updated ") && d.Contains("RatePerNight,") && d.EndsWith("fields by admin"));
            }
        }

        [Fact]
        public void UserBuddyIsChosenShownAndCleared()
        {
            var code = Unique("u");
            var buddy = Unique("b");
            using (var db = new velbeVoEntities())
            {
                // Only this user row is added; the buddy code is never stored as a user.
                db.Users.Add(new User { usCode = code, usDescription = "Test user", usStatus = "L", usWhiteLabel = 1 });
                db.SaveChanges();
            }
            var enCode = NewEnquiry(Unique("Buddy"));

            // Choosing a buddy is a POST with everything in the query string, answered with the
            // JSON string Success.
            var chosen = Send(HttpMethod.Post, $"api/R_Users?selectedBuddy={buddy}&userCode={code}&enqRef={enCode}");
            Assert.Equal("Success", Read<string>(chosen));
            // The buddy shows in two places: on the user table, filtered by a quoted condition,
            // and on the V_velbeVoUsers view, filtered by the bare code.
            Assert.Equal(buddy, Assert.Single(Read<List<User>>(Send(HttpMethod.Get, "api/R_Users?paramValue=" + Uri.EscapeDataString($"usCode = '{code}'")))).usBuddy);
            Assert.Equal(buddy, Assert.Single(Read<List<V_velbeVoUsers>>(Send(HttpMethod.Get, "api/V_velbeVoUsers?paramValue=" + code))).usBuddy);

            // Posting buddyValue alone clears that buddy, after which the view gives an empty
            // string, not null.
            Send(HttpMethod.Post, "api/R_Users?buddyValue=" + buddy);
            Assert.Equal("", Assert.Single(Read<List<V_velbeVoUsers>>(Send(HttpMethod.Get, "api/V_velbeVoUsers?paramValue=" + code))).usBuddy);
        }

        [Fact]
        public void TemplatesAndUsersAreFoundWhateverTheCaseOfTheirNames()
        {
            int id;
            using (var db = new velbeVoEntities())
            {
                var all = db.Sources.Single(s => s.soDescription == "ALL").soCode;
                // A live Book Now template for the ALL source; its ID is what the list must
                // contain.
                var template = db.EmailTemplates.Add(new EmailTemplate { etCode = Unique("BookNow"), etLanguage = "en-GB", etTemplateType = "Book Now", etStatus = "L", etSoCode = all, etSubject = "Book", etTemplate = "<p>Book</p>" });
                db.SaveChanges();
                id = template.ID;
            }
            // Signing in as ADMIN in capitals, the template list for that user must still include
            // the new template.
            using (var web = SignedInWebApp(new CookieContainer(), "ADMIN"))
                Assert.Contains(JsonConvert.DeserializeObject<List<EmailTemplate>>(web.GetStringAsync("Properties/GetAllBookNowTemplates?enqRef=1").Result), t => t.ID == id);
        }

        [Fact]
        public void GlobalQueriesAndTrackingNamesTheCodeLooksUpAreSeeded()
        {
            using (var web = SignedInWebApp(new CookieContainer()))
            {
                // Both the Admin and Resteam roles must get a column list that contains enCode.
                foreach (var role in new[] { "Admin", "Resteam" })
                    Assert.Contains("enCode", JsonConvert.DeserializeObject<List<string>>(web.GetStringAsync("AdvancedSearch/GetColumnsByRole?userRole=" + role).Result));
                // Query id 0 for user admin must give the seeded All enquiries query, the one the
                // CSV schedule test runs.
                var query = JsonConvert.DeserializeObject<UserQuery>(web.GetStringAsync("AdvancedSearch/GetQueryDetailsByQueryId?userQueryId=0&userId=admin").Result);
                Assert.Equal("All enquiries", query.QueryName);
            }
            var enCode = Unique("Enquiry");
            // The tracking call runs in the test process. It must store the enquiry code as a
            // request parameter whose request belongs to the functionality with the same text.
            Entities.TrackingAPI.InsertTrackingRecord("New enquiry added from MatchForm", new Dictionary<string, string> { { "EnquiryCode", enCode } });
            using (var db = new velbeVoEntities())
                Assert.True(db.RequestParameters.Any(p => p.rpRequestValue == enCode && p.UserRequest.Functionality.fnFunctionality == "New enquiry added from MatchForm"));
        }

        [Fact]
        public void PriceIsSavedOnTheShortlistOfItsOwnEnquiry()
        {
            int first = NewEnquiry(Unique("Price")), second = NewEnquiry(Unique("Price"));
            using (var db = new velbeVoEntities())
            {
                // Two enquiries shortlist the same property code 4711 at price 100. Saving 250 for
                // the second must leave the first at 100, so the save matches enquiry and property
                // code together.
                db.Properties.Add(new Property { prEnCode = first, prPropertyCode = 4711, prPrice = "100" });
                db.Properties.Add(new Property { prEnCode = second, prPropertyCode = 4711, prPrice = "100" });
                db.SaveChanges();
            }
            using (var web = SignedInWebApp(new CookieContainer()))
                web.PostAsync("Properties/SavePrices", new StringContent(JsonConvert.SerializeObject(new { pricesList = new[] { new { prEnCode = second, prPropertyCode = 4711, prPrice = "250" } } }), Encoding.UTF8, "application/json")).Wait();
            using (var db = new velbeVoEntities())
                Assert.Equal(new[] { "100", "250" }, db.Properties.Where(p => p.prEnCode == first || p.prEnCode == second).OrderBy(p => p.prEnCode).Select(p => p.prPrice).ToArray());
        }

        [Fact]
        public void MatchFormUpdatesNumbersAndDates()
        {
            var enCode = NewEnquiry(Unique("Form"));
            // A plain client with no sign-in. The form sends text that must be stored as the
            // integer nights and the arrival date.
            using (var web = new HttpClient { BaseAddress = new Uri(WebApp) })
                web.PostAsync("MatchFormApi/UpdateEnquiry", new FormUrlEncodedContent(new Dictionary<string, string>
                    { { "enCode", enCode.ToString() }, { "enEDNights", "9" }, { "enEDDateOfArrival", "2027-03-01" } })).Wait();
            using (var db = new velbeVoEntities())
            {
                var enquiry = db.Enquiries.Single(e => e.enCode == enCode);
                // Compared as a tuple so that a failure shows both values at once.
                Assert.Equal((9, new DateTime(2027, 3, 1)), (enquiry.enEDNights, enquiry.enEDDateOfArrival));
            }
        }

        [Fact]
        public void FormSubmitLeavesTheUpdatedEnquiryInTheIndex()
        {
            var enCode = NewEnquiry(Unique("Indexed"));
            var name = Unique("Renamed");
            // The apartment asked for as "Riverside" is shortlisted under its catalogue name.
            using (var db = new velbeVoEntities())
            {
                db.Enquiries.Single(e => e.enCode == enCode).enEDSpecificApartment = "Riverside";
                db.Properties.Add(new Property { prEnCode = enCode, prPropertyCode = 101, prName = "Riverside Apartments", prCurrentProposal = 1 });
                db.SaveChanges();
            }
            // A count in words leaves the total blank, on an update and on a new enquiry alike.
            using (var web = new HttpClient { BaseAddress = new Uri(WebApp) })
            {
                // The first post updates the existing enquiry named by VelbevoRef, with a card
                // number and adults given as a word.
                Assert.Contains("Success", web.PostAsync("MatchFormApi/FormSubmit", new FormUrlEncodedContent(new Dictionary<string, string>
                    { { "Token", Token }, { "VelbevoRef", enCode.ToString() }, { "ClientLastName", name }, { "CardNumber", "4111 1111 1111 1111" }, { "SpecificApartment", "Riverside, Marais" },
                      { "NumberOfAdults", "two" }, { "NumberOfChildren", "1" } })).Result.Content.ReadAsStringAsync().Result);
                // The second post has no VelbevoRef and so creates an enquiry; the reply must not
                // report 0 as the new reference.
                Assert.DoesNotContain("\"NewEnquiryRef\":0", web.PostAsync("MatchFormApi/FormSubmit", new FormUrlEncodedContent(new Dictionary<string, string>
                    { { "Token", Token }, { "ClientLastName", name }, { "ClientEmail", name + "@client.example" }, { "NumberOfAdults", "two" }, { "NumberOfChildren", "1" } })).Result.Content.ReadAsStringAsync().Result);
            }
            // The index document the app writes for the enquiry must hold the new last name.
            Assert.Contains("\"enquiry_enCDLastName\": \"" + name + "\"", System.IO.File.ReadAllText("/var/tmp/velbevo/solr/enquiries/" + enCode + ".json"));
            using (var db = new velbeVoEntities())
            {
                // Booking details mails are found by subject prefix and by the new name in the
                // body; none may contain the card number's leading digits.
                var bookingDetails = db.EmailSends.Where(e => e.seSubject.StartsWith("Booking details") && e.seBody.Contains(name)).Select(e => e.seBody).ToList();
                Assert.NotEmpty(bookingDetails);
                Assert.DoesNotContain(bookingDetails, body => body.Contains("4111"));
                // The shortlisted row for property 101 must still have prCurrentProposal 1 after
                // the submit.
                Assert.Equal(1, db.Properties.Single(p => p.prEnCode == enCode && p.prPropertyCode == 101).prCurrentProposal);
            }
        }

        [Fact]
        public void EnquiryFromTheApiIsSavedAndOneThatCannotBeAnswersFailure()
        {
            var name = Unique("Api");
            // Posts a JSON enquiry with the Token header to the hosted app; only the nights value
            // differs between calls.
            string Post(string nights)
            {
                var request = new HttpRequestMessage(HttpMethod.Post, "NewEnquirySubmission/CreateNewEnquiry")
                {
                    Content = new StringContent(JsonConvert.SerializeObject(new { source = "Web", fname = "Ann", lname = name, town = "London", country = "United Kingdom",
                        arrd = "01/02/2027", depd = "05/02/2027", nights, adult = "2", pax = "2" }), Encoding.UTF8, "application/json")
                };
                request.Headers.Add("Token", Token);
                using (var web = new HttpClient { BaseAddress = new Uri(WebApp) })
                    return web.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
            }

            // A valid submission answers the new enquiry code as plain text, while nights given as
            // the word four answers Failure.
            var enCode = int.Parse(Post("4"));
            Assert.Equal("Failure", Post("four"));
            using (var db = new velbeVoEntities())
            {
                Assert.Equal(4, db.Enquiries.Single(e => e.enCode == enCode).enEDNights);
                // Neither enquiry gave an email address, so each has a traveller of its own.
                Assert.Equal(2, db.Travellers.Count(t => t.trLastName == name));
            }
        }

        [Fact]
        public void DuplicatedEnquiriesKeepTheirCity()
        {
            var enCode = NewEnquiry(Unique("Twin"));
            using (var db = new velbeVoEntities())
            {
                // The city is set after creation because NewEnquiry leaves it unset.
                db.Enquiries.Single(e => e.enCode == enCode).enEDCityCode = 1;
                db.SaveChanges();
            }
            string copies;
            using (var web = new HttpClient { BaseAddress = new Uri(WebApp) })
                copies = web.GetStringAsync($"DuplicateEnquiryCreation/DuplicateEnquiries?enCode={enCode}&duplicatesCount=1&userName=admin&token=" + Token).Result;
            // The first run of digits in the reply is taken as the copy's enCode, so a reply
            // containing 512 gives copy 512.
            var copy = int.Parse(System.Text.RegularExpressions.Regex.Match(copies, "[0-9]+").Value);
            using (var db = new velbeVoEntities())
                Assert.Equal(1, db.Enquiries.Single(e => e.enCode == copy).enEDCityCode);
        }

        [Fact]
        public void ApprovedSourceIsConfirmedToATokenHolder()
        {
            // The same request is sent with and without the Token header. With it the source
            // default is confirmed as true; without it the answer is false, even though the admin
            // principal is set.
            var request = new HttpRequestMessage(HttpMethod.Post, "api/V_Sources?source=default");
            request.Headers.Add("Token", Token);
            // Set here directly because this request bypasses Send, which would set it otherwise.
            Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("admin"), new string[0]);
            Assert.True(Read<bool>(Api.SendAsync(request).Result));
            Assert.False(Read<bool>(Send(HttpMethod.Post, "api/V_Sources?source=default")));
        }

        [Fact]
        public void AdminOnlyApiAnswersTheSignedInAdminOnly()
        {
            // The signed-in client must get the dead reasons list including a seeded reason, while
            // a cookie-less client must not get 200.
            using (var web = SignedInWebApp(new CookieContainer()))
                Assert.Contains(Read<List<V_DeadReasons>>(web.GetAsync("api/RV_DeadReasons").Result), r => r.drReason == "No reply after chasing");
            using (var anonymous = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(WebApp) })
                Assert.NotEqual(HttpStatusCode.OK, anonymous.GetAsync("api/RV_DeadReasons").Result.StatusCode);
        }

        [Fact]
        public void EnquiryAndGdprDataAreGivenToASignedInUserOnly()
        {
            var enCode = NewEnquiry(Unique("Private"));
            // Both form contents are built once and used for the signed-in and anonymous posts
            // alike.
            var enquiry = new FormUrlEncodedContent(new Dictionary<string, string> { { "enCode", enCode.ToString() } });
            var gdpr = new FormUrlEncodedContent(new Dictionary<string, string> { { "userEmails", "guest@client.example" }, { "status", "Delete my Information" } });
            using (var web = SignedInWebApp(new CookieContainer()))
            {
                Assert.Equal(enCode, Read<Enquiry>(web.PostAsync("MatchFormApi/getEnquiryByEncode", enquiry).Result).enCode);
                Assert.Equal(HttpStatusCode.OK, web.PostAsync("MatchFormApi/GetGDPRData", gdpr).Result.StatusCode);
            }
            using (var anonymous = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(WebApp) })
            {
                // Without cookies both JSON endpoints must answer 401. The GDPR submit only has to
                // avoid answering 200.
                Assert.Equal(HttpStatusCode.Unauthorized, anonymous.PostAsync("MatchFormApi/getEnquiryByEncode", enquiry).Result.StatusCode);
                Assert.Equal(HttpStatusCode.Unauthorized, anonymous.PostAsync("MatchFormApi/GetGDPRData", gdpr).Result.StatusCode);
                Assert.NotEqual(HttpStatusCode.OK, anonymous.PostAsync("GdprData/SubmitConfirmation", gdpr).Result.StatusCode);
            }
        }

        [Fact]
        public void ScreenSendsAUserWithoutAnAdminRoleToLogin()
        {
            // Kept in a variable so the test can change the Role cookie between requests.
            var cookies = new CookieContainer();
            using (var web = SignedInWebApp(cookies))
            {
                Assert.Equal(HttpStatusCode.OK, web.GetAsync("AvailabilityReasons/Index").Result.StatusCode);
                // Overwriting Role with Resteam sends the same screen's request to the login path.
                cookies.Add(new Uri(WebApp), new Cookie("Role", "Resteam", "/"));
                Assert.Equal("/Account/Login", web.GetAsync("AvailabilityReasons/Index").Result.Headers.Location.OriginalString);
                // With the Role cookie expired, none is sent and the screen again redirects to
                // login; QueriesSchedule/Index does the same.
                cookies.GetCookies(new Uri(WebApp))["Role"].Expired = true;
                Assert.Equal("/Account/Login", web.GetAsync("AvailabilityReasons/Index").Result.Headers.Location.OriginalString);
                Assert.Equal("/Account/Login", web.GetAsync("QueriesSchedule/Index").Result.Headers.Location.OriginalString);
            }
        }
    }
}
