using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http.Results;
using System.Web.Mvc;
using System.Web.Routing;
using Newtonsoft.Json;
using velbeVo.Controllers;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Entities;
using Xunit;

namespace velbeVo.Tests
{
    /// <summary>
    /// Controllers that call the TAS datahub, Fivewin and Btrak, answered by the stand-in in
    /// stubs/OutsideApis (started by services.sh on 127.0.0.1:18080 from its data.json).
    /// </summary>
    public class OutsideApiTests
    {
        /// <summary>
        /// The stub service appends one line per request here. The Btrak test searches it.
        /// </summary>
        private const string StandInLog = "/var/tmp/velbevo/outside-apis.log";

        /// <summary>
        /// Under Mono, EF's first model load in a process that has System.Web loaded (as the MVC
        /// controllers here do) starts the ASP.NET runtime, which swaps the process's configuration for
        /// an empty web one; loading the model first keeps App.config in force.
        /// </summary>

        private class NoCookiesRequest : HttpRequestBase
        {
            /// <summary>
            /// HttpRequestBase's own members throw NotImplementedException, so controller code that
            /// reads cookies needs this empty collection.
            /// </summary>
            public override HttpCookieCollection Cookies { get; } = new HttpCookieCollection();
        }

        private class FakeHttpContext : HttpContextBase
        {
            public override HttpRequestBase Request { get; } = new NoCookiesRequest();
        }

        [Fact]
        public void ClientSearchAddsFivewinClientsToTheDatabaseOnes()
        {
            var controller = new ClientsController();
            // SearchForClient reads the request, so a controller context is required.
            controller.ControllerContext = new ControllerContext(new FakeHttpContext(), new RouteData(), controller);

            var rows = JsonConvert.DeserializeObject<List<ClientsSearch_Result>>(
                controller.SearchForClient(new ClientsSearch_Result { clLastName = "walker", clCompanyName = "Northwind" }));

            var fivewin = Assert.Single(rows, r => r.clCode == 5001);
            Assert.Equal("ann.walker@client.example", fivewin.clEmailAddress);
            Assert.Equal("Northwind Travel", fivewin.clClientGroupName);
            // Client 5002 must be left out for these criteria.
            Assert.DoesNotContain(rows, r => r.clCode == 5002);
        }

        [Fact]
        public void ClientRecordComesFromFivewinWithItsGroupAndCountryMatchedHere()
        {
            var controller = new ClientsController();

            var client = JsonConvert.DeserializeObject<fivewin_replClientEntity>(controller.GetClientRecord(5001));

            Assert.Equal("Walker", client.CD_ContactSurname);
            Assert.Equal("1", client.CD_CountryCode);
            using (var db = new velbeVoLazyDisabledEntities())
                Assert.Equal(client.CD_ClientGroup, db.ClientGroups.First(g => g.cgOrganisationName == "Northwind Travel").cgCode);
            // An unknown client id gives null, not an exception.
            Assert.Null(controller.GetClientRecord(4999));
        }

        [Fact]
        public void ChosenPropertyIsFetchedByIdOrSearchedByName()
        {
            var controller = new PropertiesController();

            // A numeric argument is fetched by id. Anything else is searched by name, ignoring
            // case.
            var byId = Assert.Single(JsonConvert.DeserializeObject<List<PropertySearchJsonEntity>>(controller.GetChosenPropertyInformation("102")));
            Assert.Equal("Castlefield Lofts", byId.Name);
            var byName = JsonConvert.DeserializeObject<List<PropertySearchJsonEntity>>(controller.GetChosenPropertyInformation("riverside"));
            // Sorted because the order of the search results is not fixed.
            Assert.Equal(new[] { 101, 103 }, byName.Select(p => p.PropertyID).OrderBy(id => id));
            Assert.Null(controller.GetChosenPropertyInformation("4999"));
        }

        [Fact]
        public async Task SavedEnquiryTriggersTheBtrakWorkflow()
        {
            int enCode;
            using (var db = new velbeVoEntities())
            {
                var added = db.Enquiries.Add(new Enquiry { enProgress = "10", enCDLastName = "Btrak", enEDCountryCode = 1, enEDSourceCode = 1, enEDDateAdded = DateTime.Today });
                db.SaveChanges();
                enCode = added.enCode;
            }
            Enquiry enquiry;
            using (var db = new velbeVoEntities())
                enquiry = db.Enquiries.AsNoTracking().First(e => e.enCode == enCode);
            var now = DateTime.Now;
            enquiry.enEDYearLastActioned = enquiry.enEDYearNextActioned = now.Year;
            enquiry.enEDMonthLastActioned = enquiry.enEDMonthNextActioned = now.Month;
            enquiry.enEDDayLastActioned = enquiry.enEDDayNextActioned = now.Day;
            enquiry.enEDLastTimeActioned = enquiry.enEDNextTimeActioned = "10:00";
            enquiry.loggedInUser = "admin";

            var result = await new R_EnquiriesController().PutEnquiry(enCode, enquiry);

            // 204 means the update was accepted.
            Assert.Equal(HttpStatusCode.NoContent, Assert.IsType<StatusCodeResult>(result).StatusCode);
            // The closing brace after enCode stops a code such as 12 from matching 123.
            Assert.Contains(File.ReadLines(StandInLog), line => line.StartsWith("stored btrakWorkflowTriggers ")
                && line.Contains("\"CustomApplicationWorkflowTrigger\":\"enquiry-create,enquiry-edit\"") && line.Contains("\"enCode\":" + enCode + "}"));
        }
    }
}
