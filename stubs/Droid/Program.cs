// Stand-in for the Android head's entry point: `dotnet run --project stubs/Droid` starts the app with its
// screen shown as text on standard output and commands read from standard input.
using System;

namespace BRADAVEL.Droid
{
    public static class Program
    {
        public static int Main()
        {
            return Host.Run(Console.In, Console.Out);
        }
    }
}
