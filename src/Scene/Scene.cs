/*
 * Abstract base for game screens. It holds the game, a ContentManager rooted at "Content",
 * optional text windows, a debug manager, an event queue and a character list. Subclasses
 * implement Update, returning null to stay or the next scene to switch to, and Draw. LoadContent
 * is an empty hook, and Dispose unloads whatever was loaded through Content.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MissionToDepths.Action;
using MissionToDepths.Event;
using MissionToDepths.Adventure;
using System.Collections.Generic;

namespace MissionToDepths.Scene
{
    /// <summary>シーン（状態）を表す共通クラス</summary>
    public abstract class Scene
    {
        
        #region メンバ定義
        
        GameMain mGame;
        ContentManager mContent;

        /// <summary>次シーンのインスタンスを保存する変数</summary>
        protected Scene NextScene;
        /// <summary>Scene移動の際に呼び出すカウンター</summary>
        protected int SceneChangeCounter = 0;
        /// <summary>アクションのデバッグを行うためのインスタンス</summary>
        ActDebugManager mActDebugManager;
        /// <summary>テキストウィンドウのインスタンス</summary>
        TextWindow mTextWindowTop;
        TextWindow mTextWindowBottom;
        /// <summary>イベント込みのテキストウィンドウを担当するキューのインスタンス</summary>
        protected EventQueue Queue;

        #endregion

        #region プロパティ

        public GameMain Game
        {
            private set { mGame = value; }
            get { return mGame; }
        }
        public ContentManager Content
        {
            private set { mContent = value; }
            get { return mContent; }
        }
        public ActDebugManager ActDebugManager
        {
            protected set { mActDebugManager = value; }
            get { return mActDebugManager; }
        }
        public TextWindow TextWindowTop
        {
            protected set { mTextWindowTop = value; }
            get { return mTextWindowTop; }
        }
        public TextWindow TextWindowBottom
        {
            protected set { mTextWindowBottom = value; }
            get { return mTextWindowBottom; }
        }
        List<Character> mCharacters = new List<Character>();
        /// <summary>
        /// The protected setter lets a subclass swap in a different list, while outside code can
        /// still add or remove entries through the getter.
        /// </summary>
        public List<Character> Characters { get { return mCharacters; } protected set { mCharacters = value; } }
        protected Queue<Character> DeadCharacters = new Queue<Character>();

        #endregion

        #region メソッド

        /// <summary>Constructor</summary>
        public Scene(GameMain game)
        {
            // Game must be assigned before Content, because the ContentManager is built from
            // Game.Services.
            Game = game;
            // リソース用のインスタンスを生成
            Content = new ContentManager(Game.Services, "Content");
        }


        /// <summary>シーンを更新するときは、すべてのStateクラスでこのメソッドをオーバーライドすること
        /// </summary>
        public abstract Scene Update();
        
        /// <summary>シーンを描画するときは、すべてのStateクラスでこのメソッドをオーバーライドすること</summary>
        public abstract void Draw();

        /// <summary>リソースをロードするときは、すべてのStateクラスでこのメソッドをオーバーライドすること</summary>
        public virtual void LoadContent() { }

        /// <summary>リソースを解放するときは、すべてのStateクラスでこのメソッドをオーバーライドすること</summary>
        public virtual void Dispose()
        {
            // Releases every asset loaded through this scene's Content, so an overriding Dispose
            // needs to call this base version for those assets to be freed.
            Content.Unload();
        }

        public void SetEventQueue(EventQueue queue)
        {
            // Replaces any queue set earlier.
            Queue = queue;
        }

        #endregion
    }
}
