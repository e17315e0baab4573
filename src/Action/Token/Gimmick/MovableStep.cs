/*
 * A moving platform gimmick that follows a polyline track. The constructor parses the track into
 * consecutive segments relative to Pos and loads the step textures. It then builds a Plate
 * spanning Width*24 on each side of Pos with speed V and adds it to floor.Plates, while this
 * object exposes the track, lock state and speed. Draw renders the track as a line strip, plus end
 * dots for an open track, then tiles the platform in 48-pixel pieces. A Switch step starts locked
 * and Unlock clears the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace MissionToDepths.Action.Token.Gimmick {
	internal class MovableStep : Gimmick {
		#region フィールド
		#region プロパティのサポートフィールド
		// 親
		private Plate mPlate;
		// プロパティ化されていないフィールド
		private bool mIsLocked;
		private float mPlateV;
		/// <summary>
		/// Copy of the initial lock state that picks the texture row in Draw; unlike IsLocked,
		/// Unlock does not clear it.
		/// </summary>
		private bool IsSwitchStep;
		#endregion
		#endregion

		#region プロパティ
		/// <summary>
		/// 親を取得・設定
		/// </summary>
		private Plate Plate {
			get {
				return mPlate;
			}
			set {
				mPlate = value;
			}
		}

		public bool IsLocked {
			get {
				return mIsLocked;
			}
			private set {
				mIsLocked = value;
			}
		}

		public float PlateV {
			get {
				return mPlateV;
			}
			private set {
				mPlateV = value;
			}
		}

		/// <summary>
		/// 軌道を線分で取得
		/// </summary>
		public List<MovableStepLine> Lines {
			get {
				return mLines;
			}
			private set {
				mLines = value;
			}
		}
		#endregion

		#region 内部フィールド
		#region プロパティのサポートフィールド
		private List<MovableStepLine> mLines;
		#endregion

		private Texture2D DotTexture;
		private Texture2D[] StepTextures;
		#endregion

		#region 頂点バッファ
		VertexBuffer vertexBuffer;
		#endregion

		/// <param name="floor">配置先のフロア</param>
		/// <param name="pos">位置</param>
		/// <param name="properties">プロパティ</param>
		public MovableStep(Floor floor, Vector2 pos, Dictionary<string, string> properties)
			: base(floor, pos, "", true, "") {
				Lines = new List<MovableStepLine>();

				// MAX is 3, so there are nine slots: three rows of Left, Center and Right, with
				// row r at offset 3*r.
				StepTextures = new Texture2D[((int)StepTexturesIndex.MAX) * 3];

				SubDepth = 0.85f;

				PlateV = Convert.ToSingle(properties["V"]);
				// Without a Switch property the step stays unlocked.
				if (properties.ContainsKey("Switch"))
					IsLocked = properties["Switch"] == "true";
				IsSwitchStep = IsLocked;

				
				// 軌道の点を読み込む
				string[] pointList = properties["Points"].Split(' ');
				// Points holds space-separated x,y pairs, and N points make N-1 segments; for
				// example "0,0 100,0 100,50" yields (0,0)-(100,0) and (100,0)-(100,50).
				for ( int i = 0 ; i < pointList.Length - 1 ; i++ ) {
					Lines.Add(new MovableStepLine(new Vector2(Convert.ToSingle(pointList[i].Split(',')[0]), Convert.ToSingle(pointList[i].Split(',')[1])),
																		  new Vector2(Convert.ToSingle(pointList[i + 1].Split(',')[0]), Convert.ToSingle(pointList[i + 1].Split(',')[1]))));
				}

				// テクスチャ読み込み
				StepTextures[( int )StepTexturesIndex.Left] = Floor.Content.Load<Texture2D>("Action/Token/Gimmick/MovableStep/Step/yuka_moving_11");
				StepTextures[( int )StepTexturesIndex.Center] = Floor.Content.Load<Texture2D>("Action/Token/Gimmick/MovableStep/Step/yuka_moving_12");
				StepTextures[( int )StepTexturesIndex.Right] = Floor.Content.Load<Texture2D>("Action/Token/Gimmick/MovableStep/Step/yuka_moving_13");
				StepTextures[(int)StepTexturesIndex.Left + 3] = Floor.Content.Load<Texture2D>("Action/Token/Gimmick/MovableStep/Step/yuka_moving_21");
				StepTextures[(int)StepTexturesIndex.Center + 3] = Floor.Content.Load<Texture2D>("Action/Token/Gimmick/MovableStep/Step/yuka_moving_22");
				StepTextures[(int)StepTexturesIndex.Right + 3] = Floor.Content.Load<Texture2D>("Action/Token/Gimmick/MovableStep/Step/yuka_moving_23");
				StepTextures[(int)StepTexturesIndex.Left + 6] = Floor.Content.Load<Texture2D>("Action/Token/Gimmick/MovableStep/Step/yuka_moving_31");
				StepTextures[(int)StepTexturesIndex.Center + 6] = Floor.Content.Load<Texture2D>("Action/Token/Gimmick/MovableStep/Step/yuka_moving_32");
				StepTextures[(int)StepTexturesIndex.Right + 6] = Floor.Content.Load<Texture2D>("Action/Token/Gimmick/MovableStep/Step/yuka_moving_33");

				DotTexture = Floor.Content.Load<Texture2D>("Action/Token/Gimmick/MovableStep/dot");

			// One vertex per track point, matching the Lines.Count + 1 vertices Draw writes each
			// frame.
			vertexBuffer = new VertexBuffer(Floor.Game.GraphicsDevice, typeof(VertexPositionColor), pointList.Length, BufferUsage.None);

			// Width counts 48-pixel tiles: each side extends Width*24, so Width 3 gives a
			// 144-pixel plate drawn as left, center and right pieces.
			if ( properties.ContainsKey("Width") )
				Plate = new Plate(floor, Pos - new Vector2(Convert.ToSingle(properties["Width"]) * 24, 0), Pos + new Vector2(Convert.ToSingle(properties["Width"]) * 24, 0), this, Convert.ToSingle(properties["V"]));
			else
				Plate = new Plate(floor, Pos - new Vector2(Constants.Dict[ "GIMMICK_MOVABLE_STEP_WIDTH" ] * 24, 0), Pos + new Vector2(Constants.Dict["GIMMICK_MOVABLE_STEP_WIDTH"] * 24, 0), this, Convert.ToSingle(properties["V"]));
			floor.Plates.AddLast(Plate);
		}

		public override void Draw(SpriteBatch spriteBatch) {

			#region 軌道を描画
			#region 3D描画

			// Vertices are rebuilt every frame because they include the camera offset. They are
			// the first segment's start followed by every segment's end, shifted 9 pixels down.
			VertexPositionColor[] pointArray = new VertexPositionColor[Lines.Count + 1];

			pointArray[0] = new VertexPositionColor(new Vector3(Pos + Lines[0].Start - Floor.Camera.DrawBase + new Vector2(0, 9), 0), Color.White);
			for ( int i = 0 ; i < Lines.Count ; i++ )
			{
				pointArray[i + 1] = new VertexPositionColor(new Vector3(Pos + Lines[i].End - Floor.Camera.DrawBase + new Vector2(0, 9), 0), Color.White);
			}

			vertexBuffer.SetData(pointArray);
			Floor.Game.GraphicsDevice.SetVertexBuffer(vertexBuffer);
			foreach ( EffectPass pass in Floor.Game.BasicEffect.CurrentTechnique.Passes ) {
				pass.Apply();
				// A line strip of Lines.Count primitives connects all Lines.Count + 1 vertices in
				// order.
				Floor.Game.GraphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, 0, Lines.Count);
			}

			#endregion

			#region 2D描画
			// The sprite batch is begun and ended here, so the caller must pass it in an unbegun
			// state.
			spriteBatch.Begin();
			// 線の両端に点を描画
			if ( Lines[Lines.Count - 1].End != Lines[0].Start ) {
				spriteBatch.Draw(DotTexture, Pos + Lines[0].Start - Floor.Camera.DrawBase + new Vector2(0, 9), null, Color.White, 0f, new Vector2(5, 5), 1.0f, SpriteEffects.None, 0.0f);
				spriteBatch.Draw(DotTexture, Pos + Lines[Lines.Count - 1].End - Floor.Camera.DrawBase + new Vector2(0, 9), null, Color.White, 0f, new Vector2(5, 5), 1.0f, SpriteEffects.None, 0.0f);
			}
			#endregion

			#endregion


			#region 足場を描画
			// Switch steps use the second texture row.
			int add;
			if ( IsSwitchStep )
				add = (int)StepTexturesIndex.Left + 3;
			else
				add = (int)StepTexturesIndex.Left;

			// The first piece gets the left cap and the piece at Length/48 - 1 gets the right cap.
			// A one-tile plate shows only the left cap, and a length that is not a multiple of 48
			// gets no right cap. Pieces follow the plate's current start, one pixel up.
			for ( int x = 0 ; x < Plate.Length / 48f ; x++ ) {
				if ( x == 0 )
					spriteBatch.Draw(StepTextures[add], new Vector2((int)Plate.Start.X + 48 * x, (int)Plate.Start.Y - 1) - Floor.Camera.DrawBase, Color.White);
				else if ( x == Plate.Length / 48f - 1 )
					spriteBatch.Draw(StepTextures[add + 2], new Vector2((int)Plate.Start.X + 48 * x, (int)Plate.Start.Y - 1) - Floor.Camera.DrawBase, Color.White);
				else
					spriteBatch.Draw(StepTextures[add + 1], new Vector2((int)Plate.Start.X + 48 * x, (int)Plate.Start.Y - 1) - Floor.Camera.DrawBase, Color.White);
			}
			spriteBatch.End();
			#endregion
		}

		/// <summary>
		/// Only IsLocked changes here; the drawn texture row stays the same.
		/// </summary>
		public void Unlock() {
			IsLocked = false;
		}
	}


	/// <summary>
	/// A straight track segment in the step's local coordinates; Orientation is its unit direction.
	/// </summary>
	internal struct MovableStepLine {
		public Vector2 Start;
		public Vector2 End;

		/// <summary>
		/// 線分のベクトルを取得
		/// </summary> 
		public Vector2 Vec {
			get {
				return End - Start;
			}
		}

		/// <summary>
		/// 線分の長さを取得
		/// </summary>
		public float Length {
			get {
				return Vec.Length();
			}
		}

		/// <summary>
		/// 線分の傾きを取得（単位ベクトル）
		/// </summary>
		public Vector2 Orientation {
			get {
				return Vec / Vec.Length();
			}
		}


		/// <summary>
		/// 線分の構造体 のコンストラクタ
		/// </summary>
		/// <param name="start">始点</param>
		/// <param name="end">終点</param>
		public MovableStepLine(Vector2 start, Vector2 end) {
			Start = start;
			End = end;
		}
	}

	/// <summary>
	/// 足場の列挙型
	/// </summary>
	enum StepTexturesIndex {
		Left = 0, Center, Right, MAX
	}
}
