// Stand-in for the client framework's logger: an ILog that writes each line to the console with
// its level.
using System;

namespace Torritix.Client.Framework.Common
{
    public class ConsoleLog : ILog
    {
        public void Trace(string message) => Write("TRACE", message);
        public void Info(string message) => Write("INFO", message);
        public void Error(string message) => Write("ERROR", message);

        private static void Write(string level, string message)
        {
            Console.WriteLine($"{level}: {message}");
        }
    }
}
