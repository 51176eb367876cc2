using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using TiltedEngine;
using TiltedEngine.Networking;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using OpenTK;

namespace ARPGGame.ActorBehaviors
{
    /// <summary>
    /// Basic enemy implementation for a running enemy that explodes.
    /// </summary>
    class BombActorBehavior : BaseEnemyBehavior
    {
        /// <summary>
        /// The bomb's explosion damage at zero distance; it shrinks with squared distance in
        /// Attack.
        /// </summary>
        private int dmg;
        /// <summary>
        /// Milliseconds left of the explode animation. -1 means the explosion has not started, and
        /// the DoUpdate branch only counts while it is positive.
        /// </summary>
        private int exploding;
        private int explodeTimer;
        private int explodeDelay;
        private float minRange;
        private float maxRange;
        private float dmgRange;
        private int pulseStates;
        private int pulseState;
        private ActorType spawnOnDeath;
        private int spawnOnDeathCount;

        private bool inactive;

        /// <summary>
        /// States if the actor object the behavior controls can be walked over.
        /// </summary>
        public override bool IsWalkable
        {
            get { return false; }
        }

        /// <summary>
        /// The Sprite that is used to draw the actor with the behaviour
        /// attached to it.
        /// </summary>
        public override Sprite Sprite
        {
            // Index 0 is the idle sprite, 1 the explosion and 2 onward the pulse frames. inactive
            // takes precedence over exploding.
            get { return sprites[inactive ? 0 : exploding > 0 ? 1 : 2 + pulseState]; }
        }

        /// <summary>
        /// Creates a new instance of the behavior object.
        /// </summary>
        /// <param name="obj">The set of parameters that will be passed to the
        /// behavior object upon it's construction.</param>
        /// <param name="resBank">The resource bank from which the actor gets
        /// created, used for example for dependent loading of actors.</param>
        public BombActorBehavior(BehaviorData obj, ResourceBank resBank)
            : base(obj, resBank)
        {
            dmg = obj.Get("dmg").GetInteger();
            explodeDelay = obj.Get("explode-delay").GetInteger();
            explodeTimer = explodeDelay;
            minRange = obj.Get("min-range").GetFloat();
            maxRange = obj.Get("max-range").GetFloat();
            dmgRange = obj.Get("dmg-range").GetFloat();
            pulseStates = obj.Get("pulse-states").GetInteger();
            // The bomb notices players as far as it pulses.
            lookRange = aggroRange = maxRange;

            exploding = -1;

            inactive = true;

            string spawnUnitName = obj.Get("spawn-on-death").GetString();
            spawnOnDeath = spawnUnitName != null ? resBank.GetActor(spawnUnitName) : null;

            SValue sCount = obj.Get("spawn-on-death-count");
            // A missing count spawns one unit. Zero or less disables spawning in OnDestroy.
            spawnOnDeathCount = sCount.Type == SValueType.Null ? 1 : sCount.GetInteger();
        }

        /// <summary>
        /// Spawn calls this after actor initialization.
        /// This is your last chance to use the data from
        /// the root node.
        /// </summary>
        /// <param name="actor">The actor instance to which the behavior is attached.</param>
        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            this.actor = actor;

            // The layout must match the Sprite getter. The set needs "default", "explode" and
            // "pulse-0" up to "pulse-(pulseStates-1)", or the dictionary lookup throws.
            this.sprites = new Sprite[2 + pulseStates];
            this.sprites[0] = sprites["default"];
            this.sprites[1] = sprites["explode"];
            for(int i = 0; i < pulseStates; i++)
            {
                this.sprites[2 + i] = sprites["pulse-" + i];
            }

            RefreshSize();
        }

        /// <summary>
        /// Notifies this behaviour that the correlated actor object is being updated.
        /// </summary>
        /// <param name="ms">The time that has elapsed since the last update in milliseconds.</param>
        /// <returns>True if the actor should stop updating, false otherwise.</returns>
        protected override bool DoUpdate(int ms)
        {
            if (exploding > 0)
            {
                exploding -= ms;
                if (exploding <= 0)
                {
                    // Damage is dealt only after the explode animation has fully played, and
                    // returning true ends updating.
                    Attack(actor);
                    return true;
                }
            }
            else
            {
                float range = (actor.Position - target.Position).Length;

                inactive = true;

                if (range < minRange)
                {
                    inactive = false;
                    pulseState = 0;
                    explodeTimer -= ms;
                }
                else
                {
                    explodeTimer = explodeDelay;
                    // Normalised distance past minRange. For example, minRange 2, maxRange 10,
                    // pulseStates 4 and range 6 give 0.5, so pulseState is (int)(1.5)+1 = 2, which
                    // is sprite index 4. Beyond maxRange the bomb stays inactive.
                    float pulseRange = (range - minRange) / (maxRange - minRange);
                    if (pulseRange < 1f)
                    {
                        inactive = false;
                        pulseState = (int)(pulseRange * (pulseStates - 1)) + 1;
                    }
                }

                if (explodeTimer <= 0)
                {
                    inactive = false;
                    // ms is subtracted because the Sprite.Update call below already advances the
                    // freshly reset explode animation by this tick.
                    exploding = sprites[1].Length - ms;
                    // With exploding positive, Sprite resolves to the explode sprite, so this
                    // restarts it from the first frame.
                    Sprite.Reset();
                }
            }

            if (Sprite.Update(ms))
            {
                RefreshSize();
            }

            // A bomb killed before its fuse runs out also ends updating here, and Attack is not
            // called on this path.
            return health <= 0f;
        }

        /// <summary>
        /// Lets the <see cref="actor"/> attack the target enemy.
        /// </summary>
        /// <param name="actor">The actor to attack.</param>
        public override void Attack(WorldActor actor)
        {
            Network.SendToAll("UnitDied", actor.NodeId);
            dead = true;
            // Keeps the explode sprite selected. The Update below parks it on its last frame.
            exploding = 1;
            Sprite.Reset();
            Sprite.Update(Sprite.Length - 1);
            if(deathSnd != null)
                deathSnd.Play3D(actor.Position, false, -1f);

            List<WorldObject> hit = new List<WorldObject>();
            // Square broad-phase query. The squared-distance check below trims it to a circle of
            // radius dmgRange.
            var rectq = new System.Drawing.RectangleF(actor.Position.X - dmgRange, actor.Position.Y - dmgRange, dmgRange * 2f, dmgRange * 2f);
            PhysicsSystem.QueryRect(rectq, hit.Add);

            Vector2 srcpos = actor.Position;
            float distmax = dmgRange * dmgRange;
            foreach (var obj in hit)
            {
                if (obj == actor)
                    continue;

                bool wall = false;
                var d = (srcpos - obj.Position).LengthSquared;
                if (d < distmax)
                    wall = PhysicsSystem.RayCastTo(srcpos.X, srcpos.Y, obj.Position.X, obj.Position.Y).HitBody == obj.PhysicsBody;

                if (wall)
                {
                    // Linear falloff over squared distance. For example, dmg 100 and dmgRange 4
                    // give distmax 16, and an object 2 away has d 4, so it takes (int)(100 * 0.75)
                    // = 75.
                    obj.Hit(actor, (int)(dmg * (1f - (d) / distmax)), null);
                }
            }
        }

        /// <summary>
        /// Gets called while the world object wrapper is going to be killed from
        /// the reference of the world walker. The behavior should dereference
        /// any object references used.
        /// </summary>
        /// <param name="worldNode">The world node deletion triggers this method.</param>
        public override void OnDestroy(WorldNodeLeaf worldNode)
        {
            base.OnDestroy(worldNode);

            // Only non-clients spawn. Clients build the units from the SpawnUnit message, whose
            // NodeId keeps both sides on the same unit.
            if (spawnOnDeath != null && spawnOnDeathCount > 0 && !Network.IsClient)
            {
                Vector2 center = actor.Position;
                for (int i = 0; i < spawnOnDeathCount; i++)
                {
                    // Offsets fall in [-0.5, 0.5) on each axis, so several spawns do not share one
                    // position.
                    float xDif = (float)EnemyHiveMind.Random.NextDouble() - 0.5f;
                    float yDif = (float)EnemyHiveMind.Random.NextDouble() - 0.5f;

                    Vector2 pos = center + new Vector2(xDif, yDif);
                    WorldObject newUnit = spawnOnDeath.Produce(pos);
                    EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, newUnit, true);

                    Network.SendToAll("SpawnUnit", spawnOnDeath.Name, newUnit.NodeId, pos);
                }
            }
        }
    }
}
