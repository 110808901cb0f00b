// Stand-in for the Android log (logcat) that Forms' warnings go to on the device: binding errors and
// other Xamarin.Forms.Internals.Log messages are written to the host's output as "log: ..." lines.
using System;
using Xamarin.Forms.Internals;

namespace BRADAVEL.Droid
{
    sealed class LogOutput : LogListener
    {
        readonly Action<string> _write;

        public LogOutput(Action<string> write)
        {
            _write = write;
        }

        public override void Warning(string category, string message) => _write("log: " + category + ": " + message);
    }
}
