/*
 * Holds the game-rule switches, each false by default, that change how player state behaves. In
 * this document PlayerInfo reads InfiniteLives and NoLives in its Lives getter, and SharedHpPool
 * in MaxHealth, NetSetHealth and ChangeHealth.
 */
#region Using Directives


using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

using TiltedEngine;
using TiltedEngine.Networking;

using FarseerPhysics.Dynamics;

using SValue = TiltedEngine.SValue;
using SObject = TiltedEngine.SObject;
using WorldActor = TiltedEngine.WorldObjects.WorldActor;
using WorldObject = TiltedEngine.WorldObjects.WorldObject;
using WorldProjectile = TiltedEngine.WorldObjects.WorldProjectile;
using WorldEffect = TiltedEngine.WorldObjects.WorldEffect;
#endregion

namespace ARPGGame
{
    public class GameModifiers
    {
        /// <summary>
        /// If InfiniteLives and NoLives are both set, PlayerInfo.Lives checks InfiniteLives first
        /// and returns 1.
        /// </summary>
        public bool NoLives;
        public bool OneHealth;
        public bool SharedHpPool;
        public bool NoHpPickups;
        public bool NoManaRegen;
        public bool ReverseHpRegen;
        public bool InfiniteLives;
        public bool HpRegen;
        public bool DoubleDamage;
    }

}
