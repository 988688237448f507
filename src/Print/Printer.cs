/*
 * Base printer type. The constructor blanks the driver fields and calls Init, which derives the
 * port name, short name and display name from the printer URI. Install, UnInstall and PrintJob
 * throw unless a subclass overrides them, and RefreshStatus reports true.
 */
using System;

using iPrint.Common.Net;
using iPrint.Common.Net.Ipp;
using iPrint.Common.Logging;

namespace iPrint.Common.Print {
    public class Printer : IPrinter {
        private string _portName;
        private string _printerShortName;
        private string _printProcessorName;
        private string _printerName;
        private string _driverName;
        private string _location;
        private string _description;

        private string driverUri;
        private string driverName;
        private string driverTimestamp;

        public string PortName { get { return _portName; } private set { _portName = value; } }
        public string PrinterShortName { get { return _printerShortName; } private set { _printerShortName = value; } }
        public string PrintProcessorName { get { return _printProcessorName; } private set { _printProcessorName = value; } }
        public string PrinterName { get { return _printerName; } protected set { _printerName = value; } }
        public string DriverName { get { return _driverName; } protected set { _driverName = value; } }
        public string Location { get { return _location; } protected set { _location = value; } }
        public string Description { get { return _description; } protected set { _description = value; } }

        public Printer(string printerUri, string printer_name) {
            driverUri = "";
            driverName = "";
            driverTimestamp = "";

            this.Init(printerUri, printer_name);
        }

        internal void Init(string printerUri, string printer_name = null) {
            try {
                // Parsed first, so an invalid URI throws before any property is set.
                Uri uri = new Uri(printerUri);

                PortName = printerUri;
                if (string.IsNullOrEmpty(printer_name))
                    PrinterShortName = printerUri.Substring(printerUri.LastIndexOf('/') + 1);
                else
                    PrinterShortName = printer_name;

                PrinterName = @"\\" + uri.Scheme + @"://" + uri.GetComponents(UriComponents.Host, UriFormat.UriEscaped) + @"\" + PrinterShortName;
            }
            catch (Exception e) {
                throw e;
            }
        }

        public virtual bool Install() {
            throw new NotImplementedException();
        }

        public virtual bool UnInstall() {
            throw new NotImplementedException();
        }

        /// <summary>
        /// required to preserve the ret value during inheritance.
        /// </summary>
        /// <returns></returns>
        public virtual bool RefreshStatus() {
            // Subclasses without their own status check inherit this success result.
            return true;
        }

        public virtual bool PrintJob() {
            throw new NotImplementedException();
        }
    }
}
