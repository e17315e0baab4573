/*
 * Checks the debug keys and the mute switch: J opens a list of the floors found as .tmx files
 * under script/stage and Enter loads the chosen one, H writes a screenshot into ss, E toggles
 * debug text, and a muted SoundManager skips music but still plays sound effects.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using MissionToDepths.Scene;
using Xunit;

namespace MissionToDepths.Tests
{
    [Collection("Game")]
    public class DebugTests
    {
        readonly GameFixture game;
        public DebugTests(GameFixture game) { this.game = game; }

        [Fact]
        public void JListsTheFloorsThatExistAndEnterLoadsTheChosenOne()
        {
            string[] floors = Directory.GetFiles("script/stage").Where(f => f.EndsWith(".tmx")).Select(Path.GetFileNameWithoutExtension).ToArray();
            // At least two floors are needed, since the test picks the second one.
            Assert.True(floors.Length > 1);
            game.Enter(g => new SceneAction(g, "1-1-1"), "stage1");
            game.Press(Keys.Space);
            // J opens the list, Down moves to its second entry and Enter loads it; the test
            // expects the list in the order Directory.GetFiles returns.
            game.Press(Keys.J);
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            game.WaitFor(g => (g.CurrentScene as SceneAction).CurrentFloor.FloorName == floors[1]);
        }

        [Fact]
        public void HWritesAnImageOfTheScreenIntoSs()
        {
            // Files already in ss are noted first, so exactly one new file must appear after H.
            string[] before = Directory.GetFiles("ss");
            game.Enter(g => new SceneTitle(g), "TITLE");
            game.Press(Keys.H);
            string[] made = Directory.GetFiles("ss").Except(before).ToArray();
            Assert.Single(made);
            byte[] png = File.ReadAllBytes(made[0]);
            // In a PNG file, bytes 16-19 and 20-23 are the big-endian width and height of the IHDR
            // chunk, here 800 and 600.
            Assert.Equal(800, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);
            Assert.Equal(600, (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]);
        }

        [Fact]
        public void MuteLeavesNoMusicPlayingButStillPlaysSounds()
        {
            game.Run(g =>
            {
                SoundManager mute = new SoundManager(g, true);
                mute.PlayBGM("bgmStage1");
                // With mute on, no music cue is kept as the current BGM.
                Assert.Null(GameFixture.Private<Cue>(mute, "CurrentBGM"));
                Cue se = mute.PlayAndGetSE("playerInWater");
                Assert.True(se.IsPlaying);
                se.Stop(AudioStopOptions.Immediate);
            });
        }

        [Fact]
        public void HiddenDebugTextIsDroppedEachFrame()
        {
            game.Enter(g => new SceneAction(g, "1-1-1"), "stage1");
            game.Press(Keys.Space);
            game.Press(Keys.E);
            Func<int> queued = () => game.Run(g => GameFixture.Private<ICollection>(g.StringManager, "Queues").Count);
            int before = queued();
            game.Frames(30);
            int after = queued();
            game.Press(Keys.E);
            // The queue holds as many entries after 30 frames as before, so hidden text does not
            // pile up from frame to frame.
            Assert.Equal(before, after);
        }
    }
}
