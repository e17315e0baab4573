/*
 * Draws a scrolling, tiled body of water or acid spanning Width from Pos.X, with its surface
 * CurrentDepth above Pos.Y, and its depth can cycle between DepthL and DepthH. Count runs over a
 * cycle of FrameL + FrameH frames: low until FrameLp, rising at Vup until FrameL, high for FrameHp
 * frames, then falling at Vdown. CurrentDepth derives the depth from Count, and both Draw and
 * GetCurrentDepth use it. A non-empty trigger ID holds the cycle until StartUpdate is called, and
 * the camera shakes shortly before each rise.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using MissionToDepths.Action.Token.Draw;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace MissionToDepths.Action.Token.Gimmick
{
	class Water:Gimmick
	{
		#region field

		WaterType _mType;
		public WaterType Type{get{return _mType;} private set{_mType=value;}}

		// 水位アニメーションステータス
		int Width;int DepthH;int DepthL;float Vup;float Vdown;

		// 水位フレームパラメータ
		int FrameH;int FrameL;int Count;

		/// <summary>
		/// FrameLp is the frame where the rise must start to reach DepthH by FrameL, and FrameHp is
		/// the length of the high plateau, FrameH minus the frames the fall takes. With DepthL 0,
		/// DepthH 100, Vup 2 and FrameL 200, FrameLp is 150; with Vdown 1 and FrameH 300, FrameHp
		/// is 200. Count 0–149 is then low, 150–199 rising, 200–399 high and 400–499 falling.
		/// </summary>
		private int FrameHp{get{return (int)(FrameH-(DepthH-DepthL)/Vdown);}}
		private int FrameLp{get{return (int)(FrameL-(DepthH-DepthL)/Vup);}}
		/// <summary>
		/// In that example, Count 175 gives 0 + 25·2 = 50 and Count 450 gives 100 − 50·1 = 50.
		/// </summary>
		private int CurrentDepth{get{if(Count<FrameLp)return DepthL;else if(Count<FrameL)return DepthL+(int)((Count-FrameLp)*Vup);else if(Count<FrameL+FrameHp)return DepthH;else return DepthH-(int)((Count-(FrameL+FrameHp))*Vdown);}}

		// 水位アニメーション座標・速度
		Vector2 _mWaterPos=Vector2.Zero;
		/// <summary>
		/// The setter wraps both components into [0, tile size), so the offset stays within one
		/// tile; with a 64-wide tile, an X of 66 becomes 2 and −1 becomes 63.
		/// </summary>
		public Vector2 WaterPos{get{return _mWaterPos;} protected set{_mWaterPos=value;if(_mWaterPos.X>=Textures[0].Width)_mWaterPos.X%=Textures[0].Width;while(_mWaterPos.X<0)_mWaterPos.X+=Textures[0].Width;if(_mWaterPos.Y>=Textures[0].Height)_mWaterPos.Y%=Textures[0].Height;while(_mWaterPos.Y<0)_mWaterPos.Y+=Textures[0].Height;}}
		/// <summary>
		/// Update adds this each frame, scrolling the pattern by 0.2 per frame.
		/// </summary>
		Vector2 _mWaterV=new Vector2(0,-0.2f);
		public Vector2 WaterV{get{return _mWaterV;} protected set{_mWaterV=value;}}

		// 起動したかどうか
		bool IsStarted=true;

		// 画像
		Texture2D[] Textures=new Texture2D[2];

		/// <summary>
		/// Over the 60-frame cycle, the first texture shows for 30 frames and the second for 30;
		/// ShakeSignOffset is how many frames before the rise the shake begins.
		/// </summary>
		int AnimeCount;const int AnimeCycleCount=60;const int ShakeSignOffset=30;

		#endregion field

		public Water(Floor floor,Vector2 pos,int width,bool isAcid,int depthH,int depthL,float vUp,float vDown,int frameH,int frameL,string triggerID,int initCount):base(floor,pos,"",true,triggerID)
		{
			// A triggered body waits for StartUpdate; equal depths below also hold the cycle,
			// though StartUpdate can still start it.
			if(triggerID!="")IsStarted=false;
			Type=(WaterType)(isAcid?1:0);
			Width=width;
			DepthH=depthH;
			DepthL=depthL;Vup=vUp;Vdown=vDown;
			FrameH=frameH;FrameL=frameL;Count=initCount;

			// 画像読み込み、構成する
			switch(Type)
			{
			case WaterType.Water:
				Textures[0]=this.Floor.Content.Load<Texture2D>("Action/Token/Gimmick/Water/Water/water1");
				Textures[1]=this.Floor.Content.Load<Texture2D>("Action/Token/Gimmick/Water/Water/water2");
				break;
			case WaterType.Acid:
				Textures[0]=this.Floor.Content.Load<Texture2D>("Action/Token/Gimmick/Water/Acid/acid1");
				Textures[1]=this.Floor.Content.Load<Texture2D>("Action/Token/Gimmick/Water/Acid/acid2");
				break;
			}

			// DepthHとDepthLが等しい場合は始めから動かしていない
			if(DepthH==DepthL)IsStarted=false;

			SubDepth=0.2f;
		}
		
		/// <summary>
		/// A still water: its depth stays at depth.
		/// </summary>
		public Water(Floor floor,Vector2 pos,int width,bool isAcid,int depthH,int depthL):this(floor,pos,width,isAcid,depthH,depthL,1,1,1,1,"",0){}

		public override void Update()
		{
			if(IsStarted)
			{
				// 動き始めているならフレーム進行
				if(++Count>=FrameH+FrameL)Count=0;

				// 揺れ
				float collideTime=0.5f;float collideAmp=10;
				// The shake starts 30 frames before the rise, and its stop count is (rise frames +
				// 30)·0.5/2π; a 50-frame rise gives 80·0.5/6.28 ≈ 6.
				if(Count==FrameLp-ShakeSignOffset)
				{Floor.Camera.StartShaking(
					collideAmp,					// A
					collideTime,				// 周期
					0,							// 初期位相
					(int)((FrameL-FrameLp+ShakeSignOffset)*collideTime/Math.PI/2)	// 停止までのカウント
					);}
			}

			// 波アニメ更新
			if(++AnimeCount>=AnimeCycleCount)AnimeCount=0;

			// 波動作
			WaterPos+=WaterV;

			base.Update();
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			Rectangle r=new Rectangle(0,0,Textures[0].Width,Textures[0].Height);

			spriteBatch.Begin(SpriteSortMode.FrontToBack,BlendState.Additive);

			// vec is the top-left of the body in screen space: the surface, CurrentDepth above
			// Pos, minus the camera base.
			Vector2 vec=Pos-new Vector2(0,CurrentDepth)-Floor.Camera.DrawBase;
			// 横に
			int remainW=Textures[0].Width-(int)WaterPos.X;
			// Columns are a partial first tile of remainW, countW full tiles and a last piece of
			// remainWW; with a 64-wide tile, WaterPos.X 10 and Width 200, that is 54 + 2·64 + 18 =
			// 200.
			int countW=(Width-remainW)/Textures[0].Width;
			int remainWW=Width-remainW-Textures[0].Width*countW;
			// 縦に
			int remainH=Textures[0].Height-(int)WaterPos.Y;
			// Water shallower than the first row draws that row cut to its depth, and no others.
			int countH=CurrentDepth<remainH?-1:(CurrentDepth-remainH)/Textures[0].Height;
			// Rows use the same split, measured from WaterPos.Y over CurrentDepth.
			int remainHH=CurrentDepth-remainH-Textures[0].Height*countH;

			// The loop bounds add 2 for the first and last partial pieces, so with countH = −1
			// only row 0 is drawn.
			for(int j=0;j<countH+2;j++)
			{
				if(j==0){r.Y=Textures[0].Height-remainH;r.Height=Math.Min(remainH,CurrentDepth);}
				else if(j==countH+1){r.Height=remainHH;}

				for(int i=0;i<countW+2;i++)
				{
					if(i==0){r.X=Textures[0].Width-remainW;r.Width= remainW;}
					else if(i==countW+1){r.Width=remainWW;}

					// Column i > 0 starts after the first piece plus i − 1 full tiles; vec is
					// reset after every draw, so these offsets never accumulate.
					if(i!=0){vec.X=vec.X+(remainW+Textures[0].Width*(i-1));}
					if(j!=0){vec.Y=vec.Y+(remainH+Textures[0].Height*(j-1));}

					// AnimeCount / 30 selects texture 0 or 1.
					spriteBatch.Draw(Textures[AnimeCount/(AnimeCycleCount/2)],vec,r,Color.White*0.7f);

					vec=Pos-new Vector2(0,CurrentDepth)-Floor.Camera.DrawBase;

					r.X=0;					r.Width =Textures[0].Width;
				}

				r.Y=0;					r.Height=Textures[0].Height;
			}

			spriteBatch.End();
		}

		public void StartUpdate(){IsStarted=true;}

		/// <summary>
		/// 座標の位置で水位があるなら水位を返す
		/// </summary>
		/// <returns>水位、失敗した場合はマイナス値</returns>
		public float GetCurrentDepth(Token token)
		{
			// A token is inside when its X lies within [Pos.X, Pos.X + Width] and its Y lies below
			// the surface, down to Pos.Y inclusive.
			bool flagWidth=token.Pos.X>=Pos.X&&Pos.X+Width>=token.Pos.X;
			bool flagDepth=token.Pos.Y>Pos.Y-CurrentDepth&&Pos.Y>=token.Pos.Y;

			// The result is the depth below the surface: Pos.Y 500 and CurrentDepth 100 put the
			// surface at 400, so a token at Y 450 gets 50.
			if(flagWidth&&flagDepth)
			{return token.Pos.Y-(Pos.Y-CurrentDepth);}

			return -1;
		}
	}
}
