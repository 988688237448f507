/*
 * Drives the process-wide iPrintCommunicator through its REST calls and its IPP calls, plus two
 * HTTP helpers. The REST calls cover server info, the mobile check, login, the printer list and
 * status, and printing options. The IPP calls cover the printer list, cached status, printing,
 * driver download, and the service query and config. Every test shares the communicator returned
 * by GetCurrent, whose context carries the saved login; the constructor removes that profile so
 * each test starts logged out and logs in itself where needed. TempFile and Job build print input:
 * a temporary text file wrapped in an IPPPrintJob with default options.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using iPrint.Common.Net;
using iPrint.Common.Net.Http;
using iPrint.Common.Net.Ipp;
using iPrint.Common.Net.Security;
using iPrint.Common.Print;
using Xunit;

namespace iPrint.Common.Tests
{
    /// <summary>
    /// The REST and IPP jobs against the print server stand-in (stubs/start). Expected values are
    /// those of stubs/PrintServer/printserver.json.
    /// </summary>
    public class CommunicatorTests
    {
        /// <summary>
        /// The host name for every call here; AdminTests and DriverTests use it too.
        /// </summary>
        internal const string Server = "localhost";
        /// <summary>
        /// xUnit creates a new class instance for each test, so this field is read again before
        /// every test. The instance it returns is the same shared communicator each time.
        /// </summary>
        private readonly iPrintCommunicator communicator = iPrintCommunicator.GetCurrent();

        public CommunicatorTests()
        {
            // Without this, a login saved by an earlier test would carry over through the shared
            // context and change which calls succeed.
            communicator.GetContext().RemoveProfile();
        }

        internal static string TempFile(int size)
        {
            // A GUID file name keeps repeated runs from writing to the same temporary file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            // Bytes cycle through the lowercase alphabet: i = 27 gives 27 % 26 = 1, which is 'b'.
            // A 100-byte file is therefore 'a' to 'z' three times followed by 'a' to 'v'.
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)('a' + i % 26)).ToArray());
            return path;
        }

        private static IPPPrintJob Job(string path)
        {
            return new IPPPrintJob { printDoc = new iPrintFile(path), printOption = new IPPPrintOption() };
        }

        [Fact]
        public async Task ServerInfo_ComesFromTheServer()
        {
            SystemInfo info = new SystemInfo();
            // The call fills the SystemInfo passed in rather than returning a new one.
            iReturnStatus status = await communicator.RESTGetServerInfo(Server, info);
            Assert.True(status.IsSuccess);
            Assert.Equal("ACME-PRINT", info.ServerName);
            Assert.Equal("6.23", info.Version);
        }

        [Fact]
        public async Task CheckServer_AnswersForAPrintServerOnly()
        {
            Assert.True((await communicator.RESTCheckServerMobileEnabled(Server)).IsSuccess);
            // An empty host gives status Failure instead of throwing.
            Assert.Equal(iStatus.Failure, (await communicator.RESTCheckServerMobileEnabled("")).Status);
        }

        [Fact]
        public async Task Login_SavesTheProfileAndAWrongPasswordRemovesIt()
        {
            // This overload takes a plain user name and password. On success the context holds the
            // profile, is marked authenticated and exposes the server's display name.
            iReturnStatus status = await communicator.RESTServerLogin(Server, "alice", "alice-pw");
            Assert.True(status.IsSuccess);
            Assert.True(communicator.GetContext().Authenticated);
            Assert.Equal("alice", communicator.GetContext().GetUserProfile().UserName);
            Assert.Equal("Alice Smith", communicator.GetContext().UserName);

            // A failed login removes the profile that was already saved and clears Authenticated,
            // so a bad retry also ends the earlier good session.
            status = await communicator.RESTServerLogin(Server, new UserProfile(Server, "cn=alice,o=acme", "wrong"));
            Assert.Equal(iStatus.AuthenticationFailed, status.Status);
            Assert.False(communicator.GetContext().Authenticated);
            Assert.Null(communicator.GetContext().GetUserProfile());

            status = await communicator.RESTServerLogin(Server, new UserProfile(Server, "cn=alice,o=acme", "alice-pw"));
            Assert.True(status.IsSuccess);
            // UserDisplayName joins the display name and the server host with '@'.
            Assert.Equal("Alice Smith@" + Server, communicator.GetContext().UserDisplayName);
        }

        [Fact]
        public async Task RestPrinters_ListAndStatusComeFromTheServer()
        {
            List<IPPPrinter> printers = new List<IPPPrinter>();
            Assert.True((await communicator.RESTGetPrinterListFromServer(Server, printers)).IsSuccess);
            Assert.Equal(new[] { "P1", "P2-Secure", "P3-Lobby" }, printers.Select(p => p.PrinterShortName));
            Assert.Equal("Floor 1, Room 101", printers[0].Location);
            Assert.Equal("ipp://localhost/ipp/P1", printers[0].PrinterUri);
            // The REST listing flags this printer as both secure and walk-up.
            Assert.True(printers[1].IsSecurePrinter);
            Assert.True(printers[1].IsWalkUpPrinter);

            // A wrong login is refused again on the retry, and the listing fails.
            communicator.GetContext().SaveProfile(Server, "alice", "wrong");
            // The refused listing shows up as N_FAILURE in Result.
            Assert.Equal(iResult.N_FAILURE, (await communicator.RESTGetPrinterListFromServer(Server, new List<IPPPrinter>())).Result);
            // The bad profile is removed so the status query below runs without credentials.
            communicator.GetContext().RemoveProfile();

            // This constructor also takes the short name alongside the URI.
            IPPPrinter lobby = new IPPPrinter("ipp://localhost/ipp/P3-Lobby", "P3-Lobby");
            // REST status fills location, description and colour support into the printer passed
            // in.
            Assert.True((await communicator.RESTGetPrinterStatus(lobby)).IsSuccess);
            Assert.Equal("Lobby", lobby.Location);
            Assert.Equal("Visitor printer, read only", lobby.Description);
            Assert.True(lobby.IsColorSupported);
        }

        [Fact]
        public async Task PrintingOptions_ComeFromTheServer()
        {
            ServerPrintingOptions options = new ServerPrintingOptions();
            Assert.True((await communicator.RESTGetPrintingOptions(Server, options)).IsSuccess);
            Assert.Equal(2, options.Copies);
            // The server's media value maps onto the PrintPaperSize enum.
            Assert.Equal(PrintPaperSize.LETTER, options.MediaType);
            Assert.True(options.Duplex);
            Assert.True(options.Convert2pdf);
            Assert.Equal("6.23.0", options.VersionStr);
        }

        [Fact]
        public async Task IppPrinterList_GivesEachPrintersUri()
        {
            List<IPPPrinter> printers = new List<IPPPrinter>();
            Assert.True((await communicator.IPPGetPrinterList(Server, printers)).IsSuccess);
            // The IPP listing yields the printers in the same order as the REST listing, each with
            // a full URI.
            Assert.Equal(new[] { "ipp://localhost/ipp/P1", "ipp://localhost/ipp/P2-Secure", "ipp://localhost/ipp/P3-Lobby" },
                printers.Select(p => p.PrinterUri));
            Assert.Equal("P2-Secure", printers[1].PrinterShortName);
        }

        [Fact]
        public async Task IppStatus_FillsThePrinterAndRefreshes()
        {
            IPPPrinter printer = new IPPPrinter("ipp://localhost/ipp/P1");
            // A printer built from a URI alone reports PrinterStatusNotAvailable until a status
            // call fills it.
            Assert.Equal(iPrinterStatus.PrinterStatusNotAvailable, printer.PrinterStatus);
            Assert.True((await communicator.IPPGetPrinterStatus(printer)).IsSuccess);
            Assert.Equal(iPrinterStatus.PrinterReady, printer.PrinterStatus);
            Assert.Equal("Floor 1, Room 101", printer.Location);
            Assert.Equal("LaserJet 4250", printer.PrinterModel);
            Assert.True(printer.IsDuplexSupported);
            Assert.False(printer.IsSecurePrinter);
            // The full status call also fills the user's role on the server and the driver
            // details.
            Assert.Equal(1, printer.netInfo._userRoleOnServer);
            Assert.Equal("hplj4250-pcl6.zip", printer.netInfo.driverInfo._driverName);
            Assert.Equal(IPPCompression.COMPRESS_NONE, printer.netInfo.driverInfo._compression);
            Assert.Equal(IPPInstallType.INSTALL_TYPE_PRINTER_DRIVER, printer.netInfo.driverInfo._installType);

            IPPPrinter lobby = new IPPPrinter("ipp://localhost/ipp/P3-Lobby");
            Assert.True((await communicator.IPPGetPrinterBasicStatus(lobby)).IsSuccess);
            Assert.Equal(iPrinterStatus.PrinterNotReady, lobby.PrinterStatus);
            Assert.Null(lobby.netInfo.driverInfo._driverName);   // the basic status asks for no driver
            // RefreshStatus is a synchronous refresh reporting success as a bool. It fills
            // location, which the basic status left unset.
            Assert.True(lobby.RefreshStatus());
            Assert.Equal("Lobby", lobby.Location);
            // Clearing the cache time forces the next refresh to query the server instead of
            // reusing cached fields.
            lobby.ResetLastCacheTime();
            Assert.True(lobby.RefreshBasicStatus());
            Assert.Equal(iPrinterStatus.PrinterNotReady, lobby.PrinterStatus);
            // The async variant of the full status call succeeds on the same printer object.
            Assert.True((await communicator.IPPGetPrinterStatusAsync(lobby)).IsSuccess);
        }

        [Fact]
        public async Task IppStatus_IsCachedForThirtySecondsAndCountsJobs()
        {
            IPPPrinter printer = new IPPPrinter("ipp://localhost/ipp/P1");
            await communicator.IPPGetPrinterStatus(printer);
            // Job counts are compared against this baseline because other tests also queue jobs on
            // this printer.
            int jobs = printer.netInfo._jobCount;
            string path = TempFile(100);
            Assert.True((await communicator.PrintToPrinter(printer, Job(path))).IsSuccess);

            // Right after printing, a second status call still reports the old count because the
            // cached fields are returned.
            await communicator.IPPGetPrinterStatus(printer);
            Assert.Equal(jobs, printer.netInfo._jobCount);
            printer.ResetLastCacheTime();
            await communicator.IPPGetPrinterStatus(printer);
            // With the cache time cleared the query reaches the server and sees the one job just
            // queued.
            Assert.Equal(jobs + 1, printer.netInfo._jobCount);
        }

        [Fact]
        public async Task SecurePrinter_WantsALoginThenUpgradesToHttps()
        {
            IPPPrinter printer = new IPPPrinter("ipp://localhost/ipp/P2-Secure");
            // Without a login the status call fails authentication. The printer is still marked
            // secure and its status set to PrinterAuthenticationFailed.
            Assert.Equal(iStatus.AuthenticationFailed, (await communicator.IPPGetPrinterStatus(printer)).Status);
            Assert.Equal(iPrinterStatus.PrinterAuthenticationFailed, printer.PrinterStatus);
            Assert.True(printer.IsSecurePrinter);

            // The challenge's realm is kept as the server wrote it.
            HttpSecurity security = null;
            // The security variable starts null and is passed by ref. After SendRequest it holds
            // the details parsed from the server's authentication challenge.
            await IPPRequest.Create(null, new IppUri("ipp://localhost/ipp/P2-Secure"), ref security, IPPVersion.VERSION_1_1,
                IPPOperation.OPERATION_GET_PRT_ATTRS, new List<IPPParameter> { new IPPParameter(DelimiterTag.OPERATION_ATTRIBUTES_TAG) }).SendRequest();
            Assert.Equal("iPrint", security.Realm);

            // Logging in through the shared communicator saves credentials in its context, and the
            // same printer object then succeeds.
            await communicator.RESTServerLogin(Server, "alice", "alice-pw");
            Assert.True((await communicator.IPPGetPrinterStatus(printer)).IsSuccess);
            Assert.True(printer.IsSecurePrinter);
            Assert.True(printer.IsColorSupported);
            Assert.Equal("Floor 2, Finance", printer.Location);
        }

        [Fact]
        public async Task UnknownPrinter_GivesAnIppError()
        {
            iReturnStatus status = await communicator.IPPGetPrinterStatus(new IPPPrinter("ipp://localhost/ipp/NoSuchPrinter"));
            Assert.Equal(iStatus.IPPError, status.Status);
            // A missing printer maps to status IPPError carrying the client not-found code.
            Assert.Equal(IppStatusCode.STATUS_CLNT_NOT_FOUND, status.IppStatusCode);
        }

        [Fact]
        public async Task PrintToPrinter_ReturnsTheJobAndIsRefusedWithoutRights()
        {
            string path = TempFile(1000);
            IPPPrintJob job = Job(path);
            Assert.True((await communicator.PrintToPrinter(new IPPPrinter("ipp://localhost/ipp/P1"), job)).IsSuccess);
            Assert.True(job.JobId > 0);
            Assert.Equal("ipp://localhost/ipp/P1/jobs/" + job.JobId, job.JobUri);
            // Job state 3 is the IPP "pending" state, which agrees with the job-queued reason.
            Assert.Equal(3, job.JobState);
            Assert.Equal("job-queued", job.JobStateReason);

            iReturnStatus refused = await communicator.PrintToPrinter(new IPPPrinter("ipp://localhost/ipp/P3-Lobby"), Job(path));
            // The server lets this printer report status but refuses print jobs, giving
            // IPPClientNotAuthorized.
            Assert.Equal(iStatus.IPPClientNotAuthorized, refused.Status);
            // A null printer gives an N_FAILURE result rather than an exception.
            Assert.Equal(iResult.N_FAILURE, (await communicator.PrintToPrinter(null, Job(path))).Result);
        }

        [Fact]
        public async Task PrintToPrinter_SendsALargeFileInChunks()
        {
            // 5 * 1024 * 1024 + 4096 = 5,246,976 bytes.
            string path = TempFile(5 * 1024 * 1024 + 4096);
            List<int> progress = new List<int>();
            // The callback lives on the shared context. The finally block clears it so later tests
            // do not keep adding to this list.
            communicator.GetContext().progressCallBack = progress.Add;
            try
            {
                IPPPrintJob job = Job(path);
                Assert.True((await communicator.PrintToPrinter(new IPPPrinter("ipp://localhost/ipp/P1"), job)).IsSuccess);
                Assert.True(job.JobId > 0);
            }
            finally
            {
                communicator.GetContext().progressCallBack = null;
            }
            // The last reported value must be 100, meaning complete.
            Assert.Equal(100, progress.Last());
            // OrderBy is stable, so the list equals its sorted copy only when the reported values
            // never decrease.
            Assert.Equal(progress.OrderBy(p => p), progress);
        }

        [Fact]
        public async Task DownloadDriverFile_StoresThePackageOnDisk()
        {
            IPPPrinter printer = new IPPPrinter("ipp://localhost/ipp/P1");
            // The status call must come first: it fills the driver info that DownloadDriverFile
            // reads.
            await communicator.IPPGetPrinterStatus(printer);
            Assert.True(communicator.DownloadDriverFile(printer).IsSuccess);
            Assert.Equal("PK driver package for the LaserJet 4250", File.ReadAllText(printer.netInfo.driverInfo._pkgFileAndPath));
            // PkgCleanUp deletes the whole package directory, not just the file.
            printer.netInfo.driverInfo.PkgCleanUp();
            Assert.False(Directory.Exists(printer.netInfo.driverInfo._pkgDirectory));

            // Pointing the driver URI at a file the server lacks gives the support-file-not-found
            // code.
            printer.netInfo.driverInfo._driverUri = "ipp://localhost/ipp/P1/drivers/none.zip";
            Assert.Equal(IppStatusCode.STATUS_CLNT_PRT_SUPPORT_FILE_NOT_FOUND, communicator.DownloadDriverFile(printer).IppStatusCode);
        }

        [Fact]
        public async Task QueryService_NamesTheRunningPrintManagerForAnAdmin()
        {
            string uri = "https://" + Server + "/ipp";
            iReturnStatus status = await communicator.IPPQueryService(uri, new UserProfile(Server, "admin", "admin-pw"));
            // For an admin the query returns the running manager's name as ReturnObject.
            Assert.Equal("PSM1.acme", status.ReturnObject);
            Assert.Equal(iStatus.AuthenticationFailed, (await communicator.IPPQueryService(uri, new UserProfile(Server, "admin", "x"))).Status);
            // A valid non-admin login passes authentication but is refused with not-authorized,
            // unlike the wrong-password case above.
            Assert.Equal(IppStatusCode.STATUS_CLNT_NOT_AUTHORIZED,
                (await communicator.IPPQueryService(uri, new UserProfile(Server, "alice", "alice-pw"))).IppStatusCode);
        }

        [Fact]
        public async Task ServiceConfig_ComesFromTheServer()
        {
            UserProfile admin = new UserProfile(Server, "admin", "admin-pw");
            // This is the synchronous variant. The 'as' cast yields null if ReturnObject is not a
            // PrintServiceConfig.
            PrintServiceConfig config = communicator.IPPGetServiceConfig("https://localhost/ipp", admin, "PSM1.acme").ReturnObject as PrintServiceConfig;
            Assert.Equal("PSM1.acme", config.DSObjectName);
            Assert.Equal("cn=PSM1,o=acme", config.DSObjectDN);
            Assert.Equal("psm1-pw", config.DSObjectPassword);
            // The directory port is returned as a string.
            Assert.Equal("636", config.DSServerPort);
            Assert.Equal("localhost", config.ServiceHostName);

            // For an unknown name the async variant returns the not-found code and no config
            // object.
            iReturnStatus unknown = await communicator.IPPGetServiceConfigAsync("https://localhost/ipp", admin, "PSM9.acme");
            Assert.Equal(IppStatusCode.STATUS_CLNT_NOT_FOUND, unknown.IppStatusCode);
            Assert.Null(unknown.ReturnObject);
        }

        [Fact]
        public async Task HttpHelpers_ReadTextAndReturnErrorResponses()
        {
            iPrintContext context = new iPrintContext();
            context.SaveProfile(Server, "alice", "alice-pw");
            // The request takes its credentials from the profile saved in this context.
            SimpleHttpRequest request = SimpleHttpRequest.Create(context, "https://localhost/auth");
            Assert.True((await request.ExecuteRequest()).IsSuccess);
            Assert.Contains("dn=cn=alice,o=acme", request.ResponseString);

            // GetResponseNoExceptionAsync hands back the 401 response instead of throwing on it.
            HttpWebResponse response = await WebRequest.CreateHttp("https://localhost/auth").GetResponseNoExceptionAsync();
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            // The response is closed so its connection is released.
            response.Close();
            // A host under the reserved .invalid domain cannot resolve. No response exists in that
            // case, so the WebException still propagates.
            await Assert.ThrowsAsync<WebException>(() => WebRequest.CreateHttp("https://no-such-server.invalid/").GetResponseNoExceptionAsync());
        }
    }
}
