using System;
using System.Configuration;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using velbeVo.Common;
using velbeVo.SearchLibrary.Solr.Entities;
using velbeVo.WindowsService.Services;

namespace velbeVo.WindowsService
{
    /// <summary>
    /// Runs the colour coding and the report scheduler, each on its own loop with the interval its
    /// setting gives in seconds. A service manager runs it as a service; in a console (or with
    /// --console) it runs until Enter or Ctrl+C.
    /// </summary>
    public class Program : ServiceBase
    {
        private readonly ManualResetEvent stopping = new ManualResetEvent(false);
        private Thread[] loops = new Thread[0];

        public static void Main(string[] args)
        {
            LoggingManager.Info("velbeVo.WindowsService starting");
            SolrNet.Startup.Init<EnquirySolrEntity>(ConfigurationManager.AppSettings["SolrUrl"]);
            var service = new Program { ServiceName = "velbeVo.WindowsService" };
            if (!Environment.UserInteractive && !args.Contains("--console"))
            {
                Run(service);
                return;
            }

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            // With no console input (null at once) only Ctrl+C stops it.
            new Thread(() =>
            {
                if (Console.ReadLine() != null)
                {
                    stop.Set();
                }
            }) { IsBackground = true }.Start();
            service.OnStart(args);
            Console.WriteLine("velbeVo.WindowsService running; press Enter or Ctrl+C to stop.");
            stop.WaitOne();
            service.OnStop();
        }

        protected override void OnStart(string[] args)
        {
            loops = new[]
            {
                Loop("ColorCodingIntervalSeconds", new ColorCodingService().Run),
                Loop("ReportSchedulerIntervalSeconds", new ReportSchedulerService().Run)
            };
        }

        protected override void OnStop()
        {
            stopping.Set();
            foreach (var loop in loops)
            {
                loop.Join();
            }

            LoggingManager.Info("velbeVo.WindowsService stopped");
        }

        private Thread Loop(string intervalSetting, Action run)
        {
            var interval = TimeSpan.FromSeconds(int.Parse(ConfigurationManager.AppSettings[intervalSetting]));
            var thread = new Thread(() =>
            {
                do
                {
                    try
                    {
                        run();
                    }
                    catch (Exception ex)
                    {
                        LoggingManager.Error(ex);
                    }
                }
                while (!stopping.WaitOne(interval));
            });
            thread.Start();
            return thread;
        }
    }
}
