/*
 * The dialogue scene. Every Update runs the far light, background, both text windows and the
 * characters, and handles the Start (skip) and Jump (resume) inputs. A MoveTo method sets
 * NextScene and starts the 30-step light order. On the 31st update the scene loads the event
 * script that fits the next scene's type and returns it. Unlike SceneAction, updates go on during
 * the transition. Draw layers the background, then FarLight, then text windows and characters.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MissionToDepths.Scene
{
    class SceneAdventure : Scene
    {

        private SpriteBatch spriteBatch;

        /// <summary>
        /// Set by MoveToAction and loaded only if the next scene is a SceneAction.
        /// </summary>
        private string ActionScriptName = "";
        private Light mFarLight;
        private Adventure.Background mBackGround;

        public Light FarLight
        {
            get { return mFarLight; }
            private set { mFarLight = value; }
        }

        public Adventure.Background BackGround
        {
            get { return mBackGround; }
            private set { mBackGround = value; }
        }

        public SceneAdventure(GameMain game)

            : base(game)
        {
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);

            FarLight = new Light(Game);
            BackGround = new Adventure.Background(this);

            TextWindowTop = new Adventure.TextWindow(this, Adventure.TextWindowPosition.Top);
            TextWindowBottom = new Adventure.TextWindow(this, Adventure.TextWindowPosition.Bottom);
        }

        public override void LoadContent()
        {
            base.LoadContent();

            FarLight.LoadContent();

            TextWindowTop.LoadContent();
            TextWindowBottom.LoadContent();
        }

        public override Scene Update()
        {

            Game.StringManager.SetQueue(
                new Vector2(0f, 0f), "Adventure", Color.White);


            // 遷移中の処理
            if (NextScene != null)
            {
                // ストーリー再生完了で暗転が始まる
                if (SceneChangeCounter++ == 30)
                {
                    // Chosen by the runtime type of NextScene. A scene of any other type gets no
                    // script loaded.
                    if (NextScene is SceneAction)
                    {
                        // アクションシーンの場合、指定されたフロアを再生
                        Game.EventManager.LoadEventScript(ActionScriptName);

                    }
                    else if (NextScene is SceneSelect)
                    {
                        // セレクトシーンのとき
                        Game.EventManager.LoadEventScript("SELECT");
                    }
                    else if (NextScene is SceneED)
                    {
                        // エンディングシーンのとき
                        Game.EventManager.LoadEventScript("ENDING");
                    }

                    return NextScene;
                }
            }
            // 遷移中ではないとき
            else
            {

                // スタートボタンで会話を飛ばす
                if (Game.InputManager.Start.Clicked)
                {
                    Game.EventManager.SkipAdventure();
                }
            }

            // Runs during transitions as well, so the scene keeps animating through the fade.
            FarLight.Update();
            BackGround.Update();

            TextWindowTop.Update();
            TextWindowBottom.Update();

            foreach (Adventure.Character c in Characters)
            {
                c.Update();

                if (c.IsDead == true)
                {
                    // Queued, not removed, because changing Characters inside its own foreach
                    // would throw.
                    this.DeadCharacters.Enqueue(c);
                }
            }

            // 表示から消えたオブジェクトを削除
            while (this.DeadCharacters.Count > 0)
            {
                this.Characters.Remove(this.DeadCharacters.Dequeue());
            }

            // 決定キーでセリフを飛ばす
            if (Queue != null && Game.InputManager.Jump.Clicked)
            {
                // Cleared after resuming, so one press releases the waiting queue only once.
                Queue.Resume();
                Queue = null;
            }

            return null;
        }


        public override void Draw()
        {

            this.Characters.Sort();

            spriteBatch.Begin();

            BackGround.Draw(spriteBatch);

            // The batch is ended before FarLight.Draw, which gets no SpriteBatch, so the light
            // lands between the background and the text layer.
            spriteBatch.End();

            FarLight.Draw();

            // Deferred mode keeps call order, so characters draw over the text windows.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            TextWindowTop.Draw(spriteBatch);
            TextWindowBottom.Draw(spriteBatch);

            foreach (Adventure.Character c in this.Characters)
            {
                c.Draw(spriteBatch);
            }

            spriteBatch.End();
        }


        /// <summary>
        /// 次のシーンに遷移する
        /// </summary>
        public void MoveToAction(string eventScript, string stageScript)
        {

            // eventScript goes to EventManager at switch time, while stageScript becomes the new
            // SceneAction's first floor name.
            ActionScriptName = eventScript;
            NextScene = new SceneAction(Game, stageScript);
            Game.Light.SetOrder(0f, 30);
        }

        /// <summary>
        /// セレクトシーンへ移動する
        /// </summary>
        public void MoveToSelect()
        {

            NextScene = new SceneSelect(Game);
            Game.Light.SetOrder(0f, 30);
        }

        /// <summary>
        /// セレクトシーンへ移動する
        /// </summary>
        public void MoveToSelect(int clearedStageNum)
        {

            // The cleared stage number is handed to SceneSelect. No event script is stored here,
            // since Update loads "SELECT" for any SceneSelect.
            NextScene = new SceneSelect(Game, clearedStageNum);
            Game.Light.SetOrder(0f, 30);
        }

        public void MoveToEnding()
        {

            // Update loads "ENDING" for a SceneED when the fade wait ends.
            NextScene = new SceneED(Game);
            Game.Light.SetOrder(0f, 30);
        }
    }

}
