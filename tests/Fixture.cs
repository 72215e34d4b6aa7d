/*
 * Loads the plug-in once for the whole run, as the game does, with the BepInEx root in a temp folder
 * whose cfg sets IconSize to 80. The plug-in's state is static, so the tests run one at a time, and
 * each new world first lets the last one play out, so no swing or shot of an earlier test is left.
 */
using System;
using System.Diagnostics;
using System.IO;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CombatCues.Tests
{
    internal static class Fixture
    {
        internal static readonly string Root = Path.Combine(Path.GetTempPath(), "combatcues-tests-" + Guid.NewGuid().ToString("N"));

        static Host _last;

        static Fixture()
        {
            BepInEx.Paths.BepInExRootPath = Root;
            Directory.CreateDirectory(Path.Combine(Root, "config"));
            File.WriteAllText(Path.Combine(Root, "config", "combatcues.cfg"), "[Display]\nIconSize = 80\n");
        }

        internal static Host World()
        {
            if (_last != null)
            {
                // The last world plays out, then its HUD goes, as when the game leaves a world.
                _last.Run(200);
                UnityEngine.Object.Destroy(_last.Hud.m_hudRoot);
            }
            return _last = new Host();
        }

        /// <summary>Runs frames of 0.02 s, checking after each one when asked.</summary>
        internal static void Run(this Host h, int frames, Action check = null)
        {
            for (int i = 0; i < frames; i++)
            {
                h.Frame();
                check?.Invoke();
            }
        }

        /// <summary>Runs frames until the condition holds, for 3 seconds at most.</summary>
        internal static bool Until(this Host h, Func<bool> condition)
        {
            for (int i = 0; i < 150; i++)
            {
                h.Frame();
                if (condition())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Starts the example as a user does, in <paramref name="dir"/>, and returns what it printed.
        /// </summary>
        internal static string RunExample(string dir)
        {
            var fight = Path.Combine(AppContext.BaseDirectory, "../../../../example/fight.txt");
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true };
            start.ArgumentList.Add(typeof(Host).Assembly.Location);
            start.ArgumentList.Add(Path.GetFullPath(fight));
            using (var p = Process.Start(start))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
                return output;
            }
        }
    }
}
