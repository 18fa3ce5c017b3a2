// Stand-in for a Windows installer: a driver package or the DSA installer. It installs nothing;
// it exits 0, or with the code named after /exit in its arguments.
using System;

namespace Installer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            Console.WriteLine("Installer stand-in: " + string.Join(" ", args));
            var index = Array.IndexOf(args, "/exit");
            return index >= 0 && index + 1 < args.Length ? int.Parse(args[index + 1]) : 0;
        }
    }
}
