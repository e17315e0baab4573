/*
 * Plain data for an animation: each frame pairs a Time with a Suffix, and a definition groups an
 * ordered list of frames under a string ID.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionToDepths.Action.Token.Draw {
	internal struct AnimeFrame {
		public int Time;
		public int Suffix;

		public AnimeFrame(int time, int suffix) {
			Time = time;
			Suffix = suffix;
		}
	}

	internal struct AnimeDefinition {
		public List<AnimeFrame> Frames;
		public String ID;

		public AnimeDefinition(string id, List<AnimeFrame> frames) {
			ID = id;
			Frames = frames;
		}
	}
}
