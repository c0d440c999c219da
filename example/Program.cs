// Does the COM host's part, as the Delphi/MIDAS client would:
// dotnet run --project example -- HOST PORT USER PROVIDER [VALUE...]
using System;
using System.Linq;
using AppServerBridge;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            AppServerComClient client = new AppServerComClient();
            try
            {
                // The host and port go to Set_Appserver before any other call, and ProgramLogin
                // then opens the session as the user in args[2].
                client.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                int result = client.ProgramLogin(new object[] { args[2] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + result + " " + error);
                // A nonzero login result is printed with its error text and becomes the process
                // exit code.
                if (result != 0)
                {
                    return result;
                }
                object ownerData = null;
                // Only when values follow the provider are they sent, all together as one delta
                // array: "HOST PORT ana PROV 1 Ana" sends ["1","Ana"] to provider PROV.
                if (args.Length > 4)
                {
                    int errorCount;
                    client.AS_ApplyUpdates(args[3], args.Skip(4).ToArray<object>(), 0, out errorCount, ref ownerData);
                }
                object parameters = DBNull.Value;
                int recsOut;
                // Count -1 asks for every record, with DBNull params and the OwnerData left from
                // the apply step.
                object records = client.AS_GetRecords(args[3], -1, out recsOut, 0, null, ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + recsOut + " records");
                // Each record is expected to be an object array and is printed comma-joined.
                foreach (object[] row in (object[])records)
                {
                    Console.WriteLine("  " + string.Join(", ", row));
                }
                Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());
                return 0;
            }
            finally
            {
                // This runs on the early return after a failed login as well, so the client is
                // disposed on every path out of the try.
                client.Dispose();
            }
        }
    }
}
