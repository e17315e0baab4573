/*
 * Darkens the screen with a tiled overlay whose opacity is 1 - Intensity. SetOrder starts a linear
 * ramp of Intensity toward a target over a given number of frames. When the ramp ends, Update
 * resumes the EventQueue waiting on it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using MissionToDepths.Action;
using MissionToDepths.Event;

namespace MissionToDepths
{
    public class Light
    {

        private GameMain Game;

        SpriteBatch spriteBatch;
        Texture2D Texture;
        float Intensity = 1f;
        bool HasOrder;
        EventQueue Queue;
        float OrderedIntensity;
        float StartIntensity;
        int Frame;
        int Count;

        public Light(GameMain game)
        {
            Game = game;
        }

        public void LoadContent()
        {
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            Texture = Game.Content.Load<Texture2D>("light");
        }

        public void Update()
        {
            if (HasOrder)
            {
                // The ramp is linear: going from 1 to 0 over 30 frames, Count 15 gives 0.5. At
                // Count == Frame the target is reached exactly, and the waiting queue is resumed
                // once.
                if (Count <= Frame)
                    Intensity = (OrderedIntensity - StartIntensity) * (Count) / (Frame) + StartIntensity;
                if(Count == Frame)
                {
                    HasOrder = false;
                    if (Queue != null)
                        Queue.Resume();
                    Queue = null;
                }
                Count++;
            }
        }

        public void Draw()
        {
            spriteBatch.Begin();
            // Intensity 1 makes the overlay transparent, 0 makes it opaque, and 0.25 gives 0.75
            // opacity.
            for (int j = 0; j < (600 / Texture.Height); j++)
            {
                for (int k = 0; k < (800 / Texture.Width); k++)
                    spriteBatch.Draw(Texture, new Vector2(k * Texture.Width, j * Texture.Height),
                                    Color.White * (1 - (Intensity)));
            }
            spriteBatch.End();
        }

        public void SetOrder(float intensity, int frame, EventQueue queue = null)
        {
            HasOrder = true;
            Queue = queue;
            OrderedIntensity = intensity;
            StartIntensity = Intensity;
            Frame = frame;
            Count = 0;
        }
        public void SetIntensity(float intensity)
        {
            // A queue waiting on a running ramp is dropped here without being resumed.
            HasOrder = false;
            Queue = null;
            Intensity = intensity;
        }
    }
}
