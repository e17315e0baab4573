/*
 * Loads the heads-up display textures and fonts once, through the floor's content manager, when
 * the object is built. Each Draw call then reads the floor's player state and renders a coin
 * counter, three hearts, a player-count panel, the current shot icon and the two numbers. Every
 * position is an offset from one fixed top-left anchor.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MissionToDepths.Action.Token;

namespace MissionToDepths.Action
{
    class Gauge
    {
        private Floor Floor;
        private Texture2D CoinGauge;
        /// <summary>
        /// Index 0 is drawn for a life slot the player still has and index 1 for a lost one, as
        /// chosen in Draw.
        /// </summary>
        private Texture2D[] LifeGauge = new Texture2D[2];
        /// <summary>
        /// Draw looks up the player's current shot type with the indexer, so every shot type the
        /// player can hold needs an entry here or KeyNotFoundException is thrown.
        /// </summary>
        private Dictionary<ShotType, Texture2D> ShotGauge = new Dictionary<ShotType, Texture2D>();
        private Texture2D PlayerNumGauge;
        private SpriteFont CoinFont;
        private SpriteFont PlayerNumFont;

        //コンストラクタ
        public Gauge(Floor floor)
        {
            Floor = floor;
            CoinGauge = Floor.Content.Load<Texture2D>(@"Action\Gauge\Coin\counter");
            LifeGauge[0] = Floor.Content.Load<Texture2D>(@"Action\Gauge\Life\heart_small");
            LifeGauge[1] = Floor.Content.Load<Texture2D>(@"Action\Gauge\Life\heart_small_black");
            ShotGauge.Add(ShotType.Normal, Floor.Content.Load<Texture2D>(@"Action\Gauge\Shot\normal"));
            ShotGauge.Add(ShotType.Spread, Floor.Content.Load<Texture2D>(@"Action\Gauge\Shot\3way"));
            ShotGauge.Add(ShotType.Shower, Floor.Content.Load<Texture2D>(@"Action\Gauge\Shot\shower"));
            ShotGauge.Add(ShotType.Snipe, Floor.Content.Load<Texture2D>(@"Action\Gauge\Shot\rifle"));
            ShotGauge.Add(ShotType.Grenade, Floor.Content.Load<Texture2D>(@"Action\Gauge\Shot\grenade"));
            PlayerNumGauge = Floor.Content.Load<Texture2D>(@"Action\Gauge\PlayerNum\zankikakeru");
            CoinFont = Floor.Content.Load<SpriteFont>(@"Action\Gauge\CoinFont");
            PlayerNumFont = Floor.Content.Load<SpriteFont>(@"Action\Gauge\PlayerNumFont");
        }

        //描画
        public void Draw(SpriteBatch spriteBatch)
        {
            // All positions hang off LeftCorner, so moving it moves the whole display; a coin
            // count of 10 or more is drawn 11 pixels further left (x offset -14 instead of -3) to
            // fit the extra digit.
            Vector2 LeftCorner = new Vector2(50, 50);
            Vector2 LifeDifferencePos = new Vector2(52, -16);
            Vector2 PlayerNumDifferencePos = new Vector2(68, 17);
            float LifeSpace = 30;
            float ShotSpace = 80;

            Vector2 CoinVector = LeftCorner;

            // Draw opens and closes its own batch, so callers must not already be inside Begin on
            // the same SpriteBatch, or Begin throws.
            spriteBatch.Begin();

            //コインゲージの描画
            spriteBatch.Draw(CoinGauge, CoinVector , null, Color.White, 0, new Vector2(31, 31), 1, SpriteEffects.None, 0);
            //ライフゲージの描画
            Vector2 LifeVector = CoinVector + LifeDifferencePos;
            // Heart i is full while Life is greater than i: Life 2 gives two full hearts and one
            // black, and any Life above 3 still shows only three.
            spriteBatch.Draw(LifeGauge[Floor.Player.Life > 0? 0: 1], LifeVector, null, Color.White, 0, new Vector2(12, 11), 1, SpriteEffects.None, 0);
            LifeVector.X += LifeSpace;
            spriteBatch.Draw(LifeGauge[Floor.Player.Life > 1 ? 0 : 1], LifeVector, null, Color.White, 0, new Vector2(12, 11), 1, SpriteEffects.None, 0);
            LifeVector.X += LifeSpace;
            spriteBatch.Draw(LifeGauge[Floor.Player.Life > 2 ? 0 : 1], LifeVector, null, Color.White, 0, new Vector2(12, 11), 1, SpriteEffects.None, 0);
            //プレイヤー数ゲージの描画
            Vector2 PlayerNumVector = LeftCorner + PlayerNumDifferencePos;
            // Each Draw passes an origin, so the given position is where that point of the texture
            // lands rather than its top-left corner.
            spriteBatch.Draw(PlayerNumGauge, PlayerNumVector, null, Color.White, 0, new Vector2(34, 15), 1, SpriteEffects.None, 0);
            //ショットゲージの描画
            Vector2 ShotVector = PlayerNumVector;
            // The shot icon sits 80 pixels right of the player-count panel: (50+68+80, 50+17) =
            // (198, 67).
            ShotVector.X += ShotSpace;
            spriteBatch.Draw(ShotGauge[Floor.Player.ShotType], ShotVector, null, Color.White, 0, new Vector2(15, 15), 1, SpriteEffects.None, 0);
            //コインの数の描画
            if (Floor.Player.CoinNum < 10)
                spriteBatch.DrawString(CoinFont, Convert.ToString(Floor.Player.CoinNum), LeftCorner + new Vector2(-3,-21), Color.White);
            else
                spriteBatch.DrawString(CoinFont, Convert.ToString(Floor.Player.CoinNum), LeftCorner + new Vector2(-14, -21), Color.White);
            //プレイヤー数の描画
            spriteBatch.DrawString(PlayerNumFont, Convert.ToString(Floor.Player.PlayerNum), LeftCorner + PlayerNumDifferencePos + new Vector2(30,-13), Color.White);

            spriteBatch.End();
        }
    }
}
