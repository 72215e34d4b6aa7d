/*
 * The rules the jobs rest on, related cases grouped: the cue's clock, the pointer's bearing, the
 * reaction estimate, the flight prediction, the icons' pixels, the answer window and the timing
 * log's rules.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace CombatCues.Tests
{
    /// <summary>
    /// Most rules are checked as pure functions with hand-worked numbers; the answer window and the
    /// log are checked through a world.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void CueClock_BoundsAreInclusive_AndTheLeadDependsOnTheAnswer()
        {
            // Reaction 0.3 plus half the parry window gives 0.425, so the window is 0.25 s; a roll
            // adds the 0.15 instead, giving 0.45.
            Assert.Equal(0.425f, CueClock.Lead(CueAction.Parry, 0.3f, 0.15f), 5);
            Assert.Equal(0.45f, CueClock.Lead(CueAction.Roll, 0.3f, 0.15f), 5);

            // With NOW 0.25 and warning 0.5 wide, NOW covers 0 to 0.25 and the warning covers over
            // 0.25 up to 0.75, both ends inclusive; anything outside is None.
            Assert.Equal(CuePhase.None, CueClock.Phase(-0.01f, 0.25f, 0.5f));
            Assert.Equal(CuePhase.Now, CueClock.Phase(0f, 0.25f, 0.5f));
            Assert.Equal(CuePhase.Now, CueClock.Phase(0.25f, 0.25f, 0.5f));
            Assert.Equal(CuePhase.Warn, CueClock.Phase(0.26f, 0.25f, 0.5f));
            Assert.Equal(CuePhase.Warn, CueClock.Phase(0.75f, 0.25f, 0.5f));
            Assert.Equal(CuePhase.None, CueClock.Phase(0.76f, 0.25f, 0.5f));
        }

        [Fact]
        public void Bearing_PositiveToTheRight_180Behind_NaNOnTopOrWithoutForward()
        {
            // Going by the cases, the first pair is the attacker's offset and the second is the
            // facing, which need not be of unit length: the facing (0, 2) still gives 90.
            Assert.Equal(90f, Bearing.Degrees(1f, 0f, 0f, 2f), 3);
            Assert.Equal(-90f, Bearing.Degrees(-1f, 0f, 0f, 1f), 3);
            Assert.Equal(180f, Bearing.Degrees(0f, -1f, 0f, 1f), 3);
            Assert.True(float.IsNaN(Bearing.Degrees(0.3f, 0.3f, 0f, 1f)));
            // A facing of nearly zero length has no direction, so NaN.
            Assert.True(float.IsNaN(Bearing.Degrees(1f, 0f, 0.001f, 0f)));
        }

        [Fact]
        public void ReactionTracker_ClampsTheSeed_DropsOutliers_AndBlends()
        {
            // A seed above Max or below Min is clamped.
            Assert.Equal(ReactionTracker.Max, new ReactionTracker(1f).Value);
            Assert.Equal(ReactionTracker.Min, new ReactionTracker(0f).Value);

            var tracker = new ReactionTracker(0.3f);
            // 0.05 and 0.9 both lie outside the tracker's range, so both are dropped and no sample
            // is counted.
            tracker.Add(0.05f);
            tracker.Add(0.9f);
            Assert.Equal(0.3f, tracker.Value);
            Assert.Equal(0, tracker.Samples);

            tracker.Add(0.2f);
            // 0.3 + (0.2 − 0.3) × 0.3 = 0.27.
            Assert.Equal(0.27f, tracker.Value, 5);
            Assert.Equal(1, tracker.Samples);
        }

        [Fact]
        public void Flight_FindsAHitInsideAStep_AndMissesGiveMinusOne()
        {
            // The first step runs from 0 to 2 and passes the point at its middle.
            var fast = new V3(0f, 0f, 100f);
            // Arguments as passed: start, velocity, gravity, drag, step, steps, target and radius.
            // The answer is interpolated inside the step rather than rounded to its end.
            Assert.Equal(0.01f, Flight.TimeToReach(new V3(0f, 0f, 0f), fast, 0f, 0f, 0.02f, 10, new V3(0f, 0f, 1f), 0.1f), 5);
            Assert.Equal(-1f, Flight.TimeToReach(new V3(0f, 0f, 0f), fast, 0f, 0f, 0.02f, 10, new V3(5f, 0f, 1f), 0.1f));

            // Gravity pulls a shot aimed level below a point it would otherwise hit.
            var level = new V3(0f, 0f, 10f);
            // Reaching z = 10 takes about 1 s, by when gravity of 20 has pulled the shot roughly
            // 10 units below the point, far outside the 0.5 radius.
            Assert.Equal(-1f, Flight.TimeToReach(new V3(0f, 0f, 0f), level, 20f, 0f, 0.02f, 100, new V3(0f, 0f, 10f), 0.5f));
        }

        [Fact]
        public void FlightPath_StartsAtZero_KeepsItsSpacing_AndEndsOnTheLastStep()
        {
            // A stale point goes in first; the expected list starts at time 0 without it, so Path
            // must clear the list.
            var points = new List<(V3 pos, float time)> { (new V3(9f, 9f, 9f), 9f) };

            // Each step moves 0.2, so with spacing 0.5 every third step is kept, then the seventh.
            Flight.Path(new V3(0f, 0f, 0f), new V3(0f, 0f, 10f), 0f, 0f, 0.02f, 7, 0.5f, points);

            Assert.Equal(new[] { 0f, 0.06f, 0.12f, 0.14f }, points.Select(p => (float)System.Math.Round(p.time, 4)));
            // Seven steps of 0.2 end at z = 1.4.
            Assert.Equal(1.4f, points[3].pos.Z, 4);
        }

        [Fact]
        public void Icons_WhiteInside_DarkRim_ClearOutside()
        {
            var shield = Icons.Shield(100);
            var arrow = Icons.RollArrow(100);

            // Byte offset of pixel (x, y) in a 100-pixel texture.
            int At(int x, int y) => (y * 100 + x) * 4;

            // The icons come back as RGBA bytes, four per pixel, row after row; the shield's
            // centre is opaque white.
            Assert.Equal(new byte[] { 255, 255, 255, 255 }, shield.Skip(At(50, 50)).Take(4));
            // 2.5 units above the shield's top edge at 36: inside the 6-unit rim.
            Assert.Equal(new byte[] { 25, 25, 25, 255 }, shield.Skip(At(50, 88)).Take(4));
            // The corner is fully transparent.
            Assert.Equal(0, shield[At(0, 0) + 3]);

            // On the arrow's arc, 26 units above its centre at (-6, -8).
            Assert.Equal(255, arrow[At(44, 68)]);
            Assert.Equal(255, arrow[At(44, 68) + 3]);
            Assert.Equal(0, arrow[At(0, 0) + 3]);
        }

        [Fact]
        public void Answer_OnlyWithinOneSecondOfNow_AndLearnedOnlyInTheTrackersRange()
        {
            var h = Fixture.World();
            var enemy = h.Enemy("Greydwarf", new Vector3(2f, 0f, 3f), false);
            // The fixture made Root the BepInEx root, so the plug-in's log lands under it; Answers
            // gives 0 while the file does not exist.
            string path = Path.Combine(Fixture.Root, "CombatCues", "timings.csv");
            int Answers() => File.Exists(path) ? File.ReadAllLines(path).Count(r => r.Split(',')[1] == "reaction") : 0;

            Plugin.TimingLog.Value = true;
            try
            {
                h.Swing(enemy, true);
                Assert.True(h.Until(() => Cue.Phase == CuePhase.Now));
                float before = Cue.Reaction;
                int answers = Answers();

                // 1.04 s after NOW is a follow-up, not an answer.
                h.Run(51);
                h.Frame(() => h.Block(true));
                // No reaction row is written.
                Assert.Equal(answers, Answers());
                h.Frame(() => h.Block(false));

                // 0.02 s is an answer, but too quick for the tracker to learn.
                h.Swing(enemy, true);
                Assert.True(h.Until(() => Cue.Phase == CuePhase.Now));
                h.Frame(() => h.Block(true));
                // A reaction row is logged, but Reaction stays put, since 0.02 is below even the
                // 0.05 the tracker drops.
                Assert.Equal(answers + 1, Answers());
                Assert.Equal(before, Cue.Reaction);
                h.Block(false);
            }
            finally
            {
                Plugin.TimingLog.Value = false;
            }
        }

        [Fact]
        public void TimingLog_NoRowsWhenOff_CommasBecomeSemicolons_AndEachArrowMeetsItsOwnPrediction()
        {
            var h = Fixture.World();
            var enemy = h.Enemy("Greydwarf", new Vector3(2f, 0f, 3f), false);
            var weapon = new ItemDrop.ItemData();
            string path = Path.Combine(Fixture.Root, "CombatCues", "timings.csv");
            int rows = File.Exists(path) ? File.ReadAllLines(path).Length : 0;

            new Attack().Start(enemy, weapon);
            h.Hit(enemy, false);
            // The fixture's cfg leaves TimingLog off, so an attack and a hit add no rows to what
            // earlier tests wrote.
            Assert.Equal(rows, File.Exists(path) ? File.ReadAllLines(path).Length : 0);

            Plugin.TimingLog.Value = true;
            try
            {
                new Attack { m_attackAnimation = "swing,left" }.Start(enemy, weapon);
                var last = File.ReadAllLines(path).Last().Split(',');
                // The comma in the animation turns into a semicolon, and the detail is the
                // animation followed by the attack type.
                Assert.Equal(new[] { "enemy_attack", "Greydwarf", "swing;left Horizontal" }, last.Skip(1).Take(3));

                // Two arrows 0.3 s apart: each hit is set against its own predicted arrival.
                var archer = h.Enemy("Archer", new Vector3(0f, 0f, 20f), false);
                h.Shoot(archer, new Vector3(0f, 0.8f, -30f), true);
                h.Run(15);
                h.Shoot(archer, new Vector3(0f, 0.8f, -30f), true);
                h.Run(50);
                var errors = File.ReadAllLines(path).Where(r => r.Contains("proj=")).Select(r => r.Split(',')[6]).ToList();
                // One proj= row per arrow, each within 0.05 s, so the second arrow is not set
                // against the first arrow's prediction.
                Assert.Equal(2, errors.Count);
                Assert.All(errors, e => Assert.InRange(float.Parse(e, System.Globalization.CultureInfo.InvariantCulture), -0.05f, 0.05f));
            }
            finally
            {
                Plugin.TimingLog.Value = false;
            }
        }

        [Fact]
        public void TimingLog_ThatCannotBeOpened_WarnsOnceAndWritesNoRows()
        {
            string dir = Path.Combine(Fixture.Root, "run-blocked");
            Directory.CreateDirectory(Path.Combine(dir, "BepInEx", "config"));
            File.WriteAllText(Path.Combine(dir, "BepInEx", "config", "combatcues.cfg"), "TimingLog = true\n");
            // A file where the log's folder should be.
            File.WriteAllText(Path.Combine(dir, "BepInEx", "CombatCues"), "");

            string output = Fixture.RunExample(dir);
            // The warning is printed once, and no log path is reported.
            Assert.Single(output.Split('\n'), line => line.Contains("Timing log disabled"));
            Assert.DoesNotContain("timing log: ", output);
        }
    }
}
