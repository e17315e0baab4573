/*
 * Plays event scripts through the shared game to check scene changes, event queue counts,
 * character shake state and effect loops. Scripts that are not shipped are parsed from temp files
 * and put straight into the event manager's private script table by AddScript, and QueueCount
 * reads its private queue list, so tests can see how many queues are still running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MissionToDepths.Event;
using MissionToDepths.Scene;
using Xunit;

namespace MissionToDepths.Tests
{
    [Collection("Game")]
    public class StoryTests
    {
        readonly GameFixture game;
        public StoryTests(GameFixture game) { this.game = game; }

        [Fact]
        public void JumpStepsThroughTheEchoLinesToSelectWhichSavesTheProgress()
        {
            // Progress starts at 0, so reaching select with a save of 1 shows the script wrote it.
            File.WriteAllText("data.sav", "0\n");
            game.Enter(g => new SceneAdventure(g), "stage1_adv_out");
            int presses = 0;
            while (!game.Run(g => g.CurrentScene is SceneSelect))
            {
                // The loop gives up after 59 presses so a stuck script fails instead of hanging.
                Assert.True(++presses < 60, "the script did not reach select");
                game.Press(Keys.Z, 20);
            }
            // More than one press is needed because the text stops on each echo line until jump is
            // pressed.
            Assert.True(presses > 1);
            Assert.Equal("1", File.ReadAllText("data.sav").Trim());
        }

        [Fact]
        public void StartSkipsToTheActionLine()
        {
            game.Enter(g => new SceneAdventure(g), "stage1_adv_in");
            game.Press(Keys.Space);
            game.WaitFor(g => g.CurrentScene is SceneAction, 120);
            // Space skips the rest of the script straight to the action scene, which starts on
            // floor 1-1-1.
            Assert.Equal("1-1-1", game.Run(g => (g.CurrentScene as SceneAction).CurrentFloor.FloorName));
        }

        static void AddScript(GameMain g, string name, string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            // Replaces any script of that name in the manager's table.
            GameFixture.Private<Dictionary<string, EventScript>>(g.EventManager, "mScripts")[name] = new EventScript(path);
            File.Delete(path);
        }

        static int QueueCount(GameMain g) { return GameFixture.Private<LinkedList<EventQueue>>(g.EventManager, "mQueues").Count; }

        [Fact]
        public void FarWithoutWaitLeavesTheQueueWithTheTextWindow()
        {
            game.Run(g => AddScript(g, "far_nowait", "INIT:\ninitbg base\nfar 0 10\necho b n 1 text\nreturn\n"));
            game.Enter(g => new SceneAdventure(g), "far_nowait");
            game.Frames(30);
            // With no WAIT on far, the script has reached its echo after 30 frames, and only the
            // queue holding the text window is expected to remain.
            Assert.Equal(1, game.Run(QueueCount));
        }

        [Fact]
        public void LoadeventStopsTheOtherQueuesInTheSameFrame()
        {
            game.Enter(g => new SceneTitle(g), "TITLE");
            int queues = game.Run(g =>
            {
                AddScript(g, "loadevent_two", "INIT:\ncall SUB\nwait 0\nloadevent TITLE\nSUB:\nreturn\n");
                g.EventManager.LoadEventScript("loadevent_two");
                // All three updates run inside one Run, before the next frame, so the count is
                // read in the same frame as loadevent.
                for (int i = 0; i < 3; i++) g.EventManager.Update();
                return QueueCount(g);
            });
            Assert.Equal(1, queues);
        }

        [Fact]
        public void ShakestopWithNoShakeRunningLeavesTheCharacterStill()
        {
            game.Enter(g => new SceneAdventure(g), "stage1_adv_in");
            game.WaitFor(g => g.CurrentScene.Characters.Count > 0);
            game.Run(g => g.CurrentScene.Characters[0].ShakeStop());
            // ShakeStop on a character that is not shaking must leave its loop count at 0.
            Assert.Equal(0, game.Run(g => GameFixture.Private<int>(g.CurrentScene.Characters[0], "ShakeLoopNum")));
        }

        [Fact]
        public void AnEndlessEffectFiresItsLoopStartOncePerLoop()
        {
            // A unique name keeps this definition from clashing with any effect already loaded.
            string name = "endless" + Guid.NewGuid().ToString("N");
            string path = Path.Combine(Path.GetTempPath(), name + ".xml");
            File.WriteAllText(path, "<effect><absolute>true</absolute><timeLine LoopNum=\"-1\" LoopStart=\"0\" LoopEnd=\"2\">" +
                "<keyFrame Time=\"0\"><particle Name=\"spark\"/></keyFrame></timeLine></effect>");
            int made = game.Run(g =>
            {
                // LoadDefinition is private, so it is called through reflection to register the
                // temp file under its file name.
                typeof(Effect.Effect).GetMethod("LoadDefinition", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { path });
                Effect.Effect effect = new Effect.Effect(g, name, Vector2.Zero);
                // Cleared first so only what the updates add is counted.
                g.CreateEffects.Clear();
                // With LoopEnd 2 and a keyframe at time 0, six updates pass time 0 at the start of
                // three loops, each adding one entry.
                for (int i = 0; i < 6; i++) effect.Update();
                int count = g.CreateEffects.Count;
                g.CreateEffects.Clear();
                return count;
            });
            File.Delete(path);
            Assert.Equal(3, made);
        }
    }
}
