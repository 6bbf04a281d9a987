// The example host: dotnet run --project example -- [script]; commands come from the script file or stdin,
// the first being `start [difficulty coefficient]`.
using System;
using System.IO;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var session = new Session(Console.Out);
            using (var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In)
                session.Run(input);
            return 0;
        }
    }
}
