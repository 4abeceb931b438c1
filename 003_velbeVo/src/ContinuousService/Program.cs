using System;
using System.Configuration;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using log4net.Config;
using SolrNet;
using velbeVo.Common;
using velbeVo.ContinuousService.Common.Services;
using velbeVo.SearchLibrary.Solr.Entities;

namespace velbeVo.ContinuousService
{
    /// <summary>
    /// The continuous service: each background worker runs on its own thread, one pass after
    /// another, waiting between passes the seconds its appSettings key names. A failing pass is
    /// logged and the loop carries on.
    /// </summary>
    public class ContinuousService : ServiceBase
    {
        private readonly ManualResetEvent _stopping = new ManualResetEvent(false);
        private Thread[] _loops = new Thread[0];

        public ContinuousService()
        {
            ServiceName = "velbeVo.ContinuousService";
        }

        protected override void OnStart(string[] args) => StartLoops();

        protected override void OnStop() => StopLoops();

        public void StartLoops()
        {
            XmlConfigurator.Configure();
            Startup.Init<EnquirySolrEntity>(ConfigurationManager.AppSettings["SolrUrl"]);
            LoggingManager.Info("Continuous service starting");
            var automatedEmail = new AutomatedEmail();
            _loops = new[]
            {
                Loop("EmailReceiverIntervalSeconds", new EmailReceiver().GetEmails),
                Loop("EmailSenderIntervalSeconds", new EmailSender().SendEmails),
                Loop("ProgramSchedulerIntervalSeconds", new ProgramSchedularService().Run),
                Loop("AutomatedEmailIntervalSeconds", automatedEmail.SendAutomatedEmail),
                Loop("SolrRefreshIntervalSeconds", automatedEmail.VelbevoSolrSearch),
                Loop("AutomatedEnquiriesIntervalSeconds", new AutomatedProcessOfEnquiriesService().ProcessAutomatedEnquiries)
            };
        }

        public void StopLoops()
        {
            _stopping.Set();
            foreach (var loop in _loops)
            {
                loop.Join();
            }

            LoggingManager.Info("Continuous service stopped");
        }

        private Thread Loop(string intervalKey, Action pass)
        {
            var interval = TimeSpan.FromSeconds(int.Parse(ConfigurationManager.AppSettings[intervalKey]));
            var thread = new Thread(() =>
            {
                do
                {
                    try
                    {
                        pass();
                    }
                    catch (Exception ex)
                    {
                        LoggingManager.Error(pass.Method.Name + " failed: " + ex);
                    }
                }
                while (!_stopping.WaitOne(interval));
            }) { Name = pass.Method.Name, IsBackground = true };
            thread.Start();
            return thread;
        }
    }

    public static class Program
    {
        /// <summary>
        /// Runs in the console when started by hand (or with --console, as under mono), stopping on
        /// Enter or Ctrl+C; otherwise runs as a service under the service manager.
        /// </summary>
        public static void Main(string[] args)
        {
            var service = new ContinuousService();
            if (!Environment.UserInteractive && !args.Contains("--console"))
            {
                ServiceBase.Run(service);
                return;
            }

            service.StartLoops();
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            // With no input to read (end of input at once, as when run in the background) only
            // Ctrl+C or a signal stops it.
            new Thread(() =>
            {
                if (Console.ReadLine() != null)
                {
                    stop.Set();
                }
            }) { IsBackground = true }.Start();
            Console.WriteLine("velbeVo continuous service running; press Enter or Ctrl+C to stop.");
            stop.WaitOne();
            service.StopLoops();
        }
    }
}
