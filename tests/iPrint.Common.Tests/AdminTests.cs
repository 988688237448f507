/*
 * Exercises the administrator path end to end. It binds to the directory through LdapUtils, builds
 * a server object with iPrintServer.AdminLogin from directory and print-server answers, and uses a
 * PrintManager that reads its service config and writes hidden print-agent attributes.
 * AdminContext supplies an iPrintContext that already holds an admin profile, and DriverTests
 * reuses it. The hidden-attribute test writes through UpdateHiddenPAAttributes and reads back
 * through HiddenAttributes, which turns a get-printer-attributes reply into a name-to-string map.
 * Every expectation is a fixed value from the server's data files, so editing those files means
 * editing these asserts.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Threading.Tasks;
using iPrint.Common.Application;
using iPrint.Common.Net;
using iPrint.Common.Net.Ipp;
using iPrint.Common.Net.Ldap;
using iPrint.Common.Print;
using Xunit;

namespace iPrint.Common.Tests
{
    /// <summary>
    /// Directory, admin login and print manager against the stand-ins (stubs/start). Expected values
    /// are those of stubs/ldap/directory.ldif and stubs/PrintServer/printserver.json.
    /// </summary>
    public class AdminTests
    {
        /// <summary>
        /// Returns a new iPrintContext on each call with the admin profile saved for the shared
        /// test host name. Because each caller gets its own instance, the manager cache checked
        /// further down is exercised across distinct contexts.
        /// </summary>
        internal static iPrintContext AdminContext()
        {
            iPrintContext context = new iPrintContext();
            context.SaveProfile(CommunicatorTests.Server, "admin", "admin-pw");
            return context;
        }

        [Fact]
        public void Ldap_BindsByDnOrShortNameAndRefusesAWrongPassword()
        {
            // This bind uses a full DN. An empty base string still finds entries under the
            // directory's organisation, and a filter that matches nothing yields null rather than
            // an exception.
            LdapConnection connection = LdapUtils.GetLdapConnection("localhost", "cn=admin,o=acme", "admin-pw");
            Assert.Equal("cn=PSM1,o=acme", LdapUtils.FindFirstDN(connection, "", "(&(objectClass=iPrintManager)(cn=PSM1))"));
            Assert.Null(LdapUtils.FindFirstDN(connection, "", "(cn=nobody)"));
            LdapUtils.CloseConnection(connection);

            // A short account name is accepted in place of a DN. The password here is the
            // account's local one, the same value AdminLogin later writes into a remote admin's
            // profile.
            connection = LdapUtils.GetLdapConnection("localhost", "radmin", "radmin-local-pw");
            Assert.Equal("cn=alice,o=acme", LdapUtils.FindFirstDN(connection, "", "(uid=alice)"));
            LdapUtils.CloseConnection(connection);
            // CloseConnection tolerates null, so cleanup code can call it without checking whether
            // a connection was ever opened.
            LdapUtils.CloseConnection(null);

            // ThrowsAny accepts any exception subtype, so these asserts pin only that the bind
            // fails, not which directory error surfaces.
            Assert.ThrowsAny<Exception>(() => LdapUtils.GetLdapConnection("localhost", "admin", "wrong"));
            // An unknown name or an empty password must not end in an anonymous bind.
            Assert.ThrowsAny<Exception>(() => LdapUtils.GetLdapConnection("localhost", "nobody", "any"));
            // In LDAP a simple bind with a DN and an empty password counts as unauthenticated, so
            // a successful return here would mean the password check was skipped.
            Assert.ThrowsAny<Exception>(() => LdapUtils.GetLdapConnection("localhost", "cn=admin,o=acme", ""));
        }

        [Fact]
        public async Task AdminLogin_BuildsTheServerFromTheDirectoryAndTheServer()
        {
            iReturnStatus status = new iReturnStatus();
            // AdminLogin reports its outcome through the iReturnStatus passed in. On failure it
            // returns null and sets the status, as the wrong-password case in the next test shows.
            iPrintServer server = await iPrintServer.AdminLogin("localhost", new UserProfile("localhost", "admin", "admin-pw"), status);
            Assert.True(status.IsSuccess);

            // PSM2 is in the directory but not running.
            PSMInfo psm = Assert.Single(server.PSMList);
            Assert.Equal("PSM1.acme", psm.PsmName);
            Assert.Equal("cn=IDS1,o=acme", psm.PsmIDS);
            Assert.Equal("6.23", psm.Version);
            // The running PSM is the same object as the list entry, not a copy, so a change made
            // through either reference is seen by both.
            Assert.Same(psm, server.LocalRunningPSM);
            Assert.True(psm.IsLocalRunningPSM);
            Assert.Equal("PSM1.acme", server.RunningPsmName);
            Assert.Equal("localhost", server.ServerHostname);

            Assert.Equal("IDS1.acme", server.PrintManager.IDSObjectName);
            Assert.Equal("cn=IDS1,o=acme", server.PrintManager.IDSObjectDN);
            Assert.Equal("https://localhost/ipps/PSM1.acme", server.PrintManager.IppServiceUri);
            Assert.Equal("ipp://localhost/ids", server.DriverStore.IDSUri);
            Assert.Equal("cn=PSM1,o=acme", server.ServerInfo.PSMServiceConfig.DSObjectDN);
            // The driver store and the server info share one IDS config instance.
            Assert.Same(server.DriverStore.IDSServiceConfig, server.ServerInfo.IDSServiceConfig);
            Assert.Equal("cn=admin,o=acme", server.Context.GetUserProfile().UserDN);
            Assert.Equal("Ada Admin", server.Context.UserName);

            // Switching to the PSM that is already current leaves LocalRunningPSM naming the same
            // manager.
            server.ChangeCurrentPsm(psm);
            Assert.Equal("PSM1.acme", server.LocalRunningPSM.PsmName);
        }

        [Fact]
        public async Task AdminLogin_TakesARemoteAdminsLocalPasswordAndRefusesAWrongOne()
        {
            UserProfile remote = new UserProfile("localhost", "radmin", "radmin-remote-pw");
            iReturnStatus status = new iReturnStatus();
            iPrintServer server = await iPrintServer.AdminLogin("localhost", remote, status);
            Assert.True(status.IsSuccess);
            // AdminLogin writes the account's local password back into the caller's UserProfile.
            // The object passed in is changed by the call.
            Assert.Equal("radmin-local-pw", remote.Password);
            Assert.Equal("Rex Remote", server.Context.UserName);

            status = new iReturnStatus();
            // A wrong password gives a null server with AuthenticationFailed in the status, not an
            // exception.
            Assert.Null(await iPrintServer.AdminLogin("localhost", new UserProfile("localhost", "admin", "wrong"), status));
            Assert.Equal(iStatus.AuthenticationFailed, status.Status);
        }

        [Fact]
        public async Task PrintManager_FetchesItsConfigAndStoresHiddenAgentAttributes()
        {
            PSMInfo psm = new PSMInfo { PsmHostAddress = "localhost", PsmName = "PSM1.acme", PsmIDS = "cn=IDS1,o=acme" };
            // Passing null as the config makes Get fetch the PSM's service config from the server
            // itself.
            PrintManager manager = PrintManager.Get(AdminContext(), psm, null);
            Assert.Equal("localhost", manager.PSMServiceConfig.ServiceHostName);
            Assert.Equal("cn=PSM1,o=acme", manager.PSMDN);
            Assert.Equal("https://localhost/ipps/PSM1.acme", manager.IppServiceUri);
            Assert.Equal("IDS1.acme", manager.IDSObjectName);
            // Get returns the cached manager for the same PSM even with a new context and a config
            // supplied, so the cache is not keyed on the context instance.
            Assert.Same(manager, PrintManager.Get(AdminContext(), psm, manager.PSMServiceConfig));
            // For a PSM name the server does not know, Get returns null.
            Assert.Null(PrintManager.Get(AdminContext(), new PSMInfo { PsmHostAddress = "localhost", PsmName = "PSM9.acme" }, null));

            PlatformOSType win64 = PlatformOSType.Get(OSTypeId.OS_TYPE_WINNT6_2_X86_64);
            PrinterDriverInfo driver = new PrinterDriverInfo
            {
                OSType = win64, DriverName = "HP LJ PCL6", ResourceURI = "ipp://localhost/ids/driver_windows-nt-6.2_x86-64_en/HP LJ PCL6"
            };
            DriverProfileId profile = new DriverProfileId("Duplex", win64, "HP LJ PCL6", "ipp://localhost/profiles/Duplex", "LaserJet");
            Assert.True((await manager.UpdateHiddenPAAttributes(driver, profile, "PRINT WALKUP")).IsSuccess);
            Dictionary<string, string> stored = await HiddenAttributes(manager);
            // Spaces in the driver's resource URI are stored percent-encoded (each ' ' becomes
            // %20), while '/', '_' and '-' stay as given.
            Assert.Equal("ipp://localhost/ids/driver_windows-nt-6.2_x86-64_en/HP%20LJ%20PCL6", stored["resource-uri"]);
            // The platform value is the OS part of the driver path, without the architecture or
            // language suffix.
            Assert.Equal("windows-nt-6.2", stored["resource-driver-platform-os"]);
            Assert.Equal("PRINT WALKUP", stored["gateway-command"]);
            Assert.Equal("Duplex", stored["profile-name"]);

            // A null profile and a null gateway command clear those two values. The attributes
            // stay present holding empty strings, so the dictionary lookups below still find their
            // keys.
            Assert.True((await manager.UpdateHiddenPAAttributes(driver, null, null)).IsSuccess);
            stored = await HiddenAttributes(manager);
            Assert.Equal("", stored["profile-name"]);
            Assert.Equal("", stored["gateway-command"]);
            // The driver name is stored as the client file name.
            Assert.Equal("HP LJ PCL6", stored["driver-client-file-name"]);
        }

        /// <summary>
        /// Requests just these five keywords and keeps only those names from the reply.
        /// ToDictionary would throw if a name came back twice, and only the first value of each
        /// attribute is read.
        /// </summary>
        private static async Task<Dictionary<string, string>> HiddenAttributes(PrintManager manager)
        {
            string[] names = { "resource-uri", "resource-driver-platform-os", "driver-client-file-name", "gateway-command", "profile-name" };
            iReturnStatus status = await manager.GetPrinterAttributes(manager.HiddenPA_URI,
                names.Select(n => new IPPParameter(ValueTag.KEYWORD, null, n)).ToList());
            // ReturnObject is typed object; for this request it holds the list of attributes from
            // the response.
            return ((List<Net.Ipp.Attribute>)status.ReturnObject).Where(a => names.Contains(a.name))
                .ToDictionary(a => a.name, a => a.First.GetString());
        }
    }
}
