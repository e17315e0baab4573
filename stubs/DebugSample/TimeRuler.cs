// Stand-in for the TimeRuler of XNA's Runtime Debug System sample, which no package registry serves.
// Written from its callers only (GameMain, ActDebugManager): it times each span marked between
// BeginMark and EndMark in a frame and, while visible, draws last frame's spans as coloured bars
// (one row per mark, the bar's width being its share of a 60 fps frame).
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;

namespace DebugSample
{
    public class TimeRuler : DrawableGameComponent
    {
        class Mark
        {
            public string Name;
            public Color Color;
            public double Begin;
            public double End = -1;
        }

        const double FrameMilliseconds = 1000.0 / 60.0;
        const int BarWidth = 400;
        const int BarHeight = 8;

        readonly Stopwatch stopwatch = new Stopwatch();
        List<Mark> currentMarks = new List<Mark>();
        List<Mark> lastMarks = new List<Mark>();

        public TimeRuler(Game game)
            : base(game)
        {
            DrawOrder = int.MaxValue;
        }

        /// <summary>Closes the frame that was being measured and starts a new one.</summary>
        public void StartFrame()
        {
            List<Mark> finished = currentMarks;
            currentMarks = lastMarks;
            currentMarks.Clear();
            lastMarks = finished;
            stopwatch.Restart();
        }

        public void BeginMark(string name, Color color)
        {
            currentMarks.Add(new Mark { Name = name, Color = color, Begin = stopwatch.Elapsed.TotalMilliseconds });
        }

        public void EndMark(string name)
        {
            for (int i = currentMarks.Count - 1; i >= 0; i--)
            {
                if (currentMarks[i].Name == name && currentMarks[i].End < 0)
                {
                    currentMarks[i].End = stopwatch.Elapsed.TotalMilliseconds;
                    return;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            DebugManager debugManager = (DebugManager)Game.Services.GetService(typeof(DebugManager));
            int left = (GraphicsDevice.Viewport.Width - BarWidth) / 2;
            int top = GraphicsDevice.Viewport.Height - 16 - BarHeight * lastMarks.Count;

            debugManager.SpriteBatch.Begin();
            debugManager.SpriteBatch.Draw(debugManager.WhiteTexture,
                new Rectangle(left, top, BarWidth, BarHeight * lastMarks.Count), Color.Black * 0.5f);
            for (int i = 0; i < lastMarks.Count; i++)
            {
                Mark mark = lastMarks[i];
                if (mark.End < 0) continue;
                int x = (int)(BarWidth * mark.Begin / FrameMilliseconds);
                int width = System.Math.Max(1, (int)(BarWidth * (mark.End - mark.Begin) / FrameMilliseconds));
                debugManager.SpriteBatch.Draw(debugManager.WhiteTexture,
                    new Rectangle(left + x, top + BarHeight * i, width, BarHeight), mark.Color);
            }
            debugManager.SpriteBatch.End();
        }
    }
}
