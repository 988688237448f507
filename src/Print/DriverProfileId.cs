/*
 * Describes a driver profile: its name, OS type, driver, resource URI, printer model and a
 * creation timestamp in Unix seconds. The fields are set only in the constructors and read through
 * getter-only properties. CreationTime turns the stored seconds into local-time text for display.
 */
using iPrint.Common.Application;
using System;
using System.Windows.Markup;

namespace iPrint.Common.Print
{
    public class DriverProfileId
    {
        private string _profileName;
        private PlatformOSType _resourceOS;
        private string _driverName;
        private string _resourceURI;
        /// <summary>
        /// Seconds since the Unix epoch; stays 0 when the five-argument constructor is used.
        /// </summary>
        private long _timeStamp;
        private string _printerModel;

        /// <summary>
        /// Profile Name
        /// </summary>
        public string ProfileName
        {
            get
            {
                return _profileName;
            }
        }

        /// <summary>
        /// 32/64 bit
        /// </summary>
        public PlatformOSType ResourceOS
        {
            get
            {
                return _resourceOS;
            }
        }

        /// <summary>
        /// PCL5/PCL6/PS
        /// </summary>
        public string DriverName
        {
            get
            {
                return _driverName;
            }
        }

        /// <summary>
        /// Printer URI
        /// </summary>
        public string ResourceURI
        {
            get
            {
                return _resourceURI;
            }
        }

        /// <summary>
        /// Creation time of printer
        /// </summary>
        public long TimeStamp
        {
            get
            {
                return _timeStamp;
            }
        }

        public string CreationTime
        {
            get
            {
                // FromUnixTimeSeconds gives a UTC offset whose DateTime is then converted to the
                // machine's local zone. A timestamp of 0 shows the epoch itself, which means no
                // time was supplied.
                DateTime dateTime = DateTimeOffset.FromUnixTimeSeconds(_timeStamp).DateTime.ToLocalTime();
                // The text uses the current culture's default date and time format, so it varies
                // by machine and suits display rather than parsing.
                return dateTime.ToString();
            }
        }

        /// <summary>
        /// Printer model from SNMP
        /// </summary>
        public string PrinterModel
        {
            get
            {
                return _printerModel;
            }
        }

        public DriverProfileId(string profileName, PlatformOSType resourceOS, string driverName, string resourceURI,
           string printerModel )
        {
            _profileName = profileName;
            _resourceOS = resourceOS;
            _driverName = driverName;
            _resourceURI = resourceURI;
            _printerModel = printerModel;
        }

        /// <summary>
        /// Chains to the five-argument constructor first, which sets the other fields, and then
        /// stores the timestamp.
        /// </summary>
        public DriverProfileId(string profileName, PlatformOSType resourceOS, string driverName, string resourceURI,
         string printerModel, long timestamp):
            this(profileName, resourceOS, driverName, resourceURI, printerModel)
        {
            _timeStamp = timestamp;
            _printerModel = printerModel;
        }

        /// <summary>
        /// Copies every property, including the timestamp, so the copy reports the same
        /// CreationTime. Passing null throws NullReferenceException when the first property is
        /// read.
        /// </summary>
        public DriverProfileId(DriverProfileId profile) :
            this(profile.ProfileName, profile.ResourceOS, profile.DriverName, profile.ResourceURI, 
                profile.PrinterModel, profile.TimeStamp)
        {

        }
    }
}
