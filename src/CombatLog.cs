/*
 * Appends timing rows to a CSV under the BepInEx root when the timing option is on. The file is
 * opened lazily on the first write and kept open, and each row is stamped with game time in
 * seconds. A failed open is remembered, so later writes return at once without retrying.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace CombatCues
{
    /// <summary>
    /// Append-only CSV of combat timing for tuning the cue against real data. One row per attack
    /// wind-up, cue, hit, reaction and dodge. A failure to open the file disables logging.
    /// </summary>
    internal static class CombatLog
    {
        /// <summary>
        /// Opened once and not closed here; AutoFlush pushes each row to disk as it is written.
        /// </summary>
        static StreamWriter _out;
        static bool _failed;

        internal static void Write(string evt, string actor, string detail,
            float a = float.NaN, float b = float.NaN, float c = float.NaN)
        {
            // The option is checked on every call, so turning it off stops rows at once while the
            // writer stays open.
            if (!Plugin.TimingLog.Value || !Open())
                return;

            _out.WriteLine(string.Join(",",
                Time.time.ToString("0.000", CultureInfo.InvariantCulture),
                evt,
                Clean(actor),
                Clean(detail),
                Num(a), Num(b), Num(c)));
        }

        static bool Open()
        {
            if (_out != null) return true;
            if (_failed) return false;
            try
            {
                var dir = Path.Combine(BepInEx.Paths.BepInExRootPath, "CombatCues");
                Directory.CreateDirectory(dir);
                var path = Path.Combine(dir, "timings.csv");
                bool fresh = !File.Exists(path);
                _out = new StreamWriter(path, true) { AutoFlush = true };
                // The header goes in only when the file is new, so appending later sessions never
                // repeats it.
                if (fresh) _out.WriteLine("time,event,actor,detail,a,b,c");
                _out.WriteLine(string.Format("{0},session,,{1:s},,,",
                    Time.time.ToString("0.000", CultureInfo.InvariantCulture), DateTime.Now));
                return true;
            }
            catch (Exception e)
            {
                _failed = true;
                Plugin.Log.LogWarning("Timing log disabled: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Commas become semicolons so free text cannot shift later columns.
        /// </summary>
        static string Clean(string s) => string.IsNullOrEmpty(s) ? "" : s.Replace(',', ';');

        static string Num(float v) =>
            float.IsNaN(v) ? "" : v.ToString("0.000", CultureInfo.InvariantCulture);
    }
}
