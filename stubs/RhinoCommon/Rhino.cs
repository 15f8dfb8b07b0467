// Stand-in for Rhino's library RhinoCommon (namespace Rhino), written from Ivy's callers:
// the application's command line and the active document's tolerance.
using System;

namespace Rhino
{
    public static class RhinoApp
    {
        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }
    }

    public class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; } = new RhinoDoc();

        public double ModelAbsoluteTolerance { get; set; } = 0.001;
    }
}
