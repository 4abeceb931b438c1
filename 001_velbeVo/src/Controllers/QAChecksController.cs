/*
 * Counts, for one enquiry code, how many QA check flags were met or missed, summing three separate
 * flags (SLA, requirements, compliance) over all matching QAChecks rows. Each action opens its own
 * short-lived context and logs its entry and exit, and any exception is logged and answered with
 * 0.
 */
using velbeVo.Dal;
using velbeVo.Dal.Models;
using System;
using System.Linq;
using System.Web.Mvc;


namespace velbeVo.Controllers
{
    /// <summary>
    /// QAChecks Controller
    /// </summary>
    [AuthorizeAttribute]
    public class QAChecksController : Controller
    {

        /// <summary>
        /// To get sla met count.
        /// </summary>
        /// <param name="enqref">Inquiry reference number</param>
        public int GetSlaMetCount(string enqref)
        {
            try
            {
                Common.LoggingManager.Info("Entering into GetSlaMetCount Method");

                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // A row adds one for each of its three flags equal to 1, so it can count up to
                    // three times: two rows with flags (1,1,0) and (1,1,1) give 5.
                    var slaCount = (db.QAChecks.Where(x => x.qaenCode == enqref && x.qaSLAMet == 1).ToList().Count
                         + db.QAChecks.Where(x => x.qaenCode == enqref && x.qaRequirementsMet == 1).ToList().Count
                         + db.QAChecks.Where(x => x.qaenCode == enqref && x.qaCompliance == 1).ToList().Count);

                    Common.LoggingManager.Info("Exiting into GetSlaMetCount Method");
                    return slaCount;
                }
            }
            catch (Exception ex)
            {
                Common.LoggingManager.Error(ex);
            }

            // Reached only after an exception, so a failure reads the same as an enquiry with no
            // matching rows.
            return 0;
        }

        /// <summary>
        /// To get sla miss count.
        /// </summary>
        /// <param name="enqref">Inquiry reference number</param>
        public int GetSlaMissCount(string enqref)
        {
            try
            {
                Common.LoggingManager.Info("Entering into GetSlaMissCount Method");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // Mirror of the met count using 0: the rows (1,1,0) and (1,1,1) give 1, and a
                    // flag holding any value other than 0 or 1 counts in neither method.
                    var slaCount = (db.QAChecks.Where(x => x.qaenCode == enqref && x.qaSLAMet == 0).ToList().Count
                         + db.QAChecks.Where(x => x.qaenCode == enqref && x.qaRequirementsMet == 0).ToList().Count
                         + db.QAChecks.Where(x => x.qaenCode == enqref && x.qaCompliance == 0).ToList().Count);

                    Common.LoggingManager.Info("Exiting into GetSlaMissCount Method");

                    return slaCount;
                }
            }
            catch (Exception ex)
            {
                Common.LoggingManager.Error(ex);
            }

            return 0;
        }

    }
}
