/*
 * Runs the logger, configuration, message box and communicator against the real machine. The
 * logger test writes a warning with a unique marker from a separate thread, stops the logger, and
 * then finds the one line in the log file that holds the marker. That line must show the thread ID
 * as eight hex digits, the level, the user and the calling file name. The other tests check folder
 * paths built from the system drive, a message box shown with no user present, and a lookup of a
 * host that cannot exist.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using iPrint.Common.Helper;
using iPrint.Common.Logging;
using iPrint.Common.Net;
using Xunit;

namespace iPrint.Common.Tests
{
    public class SystemTests
    {
        [Fact]
        public void Logger_WritesCallerFileThreadAndUser()
        {
            string logFile = CommonConfiguration.SystemDrive + "NDPS/Logs/iPrintLogger.log";
            string marker = Guid.NewGuid().ToString();

            Logger.StartLogger();
            Thread thread = new Thread(() => Logger.Warn("marker {0}", marker));
            thread.Start();
            thread.Join();
            Logger.StopLogger();

            string line = File.ReadAllLines(logFile).Single(l => l.Contains(marker));
            Assert.Contains("[" + thread.ManagedThreadId.ToString("X8") + "]", line);
            Assert.Contains(" WARN ", line);
            // The user name and the calling source file name are expected just before the message
            // text.
            Assert.Contains(" " + new CommonConfiguration().LoggedInUserName + " SystemTests.cs - marker", line);
        }

        [Fact]
        public void Configuration_GivesUserAndNdpsFolders()
        {
            CommonConfiguration config = new CommonConfiguration();
            Assert.Equal(Environment.UserName, config.LoggedInUserName);
            // SystemDrive is used with NDPS added straight after it, so its value is expected to
            // end with a separator.
            Assert.Equal(CommonConfiguration.SystemDrive + "NDPS\\", config.IPPDirectory);
            Assert.Equal(config.IPPDirectory + "DRVR_TMP\\", config.DriverTempDir);
        }

        [Fact]
        public void MessageBox_ReturnsWithoutAUser()
        {
            TextWriter error = Console.Error;
            StringWriter captured = new StringWriter();
            // Console.Error is put back in finally so that later tests are not left writing to the
            // captured stream.
            Console.SetError(captured);
            try
            {
                // With no user to answer, Show is expected to return None and to write the caption
                // to the error stream.
                Assert.Equal(MessageBoxResult.None, iPrintMessageBox.Show("Try again?", "Login Error", MessageBoxButton.YesNo));
            }
            finally
            {
                Console.SetError(error);
            }
            Assert.Contains("Login Error", captured.ToString());
        }

        [Fact]
        public async System.Threading.Tasks.Task ServerInfo_ForAnUnknownHostIsServerNotFound()
        {
            // The .invalid domain is reserved and never resolves, so the lookup must end as
            // ServerNotFound.
            iReturnStatus status = await iPrintCommunicator.GetCurrent().RESTGetServerInfo("no-such-server.invalid", new SystemInfo());
            Assert.Equal(iStatus.ServerNotFound, status.Status);
        }
    }
}
