/*
 * Pins down the behaviour of model and helper types. Tests cover platform detection, how context
 * and profile state changes, typed-to-typeless DN conversion, big-endian byte helpers and the
 * binary reader, and the mappings from print options, upload types, PSM flags and status codes.
 * Each test works on its own objects, except the context test, which goes through the shared
 * default context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using iPrint.Common.Application;
using iPrint.Common.Net;
using iPrint.Common.Net.Ipp;
using iPrint.Common.Print;
using iPrint.Common.Utils;
using Xunit;
using IppUtils = iPrint.Common.Net.Ipp.Utils;

namespace iPrint.Common.Tests
{
    public class ModelTests
    {
        [Fact]
        public void Platform_DetectsWindows8OrLaterAndComparesById()
        {
            Version v = Environment.OSVersion.Version;
            // Windows 8 reports version 6.2. So 6.2 and higher, or any major version above 6, is
            // expected to map to the WINNT6_2 type for the system's bitness. Anything older is
            // expected to give a null OSType.
            bool win8OrLater = (v.Major == 6 && v.Minor >= 2) || v.Major > 6;
            PlatformOSType expected = win8OrLater
                ? PlatformOSType.Get(Environment.Is64BitOperatingSystem ? OSTypeId.OS_TYPE_WINNT6_2_X86_64 : OSTypeId.OS_TYPE_WINNT6_2_X86_32)
                : null;
            Assert.Same(expected, Platform.Instance.OSType);

            PlatformOSType win64 = PlatformOSType.Get(OSTypeId.OS_TYPE_WINNT6_2_X86_64);
            Assert.Equal("Windows 8/8.1/10/11 (x64)", win64.OS_FullName);
            Assert.Equal("windows-nt-6.2", win64.OS_Name);
            Assert.Equal("x86-64", win64.CPUArch);
            Assert.Equal("Mac OSX ", PlatformOSType.Get(OSTypeId.OS_TYPE_MAC_OS_X).OS_FullName);
            Assert.Equal("x86-32", PlatformOSType.Get(OSTypeId.OS_TYPE_LINUX).CPUArch);
            Assert.Null(PlatformOSType.Get(OSTypeId.OS_TYPE_UNKNOWN));

            // Get returns the same instance for an id. Equals compares by id and is false for
            // null.
            Assert.True(win64.Equals(PlatformOSType.Get(OSTypeId.OS_TYPE_WINNT6_2_X86_64)));
            Assert.False(win64.Equals(PlatformOSType.Get(OSTypeId.OS_TYPE_WINNT6_2_X86_32)));
            Assert.False(win64.Equals((PlatformOSType)null));
        }

        [Fact]
        public void Context_SavesCopiesAndRemovesProfiles()
        {
            iPrintContext context = iPrintContext.CreateNew();
            Assert.Same(context, iPrintContext.Default);
            // LocalUser may carry a domain prefix, so only the part after the last backslash is
            // compared.
            Assert.Equal(Environment.UserName, context.LocalUser.Split('\\')[context.LocalUser.Split('\\').Length - 1]);

            List<string> changed = new List<string>();
            context.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // The cn from the typed DN becomes UserName, and the display name adds "@server". The
            // three change events must fire in this order.
            context.SaveProfile("printsrv", "cn=ann,o=acme", "secret");
            Assert.True(context.Authenticated);
            Assert.Equal("ann", context.UserName);
            Assert.Equal("ann@printsrv", context.UserDisplayName);
            Assert.Equal(new[] { "UserName", "UserDisplayName", "Authenticated" }, changed);

            UserProfile profile = new UserProfile("printsrv", "ann", "secret") { GivenName = "Ann", Surname = "Lee" };
            context.SaveProfile(profile);
            // The display name stays "Ann Lee@printsrv" after the profile is changed, so the
            // context does not follow later changes to the saved object.
            profile.GivenName = "Changed";
            Assert.Equal("Ann Lee@printsrv", context.UserDisplayName);

            // Saving with an empty password leaves the context unauthenticated and with no
            // profile.
            context.SaveProfile("printsrv", "ann", "");
            Assert.False(context.Authenticated);
            Assert.False(context.ProfileExists);

            context.SaveProfile(profile);
            context.RemoveProfile();
            Assert.False(context.Authenticated);
            Assert.Null(context.GetUserProfile());
            Assert.Equal("", context.UserDisplayName);
        }

        [Fact]
        public void UserProfile_TakesCnFromDnAndDisplayNameFromNames()
        {
            UserProfile profile = new UserProfile("srv", "CN=admin,o=acme", "pw");
            Assert.Equal("admin", profile.CnName);
            // CnName is read without regard to case and from any position in the DN.
            profile.UserDN = "ou=it,cn=root,o=acme";   // cn need not come first
            Assert.Equal("root", profile.CnName);
            profile.UserDN = "cn=admin,o=acme";
            // The given name and surname are used only when both are set. Otherwise the display
            // name falls back to the cn.
            Assert.Equal("admin", profile.UserDisplayName);
            profile.GivenName = "Ada";
            Assert.Equal("admin", profile.UserDisplayName);
            profile.Surname = "Min";
            Assert.Equal("Ada Min", profile.UserDisplayName);
            Assert.Equal("admin", new UserProfile(profile).CnName);
        }

        [Fact]
        public void PrintUtils_ConvertsTypedNamesToTypeless()
        {
            // Each "type=" prefix is dropped and the parts are joined with dots. Input with no '='
            // comes back unchanged, and null gives null.
            Assert.Equal("p1.sales.corp", PrintUtils.ConvertToTypeless("cn=p1,ou=sales,o=corp"));
            Assert.Equal("p1", PrintUtils.ConvertToTypeless("cn=p1"));
            Assert.Equal("plain", PrintUtils.ConvertToTypeless("plain"));
            Assert.Null(PrintUtils.ConvertToTypeless(null));
            // getTypelessDN puts a dot in front, escapes a dot inside a value with a backslash,
            // keeps an escaped comma as it is, and returns null for an empty string.
            Assert.Equal(".a\\.b.x", PrintUtils.getTypelessDN("cn=a.b,o=x"));
            Assert.Equal(".a\\,b.x", PrintUtils.getTypelessDN("cn=a\\,b,o=x"));
            Assert.Null(PrintUtils.getTypelessDN(""));
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            Assert.InRange(PrintUtils.CurrentUnixTimeMilliseconds(), now - 5000, now + 5000);
        }

        [Fact]
        public void ByteHelpers_ReadAndWriteBigEndian()
        {
            Assert.Equal(new byte[] { 0x41, 0x42 }, IppUtils.GetBytes("AB"));
            // These byte-swap checks hold on a little-endian host, where 0x0102 becomes 0x0201.
            Assert.Equal(0x0201, IppUtils.ConvertToBigEndian((short)0x0102));
            Assert.Equal(0x04030201u, IppUtils.ConvertToBigEndian(0x01020304u));
            Assert.Equal(0x0201, IppUtils.ConvertToLittleEndian((short)0x0102));
            // Pages 1 and 3 are written as two 4-byte big-endian integers.
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0, 0, 0, 3 }, IppUtils.createPageRange(1, 3));
            Assert.Equal("é", IppUtils.GetString(new byte[] { 0xC3, 0xA9 }));

            // The reader is expected to read integers big-endian: 01 02 gives 0x0102, and 00 00 01
            // 00 gives 0x100. After that, ReadString(2) takes the two remaining bytes.
            byte[] wire = { 0x01, 0x02, 0x00, 0x00, 0x01, 0x00, (byte)'h', (byte)'i' };
            using (iPrintBinaryReader reader = new iPrintBinaryReader(new MemoryStream(wire)))
            {
                Assert.Equal(0x0102, reader.ReadInt16());
                Assert.Equal(0x100, reader.ReadInt32());
                Assert.Equal("hi", reader.ReadString(2));
            }

            Assert.Equal("{{\"a\":1}}", JSonHelper.Format("{\"a\":1}"));
        }

        [Fact]
        public void ModelHelpers_MapOptionsTypesAndStatus()
        {
            IPPPrintOption option = new IPPPrintOption();
            // A new option with no paper size set maps to A4.
            Assert.Equal("iso-a4-white", option.GetIPPPaperSize());
            option._paperSize = PrintPaperSize.LETTER;
            Assert.Equal("na-letter-white", option.GetIPPPaperSize());
            option._paperSize = PrintPaperSize.LEGAL;
            Assert.Equal("na-legal-white", option.GetIPPPaperSize());

            UploadResourceInfo upload = new UploadResourceInfo { ResourceType = UploadResourceType.ResourceTypePPD };
            Assert.Equal("printer-driver", upload.GetDriverFileType());
            upload.ResourceType = UploadResourceType.ResourceTypeMacPKG;
            Assert.Equal("pkg", upload.GetDriverFileType());
            upload.ResourceType = UploadResourceType.ResourceTypeUnknown;
            Assert.Equal("unknown", upload.GetDriverFileType());

            PSMInfo psm = new PSMInfo();
            // The test calls SetLocalPsm again after setting the status to Running. Only then is
            // IsLocalRunningPSM checked, and only then is it expected to be true.
            psm.SetLocalPsm(true);
            Assert.True(psm.IsLocalPSM);
            Assert.False(psm.IsLocalRunningPSM);
            psm.PsmStatus = PSMStatus.PSMStatus_Running;
            psm.SetLocalPsm(true);
            Assert.True(psm.IsLocalRunningPSM);

            DriverProfileId profile = new DriverProfileId("prof", PlatformOSType.Get(OSTypeId.OS_TYPE_LINUX), "PCL6", "uri", null, 86400);
            // The last argument, 86400 seconds, places the creation time one day after the Unix
            // epoch. The check compares it in local time as a string.
            Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString(), profile.CreationTime);

            iReturnStatus status = new iReturnStatus();
            // IPP error 0x0502 is expected to map to ServiceUnavailable and to N_FAILURE. Its
            // decimal form, 1282, appears in ToString once it is copied by Set.
            status.SetStatus(iStatus.IPPError, 0x0502);
            Assert.Equal(iStatus.ServiceUnavailable, status.Status);
            Assert.Equal(iResult.N_FAILURE, status.Result);
            Assert.Equal(IppStatusCode.STATUS_SRVR_SERVICE_UNAVAILABLE, status.IppStatusCode);
            iReturnStatus copyStatus = iReturnStatus.SuccessStatus();
            copyStatus.Set(status);
            Assert.False(copyStatus.IsSuccess);
            Assert.Contains("Error Code: 1282", copyStatus.ToString());
            // Setting Success clears Error.
            status.SetStatus(iStatus.Success);
            Assert.Null(status.Error);
            Assert.True(status.IsSuccess);
        }
    }
}
