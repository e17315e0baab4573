using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MissionToDepths.Tests
{
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }

    /// <summary>
    /// Runs the real GameMain (debug mode) with its own loop on one thread, as Program does, under the
    /// display that xvfb-run gives. Test code runs on that thread between frames.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        class Driver : GameComponent
        {
            readonly GameFixture fixture;
            public Driver(Game game, GameFixture fixture) : base(game) { this.fixture = fixture; }
            public override void Update(GameTime gameTime)
            {
                fixture.Frame++;
                while (fixture.work.TryDequeue(out System.Action action)) action();
            }
        }

        readonly ConcurrentQueue<System.Action> work = new ConcurrentQueue<System.Action>();
        readonly Thread thread;
        Exception crash;
        internal GameMain Game;
        internal long Frame;

        public GameFixture()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Directory.CreateDirectory("ss");
            File.Delete("data.sav");
            thread = new Thread(() =>
            {
                try
                {
                    Game = new GameMain(true, false);
                    Game.IsFixedTimeStep = false;
                    Game.Components.Add(new Driver(Game, this));
                    Game.Run();
                }
                catch (Exception e) { crash = e; }
            });
            thread.Start();
            Run(g => { });
        }

        /// <summary>Runs f on the game thread before the next frame and returns its result.</summary>
        internal T Run<T>(Func<GameMain, T> f)
        {
            T result = default(T);
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            work.Enqueue(() => { try { result = f(Game); } catch (Exception e) { error = e; } done.Set(); });
            while (!done.Wait(100))
            {
                if (crash != null) ExceptionDispatchInfo.Capture(crash).Throw();
                if (!thread.IsAlive) throw new InvalidOperationException("the game has stopped");
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        internal void Run(System.Action<GameMain> f) { Run<bool>(g => { f(g); return true; }); }

        internal void Frames(int n)
        {
            long end = Run(g => Frame) + n;
            while (Run(g => Frame) < end) { }
        }

        /// <summary>Runs frames until the condition holds; fails after maxFrames.</summary>
        internal void WaitFor(Func<GameMain, bool> condition, int maxFrames = 600)
        {
            long end = Run(g => Frame) + maxFrames;
            while (!Run(condition))
            {
                Assert.True(Run(g => Frame) < end, "condition not met within " + maxFrames + " frames");
            }
        }

        /// <summary>Switches to a new scene and event script the way GameMain.Update and the scene commands do.</summary>
        internal void Enter(Func<GameMain, MissionToDepths.Scene.Scene> make, string script)
        {
            Run(g =>
            {
                MissionToDepths.Scene.Scene scene = make(g);
                PropertyInfo current = typeof(GameMain).GetProperty("CurrentScene");
                g.Effects.Clear(); g.CreateEffects.Clear();
                g.CurrentScene.Dispose();
                current.SetValue(g, scene);
                scene.LoadContent();
                g.Light.SetIntensity(1);
                g.EventManager.LoadEventScript(script);
            });
            Frames(2);
        }

        /// <summary>Reads a private field, for checks on state the game keeps to itself.</summary>
        internal static T Private<T>(object owner, string field)
        {
            for (Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
                if (f != null) return (T)f.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, field);
        }

        /// <summary>The keys MonoGame reads as held; change it only on the game thread.</summary>
        internal static List<Keys> HeldKeys
        {
            get { return (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        /// <summary>Holds a key for some frames as the keyboard would, then lets it go for one.</summary>
        internal void Press(Keys key, int frames = 2)
        {
            Run(g => HeldKeys.Add(key));
            Frames(frames);
            Run(g => { HeldKeys.Remove(key); });
            Frames(2);
        }

        internal void Hold(Keys key, bool down)
        {
            Run(g => { if (down) HeldKeys.Add(key); else HeldKeys.Remove(key); });
        }

        public void Dispose()
        {
            if (thread.IsAlive)
            {
                work.Enqueue(() => Game.Exit());
                thread.Join(10000);
            }
        }
    }
}
