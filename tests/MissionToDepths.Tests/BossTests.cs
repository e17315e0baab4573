/*
 * Plays each stage's boss floor. Meet enters the floor, skips its opening line, checks that the
 * boss gauge follows the floor's one Boss, then moves the player 400 left of the boss so the
 * boss's line starts, and skips that too. Defeat builds on Meet: it may add a laser enemy, calls
 * the protected Enemy.Damage by reflection with the boss's MaxLife, and waits for the adventure
 * scene, then checks which script the event manager is running. Private fields are read by name
 * through GameFixture.Private, so renaming them in the game breaks these tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MissionToDepths.Action;
using MissionToDepths.Action.Token;
using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Action.Token.Enemy;
using MissionToDepths.Action.Token.Enemy.Boss;
using MissionToDepths.Scene;
using Xunit;

namespace MissionToDepths.Tests
{
    /// <summary>Each stage's boss floor, from the boss's dialogue to the scene after its defeat.</summary>
    [Collection("Game")]
    public class BossTests
    {
        readonly GameFixture game;
        public BossTests(GameFixture game) { this.game = game; }

        SceneAction Scene(GameMain g) { return (SceneAction)g.CurrentScene; }
        bool Talking(GameMain g) { return GameFixture.Private<bool>(Scene(g), "IsAdventureMode"); }
        /// <summary>
        /// The floor keeps its gauge in the private bossGauge field; Defeat expects it to become
        /// null once the boss dies.
        /// </summary>
        BossGauge Gauge(GameMain g) { return GameFixture.Private<BossGauge>(Scene(g).CurrentFloor, "bossGauge"); }
        /// <summary>
        /// The name of the script the event manager is running, used to tell which dialogue
        /// followed.
        /// </summary>
        string Script(GameMain g) { return GameFixture.Private<string>(g.EventManager, "mCurrentScriptName"); }

        /// <summary>Enters a boss floor and walks the player near the boss so its BOSS line plays.</summary>
        Boss Meet(string floor, string script)
        {
            game.Enter(g => new SceneAction(g, floor), script);
            game.Press(Keys.Space);
            game.WaitFor(g => !Talking(g));
            Boss boss = game.Run(g => Scene(g).CurrentFloor.Enemies.OfType<Boss>().Single());
            Assert.Same(boss, game.Run(g => Gauge(g).Boss));
            // The player must start more than 600 away, so the line that follows is set off by the
            // move on the next step rather than by the start position.
            Assert.True(game.Run(g => (Scene(g).Player.Pos - boss.Pos).Length() > 600));

            game.Run(g => Scene(g).Player.EnterFloor(Scene(g).CurrentFloor, boss.Pos - new Vector2(400, 0)));
            game.WaitFor(g => Talking(g), 120);
            game.Press(Keys.Z);
            game.WaitFor(g => !Talking(g));
            return boss;
        }

        /// <summary>
        /// Meets the boss, takes its whole life through its own damage path and waits for the scene
        /// after its death. A laser the boss leaves behind must fade and go within 60 frames.
        /// </summary>
        void Defeat(string floor, string script, string closing, Func<Floor, Boss, Enemy> laser = null)
        {
            Boss boss = Meet(floor, script);
            // The laser is built inside Run with the live floor and boss, then added to the
            // floor's enemies so it is updated like any enemy.
            Enemy beam = laser == null ? null : game.Run(g => laser(Scene(g).CurrentFloor, boss));
            if (beam != null) game.Run(g => Scene(g).CurrentFloor.Enemies.AddLast(beam));

            // Damage is not public, so it is found by reflection and given the boss's whole
            // MaxLife in one hit.
            game.Run(g => typeof(Enemy).GetMethod("Damage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(boss, new object[] { boss.MaxLife }));
            Assert.Null(game.Run(g => Gauge(g)));
            // A laser left behind must be removed within the limit before the scene change is
            // awaited.
            if (beam != null) game.WaitFor(g => beam.IsRemoved, 60);
            game.WaitFor(g => g.CurrentScene is SceneAdventure, 1000);
            Assert.Equal(closing, game.Run(g => Script(g)));
        }

        [Fact]
        public void CyclopsClearsStageOneAndItsSelectReachesStageTwo()
        {
            // Overwrites data.sav before the stage is cleared, so the select screen starts from
            // the same saved state on every run.
            File.WriteAllText("data.sav", "0\n");
            Defeat("1-B", "stage1", "stage1_adv_out");
            game.Press(Keys.Space);
            game.WaitFor(g => g.CurrentScene is SceneSelect, 120);
            game.Press(Keys.Down);
            // Down from the start moves the private stage pointer to 1, which Z then opens as
            // stage 2's adventure scene.
            Assert.Equal(1, game.Run(g => GameFixture.Private<int>(g.CurrentScene, "mPointingStage")));
            game.Press(Keys.Z);
            game.WaitFor(g => g.CurrentScene is SceneAdventure, 120);
            Assert.Equal("stage2_adv_in", game.Run(g => Script(g)));
        }

        [Fact]
        public void ZakuClearsStageTwo()
        {
            Defeat("2-B", "stage2", "stage2_adv_out", (f, boss) => new ZakuLaser(f, boss.Pos, (Zaku)boss, 0, true));
        }

        [Fact]
        public void ZakuTouchedByDropsOutsideItsOpeningStillPicksItsNextAttack()
        {
            Zaku zaku = (Zaku)Meet("2-B", "stage2");
            game.Run(g =>
            {
                // Forces the Normal state, then hits the body (the first shape not named ATTACK)
                // with a 100-damage drop; the test expects Zaku to leave Normal afterwards.
                zaku.State = ZakuState.Normal;
                Shape body = zaku.Sprite.GetAllShapes().First(s => s.ID != "ATTACK");
                zaku.TouchedByDrop(new MissionToDepths.Action.Token.Drop.Drop(zaku.Pos, Vector2.Zero, 0, 100, 100, Scene(g).Player, "drop_water"), body);
            });
            game.WaitFor(g => zaku.State != ZakuState.Normal, 200);
        }

        [Fact]
        public void LastbossLeadsToTheEndingWhichReturnsToTheOpening()
        {
            Defeat("3-B", "stage3", "stage3_adv_out", (f, boss) => new LastbossLaser(f, boss.Pos, (Lastboss)boss, true, true));
            game.Press(Keys.Space);
            game.WaitFor(g => g.CurrentScene is SceneED, 120);
            Assert.Equal("ENDING", game.Run(g => Script(g)));
            // The ending's private SpaceShip must appear before the scene returns to the opening.
            game.WaitFor(g => GameFixture.Private<EndingSpaceship>(g.CurrentScene, "SpaceShip") != null, 60);
            game.WaitFor(g => g.CurrentScene is SceneOP, 400);
        }

        [Fact]
        public void ZakuBlobAndLastbossFunnelKeepAValidCourseOnTheLineToTheirTarget()
        {
            game.Enter(g => new SceneAction(g, "2-B"), "stage2");
            game.Run(g =>
            {
                Zaku zaku = Scene(g).CurrentFloor.Enemies.OfType<Zaku>().Single();
                // A blob heading down and right, with the player 100 right of it and 100 below.
                ZakuAcid blob = new ZakuAcid(Scene(g).CurrentFloor, Scene(g).Player.Pos - new Vector2(100, 100), zaku, true);
                // Token.Angle is set through reflection to 3π/4 before one update; the turn toward
                // the player must not produce NaN.
                typeof(Token).GetProperty("Angle").SetValue(blob, (float)(Math.PI * 3 / 4));
                blob.Update();
                Assert.False(float.IsNaN(blob.Angle));
            });
            game.Enter(g => new SceneAction(g, "3-B"), "stage3");
            game.Run(g =>
            {
                Lastboss boss = Scene(g).CurrentFloor.Enemies.OfType<Lastboss>().Single();
                // A new funnel's target is the place it is made at.
                Lastbossfunnel funnel = new Lastbossfunnel(Scene(g).CurrentFloor, boss.Pos + new Vector2(300, 0), boss, 0);
                // With the target equal to its own position the distance is zero, and GoToPos must
                // leave the velocity at zero rather than NaN.
                typeof(Lastbossfunnel).GetMethod("GoToPos", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(funnel, null);
                Assert.Equal(Vector2.Zero, funnel.V);
            });
        }
    }
}
