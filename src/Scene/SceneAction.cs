/*
 * The action-stage scene. It owns the current Floor and chooses each frame between dialogue
 * handling and floor updates. Once GameOver or Clear sets NextScene and starts the 30-step light
 * order, Update waits, then clears effects, disposes the floor, loads the next event script and
 * returns the new scene. Otherwise it runs dialogue while IsAdventureMode is set and the floor is
 * not on its first frame. In all other cases it updates the floor and swaps in any floor that call
 * returns. Draw always draws the floor and, in adventure mode, overlays the text windows and
 * characters.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionToDepths.Scene
{
    class SceneAction : Scene
    {

        private SpriteBatch spriteBatch;

        /// <summary>
        /// Passed to EventManager.LoadEventScript at the moment the scene switches.
        /// </summary>
        private string NextEventScript = "";

        private Action.Token.Player mPlayer;
        /// <summary>
        /// Read by LoadContent to build the first floor. SetRestartPoint replaces it.
        /// </summary>
        private string mRestartFloorName = "";
        private Action.Floor mCurrentFloor;

        public Action.Token.Player Player
        {
            get { return mPlayer; }
            set { mPlayer = value; }
        }

        public string RestartFloorName
        {
            get { return mRestartFloorName; }
            private set { mRestartFloorName = value; }
        }

        public Action.Floor CurrentFloor
        {
            get { return mCurrentFloor; }
            private set { mCurrentFloor = value; }
        }

        public Dictionary<string, List<bool>> mCreateFlags = new Dictionary<string, List<bool>>();
        public Dictionary<string, List<bool>> CreateFlags
        {
            get { return mCreateFlags; }
            private set { mCreateFlags = value; }
        }

        private bool IsAdventureMode = true;
        /// <summary>
        /// Starts true, and is set true again after a floor swap, so a new floor always gets one
        /// Update before dialogue can take over.
        /// </summary>
        private bool FloorStart = true;

        public SceneAction(GameMain game, string scriptName)

            : base(game)
        {

            this.spriteBatch = new SpriteBatch(Game.GraphicsDevice);

            // Only created in debug mode. Drop.Power checks it for null before reading
            // InfinitePower.
            if (game.IsDebugMode)
            {
                this.ActDebugManager = new Action.ActDebugManager(this);
            }

            this.RestartFloorName = scriptName;

            TextWindowTop = new Adventure.TextWindow(this, Adventure.TextWindowPosition.Top);
            TextWindowBottom = new Adventure.TextWindow(this, Adventure.TextWindowPosition.Bottom);
        }

        public override void LoadContent()
        {
            base.LoadContent();

            // イベント再生完了後にアクションフロア再生
            this.CurrentFloor = new Action.Floor(this, RestartFloorName, "");

            TextWindowTop.LoadContent();
            TextWindowBottom.LoadContent();
        }

        public override Scene Update()
        {

            Game.StringManager.SetQueue(
                new Vector2(0f, 0f), "Action", Color.White);

            Action.Floor floor;

            if (NextScene != null)
            {
                // 遷移の指示がされると暗転を開始
                if (SceneChangeCounter++ == 30)
                {

                    Game.Effects.Clear();
                    // Effects are cleared and the floor disposed before the next scene is
                    // returned, so neither outlives this scene.
                    CurrentFloor.Dispose();
                    Game.EventManager.LoadEventScript(this.NextEventScript);
                    return NextScene;
                }
            }
            else
            {
                if (IsAdventureMode == true && FloorStart == false)
                {

                    // スタートボタンで会話を飛ばす
                    if (Game.InputManager.Start.Clicked)
                    {
                        // Skipping also removes both text windows and all characters at once.
                        Game.EventManager.SkipAdventure();
                        TextWindowTop.Remove();
                        TextWindowBottom.Remove();
                        Characters.Clear();
                    }

                    TextWindowTop.Update();
                    TextWindowBottom.Update();

                    foreach (Adventure.Character c in Characters)
                    {
                        c.Update();

                        if (c.IsDead == true)
                        {
                            // Dead characters are only queued here, because removing from
                            // Characters inside its own foreach would throw
                            // InvalidOperationException.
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
                        // Cleared after resuming, so one press releases the waiting queue only
                        // once.
                        Queue.Resume();
                        Queue = null;
                    }
                }
                else
                {

                    FloorStart = false;

                    // A non-null result is the floor to switch to. The old one is disposed and
                    // FloorStart set so the new floor runs first.
                    if ((floor = CurrentFloor.Update()) != null)
                    {

                        Game.Effects.Clear();
                        CurrentFloor.Dispose();
                        CurrentFloor = floor;
                        FloorStart = true;
                    }
                }

                // アクション中のみデバッグマネージャの更新を行う
                if (ActDebugManager != null)
                {
                    ActDebugManager.Update();
                }
            }

            return null;
        }


        public override void Draw()
        {

            CurrentFloor.Draw(spriteBatch);

            // アドベンチャーシーン処理中ならキャラクターを描画する
            if (IsAdventureMode)
            {
                this.Characters.Sort();

                // Deferred mode draws in call order, so characters appear over both text windows.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

                TextWindowTop.Draw(spriteBatch);
                TextWindowBottom.Draw(spriteBatch);

                foreach (Adventure.Character c in this.Characters)
                {
                    c.Draw(spriteBatch);
                }

                spriteBatch.End();
            }
        }

        public void SetRestartPoint(string name)
        {

            // Only stores the name, which LoadContent reads when it builds the first floor.
            this.RestartFloorName = name;
        }

        /// <summary>
        /// 次のシーン(セレクトシーン)に遷移する
        /// </summary>
        public void GameOver()
        {

            // The 30 passed to Light.SetOrder matches the 30-update wait in Update before the
            // switch.
            this.NextEventScript = "SELECT";
            NextScene = new SceneSelect(Game);

            Game.Light.SetOrder(0f, 30);
        }

        /// <summary>
        /// 次のシーン(アドベンチャーシーン)に遷移する
        /// </summary>
        public void Clear(string nextScriptName)
        {

            this.NextEventScript = nextScriptName;
            // nextScriptName is loaded by EventManager only when the switch completes.
            NextScene = new SceneAdventure(Game);

            Game.Light.SetOrder(0f, 30);
        }

        public void StartAdventureMode()
        {

            // Start and EndAdventureMode only choose which branch Update takes, while
            // IsAdventureMode also controls the overlay in Draw.
            IsAdventureMode = true;
        }

        public void EndAdventureMode()
        {

            IsAdventureMode = false;
        }
    }
}
