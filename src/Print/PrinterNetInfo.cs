/*
 * Holds what is known about one network printer: its URI, descriptive text, state, counts, feature
 * flags, last check time and client driver info. IPPPrinter reads these fields directly.
 */
using iPrint.Common.Net;
using iPrint.Common.Net.Ipp;
using System;

namespace iPrint.Common.Print
{
    public class PrinterNetInfo
    {
        internal IppUri ippUri;
        internal String _sPrinterUri;

        internal String _printerLocation;

        internal String _printerDescription;

        internal String _gatewayCommand;

        internal String _printerMakeModel;

        internal String _printerModel;

        internal short _printerState;

        internal short _printerStateReason;

        internal bool _isAcceptingJobs = false;

        internal int _jobCount = 0;

        /// <summary>
        /// A Windows file time, where zero means no check has been recorded. IPPPrinter treats a
        /// time older than 30 seconds as stale.
        /// </summary>
        internal long _lastStatusCheckTime = 0;

        internal bool _isSecurePrinter;

        internal bool _isWalkupEnabled;

        internal bool _isEmailEnabled;

        internal bool _isDirectPrinter;
        internal bool _isColorSupported;
        internal int _userRoleOnServer = 0;
        /// <summary>
        /// IPPPrinter.IsColorSupported reads this flag, not _isColorSupported.
        /// </summary>
        internal bool _colorSupported;
        internal bool _duplexSupported;

        internal ClientPrinterDriverInfo driverInfo;

        public PrinterNetInfo()
        {
            driverInfo = new ClientPrinterDriverInfo();
        }
    }
}
