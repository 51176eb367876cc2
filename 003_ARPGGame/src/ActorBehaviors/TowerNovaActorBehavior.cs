/*
 * Implements a tower that fires a ring of projectiles. Only the server decides when to fire, and
 * only after the target has stayed within aggro range for one full interval. The base class then
 * plays the wind-up and calls DoAttack, which spreads the configured number of projectiles evenly
 * around a full circle. The tower shows its attack sprite while the wind-up runs and its default
 * sprite otherwise.
 */
using ARPGGame.ActorBehaviors;
using OpenTK;
using System;
using System.Collections.Generic;
using TiltedEngine;
using TiltedEngine.Audio;
using TiltedEngine.Networking;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace ARPGGame.ActorBehaviors
{
    class TowerNovaActorBehavior : BaseTowerActorBehavior
    {
        private readonly int parts;


        public override Sprite Sprite
        {
            get
            {
                if (!this.Attacking)
                    return this.sprites[0];

                return this.sprites[1];
            }
        }


        public TowerNovaActorBehavior(BehaviorData obj, ResourceBank resBank)
            : base(obj, resBank)
        {
            this.parts = obj.Get("nova-parts").GetInteger();
        }


        /// <summary>
        /// This replaces the base setup. The sprite dictionary must hold both "default" and
        /// "attack" keys, or the indexer throws.
        /// </summary>
        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            this.actor = actor;
            this.sprites = new Sprite[2];
            this.sprites[0] = sprites["default"];
            this.sprites[1] = sprites["attack"];

            RefreshSize();
        }


        public override void TowerUpdate(int ms)
        {
            // Clients skip this decision; they learn of attacks from the server's attack message.
            if (Network.IsClient)
                return;

            float distSqr = (actor.Position - target.Position).LengthSquared;

            // should the attack happen?
            if (distSqr < aggroRange * aggroRange)
            {
                countdown -= ms;
                if (countdown <= 0)
                {
                    countdown = freq;
                    actor.Attack();
                }
            }
            else
            {
                // Leaving range resets the timer, so short visits never add up to a shot. With a
                // frequency of 2000 ms, the target must stay in range for 2000 ms in a row.
                countdown = freq;
            }
        }


        public override void DoAttack(WorldActor actor)
        {
            var node = EnemyHiveMind.Instance.BaseWorld.GetContainerAtDepth(actor.Position.X, actor.Position.Y, 0);

            for (int i = 0; i < this.parts; i++)
            {
                float rad = ((float)Math.PI * 2);
                // spread the parts evenly around the full circle
                rad = (rad / parts) * i;

                var proj = projectile.Produce(actor, actor.Position, EnemyHiveMind.Instance.EnemyDamageMultiplier);
                proj.SetDirection((float)Math.Cos(rad), (float)Math.Sin(rad));

                node.Place(proj.Position.X, proj.Position.Y, proj);
            }
        }
    }
}
