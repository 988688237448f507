/*
 * Represents a printer reached over IPP, exposing its details from a PrinterNetInfo. PrinterStatus
 * combines the last error with a 30-second window on the last recorded check. The refresh methods
 * block on a communicator call given this printer, re-run Init with the stored URI, and copy
 * location and description into the base printer before running its refresh.
 */
using iPrint.Common.Logging;
using iPrint.Common.Net;
using iPrint.Common.Net.Ipp;
using iPrint.Common.Net.Security;
using iPrint.Common.Utils;
using System;
using System.Runtime.Remoting.Messaging;

namespace iPrint.Common.Print
{
    public class IPPPrinter : Printer
    {
        internal PrinterNetInfo netInfo;
        internal HttpSecurity security;

        private iPrinterStatus _printerStatus;
        public iStatus ErrorStatus { get; set; }
        /// <summary>
        /// Authentication and authorization errors take precedence over the cached state. Otherwise
        /// a check younger than 30 seconds gives ready or not ready from the accepting-jobs flag,
        /// and an older check, or none at all, gives not available. Example: a check at 10:00:00 on
        /// a printer accepting jobs reports ready until 10:00:30.
        /// </summary>
        public iPrinterStatus PrinterStatus
        {
            get
            {
                if (ErrorStatus == iStatus.AuthenticationFailed)
                {
                    return iPrinterStatus.PrinterAuthenticationFailed;
                }
                if (ErrorStatus == iStatus.IPPClientNotAuthorized)
                {
                    return iPrinterStatus.PrinterNotAuthorized;
                }

                // The check time is a Windows file time, and zero means no check has been
                // recorded.
                if (netInfo._lastStatusCheckTime != 0)
                {
                    DateTime statusTime = DateTime.FromFileTime(netInfo._lastStatusCheckTime);
                    if (statusTime.AddSeconds(30) > DateTime.Now)
                    {
                        _printerStatus = (netInfo._isAcceptingJobs == true) ? iPrinterStatus.PrinterReady : iPrinterStatus.PrinterNotReady;
                        return _printerStatus;
                    }
                }
                _printerStatus = iPrinterStatus.PrinterStatusNotAvailable;
                return _printerStatus;
            }
        }
        public String ServerName
        {
            get { return netInfo.ippUri.HostOrServerName; }
        }
        public String PrinterUri
        {
            get { return netInfo.ippUri.OrgUri; }
        }
        public String Location
        {
            get { return netInfo._printerLocation; }
        }

        public String Description
        {
            get { return netInfo._printerDescription; }
        }
        public String PrinterModel
        {
            get { return netInfo._printerModel; }
        }
        public String GatewayLoadCommand
        {
            get { return netInfo._gatewayCommand; }
        }
        public Boolean IsSecurePrinter
        {
            get { return netInfo._isSecurePrinter; }
        }

        public Boolean IsWalkUpPrinter
        {
            get { return netInfo._isWalkupEnabled; }
        }
        public Boolean IsColorSupported
        {
            get
            {
                // Reading this getter has a side effect: for a walk-up printer it sets the stored
                // color flag to true, and the flag stays true afterward. IsDuplexSupported does
                // the same for duplex.
                if (netInfo._isWalkupEnabled)
                {
                    netInfo._colorSupported = true;
                }
                return netInfo._colorSupported;
            }
        }
        public Boolean IsDuplexSupported
        {
            get
            {
                if (netInfo._isWalkupEnabled)
                {
                    netInfo._duplexSupported = true;
                }
                return netInfo._duplexSupported;
            }
        }
        /// <summary>
        /// The error status starts at Success, so PrinterStatus goes straight to the cached check.
        /// </summary>
        public IPPPrinter(String sUri, String printer_name = null)
            : base(sUri, printer_name)
        {
            netInfo = new PrinterNetInfo();
            netInfo.ippUri = new IppUri(sUri);

            this.ErrorStatus = iStatus.Success;
        }

        /// <summary>
        /// Zeroing the check time makes PrinterStatus report not available until a new time is
        /// recorded.
        /// </summary>
        public void ResetLastCacheTime()
        {
            netInfo._lastStatusCheckTime = 0;
        }
        /// <summary>
        /// The boolean returned comes from the base refresh, not from the communicator's status
        /// result.
        /// </summary>
        public override Boolean RefreshStatus()
        {
            iPrintCommunicator communicator = iPrintCommunicator.GetCurrent();
            AsyncHelpers.RunSync<iReturnStatus>(() => communicator.IPPGetPrinterStatus(this));
            Init(netInfo._sPrinterUri);

            base.Location = netInfo._printerLocation;

            base.Description = netInfo._printerDescription;
            return base.RefreshStatus();
        }

        /// <summary>
        /// Follows the same sequence as RefreshStatus, but uses the communicator's basic status
        /// request.
        /// </summary>
        public Boolean RefreshBasicStatus()
        {
            iPrintCommunicator communicator = iPrintCommunicator.GetCurrent();
            AsyncHelpers.RunSync<iReturnStatus>(() => communicator.IPPGetPrinterBasicStatus(this));
            Init(netInfo._sPrinterUri);

            base.Location = netInfo._printerLocation;

            base.Description = netInfo._printerDescription;
            return base.RefreshStatus();
        }

    }

    class PrintConstants
    {
    }
}
