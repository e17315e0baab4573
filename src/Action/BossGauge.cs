/*
 * Draws a boss life bar that fills leftward from a fixed screen point. It is built from five
 * textures loaded when the gauge is created: a right cap, tiled segment backs and frames,
 * one-pixel fill columns and a left cap. The filled length is the boss's life scaled onto 500
 * pixels.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MissionToDepths.Action.Token.Enemy.Boss;

namespace MissionToDepths.Action
{
    class BossGauge
    {
        Floor Floor;

        private Boss mBoss;
        public Boss Boss
        {
            get { return mBoss; }
            private set { mBoss = value; }
        }

        Texture2D Back;
        Texture2D Naka;
        Texture2D Right;
        Texture2D Left;
        Texture2D Line;

        public BossGauge(Floor floor, Boss boss)
        {
            Floor = floor;
            Boss = boss;
            Back = Floor.Content.Load<Texture2D>("Action\\BossGauge\\boss_life_back");
            Naka = Floor.Content.Load<Texture2D>("Action\\BossGauge\\boss_life_naka");
            Right = Floor.Content.Load<Texture2D>("Action\\BossGauge\\boss_life_right");
            Left = Floor.Content.Load<Texture2D>("Action\\BossGauge\\boss_life_left");
            Line = Floor.Content.Load<Texture2D>("Action\\BossGauge\\boss_life_line");
        }

        /// <summary>
        /// Begins and ends the batch itself, so the caller must not have spriteBatch already begun.
        /// Submission order sets the layering: each segment's back goes first, then its fill
        /// columns, then its frame on top.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            Vector2 basePos = new Vector2(770, 520);
            Color col = Color.White * 0.5f;

            spriteBatch.Begin();

            spriteBatch.Draw(Right, basePos, Color.White);

            for (int i = 1; i <= 500 / Naka.Width; i++)
            {
                spriteBatch.Draw(Back, basePos - new Vector2(Naka.Width * i, 0), col);
                for (int j = 1; j <= Naka.Width; j++)
                {
                    // Column k, counted leftward from the right cap, is lit when k < 500 * Life /
                    // MaxLife. With Life 30 of 100 the limit is 150, so columns 1 to 149 draw. The
                    // first column stays lit while Life is above zero, so a sliver remains
                    // visible.
                    if (Naka.Width * (i - 1) + j < 500 * Boss.Life / Boss.MaxLife || (i == 1 && j == 1 && Boss.Life > 0))
                        spriteBatch.Draw(Line, basePos - new Vector2(Naka.Width * (i - 1) + j, 0), Color.White);
                }
                spriteBatch.Draw(Naka, basePos - new Vector2(Naka.Width * i, 0), Color.White);
            }

            spriteBatch.Draw(Left, basePos - new Vector2(500 + Left.Width, 0), Color.White);
            
            spriteBatch.End();
        }
    }
}
