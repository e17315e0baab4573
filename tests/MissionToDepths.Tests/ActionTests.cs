/*
 * Drives stage 1's floors through the fixture's game: each test enters a SceneAction for a floor,
 * gets past its opening dialogue, then moves the player by placing it or holding keys, and makes
 * its assertions inside Run on the live floor and player. Start and Place both end in Landed, so
 * checks begin with the player standing on a plate. Private state such as IsAdventureMode or
 * Water's IsStarted is read by field name through GameFixture.Private, and PlayingSounds reads a
 * static list inside MonoGame by reflection. The Collection attribute puts the class in xUnit's
 * "Game" collection, so it never runs in parallel with the other classes in it.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using MissionToDepths.Action;
using MissionToDepths.Action.Token;
using MissionToDepths.Action.Token.Gimmick;
using MissionToDepths.Action.Token.Item;
using MissionToDepths.Action.Token.Drop;
using MissionToDepths.Scene;
using Xunit;

namespace MissionToDepths.Tests
{
    /// <summary>Stage 1's floors played through the real SceneAction.</summary>
    [Collection("Game")]
    public class ActionTests
    {
        readonly GameFixture game;
        public ActionTests(GameFixture game) { this.game = game; }

        /// <summary>
        /// These casts throw InvalidCastException if the current scene is not a SceneAction, for
        /// example while an adventure or select scene is showing.
        /// </summary>
        SceneAction Scene(GameMain g) { return (SceneAction)g.CurrentScene; }
        Floor CurrentFloor(GameMain g) { return Scene(g).CurrentFloor; }
        Player Player(GameMain g) { return Scene(g).Player; }

        /// <summary>Starts a floor with stage 1's script, steps through its line of dialogue and waits for the player to stand.</summary>
        void Start(string floor)
        {
            game.Enter(g => new SceneAction(g, floor), "stage1");
            game.Press(Keys.Z);
            // IsAdventureMode stays true while dialogue is shown, so waiting for false waits until
            // the Z press has closed it.
            game.WaitFor(g => !GameFixture.Private<bool>(Scene(g), "IsAdventureMode"));
            Landed();
        }

        /// <summary>
        /// The player counts as landed once it follows a plate; until then it may still be falling
        /// from where it was put.
        /// </summary>
        void Landed() { game.WaitFor(g => Player(g).FollowingPlate != null); }

        /// <summary>Puts the player at pos on the current floor and lets it land.</summary>
        void Place(float x, float y)
        {
            // EnterFloor with the floor it is already on only moves the player to the given point.
            game.Run(g => Player(g).EnterFloor(CurrentFloor(g), new Vector2(x, y)));
            Landed();
        }

        [Fact]
        public void FloorLoadsFromItsTmxAndThePlayerLandsOnTheGround()
        {
            Start("1-1-1");
            game.Run(g =>
            {
                Floor f = CurrentFloor(g);
                // The map is 40 by 13 tiles of 48 pixels: 1920 by 624.
                Assert.Equal(new Vector2(40 * 48, 13 * 48), f.MapSize);
                Assert.Equal(3, f.TileSets.Count);
                Assert.Single(f.TileLayers);
                // A solid plate at y 432 (nine tiles down) running rightward, which is the ground
                // checked on the last line.
                Assert.Contains(f.Plates, p => !p.IsThroughPlate && p.Start.Y == 432 && p.Vec.X > 0);
                Assert.Contains(f.Plates, p => p.IsThroughPlate && p.Start.Y == 336);
                Assert.Contains(f.Triggers, t => t.FloorScriptName == "1-1-2" && t.ID == "A");
                Assert.Contains(f.Triggers, t => t.FloorScriptName == "Needle");
                Assert.Equal(7, f.Items.OfType<Coin>().Count());
                Assert.Equal(2, f.Items.OfType<ShotChanger>().Count());
                Assert.Single(f.Gimmicks.OfType<Water>());
                Assert.Single(f.Gimmicks.OfType<Fragile>());
                Assert.Single(f.Ornaments);

                Player p = Player(g);
                Assert.Same(f, p.Floor);
                Assert.Equal(120, p.Pos.X, 1);
                // Feet are Pos.Y plus the bottom of the hit rectangle, which must sit on the
                // ground at 432 to one decimal place.
                Assert.Equal(432, p.Pos.Y + p.Rect.Bottom, 1);
            });
        }

        [Fact]
        public void CrossingAFloorTriggerLoadsTheTargetFloorAtTheMatchingTrigger()
        {
            Start("1-1-1");
            // Puts the player near the right end of the 1920-wide map, left of the trigger to
            // 1-1-2.
            Place(1760, 392);
            Floor before = game.Run(g => CurrentFloor(g));
            game.Hold(Keys.Right, true);
            // Right is let go on the frame the new floor arrives, so the player stays where it was put.
            game.WaitFor(g => CurrentFloor(g).FloorName == "1-1-2" && GameFixture.HeldKeys.Remove(Keys.Right));
            Landed();
            game.Run(g =>
            {
                Floor f = CurrentFloor(g);
                Player p = Player(g);
                // A new Floor object is built for the target floor rather than the old one being
                // reused.
                Assert.NotSame(before, f);
                Assert.Same(f, p.Floor);
                Trigger back = f.Triggers.Single(t => t.ID == "A");
                Assert.Equal("1-1-1", back.FloorScriptName);
                // A trigger drawn downward puts the player just right of it, feet at its lower end.
                Assert.InRange(p.Pos.X + p.Rect.Left, back.Start.X, back.Start.X + 12);
                Assert.Equal(back.End.Y, p.Pos.Y + p.Rect.Bottom, 1);
            });
        }

        [Fact]
        public void PickingUpAShotChangerChangesTheShotType()
        {
            Start("1-1-1");
            // Starts the player left of a ShotChanger so walking right reaches it.
            Place(1470, 392);
            Assert.Equal(ShotType.Normal, game.Run(g => Player(g).ShotType));
            game.Hold(Keys.Right, true);
            game.WaitFor(g => Player(g).ShotType == ShotType.Shower, 120);
            game.Hold(Keys.Right, false);
            game.Frames(2);
            // The floor started with two changers; one left means the picked one was taken off
            // Items.
            Assert.Equal(1, game.Run(g => CurrentFloor(g).Items.OfType<ShotChanger>().Count()));
        }

        [Fact]
        public void ATriggerWithoutAFloorStartsTheWaterGivenItsID()
        {
            Start("1-1-3");
            Place(540, 392);
            // Picks the water whose TriggerID is W1; the trigger crossed by walking right from x
            // 540 carries that ID.
            Water water = game.Run(g => CurrentFloor(g).Gimmicks.OfType<Water>().Single(w => w.TriggerID == "W1"));
            Assert.False(GameFixture.Private<bool>(water, "IsStarted"));
            game.Hold(Keys.Right, true);
            game.WaitFor(g => GameFixture.Private<bool>(water, "IsStarted"), 60);
            game.Hold(Keys.Right, false);
        }

        [Fact]
        public void FallingIntoAHoleCostsALifeAndRestartsTheFloor()
        {
            Start("1-1-2");
            Place(1090, 392);
            Floor before = game.Run(g => CurrentFloor(g));
            // PlayerNum is read as the number of lives before the fall.
            int lives = game.Run(g => Player(g).PlayerNum);
            game.Hold(Keys.Left, true);
            game.WaitFor(g => Player(g).IsDead, 120);
            game.Hold(Keys.Left, false);
            // A restart loads a new Floor object, so waiting for a different reference waits for
            // the restart.
            game.WaitFor(g => CurrentFloor(g) != before, 200);
            Landed();
            game.Run(g =>
            {
                Player p = Player(g);
                Assert.Equal("1-1-2", CurrentFloor(g).FloorName);
                Assert.Equal(lives - 1, p.PlayerNum);
                Assert.False(p.IsDead);
                // The floor is the restart floor, so the player stands at its MidPoint.
                Assert.Equal(216, p.Pos.X, 1);
            });
        }

        [Fact]
        public void ShotsFiredUnderWaterAreSlowedAndOnesAboveAreNot()
        {
            Start("1-1-1");
            game.Run(g =>
            {
                Floor f = CurrentFloor(g);
                Water water = f.Gimmicks.OfType<Water>().Single();
                // Two points 120 right of the water's Pos, one 20 up and one 200 up; the test
                // expects the first to count as under the water and the second not.
                Vector2 under = water.Pos + new Vector2(120, -20), above = water.Pos + new Vector2(120, -200);
                foreach (DropType type in new[] { DropType.Normal, DropType.Spread, DropType.Snipe, DropType.Shower })
                {
                    f.DropFactory.CreateDrop(type, under, new Vector2(10, 0), 0, Player(g));
                    // Each new drop goes at the end of Drops; a horizontal speed of 10 under water
                    // must come out as 4, to three decimal places.
                    Assert.Equal(4, f.Drops.Last.Value.V.X, 3);
                    f.DropFactory.CreateDrop(type, above, new Vector2(10, 0), 0, Player(g));
                    Assert.Equal(10, f.Drops.Last.Value.V.X, 3);
                }
            });
        }

        /// <summary>Sound instances MonoGame is playing; a cue's state is shared by every cue of its name, so it can't tell.</summary>
        static int PlayingSounds()
        {
            // Reads the private static _playingInstances list of MonoGame's
            // SoundEffectInstancePool by reflection, so a change to that name inside MonoGame
            // breaks this helper.
            System.Reflection.FieldInfo field = typeof(SoundEffect).Assembly.GetType("Microsoft.Xna.Framework.Audio.SoundEffectInstancePool")
                .GetField("_playingInstances", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            return ((System.Collections.Generic.List<SoundEffectInstance>)field.GetValue(null)).Count(i => i.State == SoundState.Playing);
        }

        [Fact]
        public void ANewShakeStopsTheSoundOfTheShakeBeforeIt()
        {
            Start("1-1-1");
            game.Run(g =>
            {
                Camera camera = CurrentFloor(g).Camera;
                int before = PlayingSounds();
                // Two shakes with the same arguments; only one more instance playing than before
                // means the second shake stopped the first one's sound.
                camera.StartShaking(10, 0.5f, 0, 3);
                camera.StartShaking(10, 0.5f, 0, 3);
                Assert.Equal(before + 1, PlayingSounds());
            });
        }
    }
}
