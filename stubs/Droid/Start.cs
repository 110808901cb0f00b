// Stand-in for the Android head's MainActivity.OnCreate: starts the app with the platform's registrations.
using System.IO;
using BRADAVEL.App;

namespace BRADAVEL.Droid
{
    public sealed partial class Host
    {
        /// <summary>
        /// Starts the app and runs the commands read from input until quit, the end of input or the
        /// app closing itself. Returns the exit code.
        /// </summary>
        public static int Run(TextReader input, TextWriter output) =>
            new Host(input, output).Run(() => new App.App(new PlatformInitializer()));
    }
}
