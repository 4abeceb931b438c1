using System;
using System.Collections.Generic;
using velbeVo.Common;
using velbeVo.WindowsService.Services;

namespace velbeVo.WindowsService
{
    /// <summary>
    /// The Windows service: the colour coding of enquiries and the report scheduler, each on its
    /// own loop.
    /// </summary>
    public class Program : LoopingService
    {
        public static void Main(string[] args) => Run(new Program { ServiceName = "velbeVo.WindowsService" }, args);

        protected override IEnumerable<(string IntervalKey, Action Pass)> Workers()
        {
            yield return ("ColorCodingIntervalSeconds", new ColorCodingService().Run);
            yield return ("ReportSchedulerIntervalSeconds", new ReportSchedulerService().Run);
        }
    }
}
