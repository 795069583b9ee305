// Starts the replacement for the MPF configuration database with the settings in ConfigServer.exe.config.
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Threading;

namespace ConfigServer
{
    internal static class Program
    {
        private static void Main()
        {
            string databaseFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DatabaseFile"]);
            TdsServer server = new TdsServer(
                int.Parse(ConfigurationManager.AppSettings["Port"], CultureInfo.InvariantCulture),
                databaseFile,
                ConfigurationManager.AppSettings["Database"],
                ConfigurationManager.AppSettings["Site"]);
            server.Start();
            Console.WriteLine("MPF configuration database listening on 127.0.0.1,{0}: {1}", server.Port, databaseFile);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
