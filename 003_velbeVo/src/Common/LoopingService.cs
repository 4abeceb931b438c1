using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using SolrNet;
using velbeVo.SearchLibrary.Solr.Entities;

namespace velbeVo.Common
{
    /// <summary>
    /// A background service whose workers each run on their own thread, one pass after another,
    /// waiting between passes the seconds that the worker's appSettings key names. A failing pass
    /// is logged and the loop carries on. The search index is set up from the SolrUrl setting.
    /// </summary>
    public abstract class LoopingService : ServiceBase
    {
        private readonly ManualResetEvent _stopping = new ManualResetEvent(false);
        private Thread[] _loops = new Thread[0];

        /// <summary>Each worker: the appSettings key of its interval in seconds, and one pass.</summary>
        protected abstract IEnumerable<(string IntervalKey, Action Pass)> Workers();

        protected override void OnStart(string[] args)
        {
            LoggingManager.Info(ServiceName + " starting");
            Startup.Init<EnquirySolrEntity>(ConfigurationManager.AppSettings["SolrUrl"]);
            _loops = Workers().Select(worker => Loop(worker.IntervalKey, worker.Pass)).ToArray();
        }

        protected override void OnStop()
        {
            _stopping.Set();
            foreach (var loop in _loops)
            {
                loop.Join();
            }

            LoggingManager.Info(ServiceName + " stopped");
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

        /// <summary>
        /// Runs the service in the console when started by hand (or with --console, as under mono),
        /// stopping on Enter or Ctrl+C; otherwise runs it under the service manager.
        /// </summary>
        public static void Run(LoopingService service, string[] args)
        {
            if (!Environment.UserInteractive && !args.Contains("--console"))
            {
                ServiceBase.Run(service);
                return;
            }

            service.OnStart(args);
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
            Console.WriteLine(service.ServiceName + " running; press Enter or Ctrl+C to stop.");
            stop.WaitOne();
            service.OnStop();
        }
    }
}
