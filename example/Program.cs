/*
 * Plays a scripted fight against the plug-in: `dotnet run --project example -- example/fight.txt`.
 * Each script line is a time in seconds and a command; the events happen in the frame that reaches
 * their time, each is printed as it happens, and a line is printed whenever what the screen shows
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Example
{
    internal static class Program
    {
        /// <summary>
        /// Keyed by the name the script gives; a later "enemy" line with the same name replaces the
        /// earlier one, and an unknown name throws KeyNotFoundException, which Run catches.
        /// </summary>
        static readonly Dictionary<string, Humanoid> _enemies = new Dictionary<string, Humanoid>();
        static Host _host;
        /// <summary>
        /// Set by the "end" command; the loop stops after the frame in which it ran.
        /// </summary>
        static bool _ended;

        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: dotnet run --project example -- example/fight.txt");
                return 2;
            }

            var events = new List<(float at, int line, string[] words)>();
            var lines = File.ReadAllLines(args[0]);
            for (int i = 0; i < lines.Length; i++)
            {
                var words = lines[i].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                    continue;
                // A line needs a time and a command word; "2.5 swing grey blockable" has time 2.5
                // and command "swing".
                if (words.Length < 2 || !float.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float at))
                    Console.WriteLine("line {0}: expected a time and a command, skipped", i + 1);
                else
                    events.Add((at, i + 1, words));
            }
            // Equal times fall back to line number, so events at the same time run in file order.
            events.Sort((a, b) => a.at != b.at ? a.at.CompareTo(b.at) : a.line.CompareTo(b.line));

            _host = new Host();
            float start = Time.time;
            int next = 0;
            string shown = null;

            // The loop also stops once every event has run, so a script needs a later event (such
            // as "end") to watch what follows its last one.
            while (!_ended && next < events.Count)
            {
                _host.Frame(() =>
                {
                    // Half a frame of slack runs each event in the frame nearest its time: an
                    // event at 0.05 misses the frame at 0.02 (0.02 + 0.01 < 0.05) and runs at
                    // 0.04. Events run inside Frame, after time advances but before projectiles
                    // move and the plug-in updates.
                    for (; next < events.Count && events[next].at <= Time.time - start + Host.FrameSeconds / 2f; next++)
                        Run(events[next].line, events[next].words, Time.time - start);
                });

                string screen = _host.Screen();
                // shown starts null, so the first frame always prints.
                if (screen != shown)
                    Console.WriteLine("{0,6:0.00}  screen: {1}", Time.time - start, shown = screen);
            }

            string log = Path.Combine(BepInEx.Paths.BepInExRootPath, "CombatCues", "timings.csv");
            if (File.Exists(log))
                Console.WriteLine("timing log: " + log);
            return 0;
        }

        static void Run(int line, string[] w, float now)
        {
            // w[0] is the time, so the echo starts at the command.
            Console.WriteLine("{0,6:0.00}  {1}", now, string.Join(" ", w, 1, w.Length - 1));
            try
            {
                switch (w[1])
                {
                    case "enemy":
                        // Words 3 to 5 are the position; a sixth word "friendly" makes the enemy
                        // friendly.
                        _enemies[w[2]] = _host.Enemy(w[2], Vec(w, 3), w.Length > 6 && w[6] == "friendly");
                        break;
                    case "swing":
                        _host.Swing(_enemies[w[2]], w[3] == "blockable");
                        break;
                    case "shoot":
                        // Words 3 to 5 are the velocity and word 6 must be present, else
                        // IndexOutOfRangeException is caught below.
                        _host.Shoot(_enemies[w[2]], Vec(w, 3), w[6] == "blockable");
                        break;
                    case "hit":
                        _host.Hit(_enemies[w[2]], false);
                        break;
                    case "block":
                        _host.Block(w[2] == "on");
                        break;
                    case "dodge":
                        // Always a dodge toward -z, behind the player, who faces +z.
                        _host.Player.Dodge(new Vector3(0f, 0f, -1f));
                        break;
                    case "invuln":
                        _host.Player.m_dodgeInvincible = w[2] == "on";
                        break;
                    case "hud":
                        global::Hud.m_userHidden = w[2] == "hide";
                        break;
                    case "end":
                        _ended = true;
                        break;
                    default:
                        Console.WriteLine("line {0}: unknown command '{1}', skipped", line, w[1]);
                        break;
                }
            }
            catch (Exception e) when (e is KeyNotFoundException || e is IndexOutOfRangeException || e is FormatException)
            {
                Console.WriteLine("line {0}: unknown name or missing word, skipped", line);
            }
        }

        /// <summary>
        /// Parses words i to i + 2 in the invariant culture; a bad number throws FormatException.
        /// </summary>
        static Vector3 Vec(string[] w, int i) => new Vector3(
            float.Parse(w[i], CultureInfo.InvariantCulture),
            float.Parse(w[i + 1], CultureInfo.InvariantCulture),
            float.Parse(w[i + 2], CultureInfo.InvariantCulture));
    }
}
