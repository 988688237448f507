/*
 * Log4net pattern converter that writes only the file name of the source file that raised the
 * event, with its directory part removed.
 */
using log4net.Layout.Pattern;
using System.IO;

namespace iPrint.Common.Logging
{
    public sealed class FileNamePatternConverter : PatternLayoutConverter
    {
        protected override void Convert(TextWriter writer,
            log4net.Core.LoggingEvent loggingEvent)
        {
            writer.Write(Path.GetFileName(loggingEvent.LocationInformation.FileName));
        }
    }
}
