/*
 * Stores a line segment together with an ID, a floor script name and the owning floor. Both
 * constructors set these through one shared initializer.
 */
using System;
using Microsoft.Xna.Framework;
using MissionToDepths.Action.Token;

namespace MissionToDepths.Action
{
	class Trigger : Line
	{
		private Floor Floor;
		/// <summary>
		/// Defaults to empty until Init assigns the constructor argument.
		/// </summary>
		private string mID = "";
		private string mFloorScriptName = "";

		public string ID
		{
			get
			{
				return mID;
			}

			private set
			{
				mID = value;
			}
		}

		public string FloorScriptName
		{
			get
			{
				return mFloorScriptName;
			}

			private set
			{
				mFloorScriptName = value;
			}
		}

		public Trigger(Floor floor, string id, string floorName, Vector2 start, Vector2 end) : base(start, end)
		{
			Init(floor, id, floorName);
		}

		/// <summary>
		/// Takes the segment as separate start and end coordinates instead of vectors.
		/// </summary>
		public Trigger(Floor floor, string id, string floorName, float sx, float sy, float ex, float ey) :base(sx, sy, ex, ey)
		{
			Init(floor, id, floorName);
		}

		/// <summary>
		/// Shared by both constructors so the floor, ID and script name are set the same way
		/// whichever segment form is used.
		/// </summary>
		private void Init(Floor floor, string id, string floorName)
		{
			this.Floor = floor;
			ID = id;
			FloorScriptName = floorName;
		}
	}
}
