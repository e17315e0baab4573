/*
 * Drives the front-end scenes through the shared game: opening to title to stage select, the stage
 * cursor limited by the save file, and key config loading. Presses go through the fixture so each
 * key is held for whole frames.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Input;
using MissionToDepths.Scene;
using Xunit;

namespace MissionToDepths.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        readonly GameFixture game;
        public StartTests(GameFixture game) { this.game = game; }

        [Fact]
        public void OpeningGoesToTitleThenSelectWhichReadsTheSave()
        {
            // A save of 1 lets the cursor reach stage 1.
            File.WriteAllText("data.sav", "1\n");
            game.Enter(g => new SceneOP(g), "ENTRY");
            game.Run(g => (g.CurrentScene as SceneOP).MoveToTitle());
            game.WaitFor(g => g.CurrentScene is SceneTitle);
            game.Press(Keys.Space);
            game.WaitFor(g => g.CurrentScene is SceneSelect);

            game.Press(Keys.Down);
            // Down moves the cursor from 0 to 1.
            Assert.Equal(1, game.Run(g => GameFixture.Private<int>(g.CurrentScene, "mPointingStage")));
            game.Press(Keys.Down);
            // A second Down wraps back to 0, since stage 1 is the highest the save allows.
            Assert.Equal(0, game.Run(g => GameFixture.Private<int>(g.CurrentScene, "mPointingStage")));
        }

        [Fact]
        public void WithoutASaveOnlyTheFirstStageIsSelectableAndTheSaveIsCreated()
        {
            File.Delete("data.sav");
            game.Enter(g => new SceneSelect(g), "SELECT");
            game.Press(Keys.Down);
            // With no save, Down cannot leave stage 0, and entering select has written a save
            // holding 0.
            Assert.Equal(0, game.Run(g => GameFixture.Private<int>(g.CurrentScene, "mPointingStage")));
            Assert.Equal("0", File.ReadAllText("data.sav").Trim());
        }

        [Fact]
        public void AKeyConfigWithoutTheWeaponLineKeepsTheShippedWeaponKey()
        {
            string home = Directory.GetCurrentDirectory();
            string dir = Path.Combine(Path.GetTempPath(), "mtd-keys-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "script"));
            File.WriteAllText(Path.Combine(dir, "script", "keyconfig.txt"), "z A Jump\nc L Lock\nv R Dash\n");
            Keys weapon = game.Run(g =>
            {
                InputManager input = new InputManager(g);
                Directory.SetCurrentDirectory(dir);
                // The working directory is switched only around Initialize and restored in
                // finally, since the fixture and other tests rely on the base directory.
                try { input.Initialize(); } finally { Directory.SetCurrentDirectory(home); }
                input.Update();
                return input.Weapon.Keyboard;
            });
            Directory.Delete(dir, true);
            // The config binds Jump, Lock and Dash but no weapon, so Weapon keeps X.
            Assert.Equal(Keys.X, weapon);
        }
    }
}
