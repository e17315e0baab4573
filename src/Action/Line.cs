/*
 * Stores a 2D segment as a start point plus a direction vector. End, Length, Orientation and
 * Center are computed from those two values on every read. Subclasses move or reshape it through
 * the protected setters.
 */
using System;
using Microsoft.Xna.Framework;

namespace MissionToDepths.Action
{
    class Line
    {
        private Vector2 mStart;

        public Vector2 Start
        {
            get { return mStart; }
            protected set { mStart = value; }
        }

        public Vector2 End
        {
            get { return Start + Vec; }
        }

        private Vector2 mVec;

        public Vector2 Vec
        {
            get { return mVec; }
            protected set { mVec = value; }
        }

        public float Length
        {
            get { return Vec.Length(); }
        }

        public Vector2 Orientation   //単位方向ベクトル
        {
            get { return Vec / Vec.Length(); }
        }

        public Vector2 Center
        {
            get { return (Start + End) / 2; }
            // Moves the segment without changing its vector. For a line from (0,0) to (4,2),
            // setting Center to (10,10) makes Start (8,9) and End (12,11).
            protected set { Start = value - Vec / 2; }
        }

        public Line(Vector2 start, Vector2 end)
        {
            Init(start, end);
        }

        public Line(float sx, float sy, float ex, float ey)
        {
            Init(new Vector2(sx, sy), new Vector2(ex, ey));
        }

        private void Init(Vector2 start, Vector2 end)
        {
            Start = start;
            Vec = end - start;
        }
    }
}
