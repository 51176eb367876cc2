using System;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace ARPGGame.ActorBehaviors
{
    /// <summary>
    /// Nova tower whose ring turns by "turn" degrees with every shot, so the rings draw the petals
    /// of a flower.
    /// </summary>
    class TowerFlowerActorBehavior : TowerNovaActorBehavior
    {
        private readonly int parts;
        private readonly float turn;
        private float angle;


        public TowerFlowerActorBehavior(BehaviorData obj, ResourceBank resBank)
            : base(obj, resBank)
        {
            this.parts = obj.Get("nova-parts").GetInteger();
            this.turn = obj.Get("turn").GetInteger() * (float)Math.PI / 180;
        }


        public override void DoAttack(WorldActor actor)
        {
            var node = EnemyHiveMind.Instance.BaseWorld.GetContainerAtDepth(actor.Position.X, actor.Position.Y, 0);

            for (int i = 0; i < this.parts; i++)
            {
                float rad = this.angle + (float)Math.PI * 2 / this.parts * i;
                var proj = projectile.Produce(actor, actor.Position, EnemyHiveMind.Instance.EnemyDamageMultiplier);
                proj.SetDirection((float)Math.Cos(rad), (float)Math.Sin(rad));
                node.Place(proj.Position.X, proj.Position.Y, proj);
            }

            // Host and clients both turn on every attack, as the clients replay each UnitAttack.
            this.angle += this.turn;
        }
    }
}
