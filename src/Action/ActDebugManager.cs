/*
 * Turns key presses into debug actions on the action scene. Each frame it also queues text that
 * describes them. Update runs in one of two modes. In the stage picker, toggled with J, it lists
 * the .tmx files in script/stage in columns, moves a cursor with the arrow keys and changes floor
 * on Enter. In normal mode, letter keys flip flags that other code reads through the read-only
 * properties, or act on the scene, player, floor, constants and time ruler. A press counts only on
 * the frame the key goes down, compared against PrevKeyState, which the constructor seeds and
 * Update replaces after every key check. The scene given to the constructor must be a SceneAction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MissionToDepths.Action.Token;
using MissionToDepths.Scene;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MissionToDepths.Action
{
    /// <summary>
    /// アクションのデバッグ情報
    /// </summary>
    public class ActDebugManager
    {
        #region 宣言
        /// <summary>
        /// アクションシーンのインスタンス
        /// </summary>
        private SceneAction Scene;

        /// <summary>
        /// ステージナンバー入力中かどうか
        /// </summary>
        private bool IsWaitingStageNum;

        /// <summary>
        /// ダメージ判定ない場合のフラグ
        /// </summary>
        private bool mSkipDamage;
        /// <summary>
        /// ダメージ判定ないかどうか
        /// </summary>
        public bool SkipDamage
        {
            get { return mSkipDamage; }
            // The setters are private, so only the key toggles in Update change these flags; other
            // code can only read them.
            private set { mSkipDamage = value; }
        }

        /// <summary>
        /// 無限ジャンプの場合のフラグ
        /// </summary>
        private bool mInfiniteJump;
        /// <summary>
        /// 無限ジャンプかどうか
        /// </summary>
        public bool InfiniteJump
        {
            get { return mInfiniteJump; }
            private set { mInfiniteJump = value; }
        }

        /// <summary>
        /// ジオメトリ情報を出力するかのフラグ
        /// </summary>
        private bool mWireGeography;
        /// <summary>
        /// ジオメトリ情報を出力するかどうか
        /// </summary>
        public bool WireGeography
        {
            get { return mWireGeography; }
            private set { mWireGeography = value; }
        }

        /// <summary>
        /// 衝突判定情報を出力するかのフラグ
        /// </summary>
        private bool mWireCollision;
        /// <summary>
        /// 衝突判定情報を出力するかどうか
        /// </summary>
        public bool WireCollision
        {
            get { return mWireCollision; }
            private set { mWireCollision = value; }
        }

        /// <summary>
        /// テキストを表示させるかのフラグ
        /// </summary>
        private bool mVisibleText = true;
        /// <summary>
        /// テキストを表示させるかどうか
        /// </summary>
        public bool VisibleText
        {
            get { return mVisibleText; }
            private set { mVisibleText = value; }
        }

        /// <summary>
        /// 無限威力の場合のフラグ
        /// </summary>
        private bool mInfinitePower;
        /// <summary>
        /// 無限威力かどうか
        /// </summary>
        public bool InfinitePower
        {
            get { return mInfinitePower; }
            private set { mInfinitePower = value; }
        }

        /// <summary>
        /// キーボードの前回の状態
        /// </summary>
        private KeyboardState PrevKeyState;
        /// <summary>
        /// 選択カーソル
        /// </summary>
        private int StageSelectCursor;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="scene">アクションシーンのインスタンス</param>
        public ActDebugManager(Scene.Scene scene)
        {
            // アクションシーンをセット
            this.Scene = scene as SceneAction;

            // 現在のキーボード状態を初期化
            this.PrevKeyState = Keyboard.GetState();
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        public void Update()
        {
            // 現在のキーボード状態を取得
            KeyboardState current = Keyboard.GetState();

            // ステージナンバー入力中かどうかによる更新
            if (IsWaitingStageNum)
            {
                #region ステージ選択
                // ステージスクリプトファイルを読み込み
                string[] files = Directory.GetFiles("script/stage");
                // Only files ending in ".tmx" are kept; each name loses its folder and extension,
                // so "script/stage/1-1.tmx" becomes "1-1".
                List<string> stages = new List<string>();
                // While the picker is open, the directory is read and the list rebuilt on every
                // Update with no sorting, so added files show up at once in the file system's
                // order.
                foreach (var f in files)
                {
                    // The match is case-sensitive, so a name ending in ".TMX" is left out.
                    if (f.EndsWith(".tmx"))
                    {
                        stages.Add(Path.GetFileNameWithoutExtension(f));
                    }
                }

                // 読み込んだファイルを表示
                Vector2 pos = new Vector2(0, 400);
                int lineHeight = 20;    // 行間の高さ
                int colWidth = 150;     // 列の幅
                // The 170 pixels from y 400 to 570 divided by 20 gives 8.5, which truncates to 8
                // names per column.
                int lineMax = (int)((570 - pos.Y) / lineHeight); // 列あたりの最大文字列数
                Color color = Color.White;
                Scene.Game.StringManager.SetQueue(pos, "*** Load StageScript ***", Color.White);
                // The header takes the first row, so names start at y 420 and the eighth row of a
                // column sits at y 560.
                pos.Y += lineHeight;
                for (int i = 0; i < stages.Count; i++)
                {
                    // The name under the cursor is drawn blue and all others white.
                    color = i == StageSelectCursor ? Color.Blue : Color.White;
                    // Index i lands in column i / lineMax and row i % lineMax; with lineMax 8,
                    // index 10 goes to column 1 at x 150 and row 2 at y 460.
                    Scene.Game.StringManager.SetQueue(pos + new Vector2(i / lineMax * colWidth, (i % lineMax) * lineHeight), stages[i], color);
                }

                // カーソル移動など
                if (IsKeyClicked(Keys.Enter, current) && StageSelectCursor >= 0 && StageSelectCursor < stages.Count)
                {
                    // The bounds check above makes Enter do nothing when no stage files exist; the
                    // second argument passed to ChangeFloor is always empty here.
                    Scene.CurrentFloor.ChangeFloor(stages[StageSelectCursor], "");
                    IsWaitingStageNum = false;
                }
                if (IsKeyClicked(Keys.Up, current))
                {
                    StageSelectCursor--;
                    // Up from the first name wraps to the last; with an empty list this gives -1,
                    // which the Enter check rejects.
                    if (StageSelectCursor < 0)
                        StageSelectCursor = stages.Count - 1;
                }
                if (IsKeyClicked(Keys.Down, current))
                {
                    StageSelectCursor++;
                    // Down past the last name wraps back to the first.
                    if (StageSelectCursor > stages.Count - 1)
                        StageSelectCursor = 0;
                }
                if (IsKeyClicked(Keys.Right, current))
                {
                    // Right moves one column. Past the last item it goes back to the same row of
                    // the first column, so with 10 stages and lineMax 8, cursor 5 goes to 13 and
                    // then to 5.
                    StageSelectCursor += lineMax;
                    if (StageSelectCursor > stages.Count - 1)
                        StageSelectCursor %= lineMax;
                }
                if (IsKeyClicked(Keys.Left, current))
                {
                    // Left moves one column back. On underflow it goes to the same row of the
                    // last column that has it, so with 10 stages, cursor 1 goes to -7 and then
                    // to 9, and cursor 2 stays at 2.
                    StageSelectCursor -= lineMax;
                    if (StageSelectCursor < 0)
                        StageSelectCursor += lineMax * ((stages.Count - 1) / lineMax + 1);
                    // The amount added above is lineMax times the column count, (Count - 1) /
                    // lineMax + 1, which gives 16 for 10 stages; this check steps back one more
                    // column when the last column has no name in that row.
                    if (StageSelectCursor > stages.Count - 1)
                        StageSelectCursor -= lineMax;
                }
                #endregion
            }
            else
            {
                // Qキー押したら地形線フラグを反転
                if (IsKeyClicked(Keys.Q, current))
                    WireGeography = !WireGeography;

                // Wキー押したら判定線フラグを反転
                if (IsKeyClicked(Keys.W, current))
                    WireCollision = !WireCollision;

                // Eキー押したらデバッグテキスト表示フラグを反転
                if (IsKeyClicked(Keys.E, current))
                {
                    // E inverts the text flag and the time ruler's Visible and Enabled, each from
                    // its own current value rather than from one another.
                    VisibleText = !VisibleText;
                    Scene.Game.timeRuler.Visible = !Scene.Game.timeRuler.Visible;
                    Scene.Game.timeRuler.Enabled = !Scene.Game.timeRuler.Enabled;
                }

                // Rキー押したらダメージ判定なしフラグを反転
                if (IsKeyClicked(Keys.R, current))
                    SkipDamage = !SkipDamage;

                // Tキー押したら無限ジャンプフラグを反転
                if (IsKeyClicked(Keys.T, current))
                    InfiniteJump = !InfiniteJump;

                // Yキー押したら無限威力フラグを反転
                if (IsKeyClicked(Keys.Y, current))
                    InfinitePower = !InfinitePower;

                // Uキー押したらフロアを再読み込み
                if (IsKeyClicked(Keys.U, current))
                    Scene.CurrentFloor.ChangeFloor(Scene.CurrentFloor.FloorName, "");

                // Iキー押したら定数を再読み込み
                if (IsKeyClicked(Keys.I, current))
                    Constants.LoadScript();

                // Oキー押したらこのフロアを抜けて、適切なアドベンチャーフェーズへ
                if (IsKeyClicked(Keys.O, current))
                {
                    // Only the first character of the floor name picks the adventure script, so
                    // names starting with anything but 1, 2 or 3 make O do nothing.
                    switch (Scene.CurrentFloor.FloorName[0])
                    {
                        case '1':
                            Scene.Clear("stage1_adv_out");
                            break;
                        case '2':
                            Scene.Clear("stage2_adv_out");
                            break;
                        case '3':
                            Scene.Clear("stage3_adv_out");
                            break;
                    }
                }

                // Pキー押したらゲームオーバー
                if (IsKeyClicked(Keys.P, current))
                    Scene.GameOver();

                // Aキー押したらプレイヤ数1加算
                if (IsKeyClicked(Keys.A, current))
                    Scene.Player.AddPlayerNum(1);

                // Sキー押したらコイン数0に
                if (IsKeyClicked(Keys.S, current))
                    Scene.Player.AddCoin(-Scene.Player.CoinNum);

                // Dキー押したらライフ最大まで回復
                if (IsKeyClicked(Keys.D, current))
                    Scene.Player.AddLife((int)Constants.Dict["PLAYER_LIFE_MAX"]);

                // Fキー押したらライフ1減算
                if (IsKeyClicked(Keys.F, current))
                    Scene.Player.AddLife(-1);

                // Gキー押したら武装を変更
                if (IsKeyClicked(Keys.G, current))
                {
                    // The increment relies on the declared order of ShotType, so G walks Normal,
                    // Spread, Snipe, Shower, Grenade and back to Normal; Grenade must stay the
                    // last member for the cycle to reach every type.
                    if (Scene.Player.ShotType == ShotType.Grenade)
                        Scene.Player.ShotType = ShotType.Normal;
                    else
                        Scene.Player.ShotType++;

                }
            }

            // Jキー押したらフロアジャンプ入力
            if (IsKeyClicked(Keys.J, current))
            {
                // J is checked in both modes after that mode's own keys, so it both opens and
                // closes the picker, and the cursor resets to the first name either way.
                IsWaitingStageNum = IsWaitingStageNum ? false : true;
                StageSelectCursor = 0;
            }

            // 更新の最後に、現在のキーボード状態を保存しておく
            PrevKeyState = current;

            #region 文字形成
            // At most one of the stage list and the key menu is queued in a frame, because the
            // menu is skipped while the picker is open.
            if (!IsWaitingStageNum)
            {
                Vector2 pos = new Vector2(600, 200);
                // Each call applies pos += offset before queuing, moving down 20 pixels, so the 18
                // lines run from y 200 to y 540.
                Vector2 offset = new Vector2(0, 20); // 文字ごとの行間
                Color color = Color.White;

                // フラグに応じて色を変化させる
                color = WireGeography == true ? Color.Red : Color.White;
                Scene.Game.StringManager.SetQueue(pos, "Q : 地形ワイヤ表示", color);
                color = WireCollision == true ? Color.Red : Color.White;
                Scene.Game.StringManager.SetQueue(pos += offset, "W : 判定ワイヤ表示", color);
                color = VisibleText == true ? Color.Red : Color.White;
                Scene.Game.StringManager.SetQueue(pos += offset, "E : デバッグ表示", color);
                color = SkipDamage == true ? Color.Red : Color.White;
                Scene.Game.StringManager.SetQueue(pos += offset, "R : ダメージ判定なし", color);
                color = InfiniteJump == true ? Color.Red : Color.White;
                Scene.Game.StringManager.SetQueue(pos += offset, "T : 無限ジャンプ", color);
                color = InfinitePower == true ? Color.Red : Color.White;
                Scene.Game.StringManager.SetQueue(pos += offset, "Y : 攻撃力最大", color);
                color = Color.White;
                Scene.Game.StringManager.SetQueue(pos += offset, "U : フロア再読込", color);
                Scene.Game.StringManager.SetQueue(pos += offset, "I : 定数再読込", color);
                Scene.Game.StringManager.SetQueue(pos += offset, "O : コースクリア", color);
                Scene.Game.StringManager.SetQueue(pos += offset, "P : セレクト画面へ", color);
                Scene.Game.StringManager.SetQueue(pos += offset, "A : １アップ", color);
                Scene.Game.StringManager.SetQueue(pos += offset, "S : コインリセット", color);
                Scene.Game.StringManager.SetQueue(pos += offset, "D : ライフ全回復", color);
                Scene.Game.StringManager.SetQueue(pos += offset, "F : １ダメージ", color);
                Scene.Game.StringManager.SetQueue(pos += offset, "G : 武装変更", color);
                // This class handles neither H nor K; those two lines are labels only, and K's
                // color comes from the game's AutoScreenShot flag.
                Scene.Game.StringManager.SetQueue(pos += offset, "H : スクリーンショット", color);

                // The J line is always blue, the same color the picker uses for its cursor.
                color = Color.Blue;
                Scene.Game.StringManager.SetQueue(pos += offset, "J : フロア移動", color);
                color = Scene.Game.AutoScreenShot == true ? Color.Red : Color.White;
                Scene.Game.StringManager.SetQueue(pos += offset, "K : 自動スクリーンショット", color);
            }
            #endregion
        }
        /// <summary>
        /// キーがクリックされたかどうか調べます
        /// この関数が呼び出されるまでに、キーボード状態が記録されている必要があります
        /// </summary>
        /// <param name="key">調べるキー</param>
        /// <param name="current">現在のキーボード状態</param>
        /// <returns>true:クリックされた、false:クリックされていない、もしくはプレイ中ずっと押し続けている</returns>
        private bool IsKeyClicked(Keys key, KeyboardState current)
        {
            // (現在押されている)かつ(過去に押されていなかった)ならクリック
            return current.IsKeyDown(key) && !PrevKeyState.IsKeyDown(key);
        }
    }
}
