// Stand-in for the admin server: see AdminServices.cs.
using System;
using System.IO;
using System.Threading;

namespace AdminServices
{
    static class Program
    {
        /// <summary>
        /// AdminServices.exe DATA_FILE [RECEIVED_FOLDER]: serves the data file until the process is
        /// ended. Received invoices go to RECEIVED_FOLDER, by default Received beside the data file.
        /// </summary>
        static void Main(string[] args)
        {
            string dataFile = Path.GetFullPath(args[0]);
            string received = args.Length > 1 ? args[1] : Path.Combine(Path.GetDirectoryName(dataFile), "Received");
            var host = new AdminServicesStub(dataFile, received).Open();
            Console.WriteLine("Admin services stand-in listening at {0}", host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
