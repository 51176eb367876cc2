/*
 * Defines the shared base for stationary tower enemies: they ignore hit effects, block movement
 * and read their aggro range, firing interval and projectile from behavior data. Each frame the
 * base counts down any attack wind-up, fires the subclass's attack when it expires, then runs the
 * subclass's per-frame logic. Subclasses decide when to start an attack and what the attack does.
 */
using ARPGGame.ActorBehaviors;
using OpenTK;
using System.Text;
using TiltedEngine;
using TiltedEngine.Audio;
using TiltedEngine.Networking;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace ARPGGame.ActorBehaviors
{
    abstract class BaseTowerActorBehavior : BaseEnemyBehavior
    {
        protected ProjectileType projectile;
        protected int freq;
        protected int countdown;

        public override bool IgnoreHitEffects { get { return true; } }


        public override bool IsWalkable { get { return false; } }


        protected BaseTowerActorBehavior(BehaviorData obj, ResourceBank resBank)
            : base(obj, resBank)
        {
            aggroRange = obj.Get("aggro-range").GetFloat();
            // The look range is tied to the aggro range, so the tower notices a target exactly as
            // far away as it will attack it.
            lookRange = aggroRange;
            freq = obj.Get("frequency").GetInteger();
            projectile = resBank.GetProjectile(obj.Get("projectile").GetString());
            // The countdown starts full, so the first shot waits one whole interval after the
            // tower is created.
            countdown = freq;
        }


        protected override bool DoUpdate(int ms)
        {
            if (attacking > 0)
            {
                attacking -= ms;
                // This branch runs once per attack, on the frame the wind-up crosses zero, so the
                // sound and the attack stay in step.
                if (attacking <= 0)
                {
                    if (attackSnd != null)
                        attackSnd.Play3D(actor.Position);

                    DoAttack(actor);
                }
            }

            TowerUpdate(ms);

            if (Sprite.Update(ms))
                RefreshSize();

            // Returning true once health has run out tells the caller the tower is finished.
            return health <= 0f;
        }


        public abstract void TowerUpdate(int ms);


        public override void Attack(WorldActor actor)
        {
            attacking = 1;
            // The wind-up lasts as long as one run of the current sprite's animation, so the
            // attack lands when the animation ends.
            attacking = this.Sprite.Length;
            this.Sprite.Reset();

            // Only the server broadcasts the attack, passing the attacker's node id so other
            // machines can play it too.
            if (Network.IsServer)
                Network.SendToAll("UnitAttack", actor.NodeId);
        }


        public abstract void DoAttack(WorldActor actor);
    }
}
