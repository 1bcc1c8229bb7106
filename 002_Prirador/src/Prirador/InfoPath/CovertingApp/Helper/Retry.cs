/*
 * Runs an action until it succeeds or the attempt count is used up, waiting a fixed interval
 * between attempts.
 */
using System;
using System.Collections.Generic;

namespace Prirador.InfoPath.CovertingApp.Helper
{
    public static class Retry {
        public static void Do(Action action, TimeSpan retryInterval, int retryCount = 3) {
            Do<Object>(() => {
                action();
                return null;
            }, retryInterval, retryCount);
        }

        public static T Do<T>(Func<T> action, TimeSpan retryInterval, int retryCount = 3) {
            var exceptions = new List<Exception>();

            for(int retry = 0; retry < retryCount; retry++) {
                try {
                    // The wait comes only before a retry, so three attempts 15 seconds apart sleep
                    // 30 seconds in total.
                    if(retry > 0)
                        System.Threading.Thread.Sleep(retryInterval);
                    return action();
                }
                catch(Exception ex) {
                    exceptions.Add(ex);
                }
            }
            // Reached only when every attempt failed, or at once with no inner exceptions when
            // retryCount is zero or less.
            throw new AggregateException(exceptions);
        }
    }
}
