/*
 * Holds the state of one printer driver package and its driver profile on the client: where the
 * package directory and file sit, and the driver's URI, name, timestamp, version, size,
 * compression and install type, with matching profile fields. PkgCleanUp deletes the package
 * directory with everything inside it.
 */
using System;
using System.IO;

namespace iPrint.Common.Print
{
    public class ClientPrinterDriverInfo
    {
        internal String _pkgDirectory;
        internal String _pkgFileAndPath;
        internal String _driverUri;
        internal String _driverName;
        internal String _driverTimestamp;
        internal String _driverVersion;
        internal String _driverCoreDependencies;
        internal int _driverSize;
        internal IPPCompression _compression;
        internal IPPInstallType _installType;
        internal String _infNameAndPath;
        internal int _profileUpToDate;
        internal String _profilePkgDirectory;
        internal String _profilePkgFileAndPath;
        internal String _profileName;
        internal String _profileTimestamp;
        internal int _profileSize;
        internal IPPCompression _profileCompression;
        internal IPPInstallType _profileInstallType;

        /// <summary>
        /// Only the version, dependency, INF path and profile fields get defaults here. The other
        /// strings stay null until set, and _driverSize stays zero.
        /// </summary>
        public ClientPrinterDriverInfo()
        {
            _driverVersion = "";
            _driverCoreDependencies = "";

            _infNameAndPath = "";

            _profileUpToDate = 0;
            _profilePkgDirectory = "";
            _profilePkgFileAndPath = "";
            _profileSize = 0;
            _profileCompression = IPPCompression.COMPRESS_NONE;
            _profileInstallType = IPPInstallType.INSTALL_TYPE_NONE;
        }

        internal void PkgCleanUp()
        {
            // Deletes recursively. Any exception is caught and dropped, including one for a null
            // or missing path, so the caller gets no sign of failure.
            try
            {
                Directory.Delete(_pkgDirectory, true);
            }
            catch (Exception)
            {

            }
        }
    }
}
