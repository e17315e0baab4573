/*
 * Runs the game loop at 800×600: it builds the managers and the first scene, then each frame
 * updates input, events, sound and light. It also advances the shared effect list and lets the
 * current scene hand back its successor. Effects live in one list reachable through Effects; new
 * ones queued in CreateEffects join that list after the current pass. A scene switch empties both
 * effect collections, disposes the old scene and loads the new one's content. Draw renders the
 * scene and effects, optionally into an off-screen target saved as a PNG, then draws light,
 * strings and components on top.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using MissionToDepths.Effect;
using MissionToDepths.Scene;
using MissionToDepths.Action.Token;

namespace MissionToDepths
{
	#region GameMain

	///
	/// クラス GameMain ： Game
	///
	/// Game を継承する形でゲーム全体を管理する GameMain クラスを定義する。
	///
	/// フィールド
	/// 各種マネージャー、エフェクト、現在のシーン、スクリーンショット関係の変数
	///
	/// コンストラクタ
	/// グラフィック機器・スクリーンサイズ・コンテンツのルートディレクトリを設定できる。
	///
	/// メソッド
	/// Initialize(): コンポーネントの追加とマネージャーの初期化
	/// LoadContent(): 各テクスチャやフォントのインポート
	/// UnloadContent(): LoadContent() で読み込んだ各データの解放
	/// Update(GameTime gameTime): マネージャー・エフェクト・シーンの更新
	/// Draw(GameTime gameTime): シーン・エフェクトの描画とSS作成
	public class GameMain:Game
	{
		#region field

		GraphicsDeviceManager graphics;
		SpriteBatch spriteBatch;

		/// <summary>描画先</summary>
		RenderTarget2D renderTarget;

		/// <summary>SSを撮るかどうか</summary>
		bool ScreenShotOrder=false;

		/// <summary>ループで撮り続けるか</summary>
		bool mAutoScreenShot=false;
		/// <summary>
		/// Auto mode is turned on and off only through ToggleAutoScreenShot. While it is on, Update
		/// counts frames in AutoScreenShotCount, and Draw captures once the count passes
		/// DEBUG_AUTO_SS_FRAME.
		/// </summary>
		public bool AutoScreenShot{get{return mAutoScreenShot;} private set{mAutoScreenShot=value;}}

		/// <summary>何フレーム後を撮るか</summary>
		int AutoScreenShotCount=0;

		#region description

		// debug
		DebugSample.DebugManager debugManager;
		public DebugSample.TimeRuler timeRuler;

		#endregion description

		/// <summary>デバッグモード</summary>
		public bool mIsDebugMode;
		public bool IsDebugMode{get{return mIsDebugMode;} private set{mIsDebugMode=value;}}

		/// <summary>BasicEffectからSpriteBatchへの表示処理に用いる</summary>
		BasicEffect mBasicEffect;
		public BasicEffect BasicEffect{get{return mBasicEffect;} private set{mBasicEffect=value;}}

		/// <summary>文字管理オブジェクト</summary>
		StringManager mStringManager;
		public StringManager StringManager{get{return mStringManager;} private set{mStringManager=value;}}

		/// <summary>入力管理オブジェクト</summary>
		InputManager mInputManager;
		public InputManager InputManager{get{return mInputManager;} private set{mInputManager=value;}}

		/// <summary>イベントの作成と更新用オブジェクト</summary>
		Event.EventManager mEventManager;
		public Event.EventManager EventManager{get{return mEventManager;} private set{mEventManager=value;}}

		/// <summary>ミュートモードか</summary>
		public bool mIsMuteMode;
		public bool IsMuteMode{get{return mIsMuteMode;} private set{mIsMuteMode=value;}}

		/// <summary>BGM・SEを制御するオブジェクト</summary>
		SoundManager mSoundManager;
		public SoundManager SoundManager{get{return mSoundManager;} private set{mSoundManager=value;}}

		/// <summary>ライトの制御を行うオブジェクト</summary>
		Light mLight;
		public Light Light{get{return mLight;} private set{mLight=value;}}

		/// <summary>エフェクトのリンクリスト、引数に消滅対象が含まれていた場合は消滅する</summary>
		LinkedList<EffectToken>mEffects=new LinkedList<EffectToken>();
		public LinkedList<EffectToken> Effects{get{return mEffects;}private set{mEffects=value;}}

		/// <summary>追加予定エフェクト</summary>
		/// <remarks>
		/// Update中のエフェクトの追加・削除の失敗防止
		/// </remarks>
		Queue<EffectToken> mCreateEffects=new Queue<EffectToken>();
		public Queue<EffectToken> CreateEffects{get{return mCreateEffects;}private set{mCreateEffects=value;}}

		/// <summary>現ゲームシーン</summary>
		Scene.Scene mCurrentScene;
		public Scene.Scene CurrentScene{get{return mCurrentScene;} private set{mCurrentScene=value;}}
		#endregion field

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <remarks>
		/// デバッグモード・ミュートモードの設定
		/// </remarks>
		public GameMain(bool isDebugMode,bool isMuteMode)
		{
			// The back buffer is requested at 800×600, the same size as renderTarget, so a
			// captured frame drawn back at Vector2.Zero fills the screen.
			graphics = new GraphicsDeviceManager(this);
			graphics.PreferredBackBufferWidth = 800;
			graphics.PreferredBackBufferHeight = 600;
			
			Content.RootDirectory = "Content";
		
			IsDebugMode=isDebugMode;
			IsMuteMode=isMuteMode;
		}

		/// <summary>
		/// ゲームの初期化メソッド
		/// </summary>
		/// <remarks>
		/// コンポーネントの追加とマネージャーの初期化
		///</remarks>
		protected override void Initialize()
		{
			debugManager=new DebugSample.DebugManager(this);
			Components.Add(debugManager);

			timeRuler=new DebugSample.TimeRuler(this);
			Components.Add(timeRuler);
			if(!IsDebugMode){timeRuler.Visible=false;}
			
			// スクリプトの読み込み
			Effect.Particle.LoadDefinitions();
			Effect.Effect.LoadDefinitions();
			// LoadScript fills Constants.Dict, which Draw reads for DEBUG_AUTO_SS_FRAME and game
			// objects such as enemies and coins read for their tuning values.
			Constants.LoadScript();

			// マネージャーの作成
			StringManager=new StringManager(this);
			InputManager=new InputManager(this);	InputManager.Initialize();
			EventManager=new Event.EventManager(this);
			SoundManager=new SoundManager(this,IsMuteMode);
			Light=new Light(this);

			// 最初はOPシーンから
			CurrentScene=new SceneOP(this);

			// 3D表示をする為の下準備
			BasicEffect=new BasicEffect(GraphicsDevice);
			BasicEffect.VertexColorEnabled=true;
			// The camera sits at the viewport centre at z = −10, looking toward +z with
			// Vector3.Down as up. The orthographic projection spans the viewport, so one unit is
			// one pixel and Y grows downward, as in sprite coordinates.
			BasicEffect.View=Matrix.CreateLookAt(
								new Vector3(GraphicsDevice.Viewport.Width/2,GraphicsDevice.Viewport.Height/2,-10),
								new Vector3(GraphicsDevice.Viewport.Width/2,GraphicsDevice.Viewport.Height/2,10),
								Vector3.Down);
			BasicEffect.Projection=Matrix.CreateOrthographic(GraphicsDevice.Viewport.Width,GraphicsDevice.Viewport.Height,1,100);

			// In XNA, base.Initialize calls LoadContent, so the managers above must already exist:
			// LoadContent calls StringManager.LoadContent and Light.LoadContent.
			base.Initialize();
		}

		/// <summary>
		/// ゲームのコンテンツ読み込みメソッド
		/// </summary>
		/// <remarks>
		/// 各テクスチャやフォントのインポート
		/// </remarks>
		protected override void LoadContent()
		{
			spriteBatch=new SpriteBatch(GraphicsDevice);

			StringManager.LoadContent();
			Light.LoadContent();

			renderTarget=new RenderTarget2D(graphics.GraphicsDevice,800,600);
		}

		/// <summary>
		/// ゲームのコンテンツ解放メソッド
		/// </summary>
		/// <remarks>
		/// LoadContent() で読み込んだ各データの解放
		///</remarks>
		protected override void UnloadContent()
		{
		}

		/// <summary>
		/// ゲームの更新処理
		/// </summary>
		/// <param name="gameTime"></param>
		/// <remarks>
		/// マネージャー・エフェクトの更新、
		/// シーンの更新と切り替え
		/// </remarks>
		protected override void Update(GameTime gameTime)
		{
			// debug
			#region description
			timeRuler.StartFrame();
			timeRuler.BeginMark("Effect",Color.Yellow);

			#endregion description

			// inputManagerTest
			if(InputManager.Back.Pressed)Exit();

			// マネージャーの更新
			InputManager.Update();
			EventManager.Update();
			SoundManager.Update();
			Light.Update();

			// エフェクトの更新
			SceneAction scene=CurrentScene as SceneAction;
			if(scene==null||!(scene.CurrentFloor.PauseManager.UpdateDisabled))
			{
				// Dead effects are gathered and removed after the loop, because removing from a
				// LinkedList during foreach makes the enumerator throw.
				LinkedList<EffectToken> dieList=new LinkedList<EffectToken>();
				foreach(EffectToken effect in Effects)
				{
					effect.Update();
					if(effect.IsDead)dieList.AddLast(effect);
				}

				foreach(EffectToken effect in dieList){Effects.Remove(effect);}

				// Queued effects join only after the pass, so an effect created during this frame
				// is first updated on the next one.
				while(CreateEffects.Count>0){Effects.AddLast(CreateEffects.Dequeue());}
			}
			#region description
			timeRuler.EndMark("Effect");
			timeRuler.BeginMark("Scene",Color.Blue);
			#endregion description

			// シーンの更新、必要な場合は切り替え
			Scene.Scene newCurrentScene=CurrentScene.Update();
			if(newCurrentScene!=null)
			{
				Effects.Clear();		CreateEffects.Clear();
				CurrentScene.Dispose();
				CurrentScene=newCurrentScene;
				CurrentScene.LoadContent();
			}

			// SS
			if(AutoScreenShot)AutoScreenShotCount++;

			base.Update(gameTime);

			#region description
			timeRuler.EndMark("Scene");
			#endregion description
		}

		/// <summary>
		/// ゲームの描画処理
		/// </summary>
		/// <param name="gameTime"></param>
		/// <remarks>
		/// SS作成
		/// シーンの描画
		/// </remarks>
		protected override void Draw(GameTime gameTime)
		{
			#region description
			timeRuler.BeginMark("Draw",Color.Green);
			#endregion description

			GraphicsDevice.Clear(Color.Black);

			// A shot is taken when ordered once, or in auto mode once more than
			// DEBUG_AUTO_SS_FRAME updates have passed. With a setting of 60, the count reaches 61,
			// the frame is saved and the count resets, giving one shot every 61 frames.
			if(ScreenShotOrder||(AutoScreenShot&&AutoScreenShotCount>Constants.Dict["DEBUG_AUTO_SS_FRAME"]))
			{graphics.GraphicsDevice.SetRenderTarget(renderTarget);
			graphics.GraphicsDevice.Clear(Color.Black);}

			// The ending scene is held back and drawn after the capture block, so it is left out
			// of screenshots; other scenes and all effects are captured.
			if(!(CurrentScene is SceneED))CurrentScene.Draw();

			// Effects draw in two batches, alpha-blended ones first and additive ones on top; an
			// effect with any other blendState is not drawn.
			spriteBatch.Begin();foreach(EffectToken effect in Effects){if(effect.blendState==BlendState.AlphaBlend)effect.Draw(spriteBatch);}spriteBatch.End();
			spriteBatch.Begin(SpriteSortMode.FrontToBack,BlendState.Additive);foreach(EffectToken effect in Effects){if(effect.blendState==BlendState.Additive)effect.Draw(spriteBatch);}spriteBatch.End();

			if(ScreenShotOrder||(AutoScreenShot&&AutoScreenShotCount>Constants.Dict["DEBUG_AUTO_SS_FRAME"]))
			{graphics.GraphicsDevice.SetRenderTarget(null);
				ScreenShotOrder=false;
				// The file goes under ss/ with a timestamp name, and File.Open throws if that
				// folder does not exist.
				Stream stream=File.Open("ss/"+DateTime.Now.ToString("yyyy年MM月dd日HH時mm分ss秒ff")+".png",FileMode.OpenOrCreate,FileAccess.Write);renderTarget.SaveAsPng(stream,renderTarget.Width,renderTarget.Height);stream.Close();
				// The frame was drawn into renderTarget instead of the screen, so it is copied
				// back to the back buffer to stay visible.
				spriteBatch.Begin();spriteBatch.Draw(renderTarget,Vector2.Zero,Color.White);spriteBatch.End();
				AutoScreenShotCount=0;}

			if(CurrentScene is SceneED)CurrentScene.Draw();

			// Light, strings and the debug components draw last, on top of everything and outside
			// any screenshot.
			Light.Draw();
			StringManager.Draw();
			base.Draw(gameTime);

			#region description
			timeRuler.EndMark("Draw");
			#endregion description
		}

		public void OrderScreenShot(){ScreenShotOrder=true;}
		/// <summary>
		/// Restarting the count makes the first auto shot wait the full interval.
		/// </summary>
		public void ToggleAutoScreenShot(){AutoScreenShot=!AutoScreenShot;AutoScreenShotCount=0;}
	}

	#endregion GameMain

}
