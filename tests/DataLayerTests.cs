using System;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using Xunit;

using static velbeVo.Tests.TestSupport;

namespace velbeVo.Tests
{
    /// <summary>
    /// The data layer against the SQL Server stand-in and PostgreSQL (started by tests/run.sh).
    /// </summary>
    public class DataLayerTests
    {
        /// <summary>
        /// Skip(1).Take(1) under the same filter and order must yield the second row of the full
        /// ordered list.
        /// </summary>
        [Fact]
        public void QueriesFilterOrderAndPage()
        {
            using (var db = new velbeVoLazyDisabledEntities())
            {
                var page = db.Cities.Where(c => c.ciCountryCode == 1 && c.ciStatus == "L")
                    .OrderBy(c => c.ciDescription).Skip(1).Take(1).ToList();
                var all = db.Cities.Where(c => c.ciCountryCode == 1 && c.ciStatus == "L").OrderBy(c => c.ciDescription).ToList();
                // The seed data needs at least two live cities in country 1, or all[1] below
                // throws.
                Assert.True(all.Count >= 2);
                Assert.Equal(all[1].ciCode, Assert.Single(page).ciCode);
            }
        }

        [Fact]
        public void AddedRowsGetTheirIdentityAndAreFoundByName()
        {
            var name = Unique("Town");
            var city = CityService.AddCity(2, name);
            Assert.True(city.ciCode > 0);
            // The lookup is given the lower-cased name and must still find the row, so name
            // matching ignores case.
            Assert.Equal(city.ciCode, CityService.GetCityId(name.ToLower()));
            var country = CountryService.AddCountry(Unique("Land"));
            Assert.Equal(country.coName, CountryService.GetCountryName(country.coCode));
            // GetCountry takes the code as a string and returns the same name as GetCountryName.
            Assert.Equal(country.coName, CountryService.GetCountry(country.coCode.ToString()));
            var reason = DeadReasonService.AddDeadReason(Unique("Reason"));
            // The reason is looked up upper-cased, so this match must also ignore case.
            Assert.Equal(reason.drCode, DeadReasonService.GetDeadReasonCode(reason.drReason.ToUpper()));
        }

        [Fact]
        public void TextComparesAndSortsAsSqlServerDoes()
        {
            var name = Unique("Case");
            using (var db = new velbeVoEntities())
            {
                // This row leaves ciCountryCode unset, and it sorts before 1 and 2 in both
                // assertions below.
                db.Cities.Add(new City { ciDescription = name + "b", ciStatus = "b" });
                db.Cities.Add(new City { ciDescription = name + "A", ciStatus = "A", ciCountryCode = 2 });
                db.Cities.Add(new City { ciDescription = name + "C", ciStatus = "C", ciCountryCode = 1 });
                db.SaveChanges();
                // The prefix is lower-cased while the stored names are mixed case, so the database
                // comparison must ignore case.
                var cities = db.Cities.Where(c => c.ciDescription.StartsWith(name.ToLower()));
                // An ordinal sort would give "ACb". "AbC" shows that ordering ignores case too.
                Assert.Equal("AbC", string.Concat(cities.OrderBy(c => c.ciStatus).Select(c => c.ciStatus)));
                // Ascending by country code: b (unset), C (1), A (2). The descending order is the
                // exact reverse.
                Assert.Equal("bCA", string.Concat(cities.OrderBy(c => c.ciCountryCode).Select(c => c.ciStatus)));
                Assert.Equal("ACb", string.Concat(cities.OrderByDescending(c => c.ciCountryCode).Select(c => c.ciStatus)));
                // Matches "...C" only because equality ignores case.
                Assert.Equal("C", cities.Single(c => c.ciDescription.ToUpper() == name + "c").ciStatus);
                // != "a" also excludes "A", leaving b and C.
                Assert.Equal(2, cities.Count(c => c.ciStatus != "a"));
            }
        }

        [Fact]
        public void ActionIsRequiredOnceTheNextActionTimeHasPassed()
        {
            // The first two enquiries are due in two hours. The third was due an hour ago,
            // whichever day these fall on.
            DateTime ahead = DateTime.Now.AddHours(2), past = DateTime.Now.AddHours(-1);
            using (var db = new velbeVoEntities())
            {
                // The first stores its time inside the date with no time text. The second and
                // third split it into a date plus "h:mm tt" text. Only the third may be reported
                // as due.
                var enquiries = new[]
                {
                    new Enquiry { enProgress = "30", enEDDateNextAction = ahead },
                    new Enquiry { enProgress = "30", enEDDateNextAction = ahead.Date, enEDTimeNextAction = ahead.ToString("h:mm tt") },
                    new Enquiry { enProgress = "30", enEDDateNextAction = past.Date, enEDTimeNextAction = past.ToString("h:mm tt") },
                };
                db.Enquiries.AddRange(enquiries);
                db.SaveChanges();
                var due = db.GetActionRequiredEnquiries().Select(e => e.enCode).ToList();
                Assert.DoesNotContain(enquiries[0].enCode, due);
                Assert.DoesNotContain(enquiries[1].enCode, due);
                Assert.Contains(enquiries[2].enCode, due);
            }
        }

        [Fact]
        public void SaveChangesUpdatesAndDeletes()
        {
            int code;
            using (var db = new velbeVoEntities())
            {
                var source = db.Sources.Add(new Source { soDescription = Unique("Src"), soStatus = "L", soAffiliate = "N", soWhiteLabelCode = 1 });
                db.SaveChanges();
                // soCode is assigned only once SaveChanges has inserted the row.
                code = source.soCode;
                source.soStatus = "D";
                db.SaveChanges();
            }
            // A fresh context makes the status and the delete come from the database, not from the
            // first context's tracked object.
            using (var db = new velbeVoEntities())
            {
                var source = db.Sources.Single(s => s.soCode == code);
                Assert.Equal("D", source.soStatus);
                db.Sources.Remove(source);
                db.SaveChanges();
                Assert.False(db.Sources.Any(s => s.soCode == code));
            }
        }

        [Fact]
        public void NavigationPropertiesLoad()
        {
            using (var db = new velbeVoEntities())
            {
                var country = db.Countries.Include(c => c.Cities).Single(c => c.coCode == 1);
                Assert.Contains(country.Cities, c => c.ciDescription == "London");
                // UserTimeZone is read without Include, so this relies on the context loading
                // navigation properties when they are accessed.
                Assert.Equal("GMT", db.Countries.Single(c => c.coCode == 1).UserTimeZone.tzDescription);
            }
        }

        [Fact]
        public void ClientsSearchFindsAClientByName()
        {
            var last = Unique("Smith");
            using (var db = new velbeVoEntities())
            {
                db.Clients.Add(new Client { clFirstName = "Ann", clLastName = last, clEmailAddress = last + "@example.com", clStatus = "L" });
                db.SaveChanges();
                // "ann" is lower case but the stored first name is "Ann". The remaining filters
                // are left null.
                var found = db.ClientsSearch(null, "ann", last, null, null, null, null, null, null, null, null).ToList();
                Assert.Equal(last, Assert.Single(found).clLastName);
                Assert.Empty(db.ClientsSearch(null, "Bob", last, null, null, null, null, null, null, null, null).ToList());
            }
        }

        [Fact]
        public void DashboardListsAnEnquiryWithLookedUpNames()
        {
            var last = Unique("Guest");
            int code;
            using (var db = new velbeVoEntities())
            {
                var enquiry = db.Enquiries.Add(new Enquiry
                {
                    enProgress = "10", enCDFirstName = "Ann", enCDLastName = last, enEDCountryCode = 1,
                    enEDSourceCode = 1, enEDDateAdded = DateTime.Today, enEDDateOfArrival = new DateTime(2027, 1, 5), enEDUserAssigned = "admin"
                });
                db.SaveChanges();
                code = enquiry.enCode;
            }
            // The new enquiry's code is the only filter set, so exactly one row must come back.
            var rows = EnquiryService.GetEnquiriesDashboardResults(null, "enCode", "desc", 0, 10, code, null, null, null, null, null,
                null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null,
                null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
            var row = Assert.Single(rows);
            Assert.Equal(code, row.enCode);
            Assert.Equal("United Kingdom", row.coName);
            Assert.Equal("DEFAULT", row.soDescription);
            // Arrival dates are shown as dd-MMM-yyyy.
            Assert.Equal("05-Jan-2027", row.disDateOfArrival);
            // Progress "10" is shown as "New".
            Assert.Equal("New", row.disProgressWord);
            Assert.Equal("Admin User", row.usFullName);
        }

        [Fact]
        public void SignInChecksThePasswordAndReturnsTheRoles()
        {
            Assert.Contains("Admin", UserService.Login("admin", "admin"));
            // A wrong password yields no roles rather than an exception.
            Assert.Empty(UserService.Login("admin", "wrong"));
        }

        [Fact]
        public void SqlErrorsReachTheCallerAsSqlException()
        {
            using (var db = new velbeVoEntities())
            {
                // 208 is SQL Server's "invalid object name" error.
                var error = Assert.Throws<SqlException>(() => db.Database.ExecuteSqlCommand("SELECT * FROM NoSuchTable"));
                Assert.Equal(208, error.Number);
                // The context must still work after the failed command.
                Assert.True(db.Cities.Any());
            }
        }
    }
}
