/*
 * A pickup coin that adds one coin to the player on touch and then removes itself. A coin given a
 * starting velocity falls and bounces, coming to rest on its third landing; with zero velocity it
 * floats. Coins from the velocity constructor count their frames and vanish after
 * ITEM_COIN_REMAIN_TIME, blinking during the last ITME_COIN_BLINK_RATIO share of that time.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using MissionToDepths.Action.Token.Draw;

namespace MissionToDepths.Action.Token.Item
{
	class Coin:Item
	{
		#region field
		/// <summary>跳ねた回数（最大2回）</summary>
		int boundCount=0;

		/// <summary>現れてからの経過フレーム数</summary>
		int remainCount=0;

		/// <summary>
		/// This stays true only for coins built with a velocity; the floor constructor clears it,
		/// so floor coins never expire.
		/// </summary>
		bool isCreatedByEnemy=true;
		#endregion field

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <remarks>
		/// 初速度を指定して出現させる
		/// </remarks>
		public Coin(Floor floor,Vector2 pos,Vector2 v):base(floor,pos,"item_coin")
		{
			// モーション設定
			Sprite.StrongAddMotionQueue("stay",-1);

			// 初速度の設定
			V=v;
			
			// 初速度がない場合は浮遊させる
			IsFlying=((V==Vector2.Zero)?true:false);

			IsBodiless=false;
		}
		/// <summary>
		/// 床上でコインが出現した場合の対応
		/// </summary>
		public Coin(Floor floor,Vector2 pos):base(floor,pos,"item_coin")
		{
			Sprite.StrongAddMotionQueue("stay",-1);
			IsFlying=((V==Vector2.Zero)?true:false);
			IsBodiless=false;
			isCreatedByEnemy=false;
		}

		/// <summary>
		/// 接触時の処理
		/// </summary>
		/// <param name="player"></param>
		/// <remarks>
		/// パーティクルとコインの取得を行い、Die()メソッドを呼ぶことで消去する
		/// </remarks>
		public override void TouchedByPlayer(Player player,Shape shape)
		{
			// 1枚取得の特効
			Game.SoundManager.PlaySE("itemCoinHit");
			player.AddCoin(1);
			Game.Effects.AddLast(new Effect.Effect(Game,null,this,false,"crystal",new Vector2(0,0)));

			Die();

			base.TouchedByPlayer(player,shape);
		}

		protected override void Die(){Remove();base.Die();}

		/// <summary>
		/// 着地時に最大2回跳ね、その後は停止する
		/// </summary>
		public override void Land(Plate plate,float t1,float t2)
		{
			// The bounce velocity is taken before base.Land runs, keeping X and reversing Y at 80%
			// strength.
			Vector2 v=new Vector2(V.X,-V.Y*0.8f);

			base.Land(plate,t1,t2);

			// boundCount is 0 and then 1 on the first two landings, which bounce; the third
			// landing stops the coin and makes it bodiless.
			if(boundCount++<2)
			{
				Jump(v);
				return;
			}

			RelativeV=0;
			IsBodiless=true;
		}

		public override void Update()
		{
			// 敵が作ったコインかどうか
			if(isCreatedByEnemy)
			{
				if(remainCount>Constants.Dict["ITEM_COIN_REMAIN_TIME"])
				{
					Die();
				}
				else
				{
					// count turns positive once the last ratio share of the lifetime begins. With
					// REMAIN_TIME 300, ratio 0.2 and BLINK_NUM 5, blinking starts at frame 240
					// with a period of 6. Alpha then switches between 0.2 and 0.7 every 6 frames,
					// for five dim/bright pairs.
					float count=remainCount-Constants.Dict["ITEM_COIN_REMAIN_TIME"]*(1-Constants.Dict["ITME_COIN_BLINK_RATIO"]);
					if(count>0)
					{
						float period=Constants.Dict["ITEM_COIN_REMAIN_TIME"]*Constants.Dict["ITME_COIN_BLINK_RATIO"]/(2*Constants.Dict["ITEM_COIN_BLINK_NUM"]);
						if(Convert.ToInt32(count/period)%2==0)
						{Alpha=0.2f;}
						else
						{Alpha=0.7f;}
					}
				}
				remainCount++;
			}
			base.Update();
		}
	}
}
