/*
 * Implements the warlock's chain lightning as two world objects. WarlockLightningBall is a
 * projectile that travels until it is farther than its range from where it started; when destroyed
 * it shows a particle burst, plays its hit sound and, only when it is not a husk, places a
 * WarlockLightningStrike where it ended. The strike is an invisible object with no size, sprite or
 * physics body that jumps from target to target every 50 ms, damaging objects around each new
 * target and drawing and sending the bolt, until its bounce count is used up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TiltedEngine;
using System.Xml.Linq;
using TiltedEngine.Audio;
using OpenTK;
using System.Drawing;
using FarseerPhysics.Dynamics;
using FarseerPhysics;
using ARPGGame.ActorBehaviors.HitEffects;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace ARPGGame.ActorBehaviors.Players.Warlock
{
    /// <summary>
    /// Carries dmg and bounces through to the strike it creates when destroyed.
    /// </summary>
    public class WarlockLightningBall : WorldProjectile
    {
        private Vector2 startPos;
        private float range;
        private Sprite particle;
        private Sound hitSnd;
        private WorldActor owner;
        private bool husk;
        private int dmg;
        private int bounces;

        public override Light Light { get { return null; } }

        public WarlockLightningBall(bool husk, Vector2 pos, Sprite[] sprites, Sprite[] destroySprites,
            Sprite particle, float range, float speed, WorldActor owner, float collisionSize, Sound hitSnd,
            int dmg, int bounces)
            : base(husk, sprites, destroySprites, 0, speed, owner, collisionSize, null, null, null)
        {
            this.dmg = dmg;
            this.bounces = bounces;
            this.owner = owner;
            this.range = range;
            // The start position is kept so Update can measure the distance travelled.
            this.startPos = new Vector2(pos.X, pos.Y);
            this.Position = pos;
            this.particle = particle;
            this.hitSnd = hitSnd;
            this.husk = husk;
        }

        protected override void OnDestroy(WorldNodeLeaf worldNode)
        {
            base.OnDestroy(worldNode);

            ParticleSystem.Instance.SpawnParticleSpawner(this.Position, 0.5f, this.particle, Vector2.Zero, 1.0f, 0.3f, 75, 10, 25, null);
            this.hitSnd.Play3D(this.Position);

            // Husk copies only show the burst and sound; damage comes from the strike that the
            // non-husk copy places.
            if (!this.husk)
            {
                WarlockLightningStrike strike = new WarlockLightningStrike(this.Position, this.owner, this.particle, this.dmg, this.bounces);
                worldNode.Place(this.Position.X, this.Position.Y, strike);
            }
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            // Compares squared lengths to avoid a square root: with range 5 the ball finishes once
            // it is more than 25 squared units, i.e. 5 units, from its start.
            if ((this.Position - this.startPos).LengthSquared > this.range * this.range)
                this.Finished = this;
            return base.Update(ms, worldNode);
        }
    }

    class WarlockLightningStrike : WorldObject
    {
        private RectangleF sz;
        private WorldActor owner;
        private Sprite lightningParticle;
        private int lightningDmg;
        private int lightningTimer;
        private int lightningCounter;
        /// <summary>
        /// Objects already struck, starting with the strike itself; the list is both the pool of
        /// bounce origins and the set of actors that may not be picked again.
        /// </summary>
        private List<WorldObject> lightningTargets;

        public override Vector2 Position { get; set; }
        public override RectangleF Size { get { return this.sz; } }
        public override RectangleF Bounds { get { return this.sz; } }
        public override Sprite Sprite { get { return null; } }
        public override Color SpriteColor { get { return Color.White; } }
        public override ShadowShape[] Shadows { get { return null; } }
        public override FarseerPhysics.Dynamics.Body PhysicsBody { get { return null; } }
        public override Light Light { get { return null; } }
        public override int Layer { get { return 20; } }

        public WarlockLightningStrike(Vector2 pos, WorldActor owner, Sprite particle, int dmg, int bounces)
        {
            this.Position = pos;
            this.owner = owner;
            // A zero timer makes the first bounce fire on the first update.
            this.lightningTimer = 0;
            this.lightningCounter = bounces;
            this.lightningDmg = dmg;
            this.lightningParticle = particle;
            this.sz = new RectangleF();
            this.lightningTargets = new List<WorldObject>();
            this.lightningTargets.Add(this);
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            if (this.lightningCounter > 0)
            {
                this.lightningTimer -= ms;
                if (this.lightningTimer <= 0)
                {
                    // Adding 50 keeps any overshoot: an update of 120 ms from a timer of 0 leaves
                    // -70, so the next update bounces again at once. Only one bounce happens per
                    // update, and a bounce that finds no target still uses up a count.
                    this.lightningTimer += 50;
                    this.lightningCounter--;


                    // The new bolt may leave from any earlier target, not just the latest, so the
                    // chain can branch.
                    Vector2 pos = this.lightningTargets[EnemyHiveMind.Random.Next(this.lightningTargets.Count)].Position;

                    WorldObject bestObj = null;
                    float objCost = float.MaxValue;
                    // Searches a 4 by 4 box centred on that origin for actors of another category
                    // that are not yet in the list.
                    PhysicsSystem.QueryRect(
                        new RectangleF(pos.X - 2.0f, pos.Y - 2.0f, 4.0f, 4.0f),
                        (obj) =>
                        {
                            WorldActor actor = obj as WorldActor;
                            if (actor != null &&
                                actor.Category != owner.Category &&
                                !lightningTargets.Contains(actor))
                            {
                                // Cost is distance scaled by a random 0.8 to 1.0, so close targets
                                // usually win but near ties vary; e.g. distance 2 costs between
                                // 1.6 and 2.
                                float cc = (pos - actor.Position).LengthFast * ((float)EnemyHiveMind.Random.NextDouble() * 0.2f + 0.8f);
                                // If the ray from the origin first hits some other body the cost
                                // is multiplied by five, so an actor behind an obstacle is only
                                // picked when no clear actor is close enough.
                                if (PhysicsSystem.RayCastTo(pos.X, pos.Y, actor.Position.X,
                                    actor.Position.Y).HitBody != actor.PhysicsBody)
                                    cc *= 5.0f;
                                if (cc < objCost)
                                {
                                    objCost = cc;
                                    bestObj = actor;
                                }
                            }
                        });
                    if (bestObj != null)
                    {
                        Vector2 endPos = bestObj.Position;

                        PlayerWarlockActorBehavior warlock = this.owner.Behaviour as PlayerWarlockActorBehavior;

                        List<WorldObject> affectedObjects = new List<WorldObject>();
                        // Damage lands on everything in a 1.3 by 1.3 box around the chosen target,
                        // not only on the target.
                        RectangleF bounds = new RectangleF(endPos.X - 0.65f, endPos.Y - 0.65f, 1.3f, 1.3f);
                        PhysicsSystem.QueryRect(bounds, affectedObjects.Add);
                        foreach (var obj in affectedObjects)
                        {
                            // Projectiles are skipped and actors sharing the owner's category are
                            // spared, while non-actor objects are hit too.
                            if (!(obj is WorldProjectile))
                            {
                                bool isActor = obj is WorldActor;
                                if (!isActor || ((WorldActor)obj).Category != this.owner.Category)
                                {
                                    // When Hit returns true for an actor and the owner's behaviour
                                    // is a warlock, the warlock's OnKill is called.
                                    if (obj.Hit(this.owner, this.lightningDmg, null))
                                    {
                                        if (isActor && warlock != null)
                                            warlock.OnKill();
                                    }
                                }
                            }
                        }

                        // Unless the block below picks another point, the bolt is drawn from the
                        // origin that was searched.
                        Vector2 tmp = pos;
                        // figure out the angle of the incoming vector from the enemy to the previous
                        // enemy struck.  We'll use this to make lightning bounce in the most "correct"
                        // direction, really making it look like an object that's bouncing off of things.
                        if (this.lightningTargets.Count > 2)
                        {
                            // Used only once the list holds the strike plus at least two actors.
                            // Each earlier segment, from target i+1 back to target i, scores its
                            // unit direction dotted with the unit vector from the new target to
                            // the strike's position, divided by the segment length, so short
                            // segments lined up with that vector score highest; the bolt is then
                            // drawn from target i of the best segment.
                            float best = float.MinValue;
                            Vector2 diff = this.Position - bestObj.Position;
                            diff.Normalize();
                            for (int i = 0; i < this.lightningTargets.Count - 1; i++)
                            {
                                Vector2 obj = this.lightningTargets[i].Position - this.lightningTargets[i + 1].Position;
                                float len = obj.Length;
                                obj /= len;
                                float dist = Vector2.Dot(obj, diff) / len;
                                if (dist > best)
                                {
                                    best = dist;
                                    tmp = this.lightningTargets[i].Position;
                                }
                            }
                        }

                        // The points sent are the same ones the particle line below uses.
                        TiltedEngine.Networking.Network.SendToAll("WarlockLightningStrike", false, tmp, bestObj.Position);
                        ParticleSystem.Instance.SpawnParticleLine(tmp, bestObj.Position, this.lightningParticle, 10, 0.2f, 0.1f, 100);
                        ParticleSystem.Instance.SpawnParticleSpawner(bestObj.Position, 0.1f, this.lightningParticle, Vector2.Zero, 2.0f, 0.3f,
                            75, 5, 100, PlayerWarlockActorBehavior.lightningLight);

                        // Recording the target both bars it from later searches and makes it a
                        // possible origin for the next bounce.
                        this.lightningTargets.Add(bestObj);
                    }
                }
            }
            // The strike reports itself done once every bounce has been used.
            return this.lightningCounter <= 0;
        }

        /// <summary>
        /// Nothing to activate, deactivate or dispose, as the strike holds no body, light or sound.
        /// </summary>
        public override void Activate()
        {
        }

        public override void Deactivate()
        {
        }

        public override void Dispose()
        {
        }
    }
}
