/*
 * Toggles pause when Start is clicked, dimming the light and pausing or resuming every looping
 * sound cue held by the player, enemies, items, gimmicks, drops and the camera, and draws a pause
 * banner while paused. Other code can also block updates on its own; UpdateDisabled reports true
 * for either reason, so a single check covers both.
 */
using System;
using System.Collections.Generic;
using MissionToDepths;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using MissionToDepths.Action.Token;

namespace MissionToDepths.Action
{
    class PauseManager
    {
        private Floor Floor;
        private GameMain Game { get { return Floor.Game; } }

        private bool mIsPaused = false;
        public bool IsPaused { get { return mIsPaused; } private set { mIsPaused = value; } }
        private bool mUpdateDisabled = false;
        /// <summary>
        /// Reading combines both flags, but setting only touches the explicit flag, so EnableUpdate
        /// cannot cancel a pause.
        /// </summary>
        public bool UpdateDisabled { get { return mUpdateDisabled || IsPaused; } private set { mUpdateDisabled = value; } }
        public void DisableUpdate()
        {
            UpdateDisabled = true;
        }
        public void EnableUpdate()
        {
            UpdateDisabled = false;
        }
        private Texture2D Texture;
        public PauseManager(Floor floor)
        {
            this.Floor = floor;
            // Loaded once here and reused by every Draw call.
            Texture = Floor.Content.Load<Texture2D>("Action\\Pause");
        }
        public void Update()
        {
            if (Floor.Game.InputManager.Start.Clicked)
            {
                Game.SoundManager.PlaySE("actPause");
                IsPaused = !IsPaused;
                // Light is halved while paused and restored to full when resumed.
                if (IsPaused) Floor.Game.Light.SetIntensity(0.5f);
                else Floor.Game.Light.SetIntensity(1.0f);

                if (IsPaused) PauseLoopSE();
                else ResumeLoopSE();
            }
        }

        private void PauseLoopSE()
        {
            // Rebuilt on every toggle so tokens added or removed since the last pause are
            // included.
            LinkedList<Token.Token> tokens = new LinkedList<Token.Token>();

            tokens.AddLast(Floor.Player);
            foreach (Token.Enemy.Enemy enemy in Floor.Enemies) tokens.AddLast(enemy);
            foreach (Token.Item.Item item in Floor.Items) tokens.AddLast(item);
            foreach (Token.Gimmick.Gimmick gimmick in Floor.Gimmicks) tokens.AddLast(gimmick);
            foreach (Token.Drop.Drop drop in Floor.Drops) tokens.AddLast(drop);

            foreach (Token.Token token in tokens)
                foreach (Cue cue in token.LoopSECues)
                    cue.Pause();
            // The camera's shake cue is not held by any token, so it is paused separately.
            if (Floor.Camera.LoopSECue != null) Floor.Camera.LoopSECue.Pause();
        }

        private void ResumeLoopSE()
        {
            LinkedList<Token.Token> tokens = new LinkedList<Token.Token>();

            tokens.AddLast(Floor.Player);
            foreach (Token.Enemy.Enemy enemy in Floor.Enemies) tokens.AddLast(enemy);
            foreach (Token.Item.Item item in Floor.Items) tokens.AddLast(item);
            foreach (Token.Gimmick.Gimmick gimmick in Floor.Gimmicks) tokens.AddLast(gimmick);
            foreach (Token.Drop.Drop drop in Floor.Drops) tokens.AddLast(drop);

            foreach (Token.Token token in tokens)
                foreach (Cue cue in token.LoopSECues)
                    cue.Resume();
            if (Floor.Camera.LoopSECue != null) Floor.Camera.LoopSECue.Resume();
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (IsPaused)
            {
                spriteBatch.Begin();
                // Texture point (75,25) is placed at (400,300), the middle of the 800x600 view.
                spriteBatch.Draw(Texture, new Vector2(400, 300), null, Color.White, 0f, new Vector2(75, 25), 1.0f, SpriteEffects.None, 0.0f);
                spriteBatch.End();
            }
        }
    }
}
