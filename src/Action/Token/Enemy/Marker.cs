/*
 * Defines an enemy token that removes itself on its first update, so it exists as a single-update
 * copy of a pose.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MissionToDepths.Action.Token.Drop;

namespace MissionToDepths.Action.Token.Enemy
{
	class Marker : Enemy
	{
		/// <summary>
		/// Built from map properties. It uses the "enemy_acid" sprite with one life and keeps its
		/// body shape enabled.
		/// </summary>
		public Marker(Floor floor, Vector2 pos, Dictionary<string, string> properties)
			: base(floor, pos, "enemy_acid", properties["IsFacingRight"] == "true", properties["TriggerID"],null){
			Life = 1;
			MaxLife = 1;

			Sprite.StrongAddMotionQueue("stay", -1);
		}

		public Marker(Floor floor, Vector2 pos)
			: base(floor, pos, "enemy_acid", true, "",null)
		{
			Life = 1;
			MaxLife = 1;

			Sprite.StrongAddMotionQueue("stay", -1);
			Sprite.DisableShape("BODY");
			V = new Vector2(0);
			IsFlying = true;
			IsBodiless = true;
			SubDepth = 0.01f;
			Angle = MathHelper.PiOver2;
		}

		/// <summary>
		/// Copies the facing and angle of a dying Canceralive, with no body shape and zero
		/// velocity.
		/// </summary>
		public Marker(Floor floor, Vector2 pos, bool isFacingRight, float angle)
			: base(floor, pos, "cancerdead2", isFacingRight,"",null)
		{
			Life = 1;
			MaxLife = 1;
			Sprite.StrongAddMotionQueue("walk", -1);
			Sprite.DisableShape("BODY");
			V = new Vector2(0);
			IsFlying = true;
			IsBodiless = true;
			SubDepth = 0.61f;
			Angle = angle;
		}

		public override void Update()
		{
			// Remove comes before base.Update, so a marker lasts one update. Canceralive adds a
			// fresh one every frame while dead.
			Remove();
			base.Update();
		}
	}
}
