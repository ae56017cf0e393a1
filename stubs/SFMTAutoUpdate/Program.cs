// Stand-in for the updater program, which is not in these sources: it takes what onboard.exe starts it with (the
// program's process id and the update address) and changes nothing.
using System;

namespace SFMTAutoUpdate
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int processId;
            if (args.Length != 2 || !int.TryParse(args[0], out processId))
            {
                Console.Error.WriteLine("usage: SFMTAutoUpdate <process id> <update address>");
                return 1;
            }
            Console.WriteLine("No update for process {0} from {1}.", processId, Uri.UnescapeDataString(args[1].Replace('+', ' ')));
            return 0;
        }
    }
}
