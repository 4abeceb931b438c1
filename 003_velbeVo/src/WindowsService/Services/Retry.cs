/*
 * Runs an action until it succeeds, up to a fixed number of attempts, with a pause before each
 * one.
 */
using System;
using System.Collections.Generic;
using velbeVo.Common;

namespace velbeVo.WindowsService.Services
{
    public static class Retry
    {
        public static void Do(
            Action action,
            TimeSpan retryInterval,
            int retryCount = 3)
        {
            // The void form wraps the action in a function that returns null, so both forms share
            // one loop.
            Do<object>(() =>
            {
                action();
                return null;
            }, retryInterval, retryCount);
        }

        public static T Do<T>(
            Func<T> action,
            TimeSpan retryInterval,
            int retryCount = 3)
        {
            var exceptions = new List<Exception>();

            for (int retry = 0; retry < retryCount; retry++)
            {
                try
                {
                    LoggingManager.Info(retry.ToString());
                    // The wait comes before every attempt, including the first. With 3 attempts
                    // and a 2-second interval, three failures sleep 6 seconds in all and then
                    // throw an AggregateException holding all three errors, and a retryCount of 0
                    // throws an empty one at once.
                    System.Threading.Thread.Sleep(retryInterval);
                    return action();
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            throw new AggregateException(exceptions);
        }
    }
}
