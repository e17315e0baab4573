/*
 * Drives a bull enemy that walks, or stands in its charge pose, until the player comes within 450
 * units horizontally. It then turns toward the player, charges for ENEMY_BULL_WAITTIME frames and
 * dashes with a speed that climbs toward ENEMY_BULL_ATTACK_VELOCITY. The one counter count holds
 * the phase: 0 is idle, and from 1 upward it times the charge and the dash, or the fade-out once
 * the bull is dead. Push ends a charge or dash with a hop back and returns count to 0. Die resets
 * count so that the death timer starts fresh.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using MissionToDepths;
using MissionToDepths.Action.Token.Item;
using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Action.Token.Drop;
using MissionToDepths.Action.Token.Gimmick;

namespace MissionToDepths.Action.Token.Enemy
{
	class Bull:Enemy
	{
		int coinnum;
		int count;
		bool waitstatic;
		float near;

		/// <summary>
		/// IsFacingRight must be exactly "true" for the bull to face right, and any other value
		/// faces left; a missing IsFacingRight or TriggerID key makes the dictionary indexer throw.
		/// </summary>
		public Bull(Floor floor,Vector2 pos,Dictionary<string,string>properties):base(floor,pos,"bull",(properties["IsFacingRight"]=="true")?true:false,properties["TriggerID"],null)
		{
			//コンストラクタ
			if(properties.ContainsKey("Life")){MaxLife=Convert.ToInt32(properties["Life"]);}else{MaxLife=Convert.ToInt32(Constants.Dict["ENEMY_BULL_LIFE"]);}Life=MaxLife;
			if(properties.ContainsKey("CoinNum")){coinnum=Convert.ToInt32(properties["CoinNum"]);}else{coinnum=Convert.ToInt32(Constants.Dict["ENEMY_BULL_COINNUM"]);}
			// With WaitStatic true, the bull stands in its charge pose instead of walking until
			// the player comes near.
			if(properties.ContainsKey("WaitStatic")){waitstatic=Convert.ToBoolean(properties["WaitStatic"]);}else{waitstatic=false;}
			if(waitstatic){Sprite.StrongAddMotionQueue("charge",-1);}else{Sprite.StrongAddMotionQueue("walk",-1);}
			//プレイヤーが左右near以内に入ったら認識する
			count=0;near=450;
		}

		public override void Update()
		{
			base.Update();
			if(IsDead)
			{
				// A dead bull that leaves the window is removed at once instead of finishing its
				// fade.
				if(!IsInsideWindow){Remove();}
			}
			if(IsDead)
			{
				if(FollowingPlate!=null){RelativeV=0;}
				count++;
				//中のエフェクト
				if(count==20){Game.Effects.AddLast(new MissionToDepths.Effect.Effect(Game,null,this,true,"yararekemuri",new Vector2(0,0)));}

				// Die sets Alpha to 1, so losing 0.02 per frame over counts 50 to 99 brings it to
				// 0 just as count 100 removes the bull.
				if(count>=50){Alpha-=0.02f;}
				if(count==100){Remove();}
			}
			else if(FollowingPlate==null){return;}
			//プレイヤーが範囲内に入ったら認識して高速ダッシュ
			else
			{
				// This is reached only while the bull stands on a plate, so in the air count and
				// RelativeV are left unchanged.
				if(!waitstatic&&count==0){RelativeV=IsFacingRight?1.8f:-1.8f;Sprite.StrongAddMotionQueue("walk",-1);}
				else if(waitstatic&&count==0){RelativeV=0;Sprite.StrongAddMotionQueue("charge",-1);}

				// The player must be strictly within near on either side, and detection fires only
				// from idle; count is set to 1 and the increment below makes it 2 on that same
				// frame.
				if((Floor.Player.Pos.X+near>Pos.X)&&(Floor.Player.Pos.X-near<Pos.X)&&count==0)
				{
					//プレイヤーの方を向いていない場合
					if((IsFacingRight&&Floor.Player.Pos.X<Pos.X)||(!IsFacingRight&&Floor.Player.Pos.X>Pos.X)){Turn(!IsFacingRight);}
					Sprite.StrongAddMotionQueue("charge",-1);
					RelativeV=0;
					count=1;
				}
				if(count>=1){count++;}
				if(count==(int)Constants.Dict["ENEMY_BULL_WAITTIME"]){Sprite.StrongAddMotionQueue("attack",-1);}
				if(count>(int)Constants.Dict["ENEMY_BULL_WAITTIME"])
				{
					// Speed eases in: with W the wait time, v = max·(1 − e^(0.05·(W − count))).
					// Twenty frames after W this is about 63% of max, and after 60 frames about
					// 95%.
					float v=Constants.Dict["ENEMY_BULL_ATTACK_VELOCITY"]*(1-(float)Math.Exp(0.05f*((int)Constants.Dict["ENEMY_BULL_WAITTIME"]-count)));
					RelativeV=IsFacingRight?v:-v;
					//攻撃中はエンジン音を定期的？に流す（vが上がっていく感じを音で表現したかった）
					if(count%20==0&&IsInsideWindow){Game.SoundManager.PlaySE("enemyTankDash");}
				}
				else if(count!=0&&count%30==0&&IsInsideWindow)
				{Game.SoundManager.PlaySE("enemyBullCharge");}
			}
		}
		public override void SteppedByPlayer(Shape shape)
		{
			base.SteppedByPlayer(shape);
			Game.SoundManager.PlaySE("enemyDoggyStepped");
		}

		public override void TouchedByDrop(MissionToDepths.Action.Token.Drop.Drop drop,Shape shape)
		{
			base.TouchedByDrop(drop,shape);
			Damage(drop.Power);
			Sprite.SetColor("BODY",Color.White*0.75f);
		}
		/// <summary>衝突処理と壁付近でのジャンプ処理</summary>
		public override void Push(Vector2 vec,Plate plate)
		{
			base.Push(vec,plate);
			//死んでいたら作用しない
			if(IsDead){return;}
			//動いてなくて押された場合は向きを変える
			if(count==0){Turn(!IsFacingRight);return;}
			else
			{
				//壁を感知したらジャンプします
				Sprite.StrongAddMotionQueue("jump",-1);
				if(IsInsideWindow){Game.SoundManager.PlaySE("enemyTankWall");}
				// When pushed while charging or dashing, the bull hops with its horizontal
				// velocity reversed and −13 vertical. Count 0 sends it back to idle, where it can
				// spot the player again.
				Jump(new Vector2(-V.X,-13));
				count=0;
			}
		}

		/// <summary>死んだらコインを産む</summary>
		protected override void Die()
		{
			base.Die();
			Sprite.StrongAddMotionQueue("yarare",1);
			Alpha=1;
			Game.SoundManager.PlaySE("enemyTankDie");
			if(FollowingPlate!=null){RelativeV=0;}
			CreateCoins(coinnum,20);
			Jump(new Vector2(0,-13));
			// Resetting count starts the death timeline in Update: smoke effect at 20, fade from
			// 50, removal at 100.
			count=0;
		}
	}
}
