/*
 * Keyframe kinds in the effect system: particles, effects, and the creators of each.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace MissionToDepths.Effect
{
    /// <summary>
    /// キーフレームの種類
    /// </summary>
    enum KeyFrameType
    {
        Particle,
        Effect,
        ParticleCreator,
        EffectCreator,
    }
}
