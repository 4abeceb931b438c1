using System;
using System.IO;
using System.Linq;
using SolrNet;
using velbeVo.Dal.Models;
using velbeVo.SearchLibrary.Solr.Entities;
using velbeVo.SearchLibrary.Solr.Services;
using Xunit;

namespace velbeVo.Tests
{
    /// <summary>
    /// Enquiries written to the database, indexed by EnquirySolrService and found by
    /// EnquirySearchService, over the Solr stand-in.
    /// </summary>
    public class SearchTests
    {
        /// <summary>One index folder for the whole test run, as a host would set it up at start.</summary>
        public static readonly string IndexFolder = Path.Combine(Path.GetTempPath(), "velbevo-test-index-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The static constructor sets the index folder up once, before any test here runs.
        /// </summary>
        static SearchTests() => InitIndex();

        public static void InitIndex() => Startup.Init<EnquirySolrEntity>(IndexFolder);

        private static int AddAndIndex(string lastName, DateTime arrival, string user)
        {
            using (var db = new velbeVoEntities())
            {
                var enquiry = db.Enquiries.Add(new Enquiry
                {
                    enProgress = "10", enCDFirstName = "Ann", enCDLastName = lastName, enEDCountryCode = 1, enEDSourceCode = 1,
                    enEDDateAdded = DateTime.Today, enEDDateOfArrival = arrival, enEDUserAssigned = user
                });
                db.SaveChanges();
                // Indexed straight after saving, since enCode exists only once the row is
                // inserted.
                new EnquirySolrService().IndexSingleEnquiry(enquiry.enCode);
                return enquiry.enCode;
            }
        }

        [Fact]
        public void IndexedEnquiriesAreFoundFilteredSortedAndPaged()
        {
            // A random last name keeps other enquiries in the index out of the counts.
            var last = "Search" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var first = AddAndIndex(last, new DateTime(2027, 3, 1), "admin");
            var second = AddAndIndex(last, new DateTime(2027, 3, 10), "admin");
            var third = AddAndIndex(last, new DateTime(2027, 4, 20), null);
            var search = new EnquirySearchService();

            // Descending by code, two per page: page 1 holds third and second, and page 2 holds
            // first.
            var page1 = search.SearchAndGetResults(new EnquirySearchInputEntity { SearchText = last, SortByField = "enquiry_enCode", IsSortByAscending = false, EnquiriesPerPage = 2 });
            Assert.Equal(3, page1.SearchResultsEnquiriesCount);
            Assert.Equal(new[] { third, second }, page1.EnquirySearchResults.Select(x => x.EnCode));
            var page2 = search.SearchAndGetResults(new EnquirySearchInputEntity { SearchText = last, SortByField = "enquiry_enCode", IsSortByAscending = false, EnquiriesPerPage = 2, RequestingPageNumber = 2 });
            Assert.Equal(first, Assert.Single(page2.EnquirySearchResults).EnCode);

            // Dates are dd-MM-yyyy and both ends are inclusive, so the 10 March arrival counts.
            var march = search.SearchAndGetResults(new EnquirySearchInputEntity { SearchText = last, enArrivalValue = "between", enEDDateOfArrivalFrom = "01-03-2027", enEDDateOfArrivalTo = "10-03-2027" });
            Assert.Equal(new[] { first, second }, march.EnquirySearchResults.Select(x => x.EnCode).OrderBy(x => x));

            // Only the two enquiries assigned to admin match. "All Users,No User" also takes in
            // the unassigned third.
            var assigned = search.SearchAndGetResults(new EnquirySearchInputEntity { SearchText = last, usFullName = "admin" });
            Assert.Equal(2, assigned.SearchResultsEnquiriesCount);
            var anyUser = search.SearchAndGetResults(new EnquirySearchInputEntity { SearchText = last, usFullName = "All Users,No User" });
            Assert.Equal(3, anyUser.SearchResultsEnquiriesCount);
            // The search text here is the enquiry code itself.
            var byCode = search.SearchAndGetResults(new EnquirySearchInputEntity { SearchText = third.ToString(), enNewStatus = true });
            Assert.Equal(last, Assert.Single(byCode.EnquirySearchResults).EnCdLastName);

            // Removing one enquiry from the index must drop the count from 3 to 2.
            new EnquirySolrService().DeleteEnquiry(third);
            Assert.Equal(2, search.SearchAndGetResults(new EnquirySearchInputEntity { SearchText = last }).SearchResultsEnquiriesCount);
        }
    }
}
