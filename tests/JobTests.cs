/*
 * One short test for each job the plug-in does, through the plug-in as the example host joins it:
 * Attack.Start, Projectile.Setup, Player.Dodge and RPC_Damage on the stand-ins, then Plugin.Update
 * and EnemyHud.LateUpdate each frame, read back from the cue's objects under the HUD root or from
 * the timing log.
 */
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace CombatCues.Tests
{
    /// <summary>
    /// Each test builds its world with Fixture.World and reads the cue back through the helpers
    /// below. Because the plug-in's state is static, a test that changes a Plugin option sets it
    /// back in a finally block, so a failed assertion cannot leak the option into later tests.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Tells which answer the cue asks for: the tests expect CombatCues_Shield after a Swing
        /// whose second argument is true, and CombatCues_Roll after one with false or after a shot.
        /// </summary>
        static string Texture(Host h) => h.Part("Icon").sprite.texture.name;
        /// <summary>
        /// The tests read half alpha as the warning and full alpha as NOW; the reaction test times
        /// its answer from the frame the alpha first reaches 1.
        /// </summary>
        static float Alpha(Host h) => h.Part("Icon").color.a;
        /// <summary>
        /// Negated so that an attacker to the right reads positive, like Bearing.Degrees: the
        /// Greydwarf three units to the right expects 90.
        /// </summary>
        static float Pointer(Host h) => -h.Part("Notch").rectTransform.localRotation.eulerAngles.z;
        /// <summary>
        /// Any answer from Screen other than "hidden" counts as shown.
        /// </summary>
        static bool Shown(Host h) => h.Screen() != "hidden";

        /// <summary>
        /// The fixture's cfg holds IconSize alone, so every other key found here must have been
        /// written back by the plug-in, and the 80 must reach the cue's rect.
        /// </summary>
        [Fact]
        public void Start_ReadsTheCfgAndListsEveryOption()
        {
            var h = Fixture.World();
            string cfg = File.ReadAllText(Path.Combine(Fixture.Root, "config", "combatcues.cfg"));
            // Each key is matched after a newline and before " = ", so it counts only at the start
            // of a line, not inside a longer key or a comment.
            foreach (var key in new[] { "ReactionMs", "WarnSeconds", "PulseMs", "IconSize", "ParryColor", "RollColor",
                "ShowDirection", "AdaptReaction", "DodgeInvulnDelayMs", "TimingLog" })
                Assert.Contains("\n" + key + " = ", cfg);

            h.Swing(h.Enemy("Greydwarf", new Vector3(2f, 0f, 3f), false), true);
            Assert.True(h.Until(() => Shown(h)));
            Assert.Equal(80f, h.CueRect.sizeDelta.x);
        }

        /// <summary>
        /// Follows one blockable swing through its whole life: warning, NOW with its pulse, and
        /// removal once the hit time has passed.
        /// </summary>
        [Fact]
        public void MeleeSwing_WarnsThenCallsNowThenGoes()
        {
            var h = Fixture.World();
            var enemy = h.Enemy("Greydwarf", new Vector3(2f, 0f, 3f), false);
            // The host's swing lands 0.8 s after it starts, so the cue may only go after this
            // time.
            float hitTime = Time.time + 0.8f;

            Assert.True(h.Swing(enemy, true));
            Assert.True(h.Until(() => Shown(h)));
            Assert.Equal("CombatCues_Shield", Texture(h));
            Assert.Equal(0.5f, Alpha(h));
            Assert.Equal(960f, h.CueRect.position.x);

            // At NOW the icon goes to full alpha and grows to 1.2 times IconSize, 96 for 80 (the 3
            // is the decimal precision). It must then settle back to exactly 80 before it hides.
            Assert.True(h.Until(() => Alpha(h) == 1f));
            Assert.Equal(80f * 1.2f, h.CueRect.sizeDelta.x, 3);
            Assert.True(h.Until(() => h.CueRect.sizeDelta.x == 80f));
            Assert.True(h.Until(() => !Shown(h)));
            Assert.True(Time.time > hitTime);

            // The passed swing is dropped, so another attacker's swing comes up at once.
            h.Swing(h.Enemy("Troll", new Vector3(-2f, 0f, 3f), false), false);
            // One frame is enough for the Troll's roll cue, which holds only if the passed
            // Greydwarf swing no longer holds the cue.
            h.Frame();
            Assert.Equal("CombatCues_Roll", Texture(h));
        }

        /// <summary>
        /// Each case here must leave the cue hidden for all 50 frames at the end, since any one of
        /// them showing a cue fails the check.
        /// </summary>
        [Fact]
        public void MeleeSwing_NoCueFromAFriendAPlayerAFailedStartOrBeyond20Units()
        {
            var h = Fixture.World();
            // Hostile by faction, so only its being a player keeps its swing from cueing.
            var otherPlayer = new GameObject("Player(Clone)").AddComponent<Player>();
            otherPlayer.m_faction = Character.Faction.ForestMonsters;
            var weapon = new ItemDrop.ItemData();

            h.Swing(h.Enemy("Lox", new Vector3(2f, 0f, 3f), true), true);
            // Just past the 20-unit limit in the test's name.
            h.Swing(h.Enemy("Troll", new Vector3(0f, 0f, 20.5f), false), true);
            new Attack().Start(otherPlayer, weapon);
            new Attack().Start(h.Player, weapon);
            var greydwarf = h.Enemy("Greydwarf", new Vector3(2f, 0f, 3f), false);
            // With no weapon, Attack.Start returns false, and a failed start must give no cue.
            Assert.False(new Attack().Start(greydwarf, null));
            // A bow's draw is left to the arrow, and a swing by an attacker since destroyed goes.
            new Attack { m_attackType = Attack.AttackType.Projectile }.Start(h.Enemy("Archer", new Vector3(1f, 0f, 3f), false), weapon);
            h.Swing(greydwarf, true);
            // Destroyed right after its swing, so the swing must be dropped rather than shown.
            UnityEngine.Object.Destroy(greydwarf.gameObject);

            h.Run(50, () => Assert.False(Shown(h)));
        }

        [Fact]
        public void Projectile_AimedShotCuesAndAMissDoesNot()
        {
            var h = Fixture.World();
            var archer = h.Enemy("Archer", new Vector3(0f, 0f, 20f), false);

            // Aimed three units off to the side, so the flight misses and gives no cue.
            h.Shoot(archer, new Vector3(3f, 0.8f, -30f), false);
            // Aimed straight in, but fired by a friend, so it is not cued either.
            h.Shoot(h.Enemy("Friend", new Vector3(0f, 0f, 20f), true), new Vector3(0f, 0.8f, -30f), false);
            h.Run(50, () => Assert.False(Shown(h)));

            h.Shoot(archer, new Vector3(0f, 0.8f, -30f), false);
            Assert.True(h.Until(() => Shown(h)));
            Assert.Equal("CombatCues_Roll", Texture(h));
            Assert.Equal(0.5f, Alpha(h));
            // The archer stands straight ahead, so the pointer reads about 0, checked to one
            // decimal place.
            Assert.Equal(0f, Pointer(h), 1);
            Assert.True(h.Until(() => Alpha(h) == 1f));
            Assert.True(h.Until(() => !Shown(h)));
        }

        /// <summary>
        /// Source on Cue.Current tells which threat holds the cue: the Projectile for a shot, the
        /// Attack for a swing.
        /// </summary>
        [Fact]
        public void SoonerOfSwingAndShotWins_AndATieKeepsTheShot()
        {
            var h = Fixture.World();
            var greydwarf = h.Enemy("Greydwarf", new Vector3(2f, 0f, 3f), false);

            // Arrives in about 0.65 s, before the swing's 0.8 s.
            var arrow = h.Shoot(h.Enemy("Archer", new Vector3(0f, 0f, 20f), false), new Vector3(0f, 0.8f, -30f), true);
            h.Swing(greydwarf, true);
            h.Frame();
            Assert.Same(arrow, Cue.Current.Value.Source);
            // The 100 frames let both threats play out, so the next case starts with no cue.
            h.Run(100);

            // Arrives in about 1.3 s, after the swing.
            h.Shoot(h.Enemy("Far", new Vector3(0f, 0f, 40f), false), new Vector3(0f, 1.5f, -30f), true);
            h.Swing(greydwarf, true);
            h.Frame();
            Assert.IsType<Attack>(Cue.Current.Value.Source);
            h.Run(100);

            // Fired with the swing, level at 10 units a second from 8.7 with no gravity: after the
            // host's first step it is at 8.5, and reaches the centre's 0.6 radius at the end of the
            // 40th predicted step, 0.8 s away like the swing's hit.
            var archer = h.Enemy("Archer", new Vector3(0f, -0.6f, 8.7f), false);
            Projectile tie = null;
            h.Frame(() =>
            {
                tie = h.Shoot(archer, new Vector3(0f, 0f, -10f), true);
                tie.m_gravity = 0f;
                h.Swing(greydwarf, true);
            });
            // With equal times, the cue stays on the shot, which was fired first within the same
            // frame.
            Assert.Same(tie, Cue.Current.Value.Source);
        }

        [Fact]
        public void Pointer_TurnsTowardTheAttacker_OffWhenDisabledOrOnTop()
        {
            var h = Fixture.World();
            h.Swing(h.Enemy("Greydwarf", new Vector3(3f, 0f, 0f), false), true);
            Assert.True(h.Until(() => Shown(h)));
            // An attacker at (3, 0, 0), straight to the right, reads 90.
            Assert.Equal(90f, Pointer(h), 1);

            Plugin.ShowDirection.Value = false;
            try
            {
                // Turning ShowDirection off hides the notch on the next frame, while the same cue
                // is still up.
                h.Frame();
                Assert.False(h.Part("Notch").enabled);
            }
            finally
            {
                Plugin.ShowDirection.Value = true;
            }
            h.Run(50);

            // Practically on top of the player, where Bearing.Degrees gives NaN, so no direction
            // is drawn.
            h.Swing(h.Enemy("Neck", new Vector3(0.2f, 0f, 0.2f), false), true);
            Assert.True(h.Until(() => Shown(h)));
            Assert.False(h.Part("Notch").enabled);
        }

        [Fact]
        public void Hidden_WhileTheHudIsHiddenOrTheHeadIsBehindTheCamera()
        {
            var h = Fixture.World();
            // While the HUD is hidden, the swing gives no cue for 20 frames.
            global::Hud.m_userHidden = true;
            h.Swing(h.Enemy("Greydwarf", new Vector3(2f, 0f, 3f), false), true);
            h.Run(20, () => Assert.False(Shown(h)));

            global::Hud.m_userHidden = false;
            // Shown on the very next frame after unhiding, so the swing's cue was kept while
            // hidden.
            h.Frame();
            Assert.True(Shown(h));

            // The camera moves so the attacker's head falls behind it, and the cue hides on the
            // next frame.
            h.Camera.transform.position = new Vector3(0f, 2f, 1f);
            h.Frame();
            Assert.False(Shown(h));
        }

        [Fact]
        public void Reaction_LearnedFromABlockOrDodgeAfterNow_AndMovesTheLead()
        {
            var h = Fixture.World();
            var enemy = h.Enemy("Greydwarf", new Vector3(2f, 0f, 3f), false);

            h.Swing(enemy, true);
            Assert.True(h.Until(() => Alpha(h) == 1f));
            // After 16 frames past NOW the block is raised. Reaction blends toward the gap
            // measured from FlashTime with weight 0.3; for instance, a value of 0.3 and a gap of
            // 0.32 give 0.3 + 0.02 × 0.3 = 0.306.
            float before = Cue.Reaction;
            h.Run(15);
            h.Block(true);
            h.Frame();
            float gap = Time.time - Cue.FlashTime;
            Assert.Equal(before + (gap - before) * 0.3f, Cue.Reaction, 4);
            h.Block(false);
            h.Run(50);

            // The next cue's NOW comes at the new lead: reaction plus half the parry window.
            h.Swing(enemy, true);
            Assert.True(h.Until(() => Alpha(h) == 1f));
            // NOW is found only on a frame, so it may come up to one frame (0.02 s) after the
            // lead; the extra 0.001 allows for float rounding.
            float lead = Cue.Reaction + CueClock.ParryWindow / 2f;
            Assert.InRange(Cue.Current.Value.HitTime - Time.time, lead - 0.021f, lead);

            h.Run(50);
            h.Swing(enemy, false);
            Assert.True(h.Until(() => Alpha(h) == 1f));
            before = Cue.Reaction;
            h.Run(10);
            // On a roll cue, a dodge press also counts as an answer.
            h.Player.Dodge(Vector3.up);
            h.Frame();
            Assert.NotEqual(before, Cue.Reaction);
            h.Run(50);

            Plugin.AdaptReaction.Value = false;
            try
            {
                h.Swing(enemy, false);
                Assert.True(h.Until(() => Alpha(h) == 1f));
                before = Cue.Reaction;
                h.Run(15);
                // With AdaptReaction off, a dodge answer leaves Reaction untouched.
                h.Player.Dodge(Vector3.up);
                h.Frame();
                Assert.Equal(before, Cue.Reaction);
            }
            finally
            {
                Plugin.AdaptReaction.Value = true;
            }
        }

        [Fact]
        public void DodgeDelay_FirstGapReplacesTheOptionThenBlends_AndNeedsAPress()
        {
            var h = Fixture.World();
            // Starts at 0.15 s, before any dodge has been measured.
            Assert.Equal(0.15f, Dodges.InvulnDelay);

            h.Player.Dodge(Vector3.up);
            h.Run(5);
            // The press comes 6 frames, 0.12 s, before the invulnerability; this first gap
            // replaces the option's value outright.
            h.Frame(() => h.Player.m_dodgeInvincible = true);
            Assert.Equal(0.12f, Dodges.InvulnDelay, 3);
            h.Frame(() => h.Player.m_dodgeInvincible = false);

            // An invulnerability after another player's press is not a dodge.
            new GameObject("Player(Clone)").AddComponent<Player>().Dodge(Vector3.up);
            h.Frame(() => h.Player.m_dodgeInvincible = true);
            h.Frame(() => h.Player.m_dodgeInvincible = false);
            Assert.Equal(0.12f, Dodges.InvulnDelay, 3);

            h.Player.Dodge(Vector3.up);
            h.Run(10);
            // The gap is now 11 frames, 0.22 s. It blends in with weight 0.3: 0.12 + 0.1 × 0.3 =
            // 0.15.
            h.Frame(() => h.Player.m_dodgeInvincible = true);
            Assert.Equal(0.15f, Dodges.InvulnDelay, 3);
            h.Frame(() => h.Player.m_dodgeInvincible = false);
        }

        [Fact]
        public void TimingLog_HeaderOnceASessionPerRunAndEachEventsRows()
        {
            string dir = Path.Combine(Fixture.Root, "run-log");
            Directory.CreateDirectory(Path.Combine(dir, "BepInEx", "config"));
            File.WriteAllText(Path.Combine(dir, "BepInEx", "config", "combatcues.cfg"), "TimingLog = true\n");

            // The example runs twice in the same folder, so the log is appended to: there is one
            // header but two session rows.
            Fixture.RunExample(dir);
            Assert.Contains("timing log: ", Fixture.RunExample(dir));

            var rows = File.ReadAllLines(Path.Combine(dir, "BepInEx", "CombatCues", "timings.csv"));
            Assert.Equal(1, rows.Count(r => r == "time,event,actor,detail,a,b,c"));
            Assert.Equal(2, rows.Count(r => r.Split(',')[1] == "session"));
            foreach (var evt in new[] { "enemy_attack", "cue_now", "reaction", "dodge_press", "dodge_invuln_start",
                "dodge_invuln_end", "player_hit" })
                Assert.Contains(rows, r => r.Split(',')[1] == evt);
            // Every row keeps exactly seven fields, so no field may carry its own comma.
            Assert.All(rows, r => Assert.Equal(7, r.Split(',').Length));

            // The arrow's hit is set against its predicted arrival.
            var arrow = rows.First(r => r.Contains("proj=bow_projectile")).Split(',');
            // The seventh field, c, of the arrow's row is the hit's time against its predicted
            // arrival, and must be within 0.05 s.
            Assert.InRange(float.Parse(arrow[6], System.Globalization.CultureInfo.InvariantCulture), -0.05f, 0.05f);
        }
    }
}
