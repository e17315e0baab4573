/*
 * Holds the adventure backdrop and cross-fades between backdrops. ChangeTo keeps the old texture
 * as Prev, Update counts frames until Prev is dropped, and Draw layers Prev over the new texture
 * with falling opacity.
 */
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;

using MissionToDepths.Scene;



namespace MissionToDepths.Adventure

{

    class Background

    {

        private const int FadeTime = 30;



        private Scene.Scene Scene;



        Texture2D Prev;

        Texture2D Current;



        int Counter;



        public Background(Scene.Scene scene)

        {

            Scene = scene;

        }



        public void Init(string name)

        {

            Prev = null;

            Current = Scene.Content.Load<Texture2D>("Adventure\\Background\\" + name);

        }



        public void ChangeTo(string name)

        {

            Prev = Current;

            Current = Scene.Content.Load<Texture2D>("Adventure\\Background\\" + name);

            Counter = 0;

        }



        public void Update()

        {

            if (Prev != null)
            {
                if (Counter > FadeTime)

                    Prev = null;

                Counter++;
            }

        }



        public void Draw(SpriteBatch spriteBatch)

        {

            if (Current != null)

                spriteBatch.Draw(Current, Vector2.Zero, Color.White);

            // Prev is drawn on top so fading it reveals Current; at Counter 15 its opacity is 1 -
            // 15/30 = 0.5. No Begin is called here, so the caller must have begun the batch.
            if (Prev != null)

                spriteBatch.Draw(Prev, Vector2.Zero, Color.White * (1 - Counter / (float)FadeTime));

        }

    }

}
