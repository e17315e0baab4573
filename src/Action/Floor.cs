/*
 * Loads one stage from a Tiled .tmx map and runs it frame by frame. LoadScript turns "plate"
 * layers into directed collision segments (Plates) and a raw tile grid, loads tilesets and
 * drawable layers, and builds each map object through CreateObject; a player arriving by trigger
 * is placed afterwards. Each Update moves plates, updates tokens and the camera, resolves walls
 * before floors and ceilings, runs player and drop contact, then prunes removed enemies, items and
 * drops. ChangeFloor only records a request, and Update returns the freshly loaded next Floor some
 * frames later. Dispose stops the camera's looping sound and unloads the assets this floor loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using MissionToDepths.Action.Token;
using MissionToDepths.Action.Token.Enemy;
using MissionToDepths.Action.Token.Item;
using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Action.Token.Gimmick;
using MissionToDepths.Action.Token.Drop;
using MissionToDepths.Scene;
using MissionToDepths.Action.Token.Enemy.Boss;
using Microsoft.Xna.Framework.Audio;

namespace MissionToDepths.Action
{
    /// <summary>
    /// Owns every per-floor collection and helper. The Player itself is held by the scene, so one
    /// Player object carries over between floors while everything listed here is rebuilt by each
    /// new Floor.
    /// </summary>
    class Floor
    {
        public GameMain Game { get; private set; }

        /**********************/

        /// <summary>
        /// シーン
        /// </summary>
        public SceneAction Scene { get; private set; }

        /// <summary>
        /// コンテンツマネージャー
        /// </summary>
        public ContentManager Content { get; private set; }

        /// <summary>
        /// このステージのファイル名
        /// </summary>
        public string FloorName { get; private set; }

        /// <summary>
        /// マップサイズ
        /// </summary>
        public Vector2 MapSize { get; private set; }

        /// <summary>
        /// マップデータ（経路探索用）
        /// </summary>
        public int[,] MapForAStar { get; private set; }

        /// <summary>
        /// Assigned only after LoadScript returns, so it is still null while map objects are being
        /// constructed. Update hands every removed drop back to it through StockDrop.
        /// </summary>
        public DropFactory DropFactory { get; private set; }

        /// <summary>
        /// カメラ
        /// </summary>
        public Camera Camera { get; private set; }

        /// <summary>
        /// CreatePlates fills this with each plate layer's solid segments followed by its
        /// pass-through segments. Update walks it twice per frame: walls first, then floors and
        /// ceilings.
        /// </summary>
        private LinkedList<Plate> mPlates = new LinkedList<Plate>();
        private LinkedList<Trigger> mTriggers = new LinkedList<Trigger>();
        private LinkedList<Enemy> mEnemies = new LinkedList<Enemy>();
        private LinkedList<Item> mItems = new LinkedList<Item>();
        private LinkedList<Gimmick> mGimmicks = new LinkedList<Gimmick>();
        private LinkedList<Drop> mDrops = new LinkedList<Drop>();
        private LinkedList<Ornament> mOrnaments = new LinkedList<Ornament>();
        /// <summary>
        /// Non-plate map layers in file order. They join the token list only for drawing and are
        /// never updated here.
        /// </summary>
        private LinkedList<TileLayer> mTileLayers = new LinkedList<TileLayer>();
        /// <summary>
        /// One texture per tileset, in tileset order, with the same indexes as TileNum.
        /// </summary>
        private List<Texture2D> mTileSets = new List<Texture2D>();

        private Gauge Gauge;
        /// <summary>
        /// Null unless a boss has called InitBossGauge; Draw skips it while it is null.
        /// </summary>
        private BossGauge bossGauge;
        /// <summary>
        /// Tile count of each tileset, computed in LoadScript as columns times rows. For example, a
        /// 256x128 image with 32-pixel tiles gives 8 * 4 = 32. The array is handed to every
        /// TileLayer.
        /// </summary>
        private int[] TileNum;

        /// <summary>
        /// ポーズ管理
        /// </summary>
        public PauseManager PauseManager { get; private set; }

        /// <summary>
        /// Replaces any gauge already present, so only the most recent boss's gauge is drawn.
        /// </summary>
        public void InitBossGauge(Boss boss) { bossGauge = new BossGauge(this, boss); }
        /// <summary>
        /// Must be called while a gauge exists. Only the boss that owns the current gauge may clear
        /// it; any other boss gets an ArgumentException and the gauge stays.
        /// </summary>
        public void DisposeBossGauge(Boss boss) {
            if (boss == bossGauge.Boss) bossGauge = null;
            else throw new ArgumentException();
        }

        /// <summary>
        /// Read through the scene on every access, so it reflects whichever player CreateObject
        /// created or reused.
        /// </summary>
        public Player Player { get { return Scene.Player; } }
        public LinkedList<Plate> Plates { get { return mPlates; } private set { mPlates = value; } }
        public LinkedList<Trigger> Triggers { get { return mTriggers; } private set { mTriggers = value; } }
        public LinkedList<Enemy> Enemies { get { return mEnemies; } private set { mEnemies = value; } }
        public LinkedList<Item> Items { get { return mItems; } private set { mItems = value; } }
        public LinkedList<Gimmick> Gimmicks { get { return mGimmicks; } private set { mGimmicks = value; } }
        public LinkedList<Drop> Drops { get { return mDrops; } private set { mDrops = value; } }
        public LinkedList<Ornament> Ornaments { get { return mOrnaments; } private set { mOrnaments = value; } }
        public LinkedList<TileLayer> TileLayers { get { return mTileLayers; } private set { mTileLayers = value; } }
        public List<Texture2D> TileSets { get { return mTileSets; } private set { mTileSets = value; } }
        /// <summary>
        /// Taken from the first tileset, and LoadScript uses this size to count the tiles of every
        /// tileset.
        /// </summary>
        public int TileW { get; private set; }
        public int TileH { get; private set; }

        /// <summary>
        /// Empty means no floor change is pending. While it is set, Update also skips player and
        /// drop collisions.
        /// </summary>
        private string NextFloorName = "";
        /// <summary>
        /// Trigger ID handed to the next Floor, so the player can be placed on the trigger with the
        /// same ID there.
        /// </summary>
        private string TriggerID = "";
        /// <summary>
        /// Frames waited since ChangeFloor; Update builds the next floor when this reaches 30.
        /// </summary>
        private int FloorChangeCounter = 0;

        /// <summary>
        /// Order matters. The ContentManager, pause manager, camera and gauge exist before
        /// LoadScript, so objects built during loading can reach them through this Floor. The light
        /// order and DropFactory are set only afterwards.
        /// </summary>
        public Floor(SceneAction scene, string floorName, string triggerID)
        {

            this.Scene = scene;
            this.Game = this.Scene.Game;
            // Each floor gets its own ContentManager rooted at "Content", so Dispose unloads this
            // floor's assets without touching anything loaded elsewhere.
            this.Content = new ContentManager(Game.Services, "Content");
            this.FloorName = floorName;

            PauseManager = new PauseManager(this);
            Camera = new Camera(this);
            Gauge = new Gauge(this);

            // May create Scene.Player, or move the existing one to its start spot, a midpoint or
            // the arrival trigger.
            LoadScript(floorName, triggerID);

            // ChangeFloor calls the same method with 0 and the same 30, which matches the 30-frame
            // wait in Update before the swap.
            Scene.Game.Light.SetOrder(1, 30);

            DropFactory = new DropFactory(this);
        }

        /// <summary>
        /// Returns null while play continues on this floor. Returns a newly loaded Floor once a
        /// pending change has waited long enough; this instance is not disposed here.
        /// </summary>
        public Floor Update()
        {
            // Queued on every frame, so the floor name stays on screen at (0, 30) for as long as
            // this floor runs.
            Game.StringManager.SetQueue(new Vector2(0, 30), FloorName, Color.White);

            if (NextFloorName != "")
            {
                // The post-increment compares before counting. The counter runs 0, 1, ..., so the
                // test passes on the 31st Update after ChangeFloor. Later calls see 31 and above,
                // so the new Floor is built only once.
                if (FloorChangeCounter++ == 30)
                    return new Floor(Scene, NextFloorName, TriggerID);
            }

            // When updates are disabled nothing moves or collides. PauseManager.Update below still
            // runs, so the pause state keeps being processed.
            if (!PauseManager.UpdateDisabled)
            {
                // A fresh snapshot is built each frame. Tokens added to Enemies, Items or Drops
                // during these updates are not in it, so they first update next frame. The source
                // collections can change without disturbing this loop. The Player is always
                // included and updated first.
                LinkedList<Token.Token> tokens = new LinkedList<Token.Token>();
                tokens.AddLast(Player);
                foreach (Enemy enemy in Enemies) tokens.AddLast(enemy);
                foreach (Item item in Items) tokens.AddLast(item);
                foreach (Gimmick gimmick in Gimmicks) tokens.AddLast(gimmick);
                foreach (Drop drop in Drops) tokens.AddLast(drop);
                foreach (Ornament token in Ornaments) tokens.AddLast(token);

                // オブジェクトのupdate(移動)を先に呼ぶ→当たり判定計算→posの更新 でplateとの相性が良いっぽい
                foreach (Plate plate in Plates) plate.Move();
                foreach (Token.Token token in tokens)
                {
                    // Disabled tokens, such as enemies still waiting for a trigger or an "Auto"
                    // window check, are skipped until something calls Enable.
                    if (!token.IsEnabled) continue;
                    token.Update();
                }

                // Runs after all token updates, so the camera works from the positions reached
                // this frame.
                Camera.Update();

                // Vertical plates get their own pass before any floor or ceiling, so horizontal
                // push-backs are applied first. The player is tested whether or not it is enabled.
                // Enemies and items must be enabled, and flying items never meet plates.
                foreach (Plate plate in Plates)
                {
                    //垂直な床は押し返しの処理。当たり判定はない。
                    if (plate.Vec.X != 0) continue;

                    if (!Player.IsBodiless) PushBackByVerticalWall(plate, Player);
                    foreach (Enemy enemy in Enemies) if (enemy.IsEnabled && !enemy.IsBodiless) PushBackByVerticalWall(plate, enemy);
                    foreach (Item item in Items) if (item.IsEnabled && !item.IsBodiless && !item.IsFlying) PushBackByVerticalWall(plate, item);
                }
                foreach (Plate plate in Plates)
                {
                    //垂直でない床は当たり判定
                    if (plate.Vec.X == 0) continue;

                    if (!Player.IsBodiless) ProcessCollisionPlate(plate, Player);
                    foreach (Enemy enemy in Enemies) if (enemy.IsEnabled && !enemy.IsBodiless) ProcessCollisionPlate(plate, enemy);
                    foreach (Item item in Items) if (item.IsEnabled && !item.IsBodiless && !item.IsFlying) ProcessCollisionPlate(plate, item);
                }
                // Skipped while a floor change is pending, so no further trigger, damage or stomp
                // fires during the transition frames.
                if (NextFloorName == "") { ProcessCollisionPlayer(); ProcessCollisionDrop(); }

                // Removals are collected first because removing from a LinkedList while
                // enumerating it throws InvalidOperationException.
                LinkedList<Enemy> toRemoveEnemy = new LinkedList<Enemy>();
                foreach (Enemy enemy in Enemies) if (enemy.IsRemoved) toRemoveEnemy.AddLast(enemy);
                foreach (Enemy enemy in toRemoveEnemy) Enemies.Remove(enemy);

                LinkedList<Item> toRemoveItem = new LinkedList<Item>();
                foreach (Item item in Items) if (item.IsRemoved) toRemoveItem.AddLast(item);
                foreach (Item item in toRemoveItem) Items.Remove(item);

                // Removed drops go back to DropFactory instead of being dropped. Gimmicks,
                // ornaments and triggers are not pruned here; fired triggers are removed in
                // ProcessCollisionPlayer.
                LinkedList<Drop> toRemoveDrop = new LinkedList<Drop>();
                foreach (Drop drop in Drops) if (drop.IsRemoved) toRemoveDrop.AddLast(drop);
                foreach (Drop drop in toRemoveDrop)
                {
                    Drops.Remove(drop);
                    DropFactory.StockDrop(drop);
                }
            }

            // Runs every frame, paused or not, after any simulation step.
            PauseManager.Update();
            return null;
        }

        /// <summary>
        /// Collects every drawable, tile layers included, into one list and sorts it with the
        /// tokens' own comparison. Draw order therefore comes from that comparison, not from
        /// collection order. List.Sort is not stable, so tokens that compare equal may swap places
        /// between frames. Plate wires, gauges and the pause overlay are drawn after all tokens.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            List<Token.Token> tokens = new List<Token.Token>();
            tokens.Add(Player);
            foreach (Enemy enemy in Enemies) tokens.Add(enemy);
            foreach (Item item in Items) tokens.Add(item);
            foreach (Drop drop in Drops) tokens.Add(drop);
            foreach (Gimmick gimmick in Gimmicks) tokens.Add(gimmick);
            foreach (Ornament token in Ornaments) tokens.Add(token);
            foreach (TileLayer tile in TileLayers) tokens.Add(tile);
            tokens.Sort();

            foreach (Token.Token token in tokens)
            {
                if (!token.IsEnabled) continue;
                token.Draw(spriteBatch);
            }

            //当たり判定の形を描画
            if (Scene.ActDebugManager != null && Scene.ActDebugManager.WireGeography)
                foreach (Plate plate in Plates) plate.Draw();

            //残機・HPゲージ
            Gauge.Draw(spriteBatch);

            //ボスのHPゲージ
            if (bossGauge != null) bossGauge.Draw(spriteBatch);

            //ポーズ管理
            PauseManager.Draw(spriteBatch);
        }

        /// <summary>
        /// Stops the camera's looping sound cue immediately, then releases every asset loaded
        /// through this floor's ContentManager.
        /// </summary>
        public void Dispose()
        {
            if (Camera.LoopSECue != null) Camera.LoopSECue.Stop(AudioStopOptions.Immediate);
            this.Content.Unload();
        }

        /// <summary>
        /// Only records the target and starts the light change; the swap itself happens in Update.
        /// A second call overwrites the target and trigger ID but does not reset the frame counter.
        /// </summary>
        public void ChangeFloor(string floorName, string triggerID)
        {
            NextFloorName = floorName;
            TriggerID = triggerID;

            Scene.Game.Light.SetOrder(0, 30);
        }

        public void SetRestartPoint(string name)
        {
            Scene.SetRestartPoint(name);
        }


        /// <summary>
        /// Reads script/stage/&lt;floorName&gt;.tmx, relative to the working directory, in fixed
        /// passes: tile size, plate layers, tilesets, drawable layers, objects, then trigger
        /// arrival and MapSize. Each layer's data is expected as CSV text in its first child node.
        /// </summary>
        private void LoadScript(string floorName, string triggerID)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load("script/stage/" + floorName + ".tmx");
            XmlNodeList nodes;

            // Hold the size of the last plate layer read. If the map has no plate layer they stay
            // 0, MapSize becomes zero and MapForAStar is never assigned.
            int w = 0, h = 0;

            nodes = xml.SelectNodes("/map/tileset");
            // The first tileset's tile size is used to place the segments of every plate layer.
            int tilew = Convert.ToInt32(nodes[0].Attributes.GetNamedItem("tilewidth").Value);
            int tileh = Convert.ToInt32(nodes[0].Attributes.GetNamedItem("tileheight").Value);

            nodes = xml.SelectNodes("/map/layer");

            foreach (XmlNode node in nodes)
            {
                // Every layer whose name starts with "plate" adds segments, and their plates
                // accumulate. MapForAStar, however, keeps only the last such layer's grid.
                if (node.Attributes.GetNamedItem("name").Value.StartsWith("plate"))
                {
                    w = Convert.ToInt32(node.Attributes.GetNamedItem("width").Value);
                    h = Convert.ToInt32(node.Attributes.GetNamedItem("height").Value);
                    // Convert.ToInt32 accepts surrounding whitespace, so line breaks between CSV
                    // rows do not break parsing. The values are row-major, with w * h entries
                    // expected.
                    string[] csd = node.ChildNodes[0].InnerText.Split(',');
                    int[] data = new int[csd.Count()];
                    for (int i = 0; i < csd.Count(); i++)
                    {
                        data[i] = Convert.ToInt32(csd[i]);
                    }

                    CreatePlates(data, tilew, tileh, w, h);
                }
            }

            nodes = xml.SelectNodes("/map/tileset");
            TileW = Convert.ToInt32(nodes[0].Attributes["tilewidth"].Value);
            TileH = Convert.ToInt32(nodes[0].Attributes["tileheight"].Value);
            TileNum = new int[nodes.Count];

            for (int i = 0; i < nodes.Count; i++)
            {
                // Each tileset's "name" attribute is used as the asset name under Action\Mapchip,
                // loaded through this floor's ContentManager.
                TileSets.Add(Content.Load<Texture2D>("Action\\Mapchip\\" + nodes[i].Attributes["name"].Value));

                // The first child of each tileset is read as its image element to get the pixel
                // size.
                int imageW = Convert.ToInt32(nodes[i].ChildNodes[0].Attributes["width"].Value);
                int imageH = Convert.ToInt32(nodes[i].ChildNodes[0].Attributes["height"].Value);
                // Integer division on each axis drops partial tiles. For example, a 250-pixel-wide
                // image with 32-pixel tiles counts 7 columns.
                TileNum[i] = imageW / TileW * (imageH / TileH);
            }

            nodes = xml.SelectNodes("/map/layer");

            // Non-plate layers become TileLayers in file order. Plate layers are used for
            // collision only and are never drawn.
            foreach (XmlNode node in nodes)
            {
                if (!node.Attributes["name"].Value.StartsWith("plate"))
                    TileLayers.AddLast(new TileLayer(this, node, TileNum));
            }

            // Objects from every object group are handled in document order.
            nodes = xml.SelectNodes("/map/objectgroup/object");

            foreach (XmlNode node in nodes)
            {
                CreateObject(node, triggerID);
            }

            //ロード後
            if (triggerID != "")
            {
                // An empty triggerID means a fresh start, and the player keeps the position
                // CreateObject gave it. Otherwise the first trigger with that ID receives the
                // player; if none matches, the player is not repositioned here.
                foreach (Trigger trigger in Triggers)
                {
                    if (trigger.ID == triggerID)
                    {
                        Player.EnterFloor(this, trigger);
                        break;
                    }
                }
            }

            // Pixel size of the plate grid. For example, 100 x 20 tiles of 32 x 32 pixels give
            // 3200 x 640.
            MapSize = new Vector2(w * tilew, h * tileh);
        }

        /// <summary>
        /// Builds one token from a map object, or starts music. pos is the object's centre for
        /// rectangles and its first point for polylines; id is the object's TriggerID or ID
        /// property.
        /// </summary>
        private void CreateObject(XmlNode node, string triggerID)
        {
            Vector2 pos = Vector2.Zero;
            string id = "";
            Dictionary<string, string> properties = new Dictionary<string, string>();

            ReadObjectParameters(node, ref pos, ref id, ref properties);

            // Gate flags are checked before the class switch. An object marked InfiniteGate or
            // RespawnGate becomes a Gate whatever its class, and receives all its properties.
            if ((properties.ContainsKey("InfiniteGate") && properties["InfiniteGate"] == "true") || (properties.ContainsKey("RespawnGate") && properties["RespawnGate"] == "true"))
            {
                Gimmicks.AddLast(new Gate(this, pos, properties));
                return;
            }

            // The type attribute, stored as "ClassType", wins over a "Class" property. If neither
            // exists, the indexer throws KeyNotFoundException.
            switch (properties.ContainsKey("ClassType") ? properties["ClassType"] : properties["Class"])
            {
                case "BGM":
                    Game.SoundManager.PlayBGM(properties["Name"]);
                    break;

                // Only the first floor loaded creates the Player; later floors reuse it. The
                // player is moved to this spot only on a fresh start, because a trigger arrival is
                // placed after all objects load.
                case "Player":
                    //unique
                    if (Scene.Player == null)
                        Scene.Player = new Player(this, pos);
                    else if (triggerID == "") Scene.Player.EnterFloor(this, pos);
                    break;

                case "Ornament":
                    // Depth and SubDepth default to 0 when absent.
                    float depth = 0f;
                    if (properties.ContainsKey("Depth")) depth = Convert.ToSingle(properties["Depth"]);
                    float subDepth = 0f;
                    if (properties.ContainsKey("SubDepth")) subDepth = Convert.ToSingle(properties["SubDepth"]);
                    Ornaments.AddLast(new Ornament(this, pos, properties["Name"],
                        depth, subDepth,
                        properties["Motion"]));
                    break;

                // Triggers are polylines: the segment runs from the first point to that point plus
                // (VecX, VecY). A trigger without a FloorName does not change floors; in
                // ProcessCollisionPlayer it only wakes enemies and water sharing its ID.
                case "Trigger":
                    Triggers.AddLast(new Trigger(this,
                        id,
                        (properties.ContainsKey("FloorName") ? properties["FloorName"] : ""),
                        pos.X, pos.Y, pos.X + Convert.ToSingle(properties["VecX"]), pos.Y + Convert.ToSingle(properties["VecY"])));
                    break;

                // A hole reuses Trigger with the floor name "Hole", which ProcessCollisionPlayer
                // treats as a fall instead of a floor change.
                case "Hole":
                    Triggers.AddLast(new Trigger(this, id, "Hole",
                        pos.X, pos.Y, pos.X + Convert.ToSingle(properties["VecX"]), pos.Y + Convert.ToSingle(properties["VecY"])));
                    break;

                case "Coin":
                    Items.AddLast(new Coin(this, pos));
                    break;

                case "Heal":
                    Items.AddLast(new Heal(this, pos));
                    break;

                case "OneUp":
                    Items.AddLast(new OneUp(this, pos));
                    break;

                case "ShotChanger":
                    Items.AddLast(new ShotChanger(this, pos, properties["Type"]));
                    break;

                // The object height becomes a count of 48-pixel units with truncation, so Height
                // 144 gives 3 and Height 100 gives 2. This relies on Scene.Player already existing
                // when the restart floor is loaded fresh.
                case "MidPoint":
                    //リスポーン地点でないなら配置する。
                    if (Scene.RestartFloorName != FloorName) Items.AddLast(new MidPoint(this, pos, (int)(Convert.ToSingle(properties["Height"]) / 48)));
                    else if (triggerID == "") Scene.Player.EnterFloor(this, pos);
                    break;

                case "Needle":
                    Gimmicks.AddLast(new Needle(this, pos, properties));
                    break;

                case "Fragile":
                    Gimmicks.AddLast(new Fragile(this, pos, Convert.ToSingle(properties["Width"]), Convert.ToSingle(properties["Height"])));
                    break;

                case "Water":
                case "Acid":
                    // Water and Acid share one Water class. The acid flag is read from the same
                    // key the switch used.
                    bool acid = false;
                    if (properties.ContainsKey("ClassType"))
                        acid = properties["ClassType"] == "Acid";
                    else acid = properties["Class"] == "Acid";

                    // With DepthH, the water gets high and low depths, rise and fall speeds, frame
                    // counts, an optional trigger ID and a starting count. Otherwise it is a fixed
                    // body whose two depths both equal the object height. The centre is shifted
                    // left by half the width and down by half the height: a 64x32 object at x=100,
                    // y=200 has centre (132, 216) and passes (100, 232), its bottom-left corner.
                    if (properties.ContainsKey("DepthH"))
                        Gimmicks.AddLast(new Water(
                            this,
                            pos + new Vector2(-Convert.ToInt32(properties["Width"]) / 2, Convert.ToInt32(properties["Height"]) / 2),
                            Convert.ToInt32(properties["Width"]),
                            acid,
                            Convert.ToInt32(properties["DepthH"]), Convert.ToInt32(properties["DepthL"]),
                            Convert.ToSingle(properties["Vup"]), Convert.ToSingle(properties["Vdown"]),
                            Convert.ToInt32(properties["FrameH"]), Convert.ToInt32(properties["FrameL"]),
                            (properties.ContainsKey("TriggerID") ? properties["TriggerID"] : ""),
                            Convert.ToInt32(properties["InitCount"])));
                    else Gimmicks.AddLast(new Water(
                            this,
                            pos + new Vector2(-Convert.ToInt32(properties["Width"]) / 2, Convert.ToInt32(properties["Height"]) / 2),
                            Convert.ToInt32(properties["Width"]),
                            acid,
                            Convert.ToInt32(properties["Height"]), Convert.ToInt32(properties["Height"])));
                    break;

                case "MovableStep":
                    Gimmicks.AddLast(new MovableStep(this, pos, properties));
                    break;

                case "Zaku":
                    Enemies.AddLast(new Zaku(this, pos, properties));
                    break;

                case "Cyclops":
                    Enemies.AddLast(new Cyclops(this, pos, properties));
                    break;

                case "Lastboss":
                    Enemies.AddLast(new Lastboss(this, pos, properties));
                    break;

                // Any other class name is tried as a regular enemy. Names unknown there as well
                // create nothing.
                default:
                    CreateZakoEnemy(pos, properties, null);
                    break;
            }
        }

        /// <summary>
        /// Map loading calls this with a null gate. Critter types are placed 38 pixels above pos.
        /// Variant names such as WalkFast or KiriNeedle reuse one class and add a default "Type"
        /// only when none is set. That write goes into the caller's dictionary, so later calls with
        /// the same dictionary see the added key. Jumpin, Guruguru, Shell, Pakkun, Bull and the
        /// Cancer classes never receive the gate.
        /// </summary>
        public void CreateZakoEnemy(Vector2 pos, Dictionary<string, string> properties, Gate gate)
        {
            switch (properties.ContainsKey("ClassType") ? properties["ClassType"] : properties["Class"])
            {
                case "CritterNormal":
                    Enemies.AddLast(new CritterNormal(this, pos - new Vector2(0, 38), properties, gate));
                    break;

                case "CritterReturn":
                    Enemies.AddLast(new CritterReturn(this, pos - new Vector2(0, 38), properties, gate));
                    break;

                case "CritterGunner":
                    Enemies.AddLast(new CritterGunner(this, pos - new Vector2(0, 38), properties, gate));
                    break;

                case "CritterBomber":
                    Enemies.AddLast(new CritterBomber(this, pos - new Vector2(0, 38), properties, gate));
                    break;

                case "Walkenemy":
                    Enemies.AddLast(new Walkenemy(this, pos, properties, gate));
                    break;

                case "WalkNormal":
                    if (!properties.ContainsKey("Type")) properties.Add("Type", "Normal");
                    Enemies.AddLast(new Walkenemy(this, pos, properties, gate));
                    break;

                case "WalkFast":
                    if (!properties.ContainsKey("Type")) properties.Add("Type", "Fast");
                    Enemies.AddLast(new Walkenemy(this, pos, properties, gate));
                    break;

                case "WalkNeedle":
                    if (!properties.ContainsKey("Type")) properties.Add("Type", "Needle");
                    Enemies.AddLast(new Walkenemy(this, pos, properties, gate));
                    break;

                case "Doggy":
                    Enemies.AddLast(new Doggy(this, pos, properties, gate));
                    break;

                case "Slime":
                    Enemies.AddLast(new Slime(this, pos, properties, gate));
                    break;

                case "Tank":
                    Enemies.AddLast(new Tank(this, pos, properties, gate));
                    break;

                case "Jumpin":
                    Enemies.AddLast(new Jumpin(this, pos, properties));
                    break;

                case "KiriNormal":
                    if (!properties.ContainsKey("Type")) properties.Add("Type", "Normal");
                    Enemies.AddLast(new Kiri(this, pos, properties, gate));
                    break;

                case "KiriFast":
                    if (!properties.ContainsKey("Type")) properties.Add("Type", "Fast");
                    Enemies.AddLast(new Kiri(this, pos, properties, gate));
                    break;

                case "KiriNeedle":
                    if (!properties.ContainsKey("Type")) properties.Add("Type", "Needle");
                    Enemies.AddLast(new Kiri(this, pos, properties, gate));
                    break;

                case "Bat":
                    Enemies.AddLast(new Bat(this, pos, properties, gate));
                    break;

                case "Fish":
                    Enemies.AddLast(new Fish(this, pos, properties, gate));
                    break;

                case "Flat":
                    Enemies.AddLast(new Flat(this, pos, properties, gate));
                    break;

                case "Kirai":
                    Enemies.AddLast(new Kirai(this, pos, properties, gate));
                    break;

                case "Guruguru":
                    Enemies.AddLast(new Guruguru(this, pos, properties));
                    break;

                case "Shell":
                    Enemies.AddLast(new Shell(this, pos, properties));
                    break;

                case "PakkunNormal":
                    if (!properties.ContainsKey("Type")) properties.Add("Type", "Normal");
                    Enemies.AddLast(new Pakkun(this, pos, properties));
                    break;

                case "PakkunPurple":
                    if (!properties.ContainsKey("Type")) properties.Add("Type", "Purple");
                    Enemies.AddLast(new Pakkun(this, pos, properties));
                    break;

                case "PakkunGunner":
                    if (!properties.ContainsKey("Type")) properties.Add("Type", "Shooter");
                    Enemies.AddLast(new Pakkun(this, pos, properties));
                    break;

                case "Bull":
                    Enemies.AddLast(new Bull(this, pos, properties));
                    break;

                case "Canceralive":
                    Enemies.AddLast(new Canceralive(this, pos, properties));
                    break;

                case "Cancerdead":
                    Enemies.AddLast(new Cancerdead(this, pos, properties));
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Adds an Ornament for the given enemy class, using motion "gate", depth 0 and subDepth
        /// 0.6, and returns it. For Walkenemy it reads properties["Type"], which throws if the key
        /// is missing. Classes not listed leave the name empty, and an ornament is still created
        /// and added.
        /// </summary>
        public Ornament CreateZakoEnemyOrnament(Vector2 pos, Dictionary<string, string> properties, Gate gate)
        {
            string motion = "gate", ornName = "";
            float subDepth = 0.6f;

            switch (properties.ContainsKey("ClassType") ? properties["ClassType"] : properties["Class"])
            {
                case "CritterNormal": ornName = "critter_normal"; break;
                case "CritterReturn": ornName = "critter_return"; break;
                case "CritterGunner": ornName = "critter_gunner"; break;
                case "CritterBomber": ornName = "critter_bomber"; break;
                case "Walkenemy":
                    switch (properties["Type"])
                    {
                        case "Normal": ornName = "walker_normal"; break;
                        case "Fast": ornName = "walker_fast"; break;
                        case "Needle": ornName = "walker_needle"; break;
                    }
                    break;
                case "WalkNormal": ornName = "walker_normal"; break;
                case "WalkFast": ornName = "walker_fast"; break;
                case "WalkNeedle": ornName = "walker_needle"; break;
                case "Doggy": ornName = "doggy"; break;
                case "Slime": ornName = "slime"; break;
                case "Tank": ornName = "tank"; break;
                case "KiriNormal":
                case "KiriFast":
                case "KiriNeedle": ornName = "kiri"; break;
                case "Bat": ornName = "bat"; break;
                case "Fish": ornName = "fish"; break;
                case "Flat": ornName = "flat"; break;
                case "Bull": ornName = "bull"; break;
                case "Kirai": ornName = "kirai"; break;
            }
            Ornament ornament = new Ornament(this, pos, ornName,
                0, subDepth,
                motion);
            Ornaments.AddLast(ornament);
            return ornament;
        }

        /// <summary>
        /// オブジェクト読み込み用
        /// </summary>
        private void ReadObjectParameters(XmlNode node, ref Vector2 pos, ref string triggerID, ref Dictionary<string, string> properties)
        {
            float x = Convert.ToSingle(node.Attributes.GetNamedItem("x").Value);
            float y = Convert.ToSingle(node.Attributes.GetNamedItem("y").Value);

            float w = 0;
            float h = 0;
            if (node.Attributes.GetNamedItem("width") != null)
            {
                w = Convert.ToSingle(node.Attributes.GetNamedItem("width").Value);
                h = Convert.ToSingle(node.Attributes.GetNamedItem("height").Value);

                properties.Add("Width", w.ToString());
                properties.Add("Height", h.ToString());
            }
            else
            {
                //ポリラインで指示
                XmlNodeList list = node.SelectNodes("polyline");
                string data = list[0].Attributes.GetNamedItem("points").Value;
                // Only the second point is used here. The full point list survives only in the
                // "Points" property added below.
                data = data.Split(' ')[1];
                properties.Add("VecX", data.Split(',')[0]);
                properties.Add("VecY", data.Split(',')[1]);
            }

            // Tiled gives the top-left corner, so adding half the size yields the centre.
            // Polylines have w = h = 0 and keep their first point.
            pos = new Vector2(x + w / 2, y + h / 2);

            {
                XmlNode prop = node.Attributes.GetNamedItem("type");
                if (prop != null) properties.Add("ClassType", prop.Value);
            }

            {
                XmlNodeList list = node.SelectNodes("properties/property");
                foreach (XmlNode prop in list)
                {
                    switch (prop.Attributes.GetNamedItem("name").Value)
                    {
                        // Either name sets the out ID, with the later one winning if both are
                        // present, and the value is also kept in the map.
                        case "TriggerID":
                        case "ID":
                            triggerID = prop.Attributes.GetNamedItem("value").Value;
                            properties.Add(prop.Attributes.GetNamedItem("name").Value, prop.Attributes.GetNamedItem("value").Value);
                            break;

                        default:
                            properties.Add(prop.Attributes.GetNamedItem("name").Value, prop.Attributes.GetNamedItem("value").Value);
                            break;
                    }
                }
            }

            {
                XmlNodeList list = node.SelectNodes("polyline");
                if (list.Count > 0)
                {
                    string points = list[0].Attributes.GetNamedItem("points").Value;
                    properties.Add("Points", points);
                }

                // Guarantees the key exists, empty by default, so constructors can index it
                // without checking first.
                if (!properties.ContainsKey("TriggerID"))
                    properties.Add("TriggerID", "");
            }
        }

        /// <summary>
        /// Merges one plate layer into Plates. Edges are first extracted tile by tile, then chained
        /// into longer segments separately for solid and pass-through lines, and wrapped as Plate
        /// objects. Plate.BindLines is applied to each group on its own, so solid plates are bound
        /// only among solid ones. Solid plates are appended before pass-through ones.
        /// </summary>
        private void CreatePlates(int[] data, int tilew, int tileh, int w, int h)
        {
            LinkedList<Line>[] lists = ConvertToShortPlate(data, tilew, tileh, w, h);
            LinkedList<Line> plates = lists[0];
            LinkedList<Line> platesThrough = lists[1];

            plates = ConnectPlates(plates);
            platesThrough = ConnectPlates(platesThrough);

            LinkedList<Plate> solidPlates = new LinkedList<Plate>();
            foreach (Line item in plates)
            {
                solidPlates.AddLast(new Plate(this, item.Start, item.End));
            }
            LinkedList<Plate> throughPlates = new LinkedList<Plate>();
            foreach (Line item in platesThrough)
            {
                throughPlates.AddLast(new Plate(this, item.Start, item.End));
            }

            Plate.BindLines(solidPlates);
            Plate.BindLines(throughPlates);

            foreach (Plate plate1 in solidPlates) Plates.AddLast(plate1);
            foreach (Plate plate1 in throughPlates) Plates.AddLast(plate1);
        }

        /// <summary>
        /// 短い線に分割
        /// </summary>
        private LinkedList<Line>[] ConvertToShortPlate(int[] data, int tilew, int tileh, int w, int h)
        {
            LinkedList<Line>[] platesList = new LinkedList<Line>[2];

            LinkedList<Line> plates = new LinkedList<Line>();
            LinkedList<Line> platesThrough = new LinkedList<Line>();

            // Stores every raw tile code as [row, column], including codes that produce no
            // segment.
            MapForAStar = new int[h, w];

            //床だけのデータを作成
            for (int i = 0; i < h; i++)
            {
                for (int j = 0; j < w; j++)
                {
                    MapForAStar[i, j] = data[j + i * w];

                    switch (data[j + i * w])
                    {
                        // Each side is emitted only when the neighbour does not close it, so an
                        // edge shared by two solid tiles produces nothing.
                        case 2:
                            if (CheckN(data, i, j, w, h))
                                plates.AddLast(new Line(j * tilew, i * tileh, (j + 1) * tilew, i * tileh));
                            if (CheckS(data, i, j, w, h))
                                plates.AddLast(new Line((j + 1) * tilew, (i + 1) * tileh, j * tilew, (i + 1) * tileh));
                            if (CheckE(data, i, j, w, h))
                                plates.AddLast(new Line((j + 1) * tilew, i * tileh, (j + 1) * tilew, (i + 1) * tileh));
                            if (CheckW(data, i, j, w, h))
                                plates.AddLast(new Line(j * tilew, (i + 1) * tileh, j * tilew, i * tileh));
                            break;
                        // Codes 3 and 4 are full-tile rising and falling floors; codes 7 and 8 are
                        // their ceiling counterparts with Vec.X < 0. Each also adds the straight
                        // sides its shape keeps, subject to the neighbour checks.
                        case 3:
                            plates.AddLast(new Line(j * tilew, (i + 1) * tileh, (j + 1) * tilew, i * tileh));
                            if (CheckS(data, i, j, w, h))
                                plates.AddLast(new Line((j + 1) * tilew, (i + 1) * tileh, j * tilew, (i + 1) * tileh));
                            if (CheckE(data, i, j, w, h))
                                plates.AddLast(new Line((j + 1) * tilew, i * tileh, (j + 1) * tilew, (i + 1) * tileh));
                            break;
                        case 4:
                            plates.AddLast(new Line(j * tilew, i * tileh, (j + 1) * tilew, (i + 1) * tileh));
                            if (CheckS(data, i, j, w, h))
                                plates.AddLast(new Line((j + 1) * tilew, (i + 1) * tileh, j * tilew, (i + 1) * tileh));
                            if (CheckW(data, i, j, w, h))
                                plates.AddLast(new Line(j * tilew, (i + 1) * tileh, j * tilew, i * tileh));
                            break;
                        case 7:
                            plates.AddLast(new Line((j + 1) * tilew, (i + 1) * tileh, j * tilew, i * tileh));
                            if (CheckN(data, i, j, w, h))
                                plates.AddLast(new Line(j * tilew, i * tileh, (j + 1) * tilew, i * tileh));
                            if (CheckE(data, i, j, w, h))
                                plates.AddLast(new Line((j + 1) * tilew, i * tileh, (j + 1) * tilew, (i + 1) * tileh));
                            break;
                        case 8:
                            plates.AddLast(new Line((j + 1) * tilew, i * tileh, j * tilew, (i + 1) * tileh));
                            if (CheckN(data, i, j, w, h))
                                plates.AddLast(new Line(j * tilew, i * tileh, (j + 1) * tilew, i * tileh));
                            if (CheckW(data, i, j, w, h))
                                plates.AddLast(new Line(j * tilew, (i + 1) * tileh, j * tilew, i * tileh));
                            break;
                        // Codes 9 to 12 are half-height floor slopes and 13 to 16 half-height
                        // ceiling slopes. Each has one end on the tile's middle row, i + 0.5.
                        case 9:
                            plates.AddLast(new Line(j * tilew, (i + 1) * tileh, (j + 1) * tilew, (i + 0.5f) * tileh));
                            if (CheckS(data, i, j, w, h))
                                plates.AddLast(new Line((j + 1) * tilew, (i + 1) * tileh, j * tilew, (i + 1) * tileh));
                            break;
                        case 10:
                            plates.AddLast(new Line(j * tilew, (i + 0.5f) * tileh, (j + 1) * tilew, i * tileh));
                            if (CheckS(data, i, j, w, h))
                                plates.AddLast(new Line((j + 1) * tilew, (i + 1) * tileh, j * tilew, (i + 1) * tileh));
                            if (CheckE(data, i, j, w, h))
                                plates.AddLast(new Line((j + 1) * tilew, i * tileh, (j + 1) * tilew, (i + 1) * tileh));
                            break;
                        case 11:
                            plates.AddLast(new Line(j * tilew, i * tileh, (j + 1) * tilew, (i + 0.5f) * tileh));
                            if (CheckS(data, i, j, w, h))
                                plates.AddLast(new Line((j + 1) * tilew, (i + 1) * tileh, j * tilew, (i + 1) * tileh));
                            if (CheckW(data, i, j, w, h))
                                plates.AddLast(new Line(j * tilew, (i + 1) * tileh, j * tilew, i * tileh));
                            break;
                        case 12:
                            plates.AddLast(new Line(j * tilew, (i + 0.5f) * tileh, (j + 1) * tilew, (i + 1) * tileh));
                            if (CheckS(data, i, j, w, h))
                                plates.AddLast(new Line((j + 1) * tilew, (i + 1) * tileh, j * tilew, (i + 1) * tileh));
                            break;
                        case 13:
                            plates.AddLast(new Line((j + 1) * tilew, (i + 0.5f) * tileh, j * tilew, i * tileh));
                            if (CheckN(data, i, j, w, h))
                                plates.AddLast(new Line(j * tilew, i * tileh, (j + 1) * tilew, i * tileh));
                            break;
                        case 14:
                            plates.AddLast(new Line((j + 1) * tilew, (i + 1) * tileh, j * tilew, (i + 0.5f) * tileh));
                            if (CheckN(data, i, j, w, h))
                                plates.AddLast(new Line(j * tilew, i * tileh, (j + 1) * tilew, i * tileh));
                            if (CheckE(data, i, j, w, h))
                                plates.AddLast(new Line((j + 1) * tilew, i * tileh, (j + 1) * tilew, (i + 1) * tileh));
                            break;
                        case 15:
                            plates.AddLast(new Line((j + 1) * tilew, (i + 0.5f) * tileh, j * tilew, (i + 1) * tileh));
                            if (CheckN(data, i, j, w, h))
                                plates.AddLast(new Line(j * tilew, i * tileh, (j + 1) * tilew, i * tileh));
                            if (CheckW(data, i, j, w, h))
                                plates.AddLast(new Line(j * tilew, (i + 1) * tileh, j * tilew, i * tileh));
                            break;
                        case 16:
                            plates.AddLast(new Line((j + 1) * tilew, i * tileh, j * tilew, (i + 0.5f) * tileh));
                            if (CheckN(data, i, j, w, h))
                                plates.AddLast(new Line(j * tilew, i * tileh, (j + 1) * tilew, i * tileh));
                            break;

                        //すり抜け
                        case 18:
                            // Pass-through codes 18 to 24 emit only their walkable surface, always
                            // directed left to right, with no sides and no neighbour checks. They
                            // never close a neighbour's edge either.
                            platesThrough.AddLast(new Line(j * tilew, i * tileh, (j + 1) * tilew, i * tileh));
                            break;
                        case 19:
                            platesThrough.AddLast(new Line(j * tilew, (i + 1) * tileh, (j + 1) * tilew, i * tileh));
                            break;
                        case 20:
                            platesThrough.AddLast(new Line(j * tilew, i * tileh, (j + 1) * tilew, (i + 1) * tileh));
                            break;

                        //すり抜け&半分
                        case 21:
                            platesThrough.AddLast(new Line(j * tilew, (i + 1) * tileh, (j + 1) * tilew, (i + 0.5f) * tileh));
                            break;
                        case 22:
                            platesThrough.AddLast(new Line(j * tilew, (i + 0.5f) * tileh, (j + 1) * tilew, i * tileh));
                            break;
                        case 23:
                            platesThrough.AddLast(new Line(j * tilew, i * tileh, (j + 1) * tilew, (i + 0.5f) * tileh));
                            break;
                        case 24:
                            platesThrough.AddLast(new Line(j * tilew, (i + 0.5f) * tileh, (j + 1) * tilew, (i + 1) * tileh));
                            break;

                        // Any other code yields no segment but is still kept in MapForAStar.
                        default:
                            break;
                    }
                }
            }

            platesList[0] = plates;
            platesList[1] = platesThrough;

            return platesList;
        }

        /// <summary>
        /// True when the tile's north edge is exposed. The map's top border always counts as
        /// exposed. The tile above closes the edge when its code is 2, 3, 4 or 9 to 12, the same
        /// codes that emit their own south edge. For example, a solid tile under another solid tile
        /// gets no top segment.
        /// </summary>
        private bool CheckN(int[] data, int i, int j, int w, int h)
        {
            //north
            if (i == 0) return true;
            switch (data[(i - 1) * w + j])
            {
                case 2:
                case 3:
                case 4: return false;
                case 9:
                case 10:
                case 11:
                case 12: return false;
                default: return true;
            }
        }

        /// <summary>
        /// True when the south edge is exposed. The bottom border counts as exposed, and the tile
        /// below closes the edge for codes 2, 7, 8 and 13 to 16, the codes that emit their own
        /// north edge.
        /// </summary>
        private bool CheckS(int[] data, int i, int j, int w, int h)
        {
            //south
            if (i == h - 1) return true;
            switch (data[(i + 1) * w + j])
            {
                case 2:
                case 7:
                case 8: return false;
                case 13:
                case 14:
                case 15:
                case 16: return false;
                default: return true;
            }
        }

        /// <summary>
        /// True when the east edge is exposed. The right border counts as exposed, and the tile to
        /// the right closes the edge for codes 2, 4, 8, 11, 12, 15 and 16.
        /// </summary>
        private bool CheckE(int[] data, int i, int j, int w, int h)
        {
            //east
            if (j == w - 1) return true;
            switch (data[i * w + j + 1])
            {
                case 2:
                case 4:
                case 8: return false;
                case 11:
                case 12:
                case 15:
                case 16: return false;
                default: return true;
            }
        }

        /// <summary>
        /// True when the west edge is exposed. The left border counts as exposed, and the tile to
        /// the left closes the edge for codes 2, 3, 7, 9, 10, 13 and 14.
        /// </summary>
        private bool CheckW(int[] data, int i, int j, int w, int h)
        {
            //west
            if (j == 0) return true;
            switch (data[i * w + j - 1])
            {
                case 2:
                case 3:
                case 7: return false;
                case 9:
                case 10:
                case 13:
                case 14: return false;
                default: return true;
            }
        }

        /// <summary>
        /// Joins two segments whenever one ends exactly where the other starts and both have the
        /// same Orientation, so (0,0)→(32,0) and (32,0)→(64,0) become (0,0)→(64,0). The
        /// consistently directed edges from ConvertToShortPlate chain this way along a surface.
        /// Points must match exactly as Vector2 values. Each merge restarts the full pairwise scan
        /// and recurses once, so recursion depth equals the number of merges. The same list
        /// instance is returned, modified.
        /// </summary>
        private LinkedList<Line> ConnectPlates(LinkedList<Line> plates)
        {
            Line srcLine = null, addLine = null, mergeLine = null;
            foreach (Line line1 in plates)
            {
                foreach (Line line2 in plates)
                {
                    if (line1.End == line2.Start && line1.Orientation == line2.Orientation)
                    {
                        srcLine = line1;
                        addLine = line2;
                        mergeLine = new Line(line1.Start, line2.End);
                        break;
                    }
                }
                // The list is edited only after both loops have exited, because changing it during
                // enumeration would throw.
                if (mergeLine != null) break;
            }

            if (mergeLine == null) return plates;
            plates.Remove(srcLine);
            plates.Remove(addLine);
            plates.AddLast(mergeLine);
            return ConnectPlates(plates);
        }

        /// <summary>
        /// Returns the first pair of shapes, one from each sprite and in that order, that both opt
        /// into the mode and overlap; returns null when none do. Callers rely on index 0 coming
        /// from sprite1.
        /// </summary>
        private Shape[] Collision(CollisionMode mode, Sprite sprite1, Sprite sprite2)
        {
            foreach (Shape shape1 in sprite1.GetAllShapes())
            {
                foreach (Shape shape2 in sprite2.GetAllShapes())
                {
                    if (CheckCollisionMode(mode, shape1, shape2) && shape1.Collision(shape2))
                        return new Shape[] { shape1, shape2 };
                }
            }
            return null;
        }

        private bool CheckCollisionMode(CollisionMode mode, Shape shape1, Shape shape2)
        {
            switch (mode)
            {
                // Both shapes must opt into the mode. Any other mode value never collides.
                case CollisionMode.Player: return shape1.CollisionPlayer && shape2.CollisionPlayer;
                case CollisionMode.Bullet: return shape1.CollisionBullet && shape2.CollisionBullet;
                case CollisionMode.Step: return shape1.CollisionStep && shape2.CollisionStep;
                default: return false;
            }
        }

        /// <summary>
        /// Z component of the 2D cross product, used to tell which side b lies of a. For example,
        /// Cross((1,0),(0,1)) = 1; with y pointing down, a positive value means b turns clockwise
        /// on screen.
        /// </summary>
        private float Cross(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        /// <summary>
        /// For floors (Vec.X &gt; 0), calls Land with the plate position s and movement fraction t
        /// from CalcCrossPoint. For ceilings, pushes the walker by the offset from its head point
        /// (Pos.Y + Rect.Y) to the crossing point on the plate.
        /// </summary>
        private void ProcessCollisionPlate(Plate plate, Walker walker)
        {
            //registerは脚の足裏(横軸)　, pushbackはplayerと床(垂直)
            if (plate.Vec.X == 0) return; //垂直な床は考えない。

            float s = 0, t = 0;
            if (CalcCrossPoint(plate, walker, ref s, ref t))
            {
                if (plate.Vec.X > 0)
                {
                    walker.Land(plate, s, t);
                }
                else
                {
                    walker.Push((plate.Start + s * plate.Orientation * plate.Length)
                        - (walker.Pos + new Vector2(0, walker.Rect.Y)), plate);
                }
            }
        }

        /// <summary>
        /// Plateが垂直だった時の処理
        /// </summary>
        private void PushBackByVerticalWall(Plate plate, Walker walker)
        {
            //plateが垂直な場合、衝突判定は特殊 //加速度は考えない！
            if (plate.Vec.X != 0) return;

            //プレイヤー中間点～速度の移動(進行方向によって、下と足裏でするのは変わる)
            Vector2 pToV1;
            Vector2 pToV2;
            Vector2 vector1 = walker.V;

            // Sweeps one vertical side of the walker, from its previous position along this
            // frame's V, against the wall lengthened by the walker's height; this matches sweeping
            // the whole side against the wall. A downward wall (Vec.Y > 0, the east face of solid
            // tiles) is tested with the walker's left side, Pos.X + Rect.X. An upward wall is
            // tested with its right side, Pos.X + Rect.X + Rect.Width. Plate motion is not taken
            // into account.
            if (plate.Vec.Y > 0)
            {
                pToV1 = walker.Pos
                    + new Vector2(walker.Rect.X, 0) - walker.V
                    - (plate.Start - new Vector2(0, walker.Rect.Y + walker.Rect.Height));
                pToV2 = plate.Vec + new Vector2(0, walker.Rect.Height);
            }
            else
            {
                pToV1 = walker.Pos
                    + new Vector2(walker.Rect.X + walker.Rect.Width, 0) - walker.V
                    - (plate.Start - new Vector2(0, walker.Rect.Y));
                pToV2 = plate.Vec - new Vector2(0, walker.Rect.Height);
            }


            // Solving segmentStart + t1·pToV2 = previousSidePoint + t2·V gives t1 as the position
            // along the lengthened wall and t2 as the fraction of this frame's movement.
            float t1 = Cross(pToV1, vector1) / Cross(pToV2, vector1); //どれだけプレイヤーが進んだか
            float t2 = Cross(pToV1, pToV2) / Cross(pToV2, vector1); //線分のどこを使うか

            // The positive denominator makes walls one-sided: a downward wall only stops leftward
            // motion (V.X < 0), and an upward wall only rightward motion. t1 is open at both ends.
            // When V is parallel to the wall the denominator is 0 and the test fails.
            if (Cross(pToV2, vector1) > 0 && t1 > 0 && t1 < 1 && t2 >= 0 && t2 <= 1)
            {
                // Pushes horizontally so the side lines up with the wall's x. With the wall at
                // 192, Pos.X 190 and Rect.X -12, the push is 192 - 178 + 0.5 = 14.5, leaving the
                // left side at 192.5. The right-side case has no 0.5 margin.
                if (plate.Vec.Y > 0) walker.Push(new Vector2(plate.Start.X - (walker.Pos.X + walker.Rect.X) + 0.5f, 0), plate);
                else walker.Push(new Vector2(plate.Start.X - (walker.Pos.X + walker.Rect.X + walker.Rect.Width), 0), plate);
            }
        }

        /// <summary>
        /// Tests whether the walker's foot point (for floors) or head point (for ceilings) crossed
        /// this plate during the frame, relative to the plate's own velocity. On true, t1 is the
        /// position along the plate (0 at Start, 1 at End, beyond either when the walker hangs over
        /// an edge) and t2 is the fraction of the frame's movement at the crossing.
        /// </summary>
        private bool CalcCrossPoint(Plate plate, Walker walker, ref float t1, ref float t2)
        {
            if (plate.Vec.X == 0) return false; //垂直な床は押し返しの捜査

            if (plate == walker.FollowingPlate) return false; //walker移動由来の移動床と今の床が重複する問題の解消
            // The followed plate's Next and Prev are excluded too, so only plates other than the
            // current one and its direct neighbours can catch the walker.
            if (walker.FollowingPlate != null && (plate == walker.FollowingPlate.Next || plate == walker.FollowingPlate.Prev))
                return false;

            Vector2 p1;
            if (plate.Vec.X > 0) p1 = new Vector2(walker.Pos.X, walker.Pos.Y + walker.Rect.Y + walker.Rect.Height)
                                    - walker.V - plate.Start;
            else p1 = new Vector2(walker.Pos.X, walker.Pos.Y + walker.Rect.Y)
                    - walker.V - plate.Start;
            Vector2 v1 = plate.Vec;
            Vector2 v2 = walker.V - plate.V;

            // Worked example: floor (0,100)→(64,100), foot now at (20,104) after V=(0,8). Then p1
            // = (20,-4) and Cross(v1,v2) = 64·8 = 512, so t1 = 160/512 = 0.3125 (20 of 64 pixels
            // along) and t2 = 256/512 = 0.5 (crossed halfway through the move).
            t1 = Cross(p1, v2) / Cross(v1, v2); //どれだけプレイヤーが進んだか
            t2 = Cross(p1, v1) / Cross(v1, v2); //線分のどこを使うか

            // The positive denominator makes plates one-sided. For a horizontal plate, a floor
            // catches only downward motion and a ceiling only upward motion.
            if (Cross(v1, v2) > 0 && t2 >= 0 && t2 <= 1)
            {
                if (t1 >= 0 && t1 <= 1) return true; //平常時
                // Past End (t1 > 1), when the next plate is absent or not a wall, a hit still
                // counts if two conditions hold. First, the horizontal overhang |v1.X|·(t1 − 1)
                // must be within the rect's reach: -Rect.X for floors, Rect.X + Rect.Width for
                // ceilings. Second, the vertical travel to the crossing must exceed the extended
                // line's rise over that overhang.
                if (t1 > 1 && !(plate.Next != null && plate.Next.Vec.X != 0))
                    if ((plate.Vec.X > 0 && (Math.Abs(v1.X) * (t1 - 1) <= -walker.Rect.X       && Math.Abs(v2.Y) * t2 > Math.Abs(v1.Y) * (t1 - 1)))
                     || (plate.Vec.X < 0 && (Math.Abs(v1.X) * (t1 - 1) <= walker.Rect.X + walker.Rect.Width && Math.Abs(v2.Y) * t2 > Math.Abs(v1.Y) * (t1 - 1))))
                        return true;//上った後
                // Mirror case before Start (t1 < 0), using the opposite reach, when the previous
                // plate is absent or not a wall.
                if (t1 < 0 && !(plate.Prev != null && plate.Prev.Vec.X != 0))
                    if ((plate.Vec.X > 0 && (Math.Abs(v1.X) * -t1 <= walker.Rect.X + walker.Rect.Width && Math.Abs(v2.Y) * t2 > Math.Abs(v1.Y) * -t1))
                     || (plate.Vec.X < 0 && (Math.Abs(v1.X) * -t1 <= -walker.Rect.X       && Math.Abs(v2.Y) * t2 > Math.Abs(v1.Y) * -t1)))
                        return true;//下りた後
            }
            else if (!(plate.Next != null && plate.Next.Vec.X != 0))
            {
                //次が垂直板
                if (plate.Vec.X > 0)
                {
                    //右方移動、終点判定
                    p1 = new Vector2(walker.Pos.X, walker.Pos.Y + walker.Rect.Y + walker.Rect.Height)
                                - walker.V - plate.End;
                    v1 = new Vector2(-walker.Rect.X, 0);
                }
                else
                {
                    //左方移動、終点判定
                    p1 = new Vector2(walker.Pos.X, walker.Pos.Y + walker.Rect.Y)
                                - walker.V - plate.End;
                    v1 = -new Vector2(walker.Rect.X + walker.Rect.Width, 0);
                }

                // This branch runs only when the main one-sided test failed, not when it passed
                // with t1 out of range, and the next plate is absent or not a wall. v1 is now a
                // horizontal segment from plate.End whose length is the rect's reach, and the same
                // solve is repeated.
                t1 = Cross(p1, v2) / Cross(v1, v2); //どれだけプレイヤーが進んだか
                t2 = Cross(p1, v1) / Cross(v1, v2); //線分のどこを使うか

                if (Cross(v1, v2) > 0 && t2 >= 0 && t2 <= 1
                    && t1 >= 0 && t1 <= 1)
                {
                    // Rescales to the plate's own parameter so the result lies past 1. For
                    // example, reach 12, t1 0.5 and plate length 64 give 6/64 + 1 = 1.09375.
                    t1 = (v1.Length() * t1) / plate.Vec.Length() + 1;
                    return true; //渡った
                }
            }
            else if (!(plate.Prev != null && plate.Prev.Vec.X != 0))
            {
                //前が垂直板
                if (plate.Vec.X > 0)
                {
                    //右方移動、始点判定
                    v1 = -new Vector2(walker.Rect.X + walker.Rect.Width, 0);
                    p1 = new Vector2(walker.Pos.X, walker.Pos.Y + walker.Rect.Y + walker.Rect.Height)
                        - walker.V - (plate.Start - v1);
                }
                else
                {
                    //左方移動、始点判定
                    v1 = new Vector2(-walker.Rect.X, 0);
                    p1 = new Vector2(walker.Pos.X, walker.Pos.Y + walker.Rect.Y)
                        - walker.V - (plate.Start - v1);
                }

                // Reached only when the next plate exists and is a wall, and the previous one is
                // absent or not a wall. The segment tested has the rect's reach as its length and
                // ends at plate.Start.
                t1 = Cross(p1, v2) / Cross(v1, v2); //どれだけプレイヤーが進んだか
                t2 = Cross(p1, v1) / Cross(v1, v2); //線分のどこを使うか

                if (Cross(v1, v2) > 0 && t2 >= 0 && t2 <= 1
                    && t1 >= 0 && t1 <= 1)
                {
                    // Maps onto the plate's parameter below 0. For example, reach 12, t1 0.25 and
                    // plate length 64 give −(12·0.75/64) = −0.140625.
                    t1 = -(v1.Length() * (1 - t1) / plate.Vec.Length());
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Makes three passes over a snapshot of Drops, so the collection may change inside the
        /// touch handlers: player drops against enemies, player drops against gimmicks, then every
        /// live drop against plates. A drop is not stopped after its first hit, so within one pass
        /// it can touch several targets in the same frame.
        /// </summary>
        private void ProcessCollisionDrop()
        {
            Shape[] ret;

            LinkedList<Drop> dropSnapshot = new LinkedList<Drop>();
            foreach (Drop drop in Drops) dropSnapshot.AddLast(drop);
            foreach (Drop drop in dropSnapshot)
            {
                // Only drops whose ParentToken is the Player can hit enemies and gimmicks. IsDead
                // is checked once per drop, before its inner loop.
                if (drop.IsDead || !(drop.ParentToken is Player)) continue;

                foreach (Enemy enemy in Enemies)
                {
                    if (!enemy.IsEnabled || enemy.IsDead) continue;
                    // The enemy sprite is passed first, so ret[0] is the enemy shape that was hit.
                    if ((ret = Collision(CollisionMode.Bullet, enemy.Sprite, drop.Sprite)) != null)
                    {
                        drop.TouchSomething();
                        enemy.TouchedByDrop(drop, ret[0]);
                    }
                }
            }

            foreach (Drop drop in dropSnapshot)
            {
                if (drop.IsDead || !(drop.ParentToken is Player)) continue;

                foreach (Gimmick obj in Gimmicks)
                {
                    if (!obj.IsEnabled || obj.IsDead || obj.Sprite == null) continue;
                    if ((ret = Collision(CollisionMode.Bullet, obj.Sprite, drop.Sprite)) != null)
                    {
                        drop.TouchSomething();
                        obj.TouchedByDrop(drop, ret[0]);
                    }
                }
            }

            //ここで床
            int count = 0;
            // hitplate is not reset per drop. It is read only when this drop's count is odd, which
            // requires at least one hit in this drop's own loop.
            Plate hitplate = null;
            foreach (Drop drop in dropSnapshot)
            {
                if (drop.IsDead) continue;

                count = 0;
                foreach (Plate plate in Plates)
                {
                    // Grenades use a distance test and may touch every plate they come close to.
                    // Other drops count how many solid plates the segment from the player to the
                    // drop crosses; pass-through plates are excluded.
                    if (drop is Grenade)
                    {
                        if (CollisionDropAndGeometry(drop, plate))
                        {
                            drop.TouchPlate(plate);
                        }
                    }
                    else
                    {
                        if (plate.IsThroughPlate) continue;
                        if (CollisionRayAndPlate(Player, drop, plate))
                        {
                            count++;
                            hitplate = plate;
                        }
                    }
                }
                // An odd count means geometry separates the drop from the player. One crossing
                // touches the last plate counted; two crossings, through a wall and back out,
                // count as no hit.
                if (!(drop is Grenade) && count % 2 == 1)
                {
                    drop.TouchPlate(hitplate);
                }
            }
        }

        // 床管理 //
        private bool CollisionDropAndGeometry(Drop drop, Plate plate)
        {
            float radius = 7; //当たり判定の幅も考える
            Vector2 point = drop.Pos - plate.Start;
            Vector2 vec = plate.Vec;

            float n = (Vector2.Dot(point, vec) / vec.Length());
            if (n > vec.Length() || n < 0) return false;
            if ((vec.X * drop.V.Y - drop.V.X * vec.Y) <= 0) return false;

            float dist = (float)Math.Sqrt(Math.Pow(point.Length(), 2) - Math.Pow(Vector2.Dot(point, vec) / vec.Length(), 2));

            if (dist > radius) return false;

            return true;
        }

        // 平面に対して光線が交わるか
        private bool CollisionRayAndPlate(Player player, Drop drop, Plate plate)
        {
            Vector2 vec1 = drop.Pos - player.Pos;
            Vector2 vec2 = plate.Vec;
            Vector2 p1 = plate.Start - player.Pos;

            float t = Cross(p1, vec2) / Cross(vec1, vec2);
            float s = Cross(p1, vec1) / Cross(vec1, vec2);

            return (t >= 0 && t <= 1 && s > 0 && s <= 1);
        }

        /// <summary>
        /// Order each frame: enemy stomp or contact, item pickup, acid damage, then triggers and
        /// "Auto" enemy activation. Contact and acid damage are skipped while the debug manager's
        /// SkipDamage is on.
        /// </summary>
        private void ProcessCollisionPlayer()
        {
            Shape[] ret;

            //踏みつけ・当たり判定（敵）
            foreach (Enemy enemy in Enemies)
            {
                if (!enemy.IsEnabled || enemy.IsDead) continue;

                // A stomp needs four things: overlapping Step shapes, the player falling relative
                // to the enemy ((Player.V − enemy.V).Y > 0 with y pointing down), the player not
                // standing on a plate, and JudgeStep agreeing. Otherwise the Player-mode overlap
                // is tried as ordinary contact.
                if ((ret = Collision(CollisionMode.Step, Player.Sprite, enemy.Sprite)) != null && (Player.V - enemy.V).Y > 0 && Player.FollowingPlate == null
                    && JudgeStep(ret[0], ret[1]))
                {
                    Player.StepEnemy(enemy, ret[0], ret[1]);
                    enemy.SteppedByPlayer(ret[1]);
                }
                else if (Scene.ActDebugManager == null || !Scene.ActDebugManager.SkipDamage)
                {
                    if ((ret = Collision(CollisionMode.Player, Player.Sprite, enemy.Sprite)) != null)
                    {
                        Player.TouchSomething(enemy, ret[0], ret[1]);
                        enemy.TouchedByPlayer(Player, ret[1]);
                    }
                }
            }

            foreach (Item item in Items)
            {
                if (!item.IsEnabled || item.IsDead) continue;
                // Items are picked up regardless of SkipDamage.
                if ((ret = Collision(CollisionMode.Player, Player.Sprite, item.Sprite)) != null)
                {
                    item.TouchedByPlayer(Player, ret[1]);
                }
            }

            if (Scene.ActDebugManager == null || !Scene.ActDebugManager.SkipDamage)
                //当たり判定（オブジェクト）
                foreach (Gimmick obj in Gimmicks)
                {
                    if (obj.IsEnabled && !obj.IsDead)
                    {
                        Water acid = obj as Water;
                        // Acid hurts only while the player is at a positive depth in it. Plain
                        // water is ignored here.
                        if (acid != null && acid.Type == WaterType.Acid && acid.GetCurrentDepth(Player) > 0)
                        {
                            Player.TouchAcid(acid);
                        }
                    }
                }

            {
                //踏んだりして動いた先にトリガーが入ってしまう場合、諦める
                LinkedList<Trigger> triggerSnapshot = new LinkedList<Trigger>();
                // A snapshot is needed because fired triggers are removed from Triggers inside the
                // loop. Each trigger can fire only once per floor load.
                foreach (Trigger trigger in Triggers) triggerSnapshot.AddLast(trigger);
                foreach (Trigger trigger in triggerSnapshot)
                {
                    if (CollisionTrigger(Player, trigger))
                    {
                        // A trigger with no floor name only wakes disabled enemies and still
                        // waters carrying the same ID.
                        if (trigger.FloorScriptName == "")
                        {
                            //isEnabledなのは、前提としてトリガがActiveなのでtrueなのでenableにはならない
                            foreach (Enemy enemy in Enemies)
                            {
                                if (!(enemy.IsEnabled) && enemy.TriggerID == trigger.ID)
                                {
                                    enemy.Enable();
                                }
                            }
                            // A water given the same ID starts moving.
                            foreach (Gimmick gimmick in Gimmicks)
                            {
                                if (gimmick is Water && gimmick.TriggerID == trigger.ID)
                                {
                                    (gimmick as Water).StartUpdate();
                                }
                            }
                        }
                        else
                        {
                            switch (trigger.FloorScriptName)
                            {
                                // "Hole" and "Needle" are reserved names. Any other name is loaded
                                // as a floor, and the next floor places the player on its trigger
                                // with this trigger's ID.
                                case "Hole": Player.FallIntoHole(); break;
                                case "Needle":
                                    if (Scene.ActDebugManager == null || !Scene.ActDebugManager.SkipDamage)
                                        Player.AddLife(-Player.Life); //針地獄特専用。NilTouchedでも処理できちゃうけど
                                    break;
                                default:
                                    ChangeFloor(trigger.FloorScriptName, trigger.ID);
                                    Player.PreChangeFloor(); //ホールの中に居たりしないように調整
                                    break;
                            }
                        }
                        // Removed after firing, whatever it did, so entering it again has no
                        // effect.
                        Triggers.Remove(trigger);
                    }
                }

                //Auto設定している敵の起動
                foreach (Enemy enemy in Enemies)
                {
                    // Enemies marked "Auto" start once their sprite is inside the window, with no
                    // trigger needed.
                    if (!enemy.IsEnabled && enemy.TriggerID == "Auto"
                        && enemy.IsSpriteInsideWindow())
                    {
                        enemy.Enable();
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether a stomp came from above. The player shape is read as a rectangle. A
        /// rectangle enemy is stomped when the player's bottom is above the centre of its rotated
        /// rectangle, and a circle enemy when the player's bottom is above the circle's Pos.Y. Any
        /// other shape is never stomped.
        /// </summary>
        private bool JudgeStep(Shape player, Shape enemy)
        {
            Token.Draw.Rectangle playerRect = player as Token.Draw.Rectangle;
            if (enemy is Token.Draw.Rectangle)
            {
                Token.Draw.Rectangle enemyRect = enemy as Token.Draw.Rectangle;
                // The centre is the midpoint of the two corners next to Pos after rotation by
                // Angle. For Pos (100, 50), Width 40, Height 20 and Angle 0, the corners are (140,
                // 50) and (100, 70), giving centre (120, 60).
                Vector2 vertex1 = enemyRect.Pos
                    + new Vector2((float)(enemyRect.Width * Math.Cos(enemyRect.Angle)), (float)(enemyRect.Width * Math.Sin(enemyRect.Angle)));
                Vector2 vertex4 = enemyRect.Pos
                    + new Vector2((float)(-enemyRect.Height * Math.Sin(enemyRect.Angle)), (float)(enemyRect.Height * Math.Cos(enemyRect.Angle)));
                Vector2 center = (vertex1 + vertex4) / 2;

                if (!enemyRect.Parent.ParentToken.IsFacingRight)
                    center.X -= 2 * (center - enemyRect.Pos).X;

                // y grows downward, so a smaller bottom value means the player is higher.
                return playerRect.Pos.Y + playerRect.Height < center.Y;
            }
            else if (enemy is Circle)
            {
                Circle enemyCircle = enemy as Circle;
                //上半分にいるかのみ判定する
                return playerRect.Pos.Y + playerRect.Height < enemyCircle.Pos.Y;
            }
            return false;
        }

        /// <summary>
        /// Crossings where Cross(trigger.Vec, player.V) is negative are ignored, so a downward
        /// trigger reacts to leftward motion but not rightward. Otherwise, fires when the player
        /// rect's top-left corner is inside the trigger's bounding box this frame but was outside
        /// it last frame. The box is grown left and up by the player's size, so the corner is
        /// inside exactly when the player's rect overlaps the original box. Edges are strict and
        /// the box coordinates are truncated to int.
        /// </summary>
        private bool CollisionTrigger(Player player, Trigger trigger)
        {
            //外積(内積じゃない)が負の時は処理しない
            if (Cross(trigger.Vec, player.V) < 0) return false;

            Microsoft.Xna.Framework.Rectangle triggerRect = Microsoft.Xna.Framework.Rectangle.Empty;
            // For example, trigger (200,100)→(200,160) with a 24x48 player rect gives X 176, Y 52,
            // Width 24 and Height 108, so the corner must lie between 176 and 200 horizontally and
            // between 52 and 160 vertically.
            triggerRect.X = (int)Math.Min(trigger.Start.X, trigger.End.X) - player.Rect.Width;
            triggerRect.Y = (int)Math.Min(trigger.Start.Y, trigger.End.Y) - player.Rect.Height;
            triggerRect.Width = (int)Math.Abs(trigger.Start.X - trigger.End.X) + player.Rect.Width;
            triggerRect.Height = (int)Math.Abs(trigger.Start.Y - trigger.End.Y) + player.Rect.Height;

            //今の足元と前フレームの足元について判断
            Vector2 corner = player.Pos + new Vector2(player.Rect.Left, player.Rect.Top);
            Vector2 prevCorner = corner - player.V;

            return IsPointInsideRect(corner, triggerRect) && !IsPointInsideRect(prevCorner, triggerRect);
        }

        /// <summary>
        /// Strict on all four sides, so a point exactly on an edge counts as outside.
        /// </summary>
        private bool IsPointInsideRect(Vector2 point, Microsoft.Xna.Framework.Rectangle rect)
        {
            return point.X > rect.Left && point.X < rect.Right && point.Y > rect.Top && point.Y < rect.Bottom;
        }
    }
}
