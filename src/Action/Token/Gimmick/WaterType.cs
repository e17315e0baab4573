/*
 * Surface kinds; Water's constructor maps isAcid true to Acid (1), else Water (0).
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace MissionToDepths.Action.Token.Gimmick
{
	enum WaterType
	{
		Water,
		Acid,
	}
}
