/*
 * Exercises driver profiles through a PrintManager's DriverProfileService and the driver store
 * through DriverStore, both under the admin context from AdminTests. Each test instance draws a
 * short run tag and puts it in every profile and driver name it creates. The Profiles and Drivers
 * helpers filter listings down to entries carrying that tag, so entries from earlier runs do not
 * disturb counts or order. Upload pushes a temporary file through UploadPrinterResource and
 * returns the matching entry from a fresh listing, which the store tests then associate, delete
 * and check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using iPrint.Common.Application;
using iPrint.Common.Net;
using iPrint.Common.Net.Ipp;
using iPrint.Common.Print;
using Xunit;

namespace iPrint.Common.Tests
{
    /// <summary>
    /// Driver profiles and the driver store against the print server stand-in (stubs/start). Names
    /// are unique per run, since the stand-in keeps what earlier runs stored.
    /// </summary>
    public class DriverTests
    {
        /// <summary>
        /// PlatformOSType.Get hands back one shared instance per OS id, which the Assert.Same
        /// checks below depend on.
        /// </summary>
        private static readonly PlatformOSType Win64 = PlatformOSType.Get(OSTypeId.OS_TYPE_WINNT6_2_X86_64);
        private static readonly PlatformOSType Linux = PlatformOSType.Get(OSTypeId.OS_TYPE_LINUX);
        /// <summary>
        /// Format "N" gives 32 hex digits with no hyphens; the first eight become the run tag.
        /// </summary>
        private readonly string run = Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly iPrintContext context = AdminTests.AdminContext();

        private async Task<List<DriverProfileId>> Profiles(DriverProfileService service)
        {
            List<DriverProfileId> profiles = new List<DriverProfileId>();
            Assert.True((await service.ListProfiles(profiles)).IsSuccess);
            // Profile names end with the run tag, so EndsWith is enough to filter them here.
            return profiles.Where(p => p.ProfileName.EndsWith(run)).ToList();
        }

        [Fact]
        public async Task Profiles_AreCreatedListedModifiedRetrievedAndRemoved()
        {
            // Fetches the PSM's service config explicitly and passes it to Get, rather than
            // leaving Get to fetch it.
            PrintServiceConfig config = iPrintCommunicator.GetCurrent()
                .IPPGetServiceConfig("https://localhost/ipp", context.GetUserProfile(), "PSM1.acme").ReturnObject as PrintServiceConfig;
            PrintManager manager = PrintManager.Get(context,
                new PSMInfo { PsmHostAddress = "localhost", PsmName = "PSM1.acme", PsmIDS = "cn=IDS1,o=acme" }, config);
            DriverProfileService service = manager.DriverProfileService;

            string duplex = "Duplex-" + run, plain = "Plain-" + run;
            string uri = "ipp://localhost/ids/driver_windows-nt-6.2_x86-64_en/HP LJ/hp.inf";
            // Seconds since the Unix epoch, used for the ±60 second timestamp check below.
            long now = PrintUtils.CurrentUnixTimeMilliseconds() / 1000;
            Assert.True((await service.CreateProfile(duplex, new DriverProfileId(duplex, Win64, "HP LJ PCL6", uri, "LaserJet 4250"), new byte[] { 1, 2, 3 })).IsSuccess);
            // This call uses the overload that takes the service URI explicitly; both profiles
            // land on the same service, as the listing shows.
            Assert.True((await service.CreateProfile(service.PsmServiceUri, plain, new DriverProfileId(plain, Linux, "generic", "ipp://localhost/generic.ppd", null), new byte[] { 9 })).IsSuccess);
            // Creating a second profile with an existing name gives the object-exists code.
            Assert.Equal(IppStatusCode.STATUS_CLNT_ERR_OBJECT_EXISTS,
                (await service.CreateProfile(duplex, new DriverProfileId(duplex, Win64, "HP LJ PCL6", uri, null), new byte[] { 1 })).IppStatusCode);

            List<DriverProfileId> profiles = await Profiles(service);
            Assert.Equal(new[] { duplex, plain }, profiles.Select(p => p.ProfileName));
            // The listed OS type resolves to the same shared PlatformOSType instance used to
            // create the profile.
            Assert.Same(Win64, profiles[0].ResourceOS);
            Assert.Same(Linux, profiles[1].ResourceOS);
            Assert.Equal("HP LJ PCL6", profiles[0].DriverName);
            Assert.Equal(uri, profiles[0].ResourceURI);
            Assert.Equal("LaserJet 4250", profiles[0].PrinterModel);
            // A profile created without a printer model lists it as null.
            Assert.Null(profiles[1].PrinterModel);
            Assert.InRange(profiles[0].TimeStamp, now - 60, now + 60);

            // ModifyProfile updates the resource URI, the model and the data. The stored driver
            // name stays unchanged, as the assert below shows.
            Assert.True((await service.ModifyProfile(duplex, new DriverProfileId(duplex, Win64, "ignored", uri + ".new", "LaserJet 4350"), new byte[] { 4, 5 })).IsSuccess);
            DriverProfileId modified = (await Profiles(service))[0];
            Assert.Equal(uri + ".new", modified.ResourceURI);
            Assert.Equal("LaserJet 4350", modified.PrinterModel);
            Assert.Equal("HP LJ PCL6", modified.DriverName);

            PrinterDriverInfo driver = new PrinterDriverInfo { OSType = Win64, DriverName = "HP LJ PCL6", ResourceURI = uri };
            // The data returned is the blob from the modify, not the one first created.
            iReturnStatus data = await service.RetrieveProfileData(modified, driver, "ipp://localhost/ipp/P1");
            Assert.Equal(new byte[] { 4, 5 }, data.ReturnObject);

            Assert.True((await service.RemoveProfile(profiles[1])).IsSuccess);
            Assert.Equal(new[] { duplex }, (await Profiles(service)).Select(p => p.ProfileName));
            // Removing the same profile a second time gives not-found.
            Assert.Equal(IppStatusCode.STATUS_CLNT_NOT_FOUND, (await service.RemoveProfile(profiles[1])).IppStatusCode);

            List<string> managers = new List<string>();
            Assert.True((await service.ListAllLocalPSM(managers)).IsSuccess);
            // Both managers are listed, including the one that is not running.
            Assert.Equal(new[] { "PSM1.acme", "PSM2.acme" }, managers);
        }

        private async Task<PrinterDriverInfo> Upload(DriverStore store, OSTypeId os, UploadResourceType type, string name, int size)
        {
            // The listing reports DriverNickname as the driver name, so the lookup below searches
            // for name + " file". The resource URI is built from DriverName.
            UploadResourceInfo info = new UploadResourceInfo { ResourceType = type, DriverName = name, DriverNickname = name + " file" };
            Assert.True((await store.UploadPrinterResource(os, info, CommunicatorTests.TempFile(size))).IsSuccess);
            // The upload sets CompressionType on the info object it is given.
            Assert.Equal("deflate", info.CompressionType);
            return (await Drivers(store, os)).Single(d => d.DriverName == name + " file");
        }

        private async Task<List<PrinterDriverInfo>> Drivers(DriverStore store, OSTypeId os)
        {
            List<PrinterDriverInfo> drivers = new List<PrinterDriverInfo>();
            Assert.True((await store.GetPrinterDrivers(os, drivers)).IsSuccess);
            // Upload names put the run tag mid-name, before " file", so Contains is needed here
            // instead of EndsWith.
            return drivers.Where(d => d.DriverName.Contains(run)).ToList();
        }

        [Fact]
        public async Task DriverStore_KeepsEachRepositoryApart()
        {
            DriverStore store = DriverStore.Get(context, new PrintServiceConfig { ServiceHostName = "localhost", DSObjectName = "IDS1.acme" });
            // A config carrying only the host returns the same cached store, so the cache is keyed
            // on the host.
            Assert.Same(store, DriverStore.Get(context, new PrintServiceConfig { ServiceHostName = "localhost" }));

            PrinterDriverInfo driver = await Upload(store, OSTypeId.OS_TYPE_WINNT6_2_X86_64, UploadResourceType.ResourceTypeWinDriver, "HP LJ " + run, 2048);
            Assert.Equal("ipp://localhost/ids/driver_windows-nt-6.2_x86-64_en/HP LJ " + run, driver.ResourceURI);
            Assert.Equal("printer-driver", driver.ResourceType);
            // Size equals the number of bytes uploaded.
            Assert.Equal(2048, driver.Size);
            Assert.Same(Win64, driver.OSType);
            Assert.Empty(await Drivers(store, OSTypeId.OS_TYPE_LINUX));
            // Even the 32-bit id of the same Windows version has its own repository and sees
            // nothing.
            Assert.Empty(await Drivers(store, OSTypeId.OS_TYPE_WINNT6_2_X86_32));

            Assert.True((await store.DeletePrinterDriver(OSTypeId.OS_TYPE_WINNT6_2_X86_64, driver)).IsSuccess);
            Assert.Empty(await Drivers(store, OSTypeId.OS_TYPE_WINNT6_2_X86_64));
            // Deleting the same driver again gives not-found.
            Assert.Equal(IppStatusCode.STATUS_CLNT_NOT_FOUND, (await store.DeletePrinterDriver(OSTypeId.OS_TYPE_WINNT6_2_X86_64, driver)).IppStatusCode);
        }

        [Fact]
        public async Task DriverStore_AssociatesMacPpdsAndDeletesTheirPackage()
        {
            DriverStore store = DriverStore.Get(context, new PrintServiceConfig { ServiceHostName = "localhost" });
            OSTypeId mac = OSTypeId.OS_TYPE_MAC_OS_X;
            PrinterDriverInfo ppd = await Upload(store, mac, UploadResourceType.ResourceTypePPD, "LJ PPD " + run, 300);
            PrinterDriverInfo package = await Upload(store, mac, UploadResourceType.ResourceTypeMacPKG, "LJ PDE " + run, 500);
            Assert.Equal("pkg", package.ResourceType);

            Assert.True((await store.AssociateMacPPDToPDE(mac, ppd, package)).IsSuccess);
            // After association the PPD's listing names the package's listed driver name as its
            // PDE.
            Assert.Equal(package.DriverName, (await Drivers(store, mac)).Single(d => d.ResourceURI == ppd.ResourceURI).PDEName);

            // Deleting the package with the PPD passed in also clears that PPD's association.
            Assert.True((await store.DeleteMacDriverPackage(mac, package, new List<PrinterDriverInfo> { ppd })).IsSuccess);
            PrinterDriverInfo left = Assert.Single(await Drivers(store, mac));
            Assert.Equal(ppd.ResourceURI, left.ResourceURI);
            Assert.Null(left.PDEName);

            // A first entry without a PDE is left out; the next still names its association.
            package = await Upload(store, mac, UploadResourceType.ResourceTypeMacPKG, "LJ PDE2 " + run, 500);
            Assert.True((await store.AssociateMacPPDToPDE(mac, ppd, package)).IsSuccess);
            Assert.True((await store.DeleteMacDriverPackage(mac, package, new List<PrinterDriverInfo> { new PrinterDriverInfo { DriverName = " " }, ppd })).IsSuccess);
            Assert.Null(Assert.Single(await Drivers(store, mac)).PDEName);

            // A null package is accepted for association; the PPD is then deleted so this run
            // leaves no Mac entries behind.
            Assert.True((await store.AssociateMacPPDToPDE(mac, ppd, null)).IsSuccess);
            Assert.True((await store.DeletePrinterDriver(mac, ppd)).IsSuccess);
        }
    }
}
