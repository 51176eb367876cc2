using System;
using System.Collections.Generic;
using System.Drawing;
using ARPGGame.ActorBehaviors.HitEffects;
using ARPGGame.Menus;
using FarseerPhysics.Dynamics;
using OpenTK;
using TiltedEngine;
using TiltedEngine.Audio;
using TiltedEngine.Networking;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace ARPGGame.ActorBehaviors
{
    /// <summary>
    /// Base of every enemy: it aggroes on a player, keeps or changes its target, asks for paths,
    /// carries hit effects, takes damage and dies. The host picks targets and paths and sends them
    /// (SetTarget, PathfindingResult); a client tells the host when its player aggroes an enemy
    /// (Aggroed). Damage is dealt on the peer whose player hit and sent to the others.
    /// DoUpdate runs only while there is a target.
    /// </summary>
    public abstract class BaseEnemyBehavior : PassiveActorBehaviour
    {
        protected WorldActor actor;
        protected WorldActor target;
        public int targetId = -1;
        protected float aggroRange;
        protected float lookRange;
        protected Sound attackSnd;
        protected Sound deathSnd;
        protected bool dead;

        protected Vector2[] path;
        protected int currPathNode;
        protected bool pathfinding;
        protected int pathfindCooldown;
        private bool boss;
        private int bossStage;

        private readonly float speed;
        private readonly LootTable loot;
        private readonly List<IHitEffect> hitEffects = new List<IHitEffect>();
        private float hitColor;
        private int retargetTimer;

        /// <summary>
        /// While set (MoveAI walks the actor), only hit effects, damage and death are updated.
        /// </summary>
        public bool HibernateAI { get; set; }
        public WorldActor Target { get { return target; } }
        public virtual bool Blockable { get { return true; } }
        public virtual bool IgnoreHitEffects { get { return false; } }
        public virtual bool IsDead { get { return dead || health <= 0; } }
        public virtual bool FullHealth { get { return health >= 1; } }

        /// <summary>
        /// Walking speed: the data's "speed" times the difficulty's multiplier and every running
        /// hit effect's slow.
        /// </summary>
        public virtual float Speed
        {
            get
            {
                float mul = EnemyHiveMind.Instance.EnemySpeedMultiplier;
                foreach (IHitEffect effect in hitEffects)
                    mul *= effect.SpeedModifier;
                return speed * mul;
            }
        }

        /// <summary>
        /// The last hit effect with a colour tints the enemy, and a hit flashes it red for 200 ms.
        /// </summary>
        public override Color SpriteColor
        {
            get
            {
                Color color = Color.White;
                foreach (IHitEffect effect in hitEffects)
                    if (effect.ColorModifier != Color.White)
                        color = effect.ColorModifier;
                return ColorLerp(color, Color.Red, hitColor);
            }
        }

        /// <summary>
        /// Health is "hp" times the difficulty's health multipliers. "speed", "attack-snd",
        /// "death-snd" and "loot" (chance, item pairs as LootTable reads them) are optional.
        /// </summary>
        protected BaseEnemyBehavior(BehaviorData obj, ResourceBank resBank)
            : base(Math.Max(1, (int)(obj.Get("hp").GetInteger() * EnemyHiveMind.Instance.EnemyHealthMultiplier * EnemyHiveMind.Instance.EnemyHealthAll)))
        {
            speed = obj.Get("speed").Type == SValueType.Null ? 0f : obj.Get("speed").GetFloat();
            attackSnd = LoadSound(resBank, obj.Get("attack-snd"));
            deathSnd = LoadSound(resBank, obj.Get("death-snd"));
            boss = obj.Get("boss").Type == SValueType.Boolean && obj.Get("boss").GetBoolean();
            if (obj.Get("loot").Type == SValueType.Array)
                loot = new LootTable(obj.Get("loot").GetArray(), resBank);
        }

        private static Sound LoadSound(ResourceBank resBank, SValue name)
        {
            return name.Type == SValueType.String ? resBank.GetSound(name.GetString()) : null;
        }

        public static Color ColorLerp(Color from, Color to, float t)
        {
            return Color.FromArgb((int)(from.A + (to.A - from.A) * t), (int)(from.R + (to.R - from.R) * t),
                (int)(from.G + (to.G - from.G) * t), (int)(from.B + (to.B - from.B) * t));
        }

        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            this.actor = actor;
            base.Initialize(actor, sprites);
        }

        public override bool Update(int ms, WorldActor worldActor, Body body)
        {
            // A subclass that started its own death (the bomb's blast) finishes it in DoUpdate.
            if (dead)
                return DoUpdate(ms);
            if (health <= 0)
            {
                Die();
                return true;
            }

            hitColor = Math.Max(0f, hitColor - ms / 200f);
            bool stunned = false;
            for (int i = hitEffects.Count - 1; i >= 0; i--)
            {
                if (hitEffects[i].Update(ms, worldActor))
                    stunned |= hitEffects[i].Stunned;
                else
                {
                    hitEffects[i].Remove(worldActor);
                    hitEffects.RemoveAt(i);
                }
            }

            if (HibernateAI)
                return false;
            // A stunned enemy stands frozen, animation included.
            if (stunned)
            {
                PhysicsSystem.ApplyLinearVelocity(body, 0f, 0f);
                return false;
            }
            idle = worldActor.MoveDirection.LengthSquared <= 0;
            UpdateTarget(ms);
            if (target != null)
            {
                if (boss)
                    UpdateBoss();
                return DoUpdate(ms);
            }

            PhysicsSystem.ApplyLinearVelocity(body, 0f, 0f);
            if (Sprite.Update(ms))
                RefreshSize();
            return false;
        }

        /// <summary>
        /// A boss in a fight shows its health on the HUD, and fires the "Boss 75%", "Boss 50%" and
        /// "Boss 25%" events once each as its health falls past them.
        /// </summary>
        private void UpdateBoss()
        {
            GameHUD hud = GameBase.Instance.GetMenu<GameHUD>();
            if (hud != null)
                hud.SetBossHealth(health);
            while (bossStage < 3 && health <= 0.75f - 0.25f * bossStage)
                EventSystem.Instance.FireEvent("Boss " + (75 - 25 * bossStage++) + "%");
        }

        /// <summary>
        /// Runs each update while the enemy has a target and is neither stunned nor hibernating;
        /// true removes the actor.
        /// </summary>
        protected abstract bool DoUpdate(int ms);

        private void UpdateTarget(int ms)
        {
            retargetTimer -= ms;
            if (Network.IsClient)
            {
                // A client follows the host's SetTarget. A target that was not in the world yet
                // when the message came is looked up again.
                if (target == null && targetId > -1)
                    target = EnemyHiveMind.Instance.BaseWorld.FindObject(targetId) as WorldActor;
                else if (target != null && target.Dead)
                    target = null;
            }
            else if (target != null && (target.Dead || retargetTimer <= 0))
            {
                retargetTimer = 500;
                // The host keeps a living target within look range; else it takes the nearest
                // player within look range, or none.
                if (target.Dead || (target.Position - actor.Position).LengthSquared > lookRange * lookRange)
                    ChangeTarget(NearestPlayer(lookRange));
            }

            // Each peer aggroes on its own players, whose positions it knows best.
            if (target == null)
            {
                foreach (PlayerInfo player in GameBase.Instance.Players)
                {
                    if (player != null && player.IsLocalPlayer && player.Actor != null && !player.Dead &&
                        (player.Actor.Position - actor.Position).LengthSquared < aggroRange * aggroRange)
                    {
                        Aggro(player.Actor);
                        return;
                    }
                }
            }
        }

        private WorldActor NearestPlayer(float range)
        {
            WorldActor nearest = null;
            float best = range * range;
            foreach (WorldActor player in GameBase.Instance.GetPlayers())
            {
                float dist = (player.Position - actor.Position).LengthSquared;
                if (dist < best)
                {
                    best = dist;
                    nearest = player;
                }
            }
            return nearest;
        }

        private void Aggro(WorldActor player)
        {
            ChangeTarget(player);
            if (Network.IsClient)
                Network.SendToAll("Aggroed", actor.NodeId);
        }

        private void ChangeTarget(WorldActor newTarget)
        {
            SetTarget(newTarget);
            if (Network.IsServer)
                Network.SendToAll("SetTarget", actor.NodeId, targetId);
        }

        public void SetTarget(WorldActor target)
        {
            this.target = target;
            targetId = target == null ? -1 : target.NodeId;
        }

        /// <summary>
        /// A player on another peer aggroed the enemy; the host then sends the target to all.
        /// </summary>
        public static void NetAggroed(WorldActor target, WorldActor actor)
        {
            BaseEnemyBehavior enemy = (BaseEnemyBehavior)actor.Behaviour;
            if (enemy.target == null)
                enemy.ChangeTarget(target);
        }

        /// <summary>
        /// While a path is walked a new one is asked for at most once per cooldown, which grows
        /// with the pathfinder's queue. Clients wait for the host's path.
        /// </summary>
        protected void Pathfind(Vector2 to)
        {
            if (pathfindCooldown > 0 && path != null)
                return;
            pathfinding = true;
            pathfindCooldown = 250;
            if (!Network.IsClient)
                pathfindCooldown *= Pathfinder.Instance.QueuePathfind(actor.Position, to, found => FoundPath(found, to));
        }

        private void FoundPath(Vector2[] found, Vector2 to)
        {
            // Without a path, or with one the pathfinder shortened to nothing, the enemy heads
            // straight for the goal.
            if (found == null || found.Length == 0)
                found = new[] { to };
            Network.SendToAll("PathfindingResult", actor.NodeId, found);
            SetPath(found);
        }

        public void NetFoundPath(object[] path)
        {
            SetPath(Array.ConvertAll(path, p => (Vector2)p));
        }

        private void SetPath(Vector2[] found)
        {
            path = found;
            currPathNode = 0;
            pathfinding = false;
        }

        public void SetDirection(Vector2 dir)
        {
            float angle = (float)Math.Atan2(dir.Y, dir.X) + (float)Math.PI;
            direction = (int)(angle / (float)(Math.PI / 4) - 0.5f + 1) % 8;
        }

        public virtual bool HasHitEffect(IHitEffect effect)
        {
            return HasHitEffect(effect.EffectId);
        }

        public virtual bool HasHitEffect(int effectId)
        {
            return hitEffects.Exists(effect => effect.EffectId == effectId);
        }

        /// <summary>
        /// False when the enemy ignores hit effects, is dead, or already has one of that kind.
        /// </summary>
        public virtual bool AddHitEffect(IHitEffect effect)
        {
            if (IgnoreHitEffects || IsDead || HasHitEffect(effect))
                return false;
            hitEffects.Add(effect);
            effect.Add(actor);
            return true;
        }

        /// <summary>
        /// A crit only scales the damage; another hit effect that takes hold goes out with it.
        /// Returns true for the hit that kills.
        /// </summary>
        public override bool Damaged(WorldObject attacker, int dmg, object hitEffect)
        {
            if (IsDead)
                return false;
            CritHitEffect crit = hitEffect as CritHitEffect;
            if (crit != null)
                dmg = (int)(dmg * crit.Multiplier);
            IHitEffect effect = hitEffect as IHitEffect;
            if (crit == null && effect != null && AddHitEffect(effect))
                Network.SendToAll("UnitDamagedWithHitEffect", actor.NodeId, dmg, effect.EffectId);
            else
                Network.SendToAll("UnitDamaged", actor.NodeId, dmg);
            TakeDamage(dmg, crit != null);

            WorldActor player = attacker as WorldActor;
            if (target == null && player != null && player.Category == ActorCategory.Player)
                Aggro(player);
            return health <= 0;
        }

        public virtual void DamagedFromNet(int dmg, Vector2 dir, object hitEffect)
        {
            if (IsDead)
                return;
            if (hitEffect is IHitEffect)
                AddHitEffect((IHitEffect)hitEffect);
            TakeDamage(dmg, false);
        }

        private void TakeDamage(int dmg, bool crit)
        {
            if (dmg <= 0)
                return;
            health -= (float)dmg / maxHp;
            hitColor = 1f;
            WorldDrawer.AddHitText(actor.Position + new Vector2(0f, -0.9f), dmg.ToString(), crit ? HitTextType.EnemyCriticallyDamaged : HitTextType.EnemyDamaged);
        }

        public virtual void DiedFromNet()
        {
            health = 0;
        }

        public virtual void Heal(int amnt)
        {
            health = Math.Min(1f, health + (float)amnt / maxHp);
        }

        /// <summary>
        /// Leaves the death animation (sprite 24, when the enemy has the full set), plays the death
        /// sound, and on the host drops the loot.
        /// </summary>
        private void Die()
        {
            dead = true;
            if (sprites != null && sprites.Length > 24)
                EnemyHiveMind.Instance.BaseWorld.Place(actor.Position.X, actor.Position.Y, new WorldEffect(actor.Position, sprites[24].Copy(), 20));
            if (deathSnd != null)
                deathSnd.Play3D(actor.Position);
            if (loot != null && !Network.IsClient)
                loot.SpawnLoot(EnemyHiveMind.Instance.BaseWorld, actor.Position);
        }
    }
}
