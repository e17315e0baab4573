/*
 * A short-lived bomb enemy that is thrown with an initial velocity, changes sprite motion at one
 * and two thirds of ENEMY_BOMB_TIME, and explodes when its frame counter reaches that value. Each
 * landing or push bounces it, scaling the velocity component across the surface by
 * ENEMY_BOMB_HOP_COEF. Touching the player or a drop detonates it at once.
 */
using System;
using Microsoft.Xna.Framework;

namespace MissionToDepths.Action.Token.Enemy {
	internal class CritterBomb : Enemy {

		private int Count;

		public CritterBomb( Floor floor, Vector2 pos, bool isFacingRight, Vector2 Vec )
			:base( floor, pos, "critter_bomb", isFacingRight, "", null) {
			Life = 1;
			MaxLife = 1;
			
			this.Sprite.StrongAddMotionQueue("stay1", -1);
			this.Jump(Vec);
		}

		public override void Update()
		{
			// Count rises by one per Update. With ENEMY_BOMB_TIME at 90, the motion switches at 30
			// and 60 and the bomb dies at 90.
			if (Count == (int)(Constants.Dict["ENEMY_BOMB_TIME"] / 3))
			{
				this.Sprite.StrongAddMotionQueue("stay2", -1);
			}
			else if (Count == (int)(Constants.Dict["ENEMY_BOMB_TIME"] * 2 / 3))
			{
				this.Sprite.StrongAddMotionQueue("stay3", -1);
			}
			else if (Count == (int)Constants.Dict["ENEMY_BOMB_TIME"])
			{
				Die();
			}
			Count++;
			base.Update();
		}

		public override void Land(Plate plate, float t1, float t2)
		{
			// Read before base.Land, so the hop uses the velocity the bomb arrived with: the
			// vertical part is reversed and scaled.
			Vector2 vel = new Vector2(this.V.X, -this.V.Y *
				Constants.Dict["ENEMY_BOMB_HOP_COEF"]);
			base.Land(plate, t1, t2);
			this.Jump(vel);
			if( IsInsideWindow ) {
				Game.SoundManager.PlaySE( "enemyBombHop" );
			}
		}

		public override void Push(Vector2 vec, Plate plate)
		{
			// Computed before base.Push runs, so the reflection uses the velocity from before the
			// push.
			Vector2 rvec = ReflectionVec(plate.Vec, this.V);
			base.Push( vec, plate );
			this.V = rvec;
			if( IsInsideWindow ) {
				Game.SoundManager.PlaySE( "enemyBombHop" );
			}
		}

		protected override void Die() {
			this.Remove();
			if( IsInsideWindow ) {
				Game.SoundManager.PlaySE( "enemyBombExplode" );
			}
			Game.Effects.AddLast( new Effect.Effect( Game, null, this,
				true, "smallexplode", new Vector2( 0.0f, 0.0f ) ) );
			base.Die();
		}

		private Vector2 ReflectionVec(Vector2 vec, Vector2 v)
		{
			vec.Normalize();
			Vector2 normal = new Vector2(
				(float)(vec.X * Math.Cos(-Math.PI / 2)
				- vec.Y * Math.Sin(-Math.PI / 2)),
				(float)(vec.X * Math.Sin(-Math.PI / 2)
				+ vec.Y * Math.Cos(-Math.PI / 2)));

			// The part of v along the surface is kept, and the part across it is rebuilt along
			// normal, which is vec turned by minus 90 degrees. Example: vec (1,0), v (3,4) and a
			// coefficient of 0.5 give normal (0,-1) and a result of (3,-2). The square root is
			// never negative, so the result always lies on the normal side.
			return (v.X * vec.X + v.Y * vec.Y) * vec +
				(float)(Math.Sqrt(Math.Pow(v.Length(), 2) -
				Math.Pow((v.X * vec.X + v.Y * vec.Y), 2))) *
				Constants.Dict["ENEMY_BOMB_HOP_COEF"] * normal;
		}

		public override void TouchedByDrop(Drop.Drop drop, Draw.Shape shape)
		{
			this.Die();
			base.TouchedByDrop(drop, shape);
		}

		public override void TouchedByPlayer(Player player, Draw.Shape shape)
		{
			this.Die();
			base.TouchedByPlayer(player, shape);
		}



	}
}
