/*
 * An enemy that waits hidden and bodiless, leaps out after waittime frames, and hands itself over
 * as a Walkenemy once its vertical speed turns positive. Life, coin count, wait time, jump
 * velocity and visibility while waiting come from the placement properties, with defaults when
 * absent. IsFacingRight and TriggerID are read without a check, so they must be present.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace MissionToDepths.Action.Token.Enemy {
	internal class Jumpin : Enemy {
		int coinnum;
		int waittime;
		int count;
		bool waitvisible;
		/// <summary>
		/// Parses a comma-separated list such as "x3,y-5" into (3,-5). A missing component stays 0,
		/// and tokens starting with any other letter are ignored.
		/// </summary>
		Vector2 InterpretVelocity(String line)
		{
			Vector2 rtn = new Vector2(0);
			String[] values = line.Split(',');
			for (int i = 0; i < values.Count(); i++)
			{

				if (values[i].StartsWith("x"))
				{
					rtn.X = Convert.ToSingle(values[i].Substring(1));
				}
				else if (values[i].StartsWith("y"))
				{
					rtn.Y = Convert.ToSingle(values[i].Substring(1));
				}

			}
			return rtn;
		}
		Vector2 jumpvec = new Vector2(0);
		public Jumpin( Floor floor, Vector2 pos,
			System.Collections.Generic.Dictionary<string, string> properties )
			: base( floor, pos, "jumpin", ( properties["IsFacingRight"] == "true" ),
			properties["TriggerID"], null ) {
			if( properties.ContainsKey( "Life" ) ) {
				this.MaxLife = Convert.ToInt32( properties["Life"] );
			} else {
				this.MaxLife = Convert.ToInt32( Constants.Dict["ENEMY_JUMPIN_LIFE"] );
			}
			this.Life = this.MaxLife;
			if (properties.ContainsKey("CoinNum"))
			{
				coinnum = Convert.ToInt32(properties["CoinNum"]);
			}
			else
			{
				coinnum = Convert.ToInt32(Constants.Dict["ENEMY_JUMPIN_COINNUM"]);
			}
			if (properties.ContainsKey("WaitTime"))
			{
				waittime = Convert.ToInt32(properties["WaitTime"]);
			}
			else
			{
				waittime = 100;
			}
			if (properties.ContainsKey("JumpVec"))
			{
				jumpvec = InterpretVelocity(properties["JumpVec"]);
			}
			else
			{
				// The default jump points in the facing direction, with negative Y as the jump
				// vectors elsewhere in this class use.
				jumpvec = new Vector2(this.IsFacingRight
					? Constants.Dict["ENEMY_JUMPIN_JUMPVEC_X"]
					: -Constants.Dict["ENEMY_JUMPIN_JUMPVEC_X"],
					-Constants.Dict["ENEMY_JUMPIN_JUMPVEC_Y"]);
			}
			if (properties.ContainsKey("WaitVisible"))
			{
				waitvisible = Convert.ToBoolean(properties["WaitVisible"]);
			}
			else
			{
				waitvisible = false;
			}

			// Until the jump it cannot be hit (its body shape is disabled), stays hidden unless
			// WaitVisible is set, and flies so it does not fall.
			this.Sprite.StrongAddMotionQueue( "back", -1 );
			this.IsBodiless = true;
			this.Sprite.DisableShape( "BODY" );
			if (!waitvisible) this.Sprite.DisableSprite("BODY");
			this.count = 0;

			this.IsFlying = true;
			this.SubDepth = 0.05f;
		}

		public override void Update() {
			base.Update();
			if( IsDead && !IsInsideWindow ) {
				this.Remove();
			}

			// count starts at 0 and stops growing once it passes waittime, so this fires once.
			// With the default of 100, it fires on the 101st Update.
			if (count == waittime)
			{
				Game.SoundManager.PlaySE("enemyJumpIn");
				this.Jump( jumpvec );
				this.Sprite.StrongAddMotionQueue( "jumpin", -1 );
				this.Sprite.EnableSprite("BODY");
				this.IsFlying = false;
			}


			if (IsBodiless)
			{
				// While bodiless, the first frame with a positive V.Y replaces this enemy with a
				// Walkenemy that keeps its position, velocity and facing.
				if (V.Y > 0)
				{
					Floor.Enemies.AddLast(new Walkenemy(
						Floor, this.Pos, V, "Normal", IsFacingRight));
					this.Remove();
				}
			}

			if (count <= waittime) count++;

			if (FollowingPlate != null)
			{
				// Once standing on a plate, it walks at a relative speed of 1 in its facing
				// direction.
				this.RelativeV = IsFacingRight ? 1 : -1;
				this.Sprite.StrongAddMotionQueue("walk", -1);
			}
		}
		public override void SteppedByPlayer(Draw.Shape shape)
		{
			base.SteppedByPlayer(shape);
			this.Die();
		}

		public override void TouchedByDrop( Drop.Drop drop, Draw.Shape shape ) {
			base.TouchedByDrop( drop, shape );
			Damage( drop.Power );
			this.Sprite.SetColor( "BODY", Color.White * 0.5f );
		}

		public override void Push( Vector2 vec, Plate plate ) {
			base.Push( vec, plate );
			this.Turn( !this.IsFacingRight );
		}

		protected override void Die() {
			base.Die();
			Game.SoundManager.PlaySE("enemyWalkenemyDie");
			// On death it turns translucent, spills coinnum coins, and pops up with a Y velocity
			// of -10 while bodiless.
			this.Alpha = 0.7f;
			CreateCoins(coinnum, 20 );

			this.IsBodiless = true;
			this.Jump( new Vector2( this.V.X, -10.0f ) );
			this.Sprite.StrongAddMotionQueue( "die", -1 );
		}
	}
}
