/*
 * Log4net pattern converter that writes the logged-in user name into each formatted event.
 */
using log4net.Layout.Pattern;
using System.IO;

namespace iPrint.Common.Logging
{
    public sealed class LoggedInUserNameConverter : PatternLayoutConverter
    {
        /// <summary>
        /// Static, so every converter instance reads from the same configuration object.
        /// </summary>
        private static CommonConfiguration config = new CommonConfiguration();
        protected override void Convert(TextWriter writer,
            log4net.Core.LoggingEvent loggingEvent)
        {
            writer.Write(config.LoggedInUserName);
        }
    }
}
