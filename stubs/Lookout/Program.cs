// Stand-in for the Solneto terminal program ("Lookout"): it answers the payment requests that
// tills write into a working directory, moving each {POSID}.Request on to {POSID}.Processing for
// a few seconds, then to {POSID}.Executed, or to {POSID}.Aborted when started with --abort.
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Lookout
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            bool abort = args.Contains("--abort");
            string folder = args.FirstOrDefault(a => a != "--abort");
            if (folder == null)
            {
                Console.Error.WriteLine("usage: Lookout <working directory> [--abort]");
                return 2;
            }
            Directory.CreateDirectory(folder);
            Console.WriteLine($"Watching {Path.GetFullPath(folder)}");
            while (true)
            {
                foreach (string request in Directory.GetFiles(folder, "*.Request"))
                {
                    try
                    {
                        Console.WriteLine(File.ReadAllText(request));
                        string processing = Path.ChangeExtension(request, ".Processing");
                        File.Move(request, processing);
                        Thread.Sleep(5000);
                        File.Move(processing, Path.ChangeExtension(request, abort ? ".Aborted" : ".Executed"));
                        Console.WriteLine(abort ? "Aborted" : "Executed");
                    }
                    catch (IOException ex)
                    {
                        // The till removed the request before it was taken.
                        Console.WriteLine(ex.Message);
                    }
                }
                Thread.Sleep(200);
            }
        }
    }
}
