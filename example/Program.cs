// Starts the program in the launcher scene (mode selection and the licence check), or the license
// generator tool with --license-generator, then runs frames with standard input as the window.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string repo = Host.FindRepo(AppDomain.CurrentDomain.BaseDirectory);
            Host.Setup(Path.Combine(repo, "src"), Path.Combine(repo, ".persistent"), Path.Combine(Path.GetTempPath(), "projection-room-cache"));
            Engine.LoadScene(args.Contains("--license-generator") ? Scenes.LicenseGenerator : Scenes.Launcher);
            Host.Run(Console.In);
            return 0;
        }
    }
}
