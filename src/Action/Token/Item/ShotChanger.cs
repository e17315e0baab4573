/*
 * A pickup that sets the player's shot type. The constructor picks the motion script item_<type>
 * and maps the type string to a ShotType. Touching it plays a sound, assigns the type to the
 * player, removes the item and spawns pickup effects.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MissionToDepths.Action.Token.Item
{
    class ShotChanger : Item
    {
        /// <summary>
        /// Keeps the enum's default value when the constructor's string matches none of the five
        /// cases.
        /// </summary>
        private ShotType Type;

        public ShotChanger(Floor floor, Vector2 pos, string type)
            : base(floor, pos, "item_"+type)
        {
            switch (type)
            {
                case "normal":
                    Type = ShotType.Normal;
                    break;
                case "spread":
                    Type = ShotType.Spread;
                    break;
                case "shower":
                    Type = ShotType.Shower;
                    break;
                case "snipe":
                    Type = ShotType.Snipe;
                    break;
                case "grenade":
                    Type = ShotType.Grenade;
                    break;
            }
        }

        public override void TouchedByPlayer(Player player, Draw.Shape shape)
        {
            this.Game.SoundManager.PlaySE("itemShotGet");
            player.ShotType = Type;
            this.Die();
            base.TouchedByPlayer(player, shape);

            // Spawns a fixed effect at (197, 67), one that follows the player, and a type-specific
            // shot effect. The shot effect is not in follow mode, so its position is taken from
            // the item now and stays there after the item is removed.
            Game.Effects.AddLast(new MissionToDepths.Effect.Effect(Game, "busouget", new Vector2(197f,67f)));
            Game.Effects.AddLast(new MissionToDepths.Effect.Effect(Game, null, player, true, "itemget", new Vector2(0.0f, 0.0f)));
            switch (Type)
            {
                case ShotType.Normal:
                    Game.Effects.AddLast(new MissionToDepths.Effect.Effect(Game, null, this, false, "shot3", new Vector2(0.0f, 0.0f)));
                    break;
                case ShotType.Spread:
                    Game.Effects.AddLast(new MissionToDepths.Effect.Effect(Game, null, this, false, "shot1", new Vector2(0.0f, 0.0f)));
                    break;
                case ShotType.Shower:
                    Game.Effects.AddLast(new MissionToDepths.Effect.Effect(Game, null, this, false, "shot5", new Vector2(0.0f, 0.0f)));
                    break;
                case ShotType.Snipe:
                    Game.Effects.AddLast(new MissionToDepths.Effect.Effect(Game, null, this, false, "shot4", new Vector2(0.0f, 0.0f)));
                    break;
                case ShotType.Grenade:
                    Game.Effects.AddLast(new MissionToDepths.Effect.Effect(Game, null, this, false, "shot2", new Vector2(0.0f, 0.0f)));
                    break;
            }
        }

        /// <summary>
        /// Removes the token before running the base death logic.
        /// </summary>
        protected override void Die()
        {
            this.Remove();
            base.Die();
        }
    }
}
