/*
 * Carries print settings in two forms. IPPPrintOption keeps per-job options as internal fields and
 * turns its paper size into an IPP media keyword. ServerPrintingOptions is a settable property set
 * for server-side printing. Both start at one copy on A4, not landscape.
 */
using System;

namespace iPrint.Common.Print
{
    public class IPPPrintOption
    {
        protected internal int _copies;
        protected internal PrintPaperSize _paperSize;
        protected internal String _pageRange;
        protected internal PrintPageOrientation _pageOrientation;
        protected internal bool _isDuplexSupported;
        protected internal bool _duplexPrint;
        protected internal bool _isColorSupported;
        protected internal bool _colorPrint;

        /// <summary>
        /// The duplex and color flags start false and the page range starts null.
        /// </summary>
        public IPPPrintOption() 
        { 
            _copies = 1;
            _paperSize = PrintPaperSize.A4;
            _pageOrientation = PrintPageOrientation.Portrait;
        }

        /// <summary>
        /// Maps the paper size to an IPP media keyword; for example, A4 gives "iso-a4-white" and
        /// TABLOID gives "tabloid". A size with no case here returns an empty string rather than
        /// failing.
        /// </summary>
        public String GetIPPPaperSize()
        {
            String paperName = "";
            switch (_paperSize)
            {
                case PrintPaperSize.A3:
                    paperName = "iso-a3-white"; break;
                case PrintPaperSize.A4:
                    paperName = "iso-a4-white"; break;
                case PrintPaperSize.A5:
                    paperName = "iso-a5-white"; break;
                case PrintPaperSize.B4:
                    paperName = "iso-b4-white"; break;
                case PrintPaperSize.B5:
                    paperName = "iso-b5-white"; break;
                case PrintPaperSize.LEGAL:
                    paperName = "na-legal-white"; break;
                case PrintPaperSize.LETTER:
                    paperName = "na-letter-white"; break;
                case PrintPaperSize.TABLOID:
                    paperName = "tabloid"; break;

            }
            return paperName;
        }
    }
    public class ServerPrintingOptions
    {
        public Boolean Color { get; set; }
        public Boolean Convert2pdf { get; set; }
        public int Copies { get; set; }
        public Boolean Duplex { get; set; }
        public Boolean LandscapeMode { get; set; }
        public PrintPaperSize MediaType { get; set; }
        public Boolean PrintMailBody { get; set; }
        public String VersionStr { get; set; }

        /// <summary>
        /// Color, Duplex, Convert2pdf and PrintMailBody stay false, and VersionStr stays null.
        /// </summary>
        public ServerPrintingOptions()
        {
            Copies = 1;
            MediaType = PrintPaperSize.A4;
            LandscapeMode = false;
        }
    }
}
