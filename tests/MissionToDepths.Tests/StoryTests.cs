using System.IO;
using Microsoft.Xna.Framework.Input;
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
            File.WriteAllText("data.sav", "0\n");
            game.Enter(g => new SceneAdventure(g), "stage1_adv_out");
            int presses = 0;
            while (!game.Run(g => g.CurrentScene is SceneSelect))
            {
                Assert.True(++presses < 60, "the script did not reach select");
                game.Press(Keys.Z, 20);
            }
            Assert.True(presses > 1);
            Assert.Equal("1", File.ReadAllText("data.sav").Trim());
        }

        [Fact]
        public void StartSkipsToTheActionLine()
        {
            game.Enter(g => new SceneAdventure(g), "stage1_adv_in");
            game.Press(Keys.Space);
            game.WaitFor(g => g.CurrentScene is SceneAction, 120);
            Assert.Equal("1-1-1", game.Run(g => (g.CurrentScene as SceneAction).CurrentFloor.FloorName));
        }
    }
}
