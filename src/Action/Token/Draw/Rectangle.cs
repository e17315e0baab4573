/*
 * An oriented rectangular hit shape attached to a Sprite. Its size follows the parent's Scale, and
 * its edges turn with Angle. When the parent token faces left, the X components of the edges are
 * mirrored. DrawCollision outlines it as a closed red line strip relative to the camera. Circle
 * tests go to Shape's static helper. Rectangle-against-rectangle overlap is found by testing five
 * sample points of the smaller-area rectangle (its four corners and its centre) against the larger
 * one.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionToDepths.Action.Token.Draw
{
    class Rectangle : Shape
    {

        /// <summary>
        /// Unscaled size given at construction. Width and Height multiply it by the parent scale,
        /// so mWidth 20 with Scale.X 1.5 gives Width 30.
        /// </summary>
        private int mWidth;
        private int mHeight;

        // 図形のスケールに比例して変化する値
        public float Width
        {

            get
            {
                return this.mWidth * Parent.Scale.X;
            }
        }

        public float Height
        {

            get
            {
                return this.mHeight * Parent.Scale.Y;
            }
        }
		
		public Rectangle(Sprite parent, string id, Vector2 pos, bool colPlayer, bool colBullet, bool colStep, int width, int height)

			: base(parent, id, pos, colPlayer, colBullet, colStep)
		{

            this.mWidth = width;
            this.mHeight = height;

            // Holds five vertices: the four corners plus a repeat of the first, so the line strip
            // closes back on itself.
            this.vertexBuffer = new VertexBuffer(Parent.ParentToken.Floor.Game.GraphicsDevice, typeof(VertexPositionColor), 5, BufferUsage.None);
		}

        /// <summary>
        /// あたり判定の表示
        /// </summary>
        public override void DrawCollision(GraphicsDevice graphicDevice, BasicEffect basicEffect)
        {

            Color color = Color.Red;
            // Is +1 or -1 and multiplies every X offset below, so a left-facing token's box
            // extends to the left of Pos.
            int dirRight = Parent.ParentToken.IsFacingRight == true ? 1 : -1;

            //表示するポリゴン情報を作る
            VertexPositionColor[] polygonVertex = new VertexPositionColor[5];
            polygonVertex[0] = new VertexPositionColor(new Vector3(Pos - this.Floor.Camera.DrawBase, 0), color);
            // Corner 1 lies one Width along the Angle direction from the origin corner. Corner 3
            // lies one Height along the perpendicular.
            polygonVertex[1] = new VertexPositionColor(new Vector3(Pos - this.Floor.Camera.DrawBase + new Vector2(dirRight * Width *(float)Math.Cos(Angle), Width * (float)Math.Sin(Angle)), 0), color);
            polygonVertex[3] = new VertexPositionColor(new Vector3(Pos - this.Floor.Camera.DrawBase + new Vector2(-dirRight * Height *(float)Math.Sin(Angle), Height * (float)Math.Cos(Angle)), 0), color);
            // Completes the parallelogram as corner3 + corner1 - corner0. It must run after 1 and
            // 3 are set, and the 0-1-2-3 order walks around the edge instead of crossing it.
            polygonVertex[2] = new VertexPositionColor(polygonVertex[3].Position + polygonVertex[1].Position - polygonVertex[0].Position, color);
            polygonVertex[4] = polygonVertex[0];

            vertexBuffer.SetData(polygonVertex);

            graphicDevice.SetVertexBuffer(vertexBuffer);

            foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Four line-strip primitives over five vertices draw the four edges.
                graphicDevice.DrawPrimitives(PrimitiveType.LineStrip, 0, 4);
            }
        }


        public override bool Collision(Circle circle)
        {

            return Shape.Collision(this, circle);
        }

        public override bool Collision(Rectangle rect)
        {

            // 判定が必要な矩形の面積が小さいほうを先に配置 ~ 下にある条件の計算時間短縮
            if (this.Width * this.Height < rect.Width * rect.Height)
            {

                return rect.Collision(this);
            }
            else
            {


                // Edge vectors of the other rectangle, built the same way as in DrawCollision,
                // including the left-facing mirror below.
                Vector2 RectXVector = new Vector2(rect.Width * (float)Math.Cos(rect.Angle), rect.Width * (float)Math.Sin(rect.Angle));
                Vector2 RectYVector = new Vector2(-rect.Height * (float)Math.Sin(rect.Angle), rect.Height * (float)Math.Cos(rect.Angle));

                if (!rect.Parent.ParentToken.IsFacingRight)
                {
                    RectXVector.X = -RectXVector.X;
                    RectYVector.X = -RectYVector.X;
                }

                // 相性対象の矩形の頂点座標
                Vector2[] RectPosArray = new Vector2[5];
                RectPosArray[0] = rect.Pos; // 左上
                RectPosArray[1] = rect.Pos + RectXVector; // 右上
                RectPosArray[2] = rect.Pos + RectYVector; // 左下
                RectPosArray[3] = rect.Pos + RectXVector + RectYVector; // 右下
                // The midpoint of the diagonal between the two opposite corners is the centre.
                RectPosArray[4] = (RectPosArray[0] + RectPosArray[3]) / 2; // 中央

                foreach (Vector2 vector in RectPosArray)
                {
                    // Returns at the first sampled point found inside this rectangle.
                    if (Shape.Collision(this, vector))
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
