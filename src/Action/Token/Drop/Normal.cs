using System;

using Microsoft.Xna.Framework;

using MissionToDepths.Effect;
using MissionToDepths.Action.Token.Draw;

namespace MissionToDepths.Action.Token.Drop
{
	class Normal:Drop
	{
		public Normal(Vector2 pos,Vector2 v,int gravityFreeCount,Token parent)
			:base(pos,v,gravityFreeCount,Convert.ToInt32(Constants.Dict["DROP_NORMAL_REMAIN"]),Convert.ToInt32(Constants.Dict["DROP_NORMAL_POWER"]),parent,"drop_water")
		{}
		/// <summary>水中に入ると速度が落ちる</summary>
		public override void Init(Vector2 pos,Vector2 v,int gravityFreeCount,Token parent)
		{
			// base.Init sets Pos and V first, so the depth and the cut apply to the new shot.
			base.Init(pos,v,gravityFreeCount,parent);
			if(CurrentDepth>0)V*=0.4f;
		}
	}
}
