/*
 * Plain record of a print job: its document, options, job URI, ID, state and state reason.
 */
using System;

namespace iPrint.Common.Print
{
    public class IPPPrintJob
    {
        public iPrintFile printDoc;
        public IPPPrintOption printOption;

        public String JobUri;

        public int JobId;

        public int JobState;
        public String JobStateReason;

    }
}
