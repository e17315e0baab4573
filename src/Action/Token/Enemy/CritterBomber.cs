/*
 * An enemy that patrols the plate it stands on and throws bombs. While it has a plate, each Update
 * does one of three things: it advances a running throw, starts a throw when the player is in its
 * sight cone, or walks, turning at edges and making a random throw roll once per check interval.
 * base.Update runs every frame either way. A throw spawns a CritterBomb on tick 36 and ends on
 * tick 72, after which Count restarts, so the next random roll is a full interval away.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Action.Token.Gimmick;
using System;

namespace MissionToDepths.Action.Token.Enemy {
	internal class CritterBomber : Enemy {
		private System.Random Rand = new System.Random();

		/// <summary>
		/// The player must first be within the eye radius. The angle of the offset is then taken
		/// against the facing direction by mirroring X when facing left, so a player straight ahead
		/// gives 0 and negative angles mean negative Y. That angle must lie strictly between
		/// -EYE_UP and EYE_DOWN.
		/// </summary>
		private bool IsPlayerInEyeSight {
			get {
				Vector2 vec = Floor.Player.Pos - Pos;
				if (vec.Length() > Constants.Dict["ENEMY_BOMBER_EYE_RADIUS"]) {
					return false;
				}
				else {
					float angle = IsFacingRight ? ( float )Math.Atan2(vec.Y, vec.X) : ( float )Math.Atan2(vec.Y, -vec.X);
					return -Constants.Dict["ENEMY_BOMBER_EYE_UP"] < angle && angle < Constants.Dict["ENEMY_BOMBER_EYE_DOWN"];
				}
			}
		}

		private int Count {
			get {
				return mCount;
			}
			set {
				// Wraps modulo CHECK_FRAME + 1, so with a check frame of 60 the counter runs 0..60
				// and the test in Update fires once every 61 walking frames.
				mCount = value % (( int )Constants.Dict[ "ENEMY_BOMBER_CHECK_FRAME" ] + 1 );
			}
		}
		private int mCount;


		private bool IsThrowing;
		private int ThrowCount;


		public CritterBomber(Floor floor, Vector2 pos, Dictionary<string, string> properties,Gate gate) : base(floor, pos, "critter_bomber", properties["IsFacingRight"] == "true", properties["TriggerID"],gate) {

			MaxLife = ( int )Constants.Dict[ "ENEMY_CRITTER_LIFE" ];
			Life = MaxLife;

			Sprite.StrongAddMotionQueue("walk",-1);
					
			}

		public override void Update() {
			// 死んでウィンドウから出たら削除
			if ( IsDead && !IsInsideWindow )
				Remove();

			if (FollowingPlate != null){
			if ( IsThrowing ) {
				// The bomb leaves on tick 36 and the throw ends on tick 72; ThrowCount is reset to
				// 0 whenever a new throw starts.
				if ( ThrowCount == 36 ) {
					// 70% chance of the far throw, otherwise the near one; both vectors assume
					// facing right and are mirrored below.
					Vector2 bombVec = Rand.NextDouble() < 0.7 ? new Vector2(Constants.Dict[ "ENEMY_BOMB_FAR_V_X" ], Constants.Dict[ "ENEMY_BOMB_FAR_V_Y" ])
																					: new Vector2(Constants.Dict[ "ENEMY_BOMB_NEAR_V_X" ], Constants.Dict[ "ENEMY_BOMB_NEAR_V_Y" ]);
					// Spawn point is 50 pixels ahead and 20 pixels toward negative Y of the
					// bomber's position.
					Vector2 offset = new Vector2(50f, -20f);
					if ( !IsFacingRight ) {
						bombVec.X *= -1;
						offset.X *= -1;
					}

					Floor.Enemies.AddLast(new CritterBomb(Floor, Pos + offset, IsFacingRight, bombVec));

					if(IsInsideWindow)
						Game.SoundManager.PlaySE("enemyBomberThrow");	// 爆弾を投げる音
				}
				else if ( ThrowCount == 72 ) {
					IsThrowing = false;
					Count = 0;
				}
				ThrowCount++;
			}
			else if ( IsPlayerInEyeSight ) {
				RelativeV = 0;

				IsThrowing = true;
				ThrowCount = 0;

				Sprite.StrongAddMotionQueue("throw", 1);
				Sprite.AddMotionQueue("stay_bomb", -1);
			}
			else {
				// 移動
				RelativeV = Constants.Dict[ "ENEMY_CRITTER_WALK_V" ];

				RelativeV *= IsFacingRight ? 1 : -1;
				Sprite.StrongAddMotionQueue("walk", -1);

				if ( IsBesideEdge ) {
					Turn(!IsFacingRight);
					// Negating the speed after turning keeps the movement in line with the new
					// facing.
					RelativeV *= -1;
				}

				if ( Count == ( int )Constants.Dict[ "ENEMY_BOMBER_CHECK_FRAME" ] ) {
					if ( Rand.NextDouble() <= Constants.Dict[ "ENEMY_BOMBER_THROW_PROB" ] ) {
						RelativeV = 0;

						IsThrowing = true;
						ThrowCount = 0;

						Sprite.StrongAddMotionQueue("throw", 1);
						Sprite.AddMotionQueue("stay_bomb", -1);
					}
				}

				Count++;
			}
			}
			base.Update();
		}

		public override void TouchedByDrop(Drop.Drop drop, Shape shape) {
			Damage(drop.Power);

			if ( Life <= 0 )
				Die();
			Sprite.SetColor("BODY", Color.White * 0.5f);

			base.TouchedByDrop(drop, shape);
		}

		public override void SteppedByPlayer(Shape shape) {
			Die();

			base.SteppedByPlayer(shape);
		}

		/// <summary>
		/// After being pushed it reverses and restarts walking at full speed in the new direction.
		/// </summary>
		public override void Push(Vector2 vec, Plate plate) {
			base.Push(vec, plate);

			Turn(!IsFacingRight);
			RelativeV = Constants.Dict[ "ENEMY_CRITTER_WALK_V" ];
			RelativeV *= IsFacingRight ? 1 : -1;
		}

		/// <summary>
		/// Pops up with vertical speed -8, plays the death motion once and marks itself bodiless;
		/// Update removes it once it is dead and outside the window.
		/// </summary>
		protected override void Die() {
			Jump(new Vector2(0, -8));
			Sprite.StrongAddMotionQueue("die", 1);
			IsBodiless =  true;

			Game.SoundManager.PlaySE("enemyCritterDie");	// クリッターが死んだときの音

			base.Die();
		}
	}
}
