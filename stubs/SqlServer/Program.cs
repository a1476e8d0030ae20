// Stands in for SQL Server: the console program that serves scripts' tables and procedures over TDS on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        /// <summary>
        /// Arguments: --port N (1433), --user NAME and --password TEXT (none: any SQL login), --script FILE (repeatable).
        /// </summary>
        static void Main(string[] args)
        {
            int port = 1433;
            string user = null, password = null;
            var scripts = new List<string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--user") user = args[i + 1];
                else if (args[i] == "--password") password = args[i + 1];
                else if (args[i] == "--script") scripts.Add(args[i + 1]);
            }
            var server = new TdsServer(port, user, password);
            foreach (string script in scripts) server.LoadScript(script);
            server.Start();
            Console.WriteLine("Listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
