/*
 * Logs in as a user over REST, lists the printers, prints the file on the first printer that
 * accepts it, and then logs in as administrator to list drivers and driver profiles. Each library
 * call after GetCurrent reports through an iReturnStatus. Failed turns a failed status into a line
 * on standard error and exit code 1. A wrong argument count exits with 2 and a full run exits with
 * 0. Main starts the logger before Run and stops it in a finally block, so the logger is stopped
 * on every exit, including exceptions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using iPrint.Common.Application;
using iPrint.Common.Logging;
using iPrint.Common.Net;
using iPrint.Common.Print;

/// <summary>
/// Logs in to a print server, lists its printers, prints a file on the first printer that takes
/// it, then logs in as administrator and lists the Windows x64 drivers and the driver profiles.
/// Usage: iPrintExample server user password file
/// </summary>
static class Program
{
    /// <summary>The library lets a caller name a document through a class of its own.</summary>
    class Document : iPrintFile
    {
        public Document(string path) : base(path) { }
    }

    static int Main(string[] args)
    {
        if (args.Length != 4)
        {
            Console.Error.WriteLine("usage: iPrintExample server user password file");
            return 2;
        }
        Logger.StartLogger();
        try
        {
            // GetAwaiter().GetResult() blocks until Run finishes and rethrows its exception as it
            // is, rather than wrapped in an AggregateException as Task.Result would.
            return Run(args[0], args[1], args[2], args[3]).GetAwaiter().GetResult();
        }
        finally
        {
            Logger.StopLogger();
        }
    }

    static int Failed(string step, iReturnStatus status)
    {
        // The IPP status code is added only when the status carries an Error. The method always
        // returns 1, so callers can return its result directly.
        Console.Error.WriteLine($"{step} failed: {status.Status}" + (status.Error != null ? $" (IPP status {status.IppStatusCode})" : ""));
        return 1;
    }

    static async Task<int> Run(string server, string user, string password, string file)
    {
        iPrintCommunicator communicator = iPrintCommunicator.GetCurrent();
        iReturnStatus status = await communicator.RESTServerLogin(server, user, password);
        if (!status.IsSuccess) return Failed("Login", status);
        Console.WriteLine($"Logged in to {server} as {user}");

        // Printers are read from this list after the call fills it; the return value only gives
        // the status.
        List<IPPPrinter> printers = new List<IPPPrinter>();
        status = await communicator.RESTGetPrinterListFromServer(server, printers);
        if (!status.IsSuccess) return Failed("Printer list", status);
        foreach (IPPPrinter printer in printers)
        {
            Console.WriteLine($"Printer {printer.PrinterShortName}: {printer.Location}");
        }

        foreach (IPPPrinter printer in printers)
        {
            // Each attempt gets its own job object, so the JobId printed after a success belongs
            // to that printer's attempt.
            IPPPrintJob job = new IPPPrintJob { printDoc = new Document(file), printOption = new IPPPrintOption() };
            status = await communicator.PrintToPrinter(printer, job);
            if (status.IsSuccess)
            {
                Console.WriteLine($"Printed {file} on {printer.PrinterShortName}: job {job.JobId}");
                break;
            }
            // A refusal is reported and the loop moves on to the next printer; the 1 that Failed
            // returns is dropped here.
            Failed("Printing on " + printer.PrinterShortName, status);
        }
        // status holds the last attempt's result, so this exits when every printer refused. With
        // an empty printer list the loop never runs, status is still the successful list result,
        // and the program goes on to the admin part.
        if (!status.IsSuccess) return 1;

        status = new iReturnStatus();
        // AdminLogin fills the status object it is given, so a fresh one is passed; a null server
        // is the failure signal, with the reason left in status.
        iPrintServer printServer = await iPrintServer.AdminLogin(server, new UserProfile(server, user, password), status);
        if (printServer == null) return Failed("Admin login", status);
        Console.WriteLine($"Print manager {printServer.RunningPsmName}, driver store {printServer.PrintManager.IDSObjectName}");

        List<PrinterDriverInfo> drivers = new List<PrinterDriverInfo>();
        status = await printServer.DriverStore.GetPrinterDrivers(OSTypeId.OS_TYPE_WINNT6_2_X86_64, drivers);
        if (!status.IsSuccess) return Failed("Driver list", status);
        foreach (PrinterDriverInfo driver in drivers)
        {
            Console.WriteLine($"Driver {driver.DriverName} ({driver.ResourceType}, {driver.Size} bytes)");
        }

        List<DriverProfileId> profiles = new List<DriverProfileId>();
        status = await printServer.PrintManager.DriverProfileService.ListProfiles(profiles);
        if (!status.IsSuccess) return Failed("Profile list", status);
        foreach (DriverProfileId profile in profiles)
        {
            Console.WriteLine($"Profile {profile.ProfileName}: {profile.DriverName} on {profile.ResourceOS.OS_FullName}");
        }
        return 0;
    }
}
