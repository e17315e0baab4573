/*
 * A Token that can ride a chain of Plate segments. While FollowingPlate is set, Distance along the
 * plate sets Pos, RelativeV sets V along the plate's direction, and gravity is skipped. Without a
 * plate the token moves and falls as a plain Token. Land attaches to a plate, TakeOff and Jump
 * detach, and Push moves the walker out of collisions.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MissionToDepths.Action.Token.Draw;

namespace MissionToDepths.Action.Token
{
    class Walker : Token
    {
        private Plate mFollowingPlate;
        private float mDistance;
        private float mRelativeV;

        public Plate FollowingPlate
        {
            get { return mFollowingPlate; }
            private set { mFollowingPlate = value; }
        }

        /// <summary>
        /// Reads -1 when not on a plate. Setting it recomputes Pos: past the end it extends
        /// horizontally from End, before the start it extends horizontally back from Start, and
        /// otherwise it follows Orientation. It then lifts Pos by Rect.Y + Rect.Height so the
        /// rectangle's bottom rests on the line. With Rect.Y -32 and Height 32 the lift is 0.
        /// </summary>
        public float Distance
        {
            get
            {
                if (FollowingPlate == null)
                    return -1;

                return mDistance;
            }
            private set
            {
                mDistance = value;
                if (FollowingPlate != null)
                {
                    if (value > FollowingPlate.Length)
                    {
                        Pos = FollowingPlate.End + new Vector2(value - FollowingPlate.Length, 0);
                    }
                    else if (value < 0)
                    {
                        Pos = FollowingPlate.Start - new Vector2(-value, 0);
                    }
                    else
                    {
                        Pos = FollowingPlate.Start + value * FollowingPlate.Orientation;
                    }
                    Pos -= new Vector2(0, Rect.Y + Rect.Height);
                }
            }
        }

        /// <summary>
        /// Reading it throws when not on a plate. The setter reads Distance to choose a horizontal
        /// or along-plate velocity, so Distance must already be set; Land keeps that order.
        /// </summary>
        public float RelativeV
        {
            get
            {
                if (FollowingPlate == null)
                {
                    throw new NotSupportedException("");
                }
                return mRelativeV;
            }
            protected set
            {
                mRelativeV = value;
                if (FollowingPlate != null)
                {
                    if (Distance < 0 || Distance > FollowingPlate.Length)
                    {
                        V = RelativeV * new Vector2(1, 0);
                    }
                    else
                    {
                        V = RelativeV * FollowingPlate.Orientation;
                    }
                }
            }
        }

        public Walker(Floor floor, Vector2 pos, string name, bool isFacingRight)
            : base(floor, pos, name, isFacingRight)
        {
        }

        protected override void Fall()
        {
            if (FollowingPlate == null)
                base.Fall();
        }

        protected override void Move()
        {
            if (FollowingPlate == null)
            {
                base.Move();
                return;
            }
            MoveOnPlate();
        }

        /// <summary>
        /// Crosses only to neighbours whose Vec.X is positive. Otherwise the walker slides
        /// horizontally past the end and takes off once the overhang exceeds -Rect.X. With Length
        /// 100, Distance 117 and Rect.X -16, the remainder 17 &gt; 16 triggers TakeOff.
        /// </summary>
        private void MoveOnPlate()
        {
            Distance += RelativeV;
            float remain = Distance - FollowingPlate.Length;
            if (remain > 0)
            {
                if (FollowingPlate.Next != null && FollowingPlate.Next.Vec.X > 0)
                {
                    FollowingPlate = FollowingPlate.Next;
                    // The overshoot carries onto the next plate, so no movement is lost.
                    Distance = remain;
                }
                else if (remain > -Rect.X)
                {
                    TakeOff();
                }
            }
            else if (Distance < 0)
            {
                if (FollowingPlate.Prev != null && FollowingPlate.Prev.Vec.X > 0)
                {
                    FollowingPlate = FollowingPlate.Prev;
                    // Distance is negative here, so -3 on a previous plate of length 50 lands at
                    // 47.
                    Distance = FollowingPlate.Length + Distance;
                }
                else if (-Distance > Rect.X + Rect.Width)
                {
                    TakeOff();
                }
            }
        }

        /// <summary>
        /// Same stepping as MoveOnPlate, but it follows any neighbour plate whatever its direction.
        /// </summary>
        protected void MoveOnAllPlate()
        {
            Distance += RelativeV;
            float remain = Distance - FollowingPlate.Length;
            if (remain > 0)
            {
                if (FollowingPlate.Next != null)
                {
                    FollowingPlate = FollowingPlate.Next;
                    Distance = remain;
                }
                else if (remain > -Rect.X)
                {
                    TakeOff();
                }
            }
            else if (Distance < 0)
            {
                if (FollowingPlate.Prev != null)
                {
                    FollowingPlate = FollowingPlate.Prev;
                    Distance = FollowingPlate.Length + Distance;
                }
                else if (-Distance > Rect.X + Rect.Width)
                {
                    TakeOff();
                }
            }
        }

        /// <summary>
        /// t1 is the fraction along the plate, so Length 80 and t1 0.25 give Distance 20. The
        /// current horizontal speed becomes the along-plate speed.
        /// </summary>
        virtual public void Land(Plate plate, float t1, float t2)
        {
            FollowingPlate = plate;
            Distance = plate.Length * t1;
            RelativeV = V.X;
        }

        virtual public void TakeOff()
        {
            FollowingPlate = null;
        }

        protected void Jump(Vector2 v)
        {
            // Detaching first means Fall and Move treat the walker as free from the next Update
            // on.
            TakeOff();
            V = v;
        }

        virtual public void Push(Vector2 vec, Plate plate)
        {
            if (vec.Y == 0)
            {
                if (FollowingPlate == null)
                {
                    Pos += vec;
                    V = new Vector2(0, V.Y);
                }
                else
                {
                    // A horizontal shift is scaled by Length / Vec.X into plate distance. On a
                    // plate with Vec (30,40) and Length 50, a push of 6 moves the walker 10 along
                    // it. A non-horizontal push while on a plate changes nothing.
                    Distance += vec.X * FollowingPlate.Length / FollowingPlate.Vec.X;
                    RelativeV = 0;
                }
            }
            else
            {
                if (FollowingPlate == null)
                {
                    Pos += vec;
                    Vector2 a = plate.Vec;
                    // Projects V onto the plate direction, which removes the part pushing into the
                    // plate. For a = (1,0) and V = (3,5) the result is (3,0).
                    V = Dot(a, V) / (a.X * a.X + a.Y * a.Y) * a;
                }
            }
        }

        private float Dot(Vector2 a, Vector2 b)
        {
            return a.X * b.X + a.Y * b.Y;
        }
    }
}
