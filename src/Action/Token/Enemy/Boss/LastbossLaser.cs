/*
 * Runs one segment of a boss laser, either its base or its beam, which shows at a fixed
 * translucency with its LASER hitbox off. After a configured wait it widens and enables the
 * hitbox, then dies after the sustain time plus 120 frames, or as soon as its owner dies. Once
 * dead it fades out for 30 frames, tells the owner the laser has ended, and removes itself.
 */
using System;
using MissionToDepths.Effect;
using Microsoft.Xna.Framework;
using MissionToDepths.Action.Token;
using MissionToDepths.Action.Token.Draw;

namespace MissionToDepths.Action.Token.Enemy.Boss
{
    class LastbossLaser:Enemy
    {
        Lastboss Owner;
        int Count = 0;
        bool IsBase;

        public LastbossLaser(Floor floor,Vector2 pos,Lastboss owner,bool IsFacingRight,bool isBase)
            :
            base(floor, pos, isBase ? "cyclops_laserbase" : "cyclops_laser", IsFacingRight,"", null)
        {
            // Starts invisible and harmless; the hitbox is enabled only when the wait time is
            // reached.
            Alpha = 0;
            Sprite.StrongAddMotionQueue("stay", 1);
            Sprite.DisableShape("LASER");
            IsFlying = true;
            IsBodiless = true;
            Owner = owner;
            IsBase = isBase;
            SubDepth = 0.43f;
        }

        public override void Update()
        {
            base.Update();

            Count++;

            // Die resets Count, so the 30-frame fade below is counted from the moment of death.
            if (Owner.IsDead && !IsDead) Die();

            if (IsDead)
            {
                // Multiplied each frame, so after 30 frames about 4% of the starting alpha
                // remains.
                Alpha *= 0.9f;

                if (Count > 30)
                {
                    Owner.LastbossLaserEnd();
                    Remove();
                }
			}
            else
            {
                // Fixed at 0.8 every frame while alive.
                Alpha = 1f* 0.8f;

                //effect occers every n frame
                if (Count % 25 == 2 && !IsBase) Game.Effects.AddLast(new Effect.Effect(Game, null, this, true, "cyclopslaser2", new Vector2(0, 0), Angle));

                // Example: with a wait of 60, the beam widens at frame 60 and dies at frame 180
                // plus the sustain time.
                if (Count == (Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_LASERWAITTIME"])))
                {
                    Sprite.StrongAddMotionQueue("widen", 1);
                    Sprite.EnableShape("LASER");
                    // Only the base segment plays the firing sound, so beam segments do not play
                    // it.
                    if(IsBase)Game.SoundManager.PlaySE("enemyCyclopsLaser");
                }

                if (Count == (Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_LASERWAITTIME"])) + 120 + Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_LASERSUSTAINTIME"])) 
                    Die();
            }

            
        }

        public override void TouchedByPlayer(Player player,Shape shape)
        {
            base.TouchedByPlayer(player, shape);

            // Contact turns the hitbox off, and nothing re-enables it, so this laser hits the
            // player at most once.
            Sprite.DisableShape("LASER");
        }

        protected override void Die()
        {
            base.Die();
            Sprite.DisableShape("LASER");
            Count = 0;
        }
    }
}
