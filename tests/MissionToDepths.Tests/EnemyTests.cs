/*
 * Plays stage 2's floors to check enemies: drops and stomps, sleeping enemies woken by trigger ID,
 * homing and turning without NaN, walkers tilting to a plate, a sine bat's period, and the A* path
 * search. Start enters a floor, skips its line and waits for the player to land. Some tests act
 * through keys over many frames; others build enemies directly inside one Run call and check them
 * at once. PathProbe subclasses Enemy only to call the protected SolveAStar on a floor without
 * being added to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MissionToDepths.Action;
using MissionToDepths.Action.Token;
using MissionToDepths.Action.Token.Enemy;
using MissionToDepths.Action.Token.Item;
using MissionToDepths.Scene;
using Xunit;

namespace MissionToDepths.Tests
{
    /// <summary>Enemies on the stage 2 floors, played through the real SceneAction.</summary>
    [Collection("Game")]
    public class EnemyTests
    {
        readonly GameFixture game;
        public EnemyTests(GameFixture game) { this.game = game; }

        /// <summary>An enemy that is never added to a floor, only to reach the protected path search.</summary>
        class PathProbe : Enemy
        {
            public PathProbe(Floor floor) : base(floor, Vector2.Zero, "critter_normal") { }
            /// <summary>
            /// Returns the moves from the given point to the player, or null when none is found.
            /// </summary>
            public LinkedList<Direction> Solve(Vector2 from) { return SolveAStar(Floor, from); }
        }

        SceneAction Scene(GameMain g) { return (SceneAction)g.CurrentScene; }
        Floor CurrentFloor(GameMain g) { return Scene(g).CurrentFloor; }
        Player Player(GameMain g) { return Scene(g).Player; }
        T First<T>(GameMain g) where T : Enemy { return CurrentFloor(g).Enemies.OfType<T>().First(); }

        /// <summary>Starts a stage 2 floor, skips its line of dialogue and waits for the player to stand.</summary>
        void Start(string floor)
        {
            game.Enter(g => new SceneAction(g, floor), "stage2");
            game.Press(Keys.Space);
            game.WaitFor(g => !GameFixture.Private<bool>(Scene(g), "IsAdventureMode"));
            game.WaitFor(g => Player(g).FollowingPlate != null);
        }

        [Fact]
        public void DropsWearADoggyDownUntilItDiesAndScattersItsCoins()
        {
            Start("2-1-1");
            Doggy doggy = game.Run(g => First<Doggy>(g));
            // Puts the player 250 left of the doggy on the ground row and waits for it to land.
            game.Run(g => Player(g).EnterFloor(CurrentFloor(g), new Vector2(doggy.Pos.X - 250, 392)));
            game.WaitFor(g => Player(g).FollowingPlate != null);
            game.Press(Keys.Right, 1);
            // Coins are counted just before firing, so only those scattered by the doggy's death
            // are added.
            int coins = game.Run(g => CurrentFloor(g).Items.OfType<Coin>().Count());
            // Short taps fire slow drops that sink onto it; a held, charged shot flies over its head.
            for (int i = 0; i < 30 && !game.Run(g => doggy.IsDead); i++) game.Press(Keys.X);
            int after = game.Run(g => CurrentFloor(g).Items.OfType<Coin>().Count());
            Assert.True(doggy.IsDead);
            Assert.Equal(0, doggy.Life);
            // Death must leave Life at 0 and add exactly ENEMY_DOGGY_COINNUM coins.
            Assert.Equal(coins + (int)Constants.Dict["ENEMY_DOGGY_COINNUM"], after);
        }

        [Fact]
        public void StompingKillsACritterButOnlySquashesADoggy()
        {
            Start("2-1-1");
            CritterNormal critter = game.Run(g => First<CritterNormal>(g));
            // Drops the player from 160 above and 10 left of the critter, so it lands on it.
            game.Run(g => Player(g).EnterFloor(CurrentFloor(g), critter.Pos + new Vector2(-10, -160)));
            game.WaitFor(g => critter.IsDead, 120);

            Doggy doggy = game.Run(g => First<Doggy>(g));
            game.Run(g => Player(g).EnterFloor(CurrentFloor(g), doggy.Pos + new Vector2(-10, -160)));
            // tubure is the doggy's private squashed flag; a stomp sets it but must leave Life at
            // MaxLife.
            game.WaitFor(g => GameFixture.Private<bool>(doggy, "tubure"), 120);
            Assert.False(doggy.IsDead);
            Assert.Equal(doggy.MaxLife, doggy.Life);
        }

        [Fact]
        public void ATriggerWithAnIdWakesOnlyTheEnemiesGivenThatId()
        {
            Start("2-1-2");
            List<Enemy> sleepers = game.Run(g => CurrentFloor(g).Enemies.Where(e => e.TriggerID == "E1").ToList());
            Enemy other = game.Run(g => CurrentFloor(g).Enemies.Single(e => e.TriggerID == "Auto"));
            Assert.Equal(2, sleepers.Count);
            // Both E1 enemies start disabled, waiting for their trigger.
            Assert.All(sleepers, e => Assert.False(e.IsEnabled));

            game.Run(g => Player(g).EnterFloor(CurrentFloor(g), new Vector2(810, 392)));
            game.WaitFor(g => Player(g).FollowingPlate != null);
            game.Hold(Keys.Right, true);
            // Walking right from x 810 crosses the E1 trigger, which must wake both sleepers.
            game.WaitFor(g => sleepers.All(e => e.IsEnabled), 60);
            game.Hold(Keys.Right, false);
            Assert.False(other.IsEnabled);
            // The enemy with the Auto ID stays asleep, and the E1 trigger is taken off the floor
            // once fired.
            Assert.DoesNotContain(game.Run(g => CurrentFloor(g).Triggers), t => t.ID == "E1");
        }

        [Fact]
        public void HomingShotsAndHeadsKeepAValidAimWithThePlayerDeadAhead()
        {
            Start("2-1-2");
            game.Run(g =>
            {
                Floor f = CurrentFloor(g);
                Vector2 p = Player(g).Pos;
                // A shot flying straight at the player at its height.
                AcidgunAcid shot = new AcidgunAcid(f, p - new Vector2(200, 0), new Vector2(1, 0));
                shot.Update();
                Assert.False(float.IsNaN(shot.V.X));
                // A head facing right (Angle a quarter turn) with the player level on its right.
                Pakkunshooterhead head = new Pakkunshooterhead(f, p - new Vector2(200, 0), First<Pakkun>(g));
                // The head's Angle is set through reflection to π/2 with the player straight
                // ahead, and one update must not turn it into NaN.
                typeof(Token).GetProperty("Angle").SetValue(head, (float)(Math.PI / 2));
                head.Update();
                Assert.False(float.IsNaN(head.Angle));
            });
        }

        [Fact]
        public void WalkersTiltToTheSlopeOfTheirPlateAndSineBatsComeBackEachPeriod()
        {
            Start("2-1-2");
            game.Run(g =>
            {
                Floor f = CurrentFloor(g);
                Dictionary<string, string> props = new Dictionary<string, string> { { "Type", "Normal" }, { "IsFacingRight", "false" }, { "TriggerID", "" }, { "Mode", "Sine" }, { "IsHoming", "false" } };
                // Each plate leans 48 pixels over 48 or 96, so the slopes are 1 and 0.5, giving
                // π/4 and angles of π plus or minus atan(0.5); the walker is placed at the plate's
                // middle.
                foreach ((Vector2 vec, double angle) in new[] { (new Vector2(48, -48), Math.PI / 4), (new Vector2(-96, 48), Math.PI + Math.Atan(0.5)), (new Vector2(-96, -48), Math.PI - Math.Atan(0.5)) })
                {
                    Plate plate = new Plate(f, new Vector2(480, 96), new Vector2(480, 96) + vec);
                    // The plate is on the floor only while the walker is built, and is removed
                    // afterwards to leave the floor as it was.
                    f.Plates.AddFirst(plate);
                    Walkenemy walker = new Walkenemy(f, new Vector2(480, 96) + vec / 2, props, null);
                    f.Plates.Remove(plate);
                    Assert.Equal((float)angle, walker.Angle);
                }
                // Ten periods of 60 frames bring the bat back to the height it started from.
                Bat bat = new Bat(f, new Vector2(480, 96), props, null);
                // 600 updates are ten periods of 60 frames, after which the bat must be back at y
                // 96 within 1.
                for (int i = 0; i < 600; i++) bat.Update();
                Assert.Equal(96, bat.Pos.Y, 1f);
            });
        }

        [Fact]
        public void SolveAStarGoesOverAWallToThePlayerAndFindsNoWayIntoASealedPocket()
        {
            Start("2-1-3");
            game.Run(g =>
            {
                Floor f = CurrentFloor(g);
                PathProbe probe = new PathProbe(f);
                // Tile (34, 8) lies right of a pillar filling columns 30-31, rows 6-8; the player stands at tile (24, 8).
                Vector2 from = new Vector2(34 * 48 + 24, 8 * 48 + 24);
                Player(g).EnterFloor(f, new Vector2(24 * 48 + 24, 8 * 48 + 24));
                LinkedList<Direction> path = probe.Solve(from);
                Assert.NotNull(path);
                int x = 34, y = 8;
                // Steps the path from tile (34, 8), checking each tile it enters is 0 in
                // MapForAStar (indexed row, then column), and that it ends at the player's tile
                // (24, 8).
                foreach (Direction d in path)
                {
                    if (d == Direction.EAST) x++;
                    if (d == Direction.WEST) x--;
                    if (d == Direction.SOUTH) y++;
                    if (d == Direction.NORTH) y--;
                    Assert.Equal(0, f.MapForAStar[y, x]);
                }
                Assert.Equal((24, 8), (x, y));
                // Three tiles up, ten along and three down: the shortest way over the pillar.
                Assert.Equal(16, path.Count);
                Assert.Equal(3, path.Count(d => d == Direction.NORTH));

                // Tiles (35..36, 10..11) are an empty pocket closed on every side.
                Player(g).EnterFloor(f, new Vector2(35 * 48 + 48, 10 * 48 + 48));
                // With the player sealed in, the search must return null rather than a path.
                Assert.Null(probe.Solve(from));
            });
        }
    }
}
