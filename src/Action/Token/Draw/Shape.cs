using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionToDepths.Action.Token.Draw
{
    /// <summary>当たり判定を集めた図形を表すクラス</summary>
    abstract class Shape
    {

        #region メンバ

        /// <summary>紐づけられるSpriteのインスタンス</summary>
        protected Sprite mParent;

        /// <summary>Parentの座標を始点とした支点へのベクトル</summary>
        protected Vector2 RelativePos;

        /// <summary>なんか知らんけど、Shapeにも頂点を置かんとアカン</summary>
        protected VertexBuffer vertexBuffer;

        #endregion

        #region プロパティ

        public Sprite Parent
        {
            protected set { mParent = value; }
            get { return mParent; }
        }
        protected Floor Floor { get { return Parent.ParentToken.Floor; } }
        string mID = "";
        public string ID
        {
            private set { mID = value; }
            get { return mID; }
        }
        private bool mCollisionPlayer = true;
        public bool CollisionPlayer { get { return mCollisionPlayer; } }
        private bool mCollisionBullet = true;
        public bool CollisionBullet { get { return mCollisionBullet; } }
        private bool mCollisionStep = true;
        public bool CollisionStep { get { return mCollisionStep; } }
        private bool mIsEnabled = true;
        public bool IsEnabled
        {
            private set { mIsEnabled = value; }
            get { return mIsEnabled; }
        }
        /// <summary>支点のワールド座標</summary>
        public Vector2 Pos
        {
            get
            {
                int direction = Parent.ParentToken.IsFacingRight ? 1 : -1;
                // Rotates the relative offset by the parent angle, scaled per axis; when facing
                // left the X offset and the angle sign are both negated, mirroring the shape.
                return Parent.Pos + new Vector2(
                    (float)(Math.Cos(Parent.Angle) * direction * RelativePos.X * Parent.Scale.X - Math.Sin(direction * Parent.Angle) * RelativePos.Y * Parent.Scale.Y),
                    (float)(Math.Sin(direction * Parent.Angle) * direction * RelativePos.X * Parent.Scale.X + Math.Cos(Parent.Angle) * RelativePos.Y * Parent.Scale.Y));
            }
        }
        /// <summary>ParentのAngle</summary>
        public float Angle { get { return Parent.Angle; } }

        #endregion

        #region メソッド

        /// <summary>Constructor</summary>
        public Shape(Sprite parent, string id, Vector2 relPos, bool colPlayer, bool colBullet, bool colStep)
        {
            Parent = parent;
            ID = id;
            RelativePos = relPos;
            mCollisionPlayer = colPlayer;
            mCollisionBullet = colBullet;
            mCollisionStep = colStep;
        }

        /// <summary>指定のShapeに引数のCircleが当たっていたらtrueを返す</summary>
        protected static bool Collision(Rectangle rect, Circle circle)
        {
            // 中心位置を求める
            Vector2 center = circle.Pos - rect.Pos;
            // When facing left the rectangle extends leftwards from Pos, so Width is applied with
            // direction = -1.
            int direction = rect.Parent.ParentToken.IsFacingRight?1:-1;
            // Rotates the circle centre by -direction * Angle around rect.Pos (a mirrored rectangle is
            // turned the other way), putting it in the rectangle's unrotated frame before the
            // axis tests.
            Vector2 c = new Vector2(
                (center.X * (float)Math.Cos(-direction * rect.Angle) - center.Y * (float)Math.Sin(-direction * rect.Angle)),
                (center.X * (float)Math.Sin(-direction * rect.Angle) + center.Y * (float)Math.Cos(-direction * rect.Angle))
            ) + rect.Pos;
            

            // 矩形の内部にいる場合
            if ((c.X - rect.Pos.X) * (c.X - (rect.Pos.X + direction * rect.Width)) < 0 && (c.Y - rect.Pos.Y) * (c.Y - (rect.Pos.Y + rect.Height)) < 0)
            {
                // A product below zero means the point lies strictly between the two edges on that
                // axis; points exactly on an edge fall through to the distance test.
                return true;
            }

            // 最近傍点を求める
            Vector2 closestPos = c;

            // 座標Xが右側にはみ出ている
            if (direction * c.X > direction * (rect.Pos.X + direction * rect.Width))
            {
                // Clamp to the nearest edge on X; with a left-facing rectangle the comparisons are
                // multiplied by direction, so both branches depend on it.
                closestPos.X = rect.Pos.X + direction * rect.Width;
            }
            // 座標Xが左側にはみ出ている
            else if (direction * c.X < direction * rect.Pos.X)
            {
                closestPos.X = rect.Pos.X;
            }

            // 座標Yが上側にはみ出ている
            if (c.Y > rect.Pos.Y + rect.Height)
            {
                closestPos.Y = rect.Pos.Y + rect.Height;
            }
            // 座標Yが下側にはみ出ている
            else if (c.Y < rect.Pos.Y)
            {
                closestPos.Y = rect.Pos.Y;
            }

            // 円の半径より短ければ当たっている
            if ((c - closestPos).Length() < circle.Radius)
            {
                // Strictly less than Radius, so a circle that only touches the edge does not count
                // as a hit.
                return true;
            }

            return false;
        }
        /// <summary>指定のShapeに引数のPositionが含まれていたらtrueを返す</summary>
        protected static bool Collision(Rectangle rect, Vector2 pos)
        {
            // wx and hy are the rectangle's width and height edges rotated by Angle; the point is
            // projected onto each.
            Vector2 wx = new Vector2(rect.Width * (float)Math.Cos(rect.Angle), rect.Width * (float)Math.Sin(rect.Angle));
            Vector2 hy = new Vector2(-rect.Height * (float)Math.Sin(rect.Angle), rect.Height * (float)Math.Cos(rect.Angle));
            Vector2 AP = pos - rect.Pos;
            if (!rect.Parent.ParentToken.IsFacingRight)
            {
                wx.X = -wx.X;
                hy.X = -hy.X;
            }
            // widthFraction and heightFraction are the point's position along each edge as a
            // fraction: 0 at Pos, 1 at the far edge. Both must lie strictly inside 0..1. Width or
            // Height of zero makes these divide by zero.
            float widthFraction = Vector2.Dot(wx, AP) / Vector2.Dot(wx, wx);
            float heightFraction = Vector2.Dot(hy, AP) / Vector2.Dot(hy, hy);
            return (widthFraction > 0 && widthFraction < 1 && heightFraction > 0 && heightFraction < 1);
        }
        public bool Collision(Shape shape)
        {
            // Any shape that is not a Circle is cast to Rectangle; a null argument ends up in the
            // Rectangle overload.
            if (shape is Circle) return this.Collision(shape as Circle);
            else return this.Collision(shape as Rectangle);
        }

        /// <summary>当たり判定を有効にする</summary>
        public void Enable() { IsEnabled = true; }

        /// <summary>当たり判定を無効にする</summary>
        public void Disable() { IsEnabled = false; }

        #endregion

        /// <summary>当たり判定をデバッグ表示するためのメソッド</summary>
        public abstract void DrawCollision(GraphicsDevice graphicDevice, BasicEffect basicEffect);
        public abstract bool Collision(Circle circle);
        public abstract bool Collision(Rectangle rect);

    }
}
