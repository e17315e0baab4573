/*
 * Circular hit area tied to a Sprite. It collides with another circle when the two centres are
 * closer than the sum of their radii. Rectangle tests go to the shared Shape routine. For
 * debugging it draws a red hexagon outline at its world position, shifted by the camera's
 * DrawBase.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionToDepths.Action.Token.Draw
{
    /// <summary>当たり判定を集めた円を表すクラス</summary>
    class Circle : Shape
    {

        /// <summary>RelativeなRadiusかもしれない</summary>
        float mRadius;
        public float Radius { get { return mRadius; } }

        public Circle(Sprite parent, string id, Vector2 pos, bool colPlayer, bool colBullet, bool colStep, float radius)
            : base(parent, id, pos, colPlayer, colBullet, colStep)
        {
            mRadius = radius;
            // Seven vertices: the six hexagon corners, plus the first corner repeated at the end
            // so that a six-segment line strip closes the outline.
            vertexBuffer = new VertexBuffer(parent.ParentToken.Floor.Game.GraphicsDevice, typeof(VertexPositionColor), 7, BufferUsage.None);
        }

        public override void DrawCollision(GraphicsDevice graphicDevice, BasicEffect basicEffect)
        {
            Color color = Color.Red;
            
            // バッファ用配列
            var vertex = new VertexPositionColor[7];
            // 上側の頂点座標
            vertex[0] = new VertexPositionColor(new Vector3(this.Pos - this.Floor.Camera.DrawBase + new Vector2(Radius, 0), 0), color);
            vertex[3] = new VertexPositionColor(new Vector3(this.Pos - this.Floor.Camera.DrawBase - new Vector2(Radius, 0), 0), color);

            vertex[6] = vertex[0];
            // 1.73 approximates √3, which puts the corners at 60° steps; e.g. Radius 10 puts
            // vertex 1 at centre + (5, 8.65) and vertex 2 at centre + (-5, 8.65).
            vertex[1] = new VertexPositionColor(vertex[0].Position + new Vector3(-Radius / 2, Radius * 1.73f / 2, 0), color);
            vertex[2] = new VertexPositionColor(vertex[1].Position + new Vector3(-Radius, 0, 0), color);
            vertex[5] = new VertexPositionColor(vertex[0].Position + new Vector3(-Radius / 2, -Radius * 1.73f / 2, 0), color);
            vertex[4] = new VertexPositionColor(vertex[5].Position + new Vector3(-Radius, 0, 0), color);

            vertexBuffer.SetData(vertex);
            graphicDevice.SetVertexBuffer(vertexBuffer);

            // エフェクトを通して図形を描画する
            foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // 描画コマンド
                graphicDevice.DrawPrimitives(PrimitiveType.LineStrip, 0, 6);
            }
        }

        public override bool Collision(Circle circle)
        {
            // The comparison is strict, so circles that only touch do not collide; e.g. centres 10
            // apart with radii 4 and 6 give false.
            return ((circle.Pos - this.Pos).Length() < circle.Radius + this.Radius);
        }

        public override bool Collision(Rectangle rect)
        {
            return Collision(rect, this);
        }
    }
}
