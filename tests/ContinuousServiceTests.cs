/*
 * Runs the continuous service's workers one at a time against the database, mailbox folders under
 * a configured root, blob storage and the search index, then checks what each worker left behind.
 * Every test seeds its own input first, by dropping .eml files into the service's inbox or
 * inserting rows through the entity context. It then calls one worker entry point and reads back
 * rows and folder contents. All tests share the database and the folder tree, so subjects, names
 * and addresses are built with Unique. Assertions pick out a test's own rows and messages by those
 * values rather than counting everything present.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using velbeVo.Common;
using velbeVo.ContinuousService.Common.Services;
using velbeVo.Dal.Models;
using Xunit;

using static velbeVo.Tests.TestSupport;

namespace velbeVo.Tests
{
    /// <summary>
    /// The continuous service's workers, created and run as its Program runs them, over the
    /// database, the Exchange stand-in (test root), Azurite, the outside APIs stand-in and the
    /// test index.
    /// </summary>
    public class ContinuousServiceTests
    {
        /// <summary>
        /// The service's address, read from app settings. Dropped mail is addressed to it, and sent
        /// mail is looked for in its SentItems folder.
        /// </summary>
        private static readonly string Own = ConfigurationManager.AppSettings["email"];

        /// <summary>The service's own mailbox, which EmailSender signs in to, is there before any test sends mail.</summary>
        static ContinuousServiceTests() => Folder(Own, "Inbox");

        /// <summary>
        /// xUnit builds a new class instance for every test, so the search index is initialised
        /// again before each test.
        /// </summary>
        public ContinuousServiceTests() => SearchTests.InitIndex();

        /// <summary>A mailbox folder under the test root, made if missing.</summary>
        private static string Folder(string address, string folder) =>
            Directory.CreateDirectory(Path.Combine(ConfigurationManager.AppSettings["ExchangeStandInRoot"], address, folder)).FullName;

        /// <summary>
        /// Returns the full text of each .eml file in the folder. Folder creates the directory
        /// first, so a mailbox that never received anything gives an empty array rather than a
        /// missing-directory exception.
        /// </summary>
        internal static string[] Messages(string address, string folder) =>
            Directory.GetFiles(Folder(address, folder), "*.eml").Select(File.ReadAllText).ToArray();

        /// <summary>The service's own mailbox with its filing folders and an empty inbox.</summary>
        private static string EmptyInbox()
        {
            // The filing folders must exist before the receiver moves mail into them.
            // CreateDirectory leaves existing folders and their files in place, so Processed and
            // Spam can still hold earlier tests' messages, which is why tests match them by
            // subject.
            foreach (var folder in new[] { "Processed", "Spam", "SuspectedDuplicates" })
            {
                Folder(Own, folder);
            }

            var inbox = Folder(Own, "Inbox");
            // Only the inbox is emptied, because GetEmails would otherwise also pick up messages
            // left over from earlier tests.
            foreach (var old in Directory.GetFiles(inbox))
            {
                File.Delete(old);
            }

            return inbox;
        }

        /// <summary>
        /// Writes a minimal plain-text message: CRLF-separated headers, a blank line, then the
        /// body. The Date header is in UTC and uses the invariant culture, so day and month names
        /// come out in English on any machine. Each file gets a Unique name, so two drops of
        /// identical content do not overwrite each other.
        /// </summary>
        private static void Drop(string inbox, string from, string subject, string body) =>
            File.WriteAllText(Path.Combine(inbox, Unique("m") + ".eml"),
                "From: " + from + "\r\nTo: " + Own + "\r\nSubject: " + subject + "\r\n" +
                "Date: " + DateTimeOffset.UtcNow.ToString("ddd, dd MMM yyyy HH:mm:ss +0000", CultureInfo.InvariantCulture) + "\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n" + body);

        /// <summary>
        /// Inserts an enquiry with defaults: progress "10", status "New", arrival in 30 days,
        /// departure in 33, 3 nights. The optional callback runs after the defaults, so it can
        /// override them before the save. enCode is read after SaveChanges, once the generated key
        /// has been filled in.
        /// </summary>
        private static int AddEnquiry(Action<Enquiry> set = null)
        {
            using (var db = new velbeVoEntities())
            {
                var enquiry = new Enquiry
                {
                    enProgress = "10", enCDFirstName = "Ann", enCDLastName = "Walker", enCDEmailAddress = "ann.walker@client.example",
                    enEDCountryCode = 1, enEDCityCode = 1, enEDSourceCode = 1, enEDDateAdded = DateTime.Today, enManualStatus = "New",
                    enEDDateOfArrival = DateTime.Today.AddDays(30), enEDDepartureDate = DateTime.Today.AddDays(33), enEDNights = 3
                };
                set?.Invoke(enquiry);
                db.Enquiries.Add(enquiry);
                db.SaveChanges();
                return enquiry.enCode;
            }
        }

        [Fact]
        public void ReceivedReplyIsStoredAndLinkedToItsEnquiryAndMailWithoutReferenceGoesToSpam()
        {
            // EmptyInbox runs first, so the single GetEmails pass below sees only the two messages
            // dropped here.
            var inbox = EmptyInbox();
            var enCode = AddEnquiry();
            // The subject carries the enquiry code between #< and >#, which is what links the
            // stored reply to the enquiry. The spam subject has no such marker.
            var reply = "Re: your stay #<" + enCode + "># " + Unique("");
            var spam = Unique("Cheap watches ");
            foreach (var subject in new[] { reply, spam })
            {
                // The body contains quoted "From:" lines. The assertions check that text both
                // before them and after the last one is kept in the stored body.
                Drop(inbox, "Ann Walker <ann.walker@client.example>", subject, "Dear team,\r\nwe arrive late on Friday.\r\nFrom: Desk\r\nWhen do you arrive?\r\nFrom: Ann\r\nWe need a flat.\r\n");
            }

            new EmailReceiver().GetEmails();

            using (var db = new velbeVoEntities())
            {
                var stored = db.Emails.Single(x => x.Subject == reply);
                // Comparing a tuple checks action, linked enquiry and sender in one assertion that
                // reports all three values on failure.
                Assert.Equal(("Received", enCode, "ann.walker@client.example"), (stored.Action, stored.velbeVoEnquiryID, stored.CameFrom));
                Assert.Contains("we arrive late on Friday", stored.Body);
                Assert.Contains("We need a flat.", stored.Body);
                // Storing a linked reply moves the enquiry's manual status from the default "New"
                // to "Email In".
                Assert.Equal("Email In", db.Enquiries.Single(x => x.enCode == enCode).enManualStatus);
                Assert.False(db.Emails.Any(x => x.Subject == spam));
            }

            // An empty inbox shows that both messages were moved out. The reply went to Processed
            // and the unlinked one to Spam, as the next two lines check.
            Assert.Empty(Directory.GetFiles(inbox));
            Assert.Single(Messages(Own, "Processed"), m => m.Contains(reply));
            Assert.Single(Messages(Own, "Spam"), m => m.Contains(spam));
        }

        [Fact]
        public void FormMailCreatesAnAcknowledgedEnquiryLinkedToItAndItsRepeatIsSetAsideAsDuplicate()
        {
            var inbox = EmptyInbox();
            // A Unique client address lets Single find the one enquiry this form creates. Its
            // inbox is made so the acknowledgement has somewhere to be delivered.
            var client = Unique("ann.") + "@velbevo.local";
            Folder(client, "Inbox");
            var subject = Unique("Enquiry from the web form ");
            // Builds the form body as "key: value" lines. The adults argument carries its own line
            // ending, so passing "" leaves out the adult line entirely.
            string Form(string firstName, string email, string adults) =>
                "allapwiz enquiry\r\nsource: DEFAULT\r\nrealname: Ann Form\r\ntitl: Ms\r\nfname: " + firstName + "\r\nlname: Form\r\n" +
                "company: Northwind Travel\r\nemad: " + email + "\r\ntel1: +44 20 7946 0007\r\ntown: London\r\ncountry: United Kingdom\r\n" +
                "arrd: 10/06/2027\r\ndepd: 17/06/2027\r\nnights: 7\r\n" + adults + "child: 0\r\npax: 2\r\ncomments: Quiet floor please\r\n";
            // An older form of another client, read after the newer ones: no group and no adults line.
            var other = Unique("bea.") + "@velbevo.local";
            Folder(other, "Inbox");
            Drop(inbox, "forms@allapwiz.example", Unique("Enquiry from the web form "), Form("Bea", other, ""));
            // The Date header has one-second resolution. Waiting more than a second gives the
            // older form a strictly earlier Date than the two forms dropped next.
            System.Threading.Thread.Sleep(1100);
            // The "[GROUP …]" prefix in the first name is expected to be split off: the enquiry
            // keeps "Ann" as the first name and the bracketed word as its group name.
            var form = Form("[GROUP Northwind] Ann", client, "adult: 2\r\n");
            Drop(inbox, "forms@allapwiz.example", subject, form);
            // The same subject and body are dropped twice. Only one enquiry may result, since
            // Single below throws on two, and the second copy is expected in SuspectedDuplicates.
            Drop(inbox, "forms@allapwiz.example", subject, form);

            new EmailReceiver().GetEmails();

            using (var db = new velbeVoEntities())
            {
                var enquiry = db.Enquiries.Single(x => x.enCDEmailAddress == client);
                // City code, nights and names come from the form. The arrival line "10/06/2027" is
                // read day first and yields 10 June 2027, asserted on the next line.
                Assert.Equal(("10", "Ann", "Form", 1, 7), (enquiry.enProgress, enquiry.enCDFirstName, enquiry.enCDLastName, enquiry.enEDCityCode, enquiry.enEDNights));
                Assert.Equal(new DateTime(2027, 6, 10), enquiry.enEDDateOfArrival);
                Assert.True(enquiry.enAcknowledgementSent);
                Assert.Equal(enquiry.enCode, db.Emails.Single(x => x.Subject == subject).velbeVoEnquiryID);
                // Exactly one acknowledgement reaches the client even though the form arrived
                // twice, and it quotes the new enquiry's code.
                Assert.Contains("Your enquiry " + enquiry.enCode, Assert.Single(Messages(client, "Inbox")));
                Assert.Equal("Northwind", enquiry.enGroupName);
                // The ?? "" makes a null group name and an empty one both pass.
                Assert.Equal("", db.Enquiries.Single(x => x.enCDEmailAddress == other).enGroupName ?? "");
            }

            Assert.Single(Messages(Own, "Processed"), m => m.Contains(subject));
            Assert.Single(Messages(Own, "SuspectedDuplicates"), m => m.Contains(subject));
        }

        [Fact]
        public void QueuedMailIsSentWithItsStoredAttachmentRecordedAndTakenOffTheQueue()
        {
            // The service's own mailbox must exist because the sender signs in to it. Its
            // SentItems folder is checked after sending.
            Folder(Own, "Inbox");
            var guest = Unique("guest") + "@velbevo.local";
            Folder(guest, "Inbox");
            var enCode = AddEnquiry();
            var subject = Unique("Your proposal ");
            var file = Unique("proposal") + ".txt";
            // The attachment is stored in blob storage under the Unique file name. Wait blocks
            // until the upload finishes, so the sender can find it.
            new BlobService().UploadReceivedAttachmentFromEmail(new List<AttachementUploadModel>
            {
                new AttachementUploadModel { FileName = file, MemoryBytes = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("Rates attached")) }
            }, 0).Wait();
            int queued;
            using (var db = new velbeVoEntities())
            {
                // Queues one outgoing mail. The first SaveChanges gives it the generated ID that
                // the attachment row needs in seID. The attachment row refers to the blob by the
                // same file name in both name fields.
                var mail = db.EmailSends.Add(new EmailSend
                {
                    seFrom = Own, seTo = guest, seDisplayTo = guest, seSubject = subject, seBody = "<p>Please find the rates.</p>",
                    seEnquiryRef = enCode, seAttachments = "1", seUserAssigned = "admin", seDateSent = DateTime.Now
                });
                db.SaveChanges();
                db.EmailSendAttachments.Add(new EmailSendAttachment { seID = mail.ID, seAttachmentsFileName = file, seAttachmentsFullPath = file });
                db.SaveChanges();
                queued = mail.ID;
            }

            new EmailSender().SendEmails();

            var delivered = Assert.Single(Messages(guest, "Inbox"));
            Assert.Contains(subject, delivered);
            Assert.Contains(file, delivered);
            // The attachment's content appears base64-encoded in the delivered message, which
            // shows the bytes were read back from blob storage and not just the file name.
            Assert.Contains(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Rates attached")), delivered);
            Assert.Single(Messages(Own, "SentItems"), m => m.Contains(subject));
            using (var db = new velbeVoEntities())
            {
                var sent = db.Emails.Single(x => x.Subject == subject);
                Assert.Equal(("Sent", enCode, guest), (sent.Action, sent.velbeVoEnquiryID, sent.SentTo));
                Assert.Equal(file, db.EmailAttachments.Single(x => x.emailID == sent.ID).AttachmentsFileName);
                // A tracking row of type "ES" ties the stored sent mail to the enquiry.
                Assert.Contains(db.TrackingRecords.Where(x => x.trEmailID == sent.EmailID).ToList(), x => x.trType == "ES" && x.trenCode == enCode);
                // Once sent and recorded, the queued row is gone from EmailSends.
                Assert.False(db.EmailSends.Any(x => x.ID == queued));
            }
        }

        [Fact]
        public void ScheduledProgramRunsOverItsEnquiryAndWritesItsAudit()
        {
            var enCode = AddEnquiry();
            int programId;
            using (var db = new velbeVoEntities())
            {
                // The program is saved first so its generated pgId can be stored in the query row.
                var program = db.Programs.Add(new Program { pgProgramName = Unique("Chase "), pgIsActive = true });
                db.SaveChanges();
                programId = program.pgId;
                // The query is marked initialised, running and not paused. Its filters narrow
                // RunForEachEnquiry to this one enquiry code, and the token comes from app
                // settings. Update sets enManualStatus to "Chased", and WriteToLog records the
                // change from "New".
                db.ProgramQueries.Add(new ProgramQuery
                {
                    pqProgramId = programId, pqRunIntialized = true, pqIsRunning = true, pqIsPaused = false, pqUserId = 1,
                    pqQuery = "<Run><Schedule Frequency=\"1\" Time=\"00:00\"><RunForEachEnquiry Token=\"" + ConfigurationManager.AppSettings["ScriptToken"] + "\">" +
                              "<Filters><Equals><Operand>velbeVoEnqRef</Operand><Operand>" + enCode + "</Operand></Equals>" +
                              "<Equals><Operand>SourceEqualsTo</Operand><Operand>ALL,DEFAULT</Operand></Equals></Filters>" +
                              "<Update TableName=\"Enquiry\" ColumnName=\"enManualStatus\" ValueToBeUpdated=\"Chased\" />" +
                              "<WriteToLog ColumnName=\"enManualStatus\" ColumnBeforeUpdate=\"New\" UpdatedColumnValue=\"Chased\" />" +
                              "</RunForEachEnquiry></Schedule></Run>"
                });
                db.SaveChanges();
            }

            new ProgramSchedularService().Run();

            using (var db = new velbeVoEntities())
            {
                Assert.Equal("Chased", db.Enquiries.Single(x => x.enCode == enCode).enManualStatus);
                var audit = Assert.Single(db.ProgramAudits.Where(x => x.paProgramId == programId).ToList());
                // The audit sentence is attributed to "AUTO USER" and names the column, both
                // values and the enquiry code.
                Assert.Equal("AUTO USER has updated the column enManualStatus from New to Chased for enquiry " + enCode, audit.paDescription);
                var query = db.ProgramQueries.Single(x => x.pqProgramId == programId);
                // After a run with this schedule the next run date is tomorrow, i.e. today plus
                // one day.
                Assert.Equal(DateTime.Today.AddDays(1), query.pqNextRunDate);
                // pgRun is false after the pass.
                Assert.False(db.Programs.Single(x => x.pgId == programId).pgRun);
            }
        }

        [Fact]
        public void OverdueEnquiryIsMailedToItsAssigneeOnceAndMarkedUrgent()
        {
            // An assignee plus a next-action date of yesterday makes the enquiry overdue. The
            // arrival time is set because it appears in the mail subject.
            var enCode = AddEnquiry(x =>
            {
                x.enEDUserAssigned = "admin";
                x.enEDDateNextAction = DateTime.Today.AddDays(-1);
                x.enEDTimeOfArrival = "14:00";
            });

            new AutomatedEmail().SendAutomatedEmail();
            // A second pass must not queue another mail, which Single checks below.
            new AutomatedEmail().SendAutomatedEmail();

            using (var db = new velbeVoEntities())
            {
                var mail = Assert.Single(db.EmailSends.Where(x => x.seEnquiryRef == enCode).ToList());
                Assert.Equal("admin@velbevo.example", mail.seTo);
                // The subject is the enquiry marker followed by the arrival date in display form
                // and the 14:00 arrival time. The arrival date is today plus 30 days, the
                // AddEnquiry default.
                Assert.Equal("EnquiryRef: #<" + enCode + ">#, Arrival Date: " + Utilities.ConvertDisplayableDateTime(DateTime.Today.AddDays(30)) + " 14:00", mail.seSubject);
                var enquiry = db.Enquiries.Single(x => x.enCode == enCode);
                // Besides queuing the mail, the pass sets the status to "Urgent Action Required"
                // and progress to "70".
                Assert.Equal(("Urgent Action Required", "70"), (enquiry.enManualStatus, enquiry.enProgress));
            }
        }

        [Fact]
        public void AutomatedEnquiryGetsOneAvailabilityEmailToTheLandlordOfItsProperty()
        {
            using (var db = new velbeVoEntities())
            {
                // The template is added only when no live "CHECK AVAILABILITY" template exists for
                // source 1, so repeated runs on the same database do not add copies.
                if (!db.EmailTemplates.Any(x => x.etTemplateType == "CHECK AVAILABILITY" && x.etSoCode == 1 && x.etStatus == "L"))
                {
                    db.EmailTemplates.Add(new EmailTemplate
                    {
                        etCode = "Check Availability", etLanguage = "en-GB", etLanguageCode = 49, etWhiteLabelCode = 1, etSoCode = 1, etStatus = "L",
                        etTemplateType = "CHECK AVAILABILITY", etSubject = "Availability for ##ArrivalDate##",
                        etTemplate = "<p>Dear ##ReservationsName##, is ##PropertyName## free? Reply at ##ApartmentVerificationPage##</p>"
                    });
                }

                db.SaveChanges();
            }

            var enCode = AddEnquiry(x => x.enEDIsAutomatedEnquiry = true);
            using (var db = new velbeVoEntities())
            {
                // Shortlists property code 101 for the automated enquiry. No landlord name or
                // address is inserted here, yet the mail is expected to reach a reservations
                // address and greet a reservations contact by name.
                db.Properties.Add(new Property { prEnCode = enCode, prPropertyCode = 101, prName = "Riverside Apartments" });
                db.SaveChanges();
            }

            var service = new AutomatedProcessOfEnquiriesService();
            service.ProcessAutomatedEnquiries();
            // The service runs twice, but Single below requires exactly one availability mail for
            // the enquiry.
            service.ProcessAutomatedEnquiries();

            using (var db = new velbeVoEntities())
            {
                var mail = Assert.Single(db.EmailSends.Where(x => x.seEnquiryRef == enCode).ToList());
                Assert.Equal("reservations@riverside.example", mail.seTo);
                Assert.Equal("ENQ: #<" + enCode + "># Availability for " + Utilities.ConvertDisplayableDateTime(DateTime.Today.AddDays(30)), mail.seSubject);
                // ##ReservationsName## and ##PropertyName## in the template have been filled in.
                Assert.Contains("Dear Mia Grant, is Riverside Apartments free?", mail.seBody);
                var verification = db.EmailApartmentVerifications.Single(x => x.avEnquiryRef == enCode);
                Assert.Equal((101, "reservations@riverside.example"), (verification.avPropertyId, verification.avLandLordEmailAddress));
                // The verification page link in the body carries this verification's page name.
                Assert.Contains("PageName=" + verification.avPageName, mail.seBody);
                Assert.True(db.LandlordChaseAudits.Single(x => x.lc_VerificationId == verification.ID).lc_CheckAvailabilityDateSent.HasValue);
                // Clearing the automated flag keeps later ProcessAutomatedEnquiries calls in other
                // tests from working on this enquiry again.
                db.Enquiries.Single(x => x.enCode == enCode).enEDIsAutomatedEnquiry = false;
                db.SaveChanges();
            }
        }
    }
}
