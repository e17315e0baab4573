/*
 * Keeps the view centred for a floor, either following the player or, in boss mode, framing the
 * player together with a boss, and clamps that centre so the 800x600 view stays inside the map. A
 * damped cosine shake offsets only the horizontal draw origin and holds a looping sound cue, which
 * Update stops once the shake has decayed and the pause logic pauses and resumes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MissionToDepths.Action.Token;
using MissionToDepths.Action.Token.Enemy.Boss;
using MissionToDepths.Scene;
using Microsoft.Xna.Framework.Audio;

namespace MissionToDepths.Action
{
	class Camera
	{
        public GameMain Game { get { return Floor.Game; } }
        public SceneAction Scene { get { return Floor.Scene; } }

        private Floor mFloor;
        public Floor Floor { get { return mFloor; } private set { mFloor = value; } }

        private Vector2 Pos 
		{
			// Truncated to whole pixels so that drawing from DrawBase lands on integer
			// coordinates.
			get { return new Vector2((int)mPos.X, (int)mPos.Y); }
			set { 
				mPos = value;
                // Example: with a map 1000 wide, an X of 100 becomes 400 and an X of 950 becomes
                // 600, so the view never shows beyond the map edges; a map narrower than 800 is
                // simply centred.
                if (Floor.MapSize.X < 800) mPos.X = Floor.MapSize.X / 2;
                else
                {
                    if (mPos.X < 400) mPos.X = 400;
                    if (mPos.X > Floor.MapSize.X - 400) mPos.X = Floor.MapSize.X - 400;
                }
                if (Floor.MapSize.Y < 600) mPos.Y = Floor.MapSize.Y / 2;
                else
                {
                    if (mPos.Y < 300) mPos.Y = 300;
                    if (mPos.Y > Floor.MapSize.Y - 300) mPos.Y = Floor.MapSize.Y - 300;
                }
			}
		}

        /// <summary>
        /// Top-left corner of the view: the centre minus half the 800x600 screen, shifted sideways
        /// by the current shake offset.
        /// </summary>
        public Vector2 DrawBase { get { return Pos - new Vector2(400 - ShakePosX, 300); } }
        private float ShakePosX = 0;
		
		private bool IsBossMode = false;
        public Cue LoopSECue;

		public Camera(Floor floor)
		{
			this.Floor = floor;
		}

        private Vector2 mPos = new Vector2(400, 300);
	
		public void Update()
		{
			if (IsBossMode)
            {
                float w = Constants.Dict["BOSS_CAM_X"], h = Constants.Dict["BOSS_CAM_Y"];
                // Shaking is not advanced in boss mode; if several bosses exist, the last one
                // iterated sets the position.
                foreach(Token.Enemy.Enemy enemy in Floor.Enemies)if(enemy is Boss)
                {
                    Vector2 diff = enemy.Pos - Floor.Player.Pos;
                    // Ellipse test with half-axes w and h; inside it the camera sits at the
                    // midpoint, outside it the offset is scaled back onto the ellipse and halved.
                    // Example: w=400, diff=(800,0) gives norm=4, sqrt 2, so the camera goes 200
                    // right of the player.
                    float norm = (diff.X*diff.X)/w/w + (diff.Y*diff.Y)/h/h;
                    if (norm <= 1.0f) Pos = Floor.Player.Pos + diff / 2;
                    else Pos = Floor.Player.Pos + diff / (float)Math.Sqrt(norm) / 2;
                }
				
			}	
			else
			{
                if (Amp == 0)
                {
                    if (LoopSECue != null)
                    {
                        LoopSECue.Stop(AudioStopOptions.Immediate);
                        LoopSECue = null;
                    }
                }
                else
                {
                    ShakePosX = (float)(c1 * Math.Exp(c2 * ShakeCount) * Math.Cos(c3 * ShakeCount - c4));
                    // The post-increment counts frames; one period is 2π/c3 frames, so the shake
                    // ends after Loop periods and resets the offset to zero.
                    if (ShakeCount++ > 2 * Loop * Math.PI / c3) { Amp = 0; ShakePosX = 0; }
                }
                
				Pos = Floor.Player.Pos;
			}
		}

        private float Amp, Freq, Damp;
        private int Loop;
        private int ShakeCount;
        double c1, c2, c3, c4;
        public void StartShaking(float amp, float freq, float damp, int loop)
        {
            Amp = amp;
            Freq = freq;
            Damp = damp;
            Loop = loop;
            ShakeCount = 0;
            c1 = Amp;
            // Exponential decay rate of the envelope, per frame.
            c2 = -Damp * Freq;
            // Damped angular frequency, which uses the square root of 1 - Damp², so Damp must stay
            // below 1.
            c3 = Freq * Math.Sqrt(1 - Damp * Damp);
            // Subtracting π/2 turns the cosine into a sine, so the shake starts at zero offset
            // instead of jumping to full amplitude.
            c4 = Math.PI / 2;

            // Kept so that Update can stop it when the shake ends and pause can pause it. A shake
            // still running gives up its cue first.
            if (LoopSECue != null) LoopSECue.Stop(AudioStopOptions.Immediate);
            LoopSECue = Game.SoundManager.PlayAndGetSE("actCamShake");
        }

		public void SetBossMode()
		{
			IsBossMode = true;	
		}
	}
}
