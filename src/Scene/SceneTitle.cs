/*
 * Title screen that draws nothing itself and only queues the "Title" debug string. Pressing Start
 * creates the select scene, starts a light fade and plays a sound. The switch happens later, after
 * the "SELECT" event script is loaded.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using MissionToDepths.Event;

namespace MissionToDepths.Scene
{
    /// <summary>タイトル画面</summary>
    public class SceneTitle : Scene
    {
        
        #region メソッド

        /// <summary>Constructor</summary>
        public SceneTitle(GameMain game)
            : base(game)
        {
        }
        public override void LoadContent()
        {
            base.LoadContent();
        }

        /// <summary>Call once per frame</summary>
        public override Scene Update()
        {
            Game.StringManager.SetQueue(Vector2.Zero, "Title", Color.White);

            //NextSceneを作って数フレーム後に描画したい(クリックの反応など)
            if (NextScene != null)
            {
                // The counter starts at 0 and post-increments, so the switch happens on the 31st
                // update after the press, matching the 30-frame fade.
                if (SceneChangeCounter++ == 30)
                {
                    Game.EventManager.LoadEventScript("SELECT");
                    return NextScene;
                }
            }
            if (NextScene == null)
            {
                //スタートを押したらSELECTに移動
                if (Game.InputManager.Start.Clicked == true)
                {
                    // The SceneSelect constructor runs here, so data.sav is read or created at the
                    // press rather than at the switch.
                    NextScene = new SceneSelect(this.Game);
                    Game.Light.SetOrder(0f, 30);
                    Game.SoundManager.PlaySE("titleEnter");
                }

            }
            return null;
        }

        /// <summary>Call once per frame</summary>
        public override void Draw()
        {
        }

        #endregion
    }
}
