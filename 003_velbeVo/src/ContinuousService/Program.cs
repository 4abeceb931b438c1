using System;
using System.Collections.Generic;
using velbeVo.Common;
using velbeVo.ContinuousService.Common.Services;

namespace velbeVo.ContinuousService
{
    /// <summary>
    /// The continuous service: mail in and out, scheduled programs, automated e-mails and chases,
    /// and the search index refresh, each on its own loop.
    /// </summary>
    public class Program : LoopingService
    {
        public static void Main(string[] args) => Run(new Program { ServiceName = "velbeVo.ContinuousService" }, args);

        protected override IEnumerable<(string IntervalKey, Action Pass)> Workers()
        {
            var automatedEmail = new AutomatedEmail();
            yield return ("EmailReceiverIntervalSeconds", new EmailReceiver().GetEmails);
            yield return ("EmailSenderIntervalSeconds", new EmailSender().SendEmails);
            yield return ("ProgramSchedulerIntervalSeconds", new ProgramSchedularService().Run);
            yield return ("AutomatedEmailIntervalSeconds", automatedEmail.SendAutomatedEmail);
            yield return ("SolrRefreshIntervalSeconds", automatedEmail.VelbevoSolrSearch);
            yield return ("AutomatedEnquiriesIntervalSeconds", new AutomatedProcessOfEnquiriesService().ProcessAutomatedEnquiries);
        }
    }
}
