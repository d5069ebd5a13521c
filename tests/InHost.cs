/*
 * Starts the add-in in a Host with a fixed environment and captures what it writes to the console,
 * so tests can assert on the messages and the "+ " element lines it prints.
 */
using System;
using System.IO;
using MicroStation;
using Xunit;

// The add-in keeps its state in statics: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalveRia.Tests
{
    // Starts DalveRia in the MicroStation stand-in as MicroStation does, and reads what it prints.
    static class InHost
    {
        internal static Host Start(out string printed, string gcsKeyName = "EPSG:25832")
        {
            // A new licence GUID is set on every start. The credentials are fixed values that
            // AddInTests reads back, and KF_TOKEN is cleared so the missing-token warning appears.
            Environment.SetEnvironmentVariable("ADDINDK_LICENSE", Guid.NewGuid().ToString());
            Environment.SetEnvironmentVariable("DF_USERNAME", "df-bruger");
            Environment.SetEnvironmentVariable("DF_PASSWORD", "df-kode");
            Environment.SetEnvironmentVariable("ADDINDK_OIS_USERNAME", "ois-bruger");
            Environment.SetEnvironmentVariable("ADDINDK_OIS_PASSWORD", "ois-kode");
            Environment.SetEnvironmentVariable("KF_TOKEN", null);
            Host host = null;
            // The constructor runs the add-in's Run, so the startup messages land in printed.
            printed = Printed(() => host = new Host(typeof(AddIn).Assembly, gcsKeyName));
            return host;
        }

        internal static string Printed(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            try { action(); }
            finally { Console.SetOut(console); }
            return printed.ToString();
        }

        /// <summary>
        /// Each line is typed in turn, and the Host waits for all downloads after each one, so the
        /// replies' output is included.
        /// </summary>
        internal static string Typed(this Host host, params string[] lines) => Printed(() => Array.ForEach(lines, host.Type));
    }
}
