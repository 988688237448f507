/*
 * Log4net pattern converter that writes the event's thread name. A name that parses as a number is
 * written as uppercase hex padded to eight digits, so "255" becomes "000000FF".
 */
using log4net.Layout.Pattern;
using System.IO;

namespace iPrint.Common.Logging
{
    public sealed class HexPatternConverter : PatternLayoutConverter
    {
        protected override void Convert(TextWriter writer, 
            log4net.Core.LoggingEvent loggingEvent)
        {
            long thId = 0L;

            if (long.TryParse(loggingEvent.ThreadName, out thId))
            {
                writer.Write(thId.ToString("X8"));
                return;
            }

            // Names that don't parse as numbers, such as named threads, are written unchanged.
            writer.Write(loggingEvent.ThreadName);
        }
    }
}
