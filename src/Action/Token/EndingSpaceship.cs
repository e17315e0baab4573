/*
 * Moves the ending spaceship along a circular arc around (340, 350), from (505, 280) to (175,
 * 280), over 120 updates, then holds it at the end point.
 */
using System;
using Microsoft.Xna.Framework;


namespace MissionToDepths.Action.Token
{
	class EndingSpaceship : Token
	{
		private int MaxCount = 120;
		private int Count = 0;

		private int CenterY = 350;
		/// <summary>
		/// Radius is computed but not read by the movement code.
		/// </summary>
		private float Radius;
		private float Theta;

		private Vector2 vec1;
		private Vector2 vec2;
		private Vector2 center;

		public EndingSpaceship(Floor floor, Vector2 pos) : base(floor, pos, "ed_spaceship", true)
		{
			this.IsFlying = true;

			this.Sprite.StrongAddMotionQueue("stay", 1);

			center = new Vector2(340, CenterY);
			vec1 = new Vector2(505, 280) - center;
			vec2 = new Vector2(175, 280) - center;
			Radius = vec1.Length();
			// Angle between the two start/end offsets: roughly 134 degrees for (165, -70) and
			// (-165, -70).
			Theta = (float)Math.Acos((vec1.X * vec2.X + vec1.Y * vec2.Y) / vec1.Length() / vec2.Length());
		}

		public override void Update()
		{
			// Rotates vec1 by the fraction Count/MaxCount of -Theta, so Count 0 places it at (505,
			// 280) and Count 120 at (175, 280).
			this.Pos = center + new Vector2((float)(vec1.X * Math.Cos(-Theta * Count / MaxCount) - vec1.Y * Math.Sin(-Theta * Count / MaxCount)), (float)(vec1.X * Math.Sin(-Theta * Count / MaxCount) + vec1.Y * Math.Cos(-Theta * Count / MaxCount)));


			if (Count < MaxCount) Count++;

			base.Update();
		}
	}
}
