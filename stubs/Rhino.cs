// Stand-in for the parts of the Rhino host (RhinoCommon) that the licensing code calls.
// Inside Rhino the host gives these; here the console takes the place of its command line.
using System;
using System.Runtime.InteropServices;

namespace Rhino
{
    public static class RhinoApp
    {
        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }
    }
}

namespace Rhino.Runtime
{
    public static class HostUtils
    {
        public static bool RunningOnOSX => RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
    }
}

namespace Rhino.UI
{
    public class OpenFileDialog
    {
        public string Filter { get; set; }
        public string FileName { get; set; }

        // Asks for the file's path on standard input; an empty answer is a cancel.
        public bool ShowOpenDialog()
        {
            Console.Write("Open file (" + Filter + "): ");
            string answer = Console.ReadLine();
            if (string.IsNullOrEmpty(answer))
                return false;
            FileName = answer;
            return true;
        }
    }
}
