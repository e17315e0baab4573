/*
 * A game component holding debug drawing resources: its own content manager, a sprite batch, a
 * font, and a 1×1 white texture that can be stretched and tinted into solid shapes.
 */
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Content;

using Microsoft.Xna.Framework.Graphics;



namespace DebugSample

{

    public class DebugManager : DrawableGameComponent

    {

        public ContentManager Content { get; private set; }

        public SpriteBatch SpriteBatch { get; private set; }

        public Texture2D WhiteTexture { get; private set; }



        public SpriteFont DebugFont { get; private set; }



        public DebugManager(Game game)

            : base(game)

        {

            // AddService throws if a DebugManager is already registered, which limits each game to
            // one instance.
            Game.Services.AddService(typeof(DebugManager), this);



            Content = new ContentManager(game.Services);

            Content.RootDirectory = "Content/DebugSample";



            // Starts neither updating nor drawing until switched on.
            Enabled = false;

            Visible = false;

        }

        protected override void LoadContent()
        {

            SpriteBatch = new SpriteBatch(GraphicsDevice);



            DebugFont = Content.Load<SpriteFont>("DebugFont");



            WhiteTexture = new Texture2D(GraphicsDevice, 1, 1);

            WhiteTexture.SetData(new Color[] { Color.White });



            base.LoadContent();
        }
    }

}
