/*
 * Adds an Error shorthand on ILogger that logs an exception at error level.
 */
using System;

namespace Microsoft.Extensions.Logging
{
    public static class LoggerExtention
    {
        public static void Error(this ILogger logger, Exception exception, string message = null)
        {
            logger.LogError(exception, message);
        }

    }
}
