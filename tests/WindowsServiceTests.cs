/*
 * Integration tests that run the Windows service's colour-coding and report-scheduling jobs
 * against a real database, the test search index and Azurite blob storage, then check what each
 * job left behind. Each test seeds enquiries through AddAndIndex, so the database and the index
 * start in step. It then calls the job's Run and inspects both stores. The constructor calls
 * SearchTests.InitIndex before every test, because xUnit builds a new instance of the class for
 * each fact. The report test polls for its audit row, because that job goes on working after Run
 * returns.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Threading;
using velbeVo.Dal.Models;
using velbeVo.SearchLibrary.Solr.Entities;
using velbeVo.SearchLibrary.Solr.Services;
using velbeVo.WindowsService.Services;
using Xunit;

namespace velbeVo.Tests
{
    /// <summary>
    /// The Windows service's two jobs, created and run as its Program runs them, over the database,
    /// the test index and Azurite.
    /// </summary>
    public class WindowsServiceTests
    {
        public WindowsServiceTests() => SearchTests.InitIndex();

        /// <summary>
        /// Saves one enquiry with fixed contact details and three nights, then indexes it and
        /// returns its code. Indexing comes after SaveChanges, so the row it indexes is already
        /// stored.
        /// </summary>
        private static int AddAndIndex(string manualStatus, DateTime? nextAction, DateTime arrival)
        {
            using (var db = new velbeVoEntities())
            {
                var enquiry = db.Enquiries.Add(new Enquiry
                {
                    enProgress = "10", enCDFirstName = "Ann", enCDLastName = "Colour", enEDCountryCode = 1, enEDSourceCode = 1, enEDNights = 3,
                    enEDDateAdded = DateTime.Today, enEDDateOfArrival = arrival, enEDDateNextAction = nextAction, enManualStatus = manualStatus
                });
                db.SaveChanges();
                new EnquirySolrService().IndexSingleEnquiry(enquiry.enCode);
                return enquiry.enCode;
            }
        }

        /// <summary>
        /// Searches the code as free text, and Single throws on zero or several hits, so the test
        /// fails if the code's text matches any other enquiry.
        /// </summary>
        private static EnquirySolrEntity Indexed(int enCode) =>
            new EnquirySearchService().SearchAndGetResults(new EnquirySearchInputEntity { SearchText = enCode.ToString() }).EnquirySearchResults.Single();

        [Fact]
        public void ColorCodingFlagsEnquiriesNeedingAttentionTodayInTheDatabaseAndTheIndex()
        {
            // All three start at progress 10 with status LINK SENT. The first's next action passed
            // an hour ago, the second arrives today with its next action tomorrow, and the third
            // has neither.
            var overdue = AddAndIndex("LINK SENT", DateTime.Now.AddHours(-1), DateTime.Today.AddDays(30));
            var arrivingToday = AddAndIndex("LINK SENT", DateTime.Now.AddDays(1), DateTime.Today);
            var notDue = AddAndIndex("LINK SENT", DateTime.Now.AddDays(1), DateTime.Today.AddDays(30));

            new ColorCodingService().Run();

            using (var db = new velbeVoEntities())
            {
                var rows = db.Enquiries.Where(x => x.enCode == overdue || x.enCode == arrivingToday || x.enCode == notDue).ToDictionary(x => x.enCode);
                // The overdue enquiry moves to progress 70 and its status is replaced with Call
                // the Client, the one arriving today gets 70 but keeps its status, and the third
                // is untouched.
                Assert.Equal(("70", "Call the Client"), (rows[overdue].enProgress, rows[overdue].enManualStatus));
                Assert.Equal(("70", "LINK SENT"), (rows[arrivingToday].enProgress, rows[arrivingToday].enManualStatus));
                Assert.Equal(("10", "LINK SENT"), (rows[notDue].enProgress, rows[notDue].enManualStatus));
            }

            // The index must show the same values as the database, so the job also re-indexes the
            // rows it changed.
            Assert.Equal(("70", "Call the Client"), (Indexed(overdue).EnProgress, Indexed(overdue).EnEdManualStatus));
            Assert.Equal("70", Indexed(arrivingToday).EnProgress);
            Assert.Equal("10", Indexed(notDue).EnProgress);
        }

        [Fact]
        public void ReportSchedulerMailsADueQueryAsAStoredCsvToEachRecipientAndLeavesOtherSchedulesAlone()
        {
            // An eight-hex-character suffix keeps the query, template and schedule names unique,
            // so rows left in the shared database by earlier runs cannot match.
            var name = "Report" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var enquiry = AddAndIndex(null, null, DateTime.Today.AddDays(30));
            int due, notDue;
            using (var db = new velbeVoEntities())
            {
                // Another user saved a query under the same name first; the schedule runs its owner's.
                db.UserQueries.Add(new UserQuery { QueryName = name, UserId = 2, CreatedBy = 2, enCode = enquiry + 1000000 });
                db.SaveChanges();
                // The schedule's owner is user 1, matching qs_UserCode, and the order in which its
                // selected columns are added is the CSV header order checked at the end.
                var query = db.UserQueries.Add(new UserQuery { QueryName = name, UserId = 1, CreatedBy = 1, enCode = enquiry });
                db.SaveChanges();
                db.SelectedColumns.Add(new SelectedColumn { UserQueryId = query.UserQueryId, ColumnSelected = "enCode" });
                db.SelectedColumns.Add(new SelectedColumn { UserQueryId = query.UserQueryId, ColumnSelected = "enEDNights" });
                // Each mail body is later expected to hold the enquiry code in a TD cell, with the
                // query's rows rendered where ##Data## stands.
                db.EmailTemplates.Add(new EmailTemplate { etCode = name, etSoCode = 1, etLanguage = "en-GB", etSubject = "Report", etStatus = "L", etTemplate = "<p>Your report</p>##Data##" });
                // Starts today at midnight with two comma-separated recipients, and each recipient
                // gets a separate mail.
                var dueSchedule = db.QueriesSchedules.Add(new QueriesSchedule
                {
                    qs_ScheduleName = name, qs_QueryName = name, qs_Template = name, qs_Email = "ann@example.com, bob@example.com",
                    qs_StartDate = DateTime.Today, qs_StartTime = "00:00", qs_NoEndDate = true, qs_FileType = "CSV", qs_UserCode = 1
                });
                // Ran once yesterday and does not recur.
                var notDueSchedule = db.QueriesSchedules.Add(new QueriesSchedule
                {
                    qs_ScheduleName = name + "Old", qs_QueryName = name, qs_Template = name, qs_Email = "ann@example.com",
                    qs_StartDate = DateTime.Today.AddDays(-1), qs_StartTime = "00:00", qs_NoEndDate = true, qs_FileType = "CSV", qs_UserCode = 1
                });
                db.SaveChanges();
                due = dueSchedule.qs_ID;
                notDue = notDueSchedule.qs_ID;
            }

            new ReportSchedulerService().Run();

            // The run finishes the upload and the mails after Run has returned.
            QueryAudit audit = null;
            // Polls up to 100 times at 200 ms, about 20 seconds in all, and stops at the first
            // audit row for the due schedule.
            for (var i = 0; i < 100 && audit == null; i++)
            {
                Thread.Sleep(200);
                using (var db = new velbeVoEntities())
                {
                    audit = db.QueryAudits.FirstOrDefault(x => x.au_QueryScheduleId == due);
                }
            }

            Assert.Equal("Query has been run successfully", audit?.au_Log);
            using (var db = new velbeVoEntities())
            {
                // The subject prefix picks out this run's mails, and ordering by recipient makes
                // the check independent of send order.
                var mails = db.EmailSends.Where(x => x.seSubject.StartsWith("[velbeVo report] " + name)).OrderBy(x => x.seTo).ToList();
                Assert.Equal(new[] { "ann@example.com", "bob@example.com" }, mails.Select(x => x.seTo));
                Assert.All(mails, mail => Assert.Equal("[velbeVo report] " + name, mail.seSubject));
                Assert.All(mails, mail => Assert.Contains("<TD>" + enquiry + "</TD>", mail.seBody));
                var ids = mails.Select(x => x.ID).ToList();
                var attachments = db.EmailSendAttachments.Where(x => ids.Contains(x.seID.Value)).ToList();
                // Comparing the sorted mail IDs with the sorted attachment owners means each mail
                // has exactly one attachment, so a missing or duplicate one fails.
                Assert.Equal(ids.OrderBy(x => x), attachments.Select(x => x.seID.Value).OrderBy(x => x));
                Assert.All(attachments, attachment => Assert.Equal(name + ".csv", attachment.seAttachmentsFileName));
                Assert.False(db.QueryAudits.Any(x => x.au_QueryScheduleId == notDue));
            }

            // The stored CSV is read over HTTP from the ImagePath setting plus the file name. Line
            // endings are normalised so that CRLF and LF both pass, and the expected text is the
            // header and one row, such as the code followed by 3.
            var csv = new WebClient().DownloadString(ConfigurationManager.AppSettings["ImagePath"] + name + ".csv");
            Assert.Equal("enCode,enEDNights\n" + enquiry + ",3\n", csv.Replace("\r\n", "\n"));
        }
    }
}
