/*
 * Seven states for the Zaku boss, among them acid, laser, tackle, spray and damaged.
 */
using System;
using Microsoft.Xna.Framework;

namespace MissionToDepths.Action.Token.Enemy.Boss
{
    enum ZakuState
    {
        Normal,
        Acid,
        Luminous,
        Laser,
        Tackle,
        Spray,
        Damaged,
    }
}
