/*
 * A wizard's fire projectile that flies until it collides or runs out of range, then explodes with
 * splash damage. Each tick, Update lets the base class move the projectile and subtracts the
 * distance covered from the remaining range. On impact it spawns fire and light effects and
 * gathers every object inside a square of half-size splash. It checks whether each object can be
 * reached from the blast centre, then damages the reachable ones according to distance. The
 * private lookingFor field passes the current target to the two physics callbacks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK;
using TiltedEngine;
using TiltedEngine.Audio;
using TiltedEngine.WorldObjects;

namespace ARPGGame.ActorBehaviors.Players.Wizard
{
    public class WizardProjectile : WorldProjectile
    {
        private Light light;
        private Light explLight;

        public override Light Light
        {
            get { return light; }
        }

        private float splash;
        private WorldActor owner;
        private Vector2 lastPos;

        private Sprite fireParticle;
        private int dmg;
        private float range;
        private bool husk;

        /// <summary>
        /// Passes 0 as the base damage, so harm is dealt only by the splash code in Update, which
        /// uses dmg.
        /// </summary>
        public WizardProjectile(bool husk, Vector2 pos, Sprite[] sprites, Sprite[] destroySprites,
                                int damage, float speed, WorldActor owner, float collisionSize, float splash, float range,
                                Sprite fireParticle, Light light, Light explLight, Sound hitSnd)
            : base(husk, sprites, destroySprites, 0, speed, owner, collisionSize, hitSnd)
        {
            this.husk = husk;
            this.light = light;
            this.explLight = explLight;
            dmg = damage;
            this.splash = splash;
            this.owner = owner;
            this.fireParticle = fireParticle;

            this.range = range;

            // Takes a separate copy so that later edits of lastPos never touch pos.
            this.lastPos = new Vector2(pos.X, pos.Y);
            Position = pos;
        }

        /// <summary>
        /// Returns true when the projectile explodes this tick and false while it is still flying.
        /// </summary>
        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            base.Update(ms, worldNode);

            // Subtracts the distance moved this tick. For example, a range of 10 at 0.5 per tick
            // explodes after 20 ticks.
            range -= (Position - lastPos).Length;

            // Explodes when Finished is set, as the base update does on impact, or when the range
            // is used up.
            if (Finished != null || range <= 0)
            {
                // The blast centre is last tick's position, raised half a meter for the visual
                // effects.
                Vector2 effPos = new Vector2(lastPos.X, lastPos.Y - 0.5f);
                ParticleSystem.Instance.SpawnParticleSpawner(effPos, 0.15f, fireParticle,
                                                             Vector2.Zero, 2, 0.2f, 50, 3, 100, null);
                ParticleSystem.Instance.SpawnParticleSpawner(effPos, 0.15f, fireParticle,
                                                             Vector2.Zero, 2, 0.3f * splash, 75, 1, 100, explLight);


                List<WorldObject> objects = new List<WorldObject>();

                // A square of side 2 * splash around the blast centre. Objects in its corners can
                // lie farther than splash from the centre, so the ray test below may not reach
                // them.
                RectangleF sizeRect = new RectangleF(lastPos.X - splash, lastPos.Y - splash,
                                                     splash * 2, splash * 2);

                PhysicsSystem.QueryRect(sizeRect, objects.Add);
				Vector2 dir=new Vector2(0,0);
                foreach (var o in objects)
                {
                    // Other projectiles are never damaged by the blast.
                    if (!(o is WorldProjectile))
                    {
                        dir.X=o.Position.X-lastPos.X;
                        dir.Y=o.Position.Y-lastPos.Y;
                        dir.Normalize();

                        float hit = 0;

                        bool collide = false;

                        // CheckInProjectile clears lookingFor if o is found at the projectile's
                        // current position. An object the projectile is inside counts as a direct
                        // hit at distance 0 and skips the ray test.
                        lookingFor = o;
                        PhysicsSystem.QueryPoint(Position, CheckInProjectile);
                        if (lookingFor == null)
                        {
                            collide = true;
                            hit = 0;
                        }

                        // Set again because the point query may have cleared it, and WizardSplash
                        // needs the target to tell it apart.
                        lookingFor = o;
                        if (!collide)
                        {
                            // Casts a ray of length splash toward the object. Judging by the
                            // call's name, WizardSplash lets other actors, projectiles and
                            // shoot-through bodies be passed over, so walls can shield the target.
                            var res = PhysicsSystem.RayCastToWithIgnore(lastPos.X, lastPos.Y,
                                                               lastPos.X + dir.X * splash,
                                                               lastPos.Y + dir.Y * splash,
                                                               WizardSplash);

                            if (res.HitBody == o.PhysicsBody)
                            {
                                collide = true;
                                hit = (lastPos - res.HitPosition).Length;
                                // Takes 0.33 off the distance so that objects touching the centre
                                // take full damage. The result is never below 0.
                                hit = Math.Max(0, hit - 0.33f);
                            }
                        }

                        if (collide)
                        {
                            bool plr = o is WorldActor;
                            // Actors in the owner's category are skipped entirely. Non-actor
                            // objects are always affected.
                            if (!plr || ((WorldActor)o).Category != owner.Category)
                            {
                                // A husk projectile still shows particles but deals no damage.
                                if (!husk)
                                {
                                    PlayerWizardActorBehavior ob = owner.Behaviour as PlayerWizardActorBehavior;
                                    float dist = hit / splash;

                                    var combEf = ob == null ? null : ob.GetCombustEffect();

                                    // Damage falls off linearly with distance and is at least 1.
                                    // For example, with dmg 20, splash 2 and hit 1: dist = 0.5, so
                                    // the damage is 10.
                                    if (o.Hit(owner, Math.Max(1, (int)((1 - dist) * dmg)), combEf))
                                    {
                                        // ComboKill runs only when Hit returns true on an actor
                                        // and the owner's behaviour is a wizard.
                                        if (plr && ob != null)
                                            ob.ComboKill();
                                    }
                                }

                                if (plr)
                                    ParticleSystem.Instance.SpawnParticles(effPos, fireParticle, dir,
                                                                           4, 6, 1.2f, 0.2f, 4, 0);
                            }
                        }
                    }
                }

                return true;
            }

            // Remembers this tick's position so the next tick can measure distance and place the
            // blast.
            lastPos.X = Position.X;
            lastPos.Y = Position.Y;

            return false;
        }

        /// <summary>
        /// Ray filter: returns false for the current target and for any body that is neither
        /// shoot-through, an actor nor a projectile, and true for the rest.
        /// </summary>
        private bool WizardSplash(WorldObject obj)
        {
            if (obj == lookingFor)
                return false;

            if (PhysicsSystem.IsShootThrough(obj.PhysicsBody))
                return true;

            if (obj is WorldActor || obj is WorldProjectile)
                return true;

            return false;
        }

        private WorldObject lookingFor;

        /// <summary>
        /// Point-query callback that clears lookingFor when it meets that object.
        /// </summary>
        private void CheckInProjectile(WorldObject obj)
        {
            if (lookingFor == obj)
                lookingFor = null;
        }
    }
}
