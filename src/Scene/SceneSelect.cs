/*
 * Stage select screen. It reads the unlocked stage count from data.sav, or creates the file with
 * 0, and lets the player move a cursor with Up/Down over stages 0..unlockedStage and confirm with
 * Start or Jump. Confirming starts a light fade and plays a sound. A little later it loads the
 * matching adventure-in event script and returns a new SceneAdventure. Drawing cross-fades four
 * backgrounds per stage, shows three stage labels lit or dimmed, and pulses four corner pieces
 * around the selected label.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;
namespace MissionToDepths.Scene
{
    public class SceneSelect : Scene
    {

        #region メンバ定義

        SpriteBatch spriteBatch;

        /// <summary>ステージ名の画像</summary>
        Texture2D[] stageTexture = new Texture2D[6];
        /// <summary>背景の読み込み</summary>
        Texture2D[] bgTexture = new Texture2D[12];

        /// <summary>左の装飾の読み込み</summary>
        Texture2D selectL;

        /// <summary>背景の描画の為の変数</summary>
        int mPointingStage;
        /// <summary>背景の切り替えの為のカウンタ</summary>
        int mbgCount;
        /// <summary>左の装飾の動きの変数</summary>
        int LjiCount;
        
        /// <summary>現在プレイ可能なステージの数</summary>
        int unlockedStage;

        /// <summary>特殊演出用のイベントCSV名</summary>
        string NextEventScript = "";

        #region 定数
        const int count1 = 120;
        /// <summary>
        /// count2 is both the fade length passed to Light.SetOrder and the y of the first stage
        /// label.
        /// </summary>
        const int count2 = 30;

        /// <summary>
        /// LjiCount runs from 0 to Cycle, so the decoration pulse repeats every 41 updates.
        /// </summary>
        const int Cycle = 40;
        #endregion

        #region プロパティ

        int pointingStage
        {
            get { return mPointingStage; }
            set
            {
                // Adding unlockedStage + 1 before the modulo lets -1 wrap to the last stage; e.g.
                // with unlockedStage 2, -1 becomes 2 and 3 becomes 0.
                int wrapped = (value + unlockedStage + 1) % (unlockedStage + 1);
                // Only a real change resets the background and decoration timers and plays the
                // cursor sound, so with a single unlocked stage (-1 wraps to 0) the press is
                // silent.
                if (mPointingStage != wrapped)
                {
                    BgCount = 0;
                    LjiCount = 0;
                    this.Game.SoundManager.PlaySE("selectCursor");
                }
                mPointingStage = wrapped;
            }
        }
        int BgCount
        {
            get { return mbgCount; }
            set
            {
                mbgCount = value;
                // Wraps at 360, which is four backgrounds at 90 updates each.
                if (mbgCount >= 360)
                {
                    mbgCount = 0;
                }
            }
        }
        #endregion

        #endregion

        #region メソッド

        /// <summary>Constructor</summary>
        public SceneSelect(GameMain game)
            : base(game)
        {
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);

            try
            {
                // data.sav holds one line with the unlocked stage count. Only a missing file is
                // handled: it is created with 0, and unlockedStage keeps its default of 0.
                StreamReader srLoadFilepath = new StreamReader("data.sav");
                unlockedStage = Convert.ToInt32(srLoadFilepath.ReadLine());

                srLoadFilepath.Close();
            }
            catch (FileNotFoundException)
            {
                StreamWriter swLoadFilepath = new StreamWriter("data.sav");
                swLoadFilepath.WriteLine("0");
                swLoadFilepath.Close();
            }
        }
        /// <summary>ステージクリア後に再生成されるコンストラクタ(何ステージクリアしたか引数で受け取ってそのセーブも同時にやってしまう)</summary>
        public SceneSelect(GameMain game, int clearedStageNum)
            : base(game)
        {
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            try
            {
                StreamReader srLoadFilepath = new StreamReader("data.sav");
                unlockedStage = Convert.ToInt32(srLoadFilepath.ReadLine());

                srLoadFilepath.Close();
            }
            catch (FileNotFoundException)
            {
                StreamWriter swLoadFilepath = new StreamWriter("data.sav");
                swLoadFilepath.WriteLine("0");
                swLoadFilepath.Close();
            }
            // Runs after loading, so Save compares against the stored value.
            Save(clearedStageNum);
        }
        public override void LoadContent()
        {
            // Label i uses index 2i+1 when unlocked and 2i when locked, so index 0 would only be
            // reached if stage 0 were locked.
            stageTexture[0] = null;
            stageTexture[1] = Content.Load<Texture2D>("Select/Stage/stage1");
            stageTexture[2] = Content.Load<Texture2D>("Select/Stage/stage2-1");
            stageTexture[3] = Content.Load<Texture2D>("Select/Stage/stage2-2");
            stageTexture[4] = Content.Load<Texture2D>("Select/Stage/stage3-1");
            stageTexture[5] = Content.Load<Texture2D>("Select/Stage/stage3-2");

            // Four backgrounds per stage, in stage order, indexed in Draw as 4 × stage + frame.
            bgTexture[0] = Content.Load<Texture2D>("Select/Background/stage_select1-1");
            bgTexture[1] = Content.Load<Texture2D>("Select/Background/stage_select1-2");
            bgTexture[2] = Content.Load<Texture2D>("Select/Background/stage_select1-3");
            bgTexture[3] = Content.Load<Texture2D>("Select/Background/stage_select1-boss");
            bgTexture[4] = Content.Load<Texture2D>("Select/Background/stage_select2-1");
            bgTexture[5] = Content.Load<Texture2D>("Select/Background/stage_select2-2");
            bgTexture[6] = Content.Load<Texture2D>("Select/Background/stage_select2-3");
            bgTexture[7] = Content.Load<Texture2D>("Select/Background/stage_select2-boss");
            bgTexture[8] = Content.Load<Texture2D>("Select/Background/stage_select3-1");
            bgTexture[9] = Content.Load<Texture2D>("Select/Background/stage_select3-2");
            bgTexture[10] = Content.Load<Texture2D>("Select/Background/stage_select3-3");
            bgTexture[11] = Content.Load<Texture2D>("Select/Background/stage_select3-boss");

            selectL = Content.Load<Texture2D>("Select/selectL");
            base.LoadContent();
        }

        /// <summary>Call once per frame</summary>
        public override Scene Update()
        {
            Game.StringManager.SetQueue(Vector2.Zero, "Select", Color.White);

            // Checked before input, so the confirming update is not counted. The counter
            // post-increments from 0, so the scene switches on the 31st update after confirming.
            if (NextScene != null)
            {
                if (SceneChangeCounter++ == count2)
                {
                    Game.EventManager.LoadEventScript(NextEventScript);
                    return NextScene;
                }
            }
            if (NextScene == null)
            {
                if (Game.InputManager.Start.Clicked || Game.InputManager.Jump.Clicked)
                {
                    // Cursor index 0 gives "stage1_adv_in". The script is loaded only when the
                    // scene actually switches.
                    NextEventScript = "stage" + (pointingStage + 1) + "_adv_in";
                    NextScene = new SceneAdventure(this.Game);
                    Game.Light.SetOrder(0f, count2);
                    Game.SoundManager.PlaySE("titleEnter");
                }
                else if (Game.InputManager.Up.Clicked)
                { pointingStage -= 1; }
                else if (Game.InputManager.Down.Clicked)
                { pointingStage += 1; }
            }

            // Both timers keep running during the fade-out.
            BgCount++;

            // Pre-increment: LjiCount holds 0..40 and resets when it reaches 41.
            if (++LjiCount > Cycle)
            {
                LjiCount = 0;
            }

            return null;
        }

        /// <summary>Call once per frame</summary>
        public override void Draw()
        {
            spriteBatch.Begin();

            //背景
            int bgType = BgCount / 90 + 4 * pointingStage;
            // BgCount / 90 picks one of the stage's four backgrounds; e.g. BgCount 200 at stage 1
            // gives 2 + 4 = 6.
            spriteBatch.Draw(bgTexture[bgType], Vector2.Zero, Color.White);

            // In the last 30 of each 90 updates, the next background fades in over the current
            // one; e.g. BgCount 75 draws it at alpha 0.5. (bgType + 1) % 4 drops the stage offset,
            // which is then added back, so the fourth background fades into the stage's first.
            if (BgCount % 90 > 60)
            {
                spriteBatch.Draw(bgTexture[(bgType + 1) % 4 + 4 * pointingStage], Vector2.Zero, Color.White * ((BgCount % 90 - 60) / 30.0f));
            }

            //文字
            for (int i = 0; i < 3; i++)
            {
                Color colorMessage = ((i == pointingStage) ? Color.White : Color.White * 0.8f);
                int s = ((i <= unlockedStage) ? i * 2 + 1 : i * 2);
                // Labels alternate their x between 280 and 10 and step down by 185; e.g. i = 1
                // sits at (10, 215).
                spriteBatch.Draw(stageTexture[s], new Vector2(280 - 270 * (i % 2), count2 + 185 * i), colorMessage);
            }



            //装飾
            Vector2 selectedPos = new Vector2(280 - 270 * (pointingStage % 2), count2 + 185 * pointingStage);
            // π/20 × LjiCount sweeps one full cosine period, and each corner piece moves
            // diagonally by up to 3 pixels, all of them inward when the cosine is 1. The pieces
            // are rotated 0, 90, 180 and -90 degrees and placed at (-15,-15), (525,-15), (525,185)
            // and (-15,185) from the label, framing a 510 × 170 area.
            spriteBatch.Draw(selectL, selectedPos - new Vector2(15, 15) +
                new Vector2((float)Math.Cos(0.15707963267948966 * LjiCount), (float)Math.Cos(0.15707963267948966 * LjiCount)) * 3,
                null, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
            spriteBatch.Draw(selectL, selectedPos - new Vector2(-15, 15) + new Vector2(510, 0) +
                new Vector2(-(float)Math.Cos(0.15707963267948966 * LjiCount), (float)Math.Cos(0.15707963267948966 * LjiCount)) * 3,
                null, Color.White, MathHelper.PiOver2, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
            spriteBatch.Draw(selectL, selectedPos - new Vector2(-15, -15) + new Vector2(510, 170) +
                new Vector2(-(float)Math.Cos(0.15707963267948966 * LjiCount), -(float)Math.Cos(0.15707963267948966 * LjiCount)) * 3,
                null, Color.White, MathHelper.Pi, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
            spriteBatch.Draw(selectL, selectedPos - new Vector2(15, -15) + new Vector2(0, 170) +
                new Vector2((float)Math.Cos(0.15707963267948966 * LjiCount), -(float)Math.Cos(0.15707963267948966 * LjiCount)) * 3,
                null, Color.White, -MathHelper.PiOver2, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
            spriteBatch.End();
        }

        /// <summary>セーブを実行する</summary>
        private void Save(int clearedStageNum)
        {
            // Writes only when the cleared count is above the stored one, so replaying an earlier
            // stage never lowers progress.
            if (clearedStageNum > unlockedStage)
            {
                unlockedStage = clearedStageNum;

                StreamWriter swLoadFilepath = new StreamWriter("data.sav");
                swLoadFilepath.WriteLine(unlockedStage.ToString());
                swLoadFilepath.Close();
            }
        }
        #endregion
    }
}
