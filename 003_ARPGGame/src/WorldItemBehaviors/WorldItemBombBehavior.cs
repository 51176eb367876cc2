/*
 * Drives a timed explosive world item. OnUpdate adds elapsed milliseconds and, once they exceed
 * the configured delay, plays a sound, spawns particles and damages objects within the splash
 * radius. Candidates come from a square physics query, and each is confirmed with a raycast
 * filtered by BombSplash. The lookingFor field tells that filter which object is the current
 * target. Damage falls off with distance and skips actors sharing the owner's category unless
 * dmg-all is set. On destroy, non-clients spawn loot when a loot table was configured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TiltedEngine.Audio;
using OpenTK;
using System.Drawing;
using TiltedEngine.WorldObjects;
using TiltedEngine;
using ARPGGame;
using TiltedEngine.WorldObjects.WorldItemBehaviors;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace ARPGGame.WorldItemBehaviors
{
    class WorldItemBombBehavior : IWorldItemBehavior
    {
        /// <summary>
        /// Milliseconds since the item was created. It keeps counting after the explosion and is
        /// compared against the sprite length.
        /// </summary>
        private int time;
        private int explodeDelay;
        private Sound explodeSnd;
        private Sprite explodeSprite;
        private Light explodeLight;
        private bool exploded;
        private int dmg;
        private float splash;
        private bool dmgAll;
        private bool noLamp;
        private WorldActor owner;
        private LootTable lootTable;

        public int Layer { get { return 20; } }
        public bool IsWalkable { get { return false; } }
        public bool CollisionResponse { get { return false; } }

        public WorldItemBombBehavior(BehaviorData p, ResourceBank resBank)
        {
            time = 0;
            explodeDelay = p.Get("explode-delay").GetInteger();
            explodeSnd = resBank.GetSound(p.Get("explode-snd").GetString());
            explodeSprite = resBank.GetSprite(p.Get("explode-particle").GetString());

            SValue val = p.Get("dmg");
            dmg = val.Type == SValueType.Integer ? val.GetInteger() : 0;
            val = p.Get("splash");
            splash = val.Type == SValueType.Float ? val.GetFloat() : 0;
            val = p.Get("dmg-all");
            // Values of any other type fall back to defaults: dmg 0, splash 0, dmg-all true and
            // no-lamp false.
            dmgAll = val.Type == SValueType.Boolean ? val.GetBoolean() : true;
            val = p.Get("no-lamp");
            noLamp = val.Type == SValueType.Boolean ? val.GetBoolean() : false;

            SValue lootVal = p.Get("loot");
            if (lootVal.Type == SValueType.Array)
            {
                lootTable = new LootTable(lootVal.GetArray(), resBank);
            }

            // Without a positive splash, explodeLight stays null until Configure is called from
            // outside.
            if (splash > 0)
            {
                Configure(null, dmg, splash);
            }
        }

        public void Configure(WorldActor owner, int dmg, float splash)
        {
            this.owner = owner;
            this.splash = splash;
            this.dmg = dmg;

            // The light sizes scale with splash: a splash of 2 gives 20 and 6.
            if (!noLamp)
                explodeLight = new Light(Vector2.Zero, splash * 10, Color.Blue, Color.Orange, Color.Red, splash * 3, Color.White, Color.Orange, Color.Red);
        }

        public bool OnUpdate(int ms, WorldNodeLeaf worldNode, WorldItem worldItem)
        {
            time += ms;

            if (exploded)
            {
                // After exploding, the item returns true once the total elapsed time passes the
                // sprite length.
                return worldItem.Sprite.Length < time;
            }
            else
            {
                if (time > explodeDelay)
                {
                    exploded = true;

                    explodeSnd.Play3D(worldItem.Position);
                    ParticleSystem.Instance.SpawnParticleSpawner(worldItem.Position, 0.15f, explodeSprite, Vector2.Zero, 2, 0.2f, 50, 3, 100);
                    ParticleSystem.Instance.SpawnParticleSpawner(worldItem.Position, 0.15f, explodeSprite, Vector2.Zero, 2, 0.3f * splash, 75, 1, 100, explodeLight);

                    List<WorldObject> actors = new List<WorldObject>();
                    // The square has side 2 × splash centred on the item. The ray below reaches
                    // only splash units, so objects in the corners can fail the check.
                    RectangleF rect = new RectangleF(worldItem.Position.X - splash, worldItem.Position.Y - splash, splash * 2, splash * 2);
                    PhysicsSystem.QueryRect(rect, actors.Add);

                    Vector2 norm = new Vector2();
                    foreach (WorldObject passive in actors)
                    {
                        if (!(passive is WorldProjectile))
                        {
                            norm = passive.Position - worldItem.Position;
                            norm.Normalize();
                            // BombSplash reads this field so that the raycast stops on the current
                            // target.
                            lookingFor = passive;
                            RaycastResult rayRes = PhysicsSystem.RayCastToWithIgnore(worldItem.Position.X, worldItem.Position.Y,
                                                                        worldItem.Position.X + norm.X * splash, worldItem.Position.Y + norm.Y * splash, BombSplash);
                            // Damage applies only when the first body the ray reports is the
                            // target itself.
                            if (rayRes.HitBody == passive.PhysicsBody)
                            {
                                //If we have an IKillable, do damage
                                float dist = (worldItem.Position - rayRes.HitPosition).Length;
                                // Hits within 0.33 units count as distance 0 and receive full
                                // damage.
                                dist = Math.Max(0, dist - 0.33f);
                                bool actor = passive is WorldActor;
                                // Without an owner, the Player category is the one spared when
                                // dmg-all is false.
                                ActorCategory cat = ActorCategory.Player;
                                if (owner != null)
                                    cat = owner.Category;

                                if (!actor || (((WorldActor)passive).Category != cat) || dmgAll)
                                {
                                    if (dmg > 0)
                                    {
                                        // For example, splash 2, dmg 50 and a hit at 1.33 give
                                        // dist 1.0 and dimScale 0.5, so 25 damage is dealt; the
                                        // minimum is 1.
                                        float dimScale = dist / splash;

                                        // The owner is credited as the attacker when set;
                                        // otherwise the bomb item itself is.
                                        if (passive.Hit((WorldObject)owner ?? worldItem, Math.Max(1, (int)((1 - dimScale) * dmg)), null))
                                        {
                                            if (actor && owner != null)
                                            {
                                                ((ActorBehaviors.Players.PlayerActorBehavior)owner.Behaviour).ComboKill();
                                            }
                                        }
                                    }

                                    //Create pain particle
                                    if (actor)
                                        ParticleSystem.Instance.SpawnParticles(worldItem.Position, explodeSprite, norm, 4, 6, 1.2f, 0.2f, 4, 0);
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        public bool OnCollision(WorldActor actor, WorldItem worldItem)
        {
            return false;
        }

        public void OnSeparation(WorldActor actor, WorldItem worldItem)
        {

        }

        public bool OnHit(WorldObject attacker, WorldItem worldItem, int dmg)
        {
            return false;
        }

        public void OnDestroy(WorldNodeLeaf worldNode, WorldItem worldItem)
        {
            // Clients skip this, so loot is spawned only on the non-client side, into the base
            // world at the item's position.
            if (lootTable != null && !TiltedEngine.Networking.Network.IsClient)
                lootTable.SpawnLoot(EnemyHiveMind.Instance.BaseWorld, worldItem.Position);
        }

        private WorldObject lookingFor;
        /// <summary>
        /// The raycast filter: the current target is never skipped. Shoot-through bodies, actors
        /// and projectiles are skipped, while anything else can block the ray.
        /// </summary>
        private bool BombSplash(WorldObject obj)
        {
            if (obj == lookingFor)
                return false;

            if (PhysicsSystem.IsShootThrough(obj.PhysicsBody))
                return true;

            return obj is WorldActor || obj is WorldProjectile;
        }
    }
}
