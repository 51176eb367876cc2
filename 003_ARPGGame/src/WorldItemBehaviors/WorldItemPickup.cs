/*
 * Items that players collect by walking over them. The base behaviour reacts only to player
 * actors. A shared taken flag makes sure each item is collected at most once, and subclasses
 * decide through DoPickup whether it is consumed. On success the removal is broadcast to the
 * network, the item is destroyed, and a sound and particles play. OnUpdate also removes food or
 * life items when the active game modifiers make them pointless. Subclasses restore health, add
 * mana, add a key, or add money to all players.
 */
using System;
using System.Linq;
using System.Text;
using OpenTK;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using TiltedEngine.WorldObjects.WorldItemBehaviors;
using ARPGGame.ActorBehaviors.Players;
using TiltedEngine.Audio;
using TiltedEngine.Networking;

namespace ARPGGame.WorldItemBehaviors
{
    public abstract class WorldItemPickupBehavior : IWorldItemBehavior
    {
        public virtual int Layer
        {
            // Layer 20 is the default; subclasses may override it.
            get { return 20; }
        }

        public bool IsWalkable
        {
            get { return true; }
        }

        public bool CollisionResponse
        {
            get { return true; }
        }

        protected WorldItemPickupBehavior(BehaviorData p, ResourceBank resBank)
        {
            pickupSnd = resBank.GetSound(p.Get("pickup-snd").GetString());
            pickupSprite = resBank.GetSprite(p.Get("pickup-particle").GetString());
            taken = false;
        }

        /// <summary>
        /// Actors whose behaviour is not a PlayerActorBehavior are ignored. The method always
        /// returns false, whether or not the item was taken.
        /// </summary>
        public bool OnCollision(TiltedEngine.WorldObjects.WorldActor actor, TiltedEngine.WorldObjects.WorldItem worldItem)
        {
            //only players can pickup items
            PlayerActorBehavior plr = actor.Behaviour as PlayerActorBehavior;
            if (plr != null)
                TryPickup(worldItem, plr.PlayerInfo);

            return false;
        }

        public void TryPickup(WorldItem item, PlayerInfo plr)
        {
            // Once an item has been collected, further collisions in the same or later frames do
            // nothing.
            if (taken)
                return;

            if (DoPickup(plr))
            {
                // The removal is broadcast before taken is set and the item destroyed. When
                // DoPickup returns false, as for a player at full health, the item stays.
                Network.SendToAll("RemoveItem", item.NodeId);
                taken = true;
                item.Destroy();
                pickupSnd.Play3D(item.Position);
                ParticleSystem.Instance.SpawnParticleSpawner(
                    item.Position, 0.33f, pickupSprite, new Vector2(0, -1), 0f, 0.125f, 250, 40, 25, null);
            }
        }

        public void OnSeparation(TiltedEngine.WorldObjects.WorldActor actor, TiltedEngine.WorldObjects.WorldItem worldItem)
        {
        }

        public bool OnHit(WorldObject attacker, TiltedEngine.WorldObjects.WorldItem worldItem, int dmg)
        {
            return true;
        }

        public void OnDestroy(TiltedEngine.WorldNodeLeaf worldNode, TiltedEngine.WorldObjects.WorldItem worldItem)
        {
        }

        protected abstract bool DoPickup(PlayerInfo plr);

        public bool OnUpdate(int ms, TiltedEngine.WorldNodeLeaf worldNode, TiltedEngine.WorldObjects.WorldItem worldItem)
        {
            // Food is removed when health pickups are disabled or players have one health. Life
            // items are removed under infinite lives or no lives. In each case the removal is
            // broadcast and true is returned; with no such modifier the result is false.
            if (GameBase.Instance.GameModifiers.NoHpPickups &&
                this is WorldItemFoodBehavior)
            {
                Network.SendToAll("RemoveItem", worldItem.NodeId);
                return true;
            }

            if (GameBase.Instance.GameModifiers.OneHealth &&
                this is WorldItemFoodBehavior)
            {
                Network.SendToAll("RemoveItem", worldItem.NodeId);
                return true;
            }

            if (GameBase.Instance.GameModifiers.InfiniteLives &&
                this is WorldItemLifeBehavior)
            {
                Network.SendToAll("RemoveItem", worldItem.NodeId);
                return true;
            }

            if (GameBase.Instance.GameModifiers.NoLives &&
                this is WorldItemLifeBehavior)
            {
                Network.SendToAll("RemoveItem", worldItem.NodeId);
                return true;
            }

            return false;
        }

        #region fields

        private Sound pickupSnd;
        private Sprite pickupSprite;
        /// <summary>
        /// This flag is set only after a successful pickup.
        /// </summary>
        private bool taken;

        #endregion
    }

    public class WorldItemFoodBehavior : WorldItemPickupBehavior
    {
        #region fields

        private readonly int hp;

        #endregion

        public WorldItemFoodBehavior(BehaviorData param, ResourceBank resBank)
            : base(param, resBank)
        {
            hp = param.Get("hp").GetInteger();
        }

        protected override bool DoPickup(PlayerInfo plr)
        {
            // Players at full health leave the food in place. Otherwise health changes by the
            // configured amount, and a heal number appears 0.9 units above the actor.
            if (plr.FullHealth)
                return false;

            plr.ChangeHealth(hp);
            WorldDrawer.AddHitText(plr.Actor.Position + new Vector2(0, -0.9f), "" + hp, HitTextType.PlayerHealed);
            return true;
        }
    }

    public class WorldItemManaBehavior : WorldItemPickupBehavior
    {
        #region fields

        private readonly int mana;

        #endregion

        public WorldItemManaBehavior(BehaviorData param, ResourceBank resBank)
            : base(param, resBank)
        {
            mana = param.Get("mana").GetInteger();
        }

        protected override bool DoPickup(PlayerInfo plr)
        {
            // Players at full mana leave the item in place.
            if (plr.FullMana)
                return false;

            plr.Mana += mana;
            WorldDrawer.AddHitText(plr.Actor.Position + new Vector2(0, -0.9f), ""+ mana, HitTextType.PlayerGainedMana);
            return true;
        }
    }

    public class WorldItemKeyBehavior : WorldItemPickupBehavior
    {
        #region fields

        readonly int type;

        #endregion

        public WorldItemKeyBehavior(BehaviorData param, ResourceBank resBank)
            : base(param, resBank)
        {
            type = param.Get("type").GetInteger();
        }

        protected override bool DoPickup(PlayerInfo plr)
        {
            // Keys are always taken, with no limit checked here.
            plr.AddKey(type);
            return true;
        }
    }

    public class WorldItemMoneyBehavior : WorldItemPickupBehavior
    {
        #region fields

        readonly int amount;

        #endregion

        public WorldItemMoneyBehavior(BehaviorData param, ResourceBank resBank)
            : base(param, resBank)
        {
            amount = param.Get("amount").GetInteger();
        }

        protected override bool DoPickup(PlayerInfo plr)
        {
            // Every player gains money, not just the one who collected it. Each gain is at least
            // 1. For example, an amount of 5 with a multiplier of 0.1 gives 0.5, which truncates
            // to 0 and is raised to 1.
            foreach(var p in GameBase.Instance.Players)
                p.Money += Math.Max(1, (int)(amount * EnemyHiveMind.Instance.MoneyMultiplier));
            return true;
        }
    }
}
