/*
 * A walking enemy that moves at speed 1 along its plate and turns at walls, and also at edges
 * unless IsEdgeReturn is false. It eases its body angle toward the slope of its velocity. Map
 * properties override the constant defaults for life and coin count. Being stepped on either kills
 * it, when IsStepped is set, or squashes it for ENEMY_UNTOUCHED_TIME frames before it returns to
 * normal. Dying spawns coins.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MissionToDepths.Action.Token.Gimmick;
using System;


namespace MissionToDepths.Action.Token.Enemy {
	internal class Doggy : Enemy {
		bool IsEdgeReturn;
		bool IsStepped;
		/// <summary>
		/// Frames spent squashed while tubure is set; reset to 0 when it recovers.
		/// </summary>
		int touchedcount;
		int coinnum;
		bool tubure;
		/// <summary>
		/// Angle being eased toward its target, stepped each frame and copied into Angle; it is
		/// mirrored together with Angle on every turn.
		/// </summary>
		float obligeangle;
		public Doggy(Floor floor, Vector2 pos, Dictionary<string, string> properties,Gate gate) : base(floor, pos, "doggy", properties["IsFacingRight"] == "true", properties["TriggerID"],gate) {
			Sprite.StrongAddMotionQueue("normal", -1);
			if ( properties.ContainsKey("Life") )
				MaxLife = Convert.ToInt32(properties["Life"]);
			else
				MaxLife = Convert.ToInt32(Constants.Dict[ "ENEMY_DOGGY_LIFE" ]);
			Life = MaxLife;


			if ( properties.ContainsKey("CoinNum") )
				coinnum = Convert.ToInt32(properties["CoinNum"]);
			else
				coinnum = Convert.ToInt32(Constants.Dict["ENEMY_DOGGY_COINNUM"]);

			if ( properties.ContainsKey("IsEdgeReturn") ){
				IsEdgeReturn = Convert.ToBoolean(properties["IsEdgeReturn"]);
			}else{
				IsEdgeReturn = true;
			}

			if ( properties.ContainsKey("IsStepped") ){
				IsStepped = Convert.ToBoolean(properties["IsStepped"]);
			}else{
				IsStepped = false;
			}
		}

		public override void Update() {
			if ( FollowingPlate != null )
				RelativeV = IsFacingRight ? 1 : -1;

			// 死んでウィンドウから出たら削除
			if ( IsDead && !IsInsideWindow )
				Remove();
			if ( tubure )
			{
				touchedcount++;
			}
			// Recovery restores the normal motion and full Alpha after the squash time has passed.
			if ( tubure && touchedcount > Constants.Dict["ENEMY_UNTOUCHED_TIME"])
			{
				Sprite.StrongAddMotionQueue("normal",-1);
				tubure = false;
				Alpha = 1;
				touchedcount = 0;
			}
			if ( FollowingPlate != null && IsEdgeReturn && IsBesideEdge ) {
			Turn(!IsFacingRight);
            Angle = -Angle;
			obligeangle = -obligeangle;
			}

			else if (FollowingPlate != null && IsBesideWall){
				Turn(!IsFacingRight);
				Angle = -Angle;
				obligeangle = -obligeangle;
			}

			// The target is asin(Vy/|V|), which ignores the sign of X. Angle moves 0.02 rad per
			// frame toward it and snaps once within 0.025. Example: V = (1,1) gives about 0.785,
			// reached from 0 in roughly 39 frames.
			if ( !IsDead && V.X != 0 && V.Y != 0 ) {
				if ( Angle > Math.Asin(V.Y/Math.Sqrt(Math.Pow(V.X,2)+ Math.Pow(V.Y, 2))) + 0.025){
					obligeangle-=0.02f;
					Angle = obligeangle;
				}else if ( Angle < Math.Asin(V.Y/Math.Sqrt(Math.Pow(V.X,2)+ Math.Pow(V.Y, 2))) - 0.025){
					obligeangle+=0.02f;
					Angle = obligeangle;
				}else{
					Angle = (float)Math.Asin(V.Y / Math.Sqrt(Math.Pow(V.X, 2) + Math.Pow(V.Y, 2)));
					obligeangle = Angle;
				}
				
			}else if ( !IsDead ){
				// With level or purely vertical motion the tilt eases back to 0 at 0.03 rad per
				// frame and snaps once within 0.035.
				if ( V.Y == 0 || V.X == 0 ){
					if ( Angle > 0.035 ){
						obligeangle-=0.03f;
						Angle = obligeangle;
					}else if ( Angle < -0.035){
						obligeangle+=0.03f;
						Angle = obligeangle;
					}else{
						Angle = 0;
						obligeangle = 0;
					}
				}
			}
			base.Update();
		}

		public override void SteppedByPlayer(Draw.Shape shape) {
			Game.SoundManager.PlaySE("enemyDoggyStepped");
			if(IsStepped == true)
			{
				Die();
			}else{
				tubure = true;
				Sprite.StrongAddMotionQueue("yarare",-1);
			}
			base.SteppedByPlayer(shape);

		}

		public override void TouchedByDrop(Drop.Drop drop, Draw.Shape shape) {
			base.TouchedByDrop(drop, shape);
			Damage(drop.Power);
			Sprite.SetColor("BODY", Color.White * 0.5f);
		}

		public override void Push(Vector2 vec, Plate plate) {
			base.Push(vec, plate);
			Turn(!IsFacingRight);
		}
		/// <summary>
		/// Hops up at -10 while keeping its horizontal speed, spins slowly and drops coinnum coins.
		/// </summary>
		protected override void Die() {
			base.Die();
			Game.SoundManager.PlaySE("enemyDoggyDie");
			Sprite.StrongAddMotionQueue("yarare",-1);
            AngleV = -0.01f;
            IsBodiless = true;
			Jump(new Vector2(V.X,-10f));
			CreateCoins(coinnum, 20);
		}
	}
}
