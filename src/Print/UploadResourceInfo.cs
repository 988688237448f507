/*
 * Describes a driver resource to upload, including its type, compression, names and zip file path,
 * and maps the type to a file-type keyword.
 */
using System;

namespace iPrint.Common.Print
{
    public class UploadResourceInfo
    {
        private UploadResourceType _resourceType;
        private String _compressionType;

        public UploadResourceType ResourceType { get { return _resourceType; } set { _resourceType = value; } }
        public String CompressionType { get { return _compressionType; } set { _compressionType = value; } }
        public String DriverName { get; set; }
        public String DriverNickname { get; set; }
        public String DriverZipFilePath { get; set; }

        /// <summary>
        /// Windows drivers and PPD files share "printer-driver", and the two Mac types get "dmg"
        /// and "pkg". Any other type gives "unknown".
        /// </summary>
        public String GetDriverFileType()
        {
            String driverFileType = "";
            switch(_resourceType) {
                case UploadResourceType.ResourceTypeWinDriver:
                case UploadResourceType.ResourceTypePPD:
                    driverFileType = "printer-driver";
                    break;
                case UploadResourceType.ResourceTypeMacDMG:
                    driverFileType = "dmg";
                    break;
                case UploadResourceType.ResourceTypeMacPKG:
                    driverFileType = "pkg";
                    break;
                default:
                    driverFileType = "unknown";
                    break;
            }
            return driverFileType;
        }
    }
}
