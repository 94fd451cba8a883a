/*
 * Registers the scenes, then runs the one named by the first argument, TeltaBex by default, on
 * commands from standard input.
 */
using System;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // This must run before the lookup below, which reads the registered scene table.
            Scenes.Register();
            string scene = args.Length > 0 ? args[0] : "TeltaBex";
            if (!PlayerLoop.Scenes.ContainsKey(scene))
            {
                Console.Error.WriteLine("unknown scene " + scene + "; scenes: " + string.Join(", ", PlayerLoop.Scenes.Keys));
                return 2;
            }
            CommandRunner.Run(scene, Console.In);
            return 0;
        }
    }
}
