/*
 * An MVC controller that serves the HTML fragments of a single-page interface: every action
 * returns a partial view with no model, found by the action's own name. Only the dashboard action
 * does more, writing a tracking record for the user named in a cookie before returning its view.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

using System.Web.UI;
using velbeVo.Common;
using velbeVo.Entities;

namespace velbeVo.Controllers
{
    /// <summary>
    /// The MVC authorization filter runs before every action here, so unauthenticated requests
    /// never reach these views or the tracking call.
    /// </summary>
    [Authorize]
    public class PartialsController : Controller
    {

        // GLOBALS //
        public ActionResult PartialSPAGlobals()
        {
            return PartialView();
        }

        //////////
        // PAGE 1 //
        //////////

        public ActionResult Page1AdvancedSearchEnquiriesDashboard()
        {

            //Generate Tracking Code
            HttpCookie cookie = Request.Cookies["UserName"];

            // Without a UserName cookie, nothing is tracked, but the dashboard view is still
            // returned.
            if (cookie != null)
            {
                // Takes the first value in the cookie's value collection and HTML-encodes it, so a
                // value such as "<b>" is stored as "&lt;b&gt;".
                var username = Server.HtmlEncode(cookie.Values[0]);
                // Records one "Dashboard View" event whose only detail is the "User" key holding
                // the encoded name.
                TrackingAPI.InsertTrackingRecord("Dashboard View", new Dictionary<string, string>
                {
                    {"User", username}
                });
            }

            return PartialView();
        }

        public ActionResult Page1DetailsTab()
        {
            return PartialView();
        }

        public ActionResult Page1SearchTab()
        {
            return PartialView();
        }

        public ActionResult Page1ShortlistTab()
        {
            return PartialView();
        }

        public ActionResult Page1EmailsTab()
        {
            return PartialView();
        }

        public ActionResult Page1ActionsTab()
        {
            return PartialView();
        }

        public ActionResult Page1NotesTab()
        {
            return PartialView();
        }

        public ActionResult Page1QACheckTab()
        {
            return PartialView();
        }

       

        public ActionResult PS_Page1PageHeader()
        {
            return PartialView();
        }

        //////////
        // PAGE 2 //
        //////////

        public ActionResult Page2CompanyDetailsTab()
        {
            return PartialView();
        }

        public ActionResult Page2ClientUsersTab()
        {
            return PartialView();
        }

        public ActionResult Page2ClientOpAgreementTab()
        {
            return PartialView();
        }

        public ActionResult Page2EnquiryHistoryTab()
        {
            return PartialView();
        }

        //////////
        // VIEWS //
        //////////


        public ActionResult PS_Page1ASEDAdvancedSearch()
        {
            return PartialView();
        }

        public ActionResult PV_CurrentEnquiry()
        {
            return PartialView();
        }


        public ActionResult PV_MyEmails()
        {
            return PartialView();
        }

        public ActionResult PV_EnquiriesDashboard()
        {
            return PartialView();
        }

        // Modals

        public PartialViewResult QueriesScheduleModal()
        {
            return PartialView();
        }
    }
}
