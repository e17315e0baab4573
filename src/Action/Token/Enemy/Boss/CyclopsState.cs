/*
 * Eight behaviors for the cyclops boss, from standing and walking to tackles, groans and a laser.
 */
using System;

namespace MissionToDepths.Action.Token.Enemy.Boss
{
    /// <summary>
    /// サイクロプスの状態
    /// </summary>
    enum CyclopsState
    {
        Stay,
        Walk,
        Tackle,
        Attack,
        Groan,
        Groan2,
        Luminous,
        Laser,
    }
}
