/*
 * An opening scene showing an OP label until Start is pressed. It then fades the light to 0 over
 * 30 frames and switches to the title after that same delay. Update returns null to stay in this
 * scene.
 */
using Microsoft.Xna.Framework;



namespace MissionToDepths.Scene

{

    public class SceneOP : Scene

    {

        public SceneOP(GameMain game)

            : base(game)

        {

        }



        public override void LoadContent()

        {

            base.LoadContent();

        }



        public override Scene Update()

        {

            Game.StringManager.SetQueue(Vector2.Zero, "OP", Color.White);


            // The post-increment compares the value before counting. The TITLE script is loaded
            // just before handing over.
            if (NextScene != null)

            {

                //時間経過で切り替え

                if (SceneChangeCounter++ == 30)

                {

                    Game.EventManager.LoadEventScript("TITLE");

                    return NextScene;

                }

            }



            if (NextScene == null && Game.InputManager.Start.Clicked)
            {
                NextScene = new SceneTitle(Game);
                Game.Light.SetOrder(0f, 30, null);
                Game.SoundManager.PlaySE("titleEnter");
            }
               
            return null;

        }



        /// <summary>
        /// Same as pressing Start but without the sound.
        /// </summary>
        public void MoveToTitle()
        {
            NextScene = new SceneTitle(Game);
            Game.Light.SetOrder(0f, 30, null);
        }

        public override void Draw()

        {


        }

    }

}
