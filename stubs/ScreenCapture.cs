// Stand-in for the screen-grab helper's DPI setup, written from its caller in Benchmark.cs.
using System.Runtime.InteropServices;

namespace ScreenShot
{
    public class ScreenCapture
    {
        [DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();

        // Makes the process DPI-aware so that screen grabs are not scaled.
        public void InitDpiAwareness()
        {
            SetProcessDPIAware();
        }
    }
}
