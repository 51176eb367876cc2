/*
 * Static handlers that apply network messages about players to local state. Each one resolves a
 * player index through GetPlayer or GetActor; both return null for a missing list, an out-of-range
 * index or an empty slot, and GetActor also rejects a missing or disposed actor. A null result
 * makes the handler return silently. Action handlers then cast the actor's behaviour to the husk
 * type for its class, such as Knight, Ranger, Wizard or Warlock, and call its Net method. Stat
 * handlers write lives, money, keys, health, mana, potions or upgrades straight onto the
 * PlayerInfo.
 */
using ARPGGame.WorldItemBehaviors;
using ARPGGame.ActorBehaviors.Players;
using System;
using System.Linq;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using OpenTK;
using TiltedEngine.Networking;
using ARPGGame.ActorBehaviors.Players.Warlock;
using ARPGGame.ActorBehaviors.Players.Ranger;
using ARPGGame.ActorBehaviors.Players.Wizard;
using ARPGGame.ActorBehaviors.Players.Knight;

namespace ARPGGame.Networking
{
    static class PlayerHandler
    {
        /// <summary>
        /// The player index is the position in GameBase.Instance.Players. For example, an index of
        /// 3 with two players returns null rather than throwing.
        /// </summary>
        static public WorldActor GetActor(int player)
        {
            if (GameBase.Instance.Players == null)
                return null;

            if (player < 0 || player >= GameBase.Instance.Players.Count)
                return null;

            var plr = GameBase.Instance.Players[player];
            if (plr == null)
                return null;

            var actor = plr.Actor;
            if (actor == null || actor.IsDisposed)
                return null;

            return actor;
        }

        /// <summary>
        /// This performs the same range and null checks as GetActor but does not require the player
        /// to have an actor.
        /// </summary>
        static public PlayerInfo GetPlayer(int player)
        {
            if (GameBase.Instance.Players == null)
                return null;

            if (player < 0 || player >= GameBase.Instance.Players.Count)
                return null;

            var plr = GameBase.Instance.Players[player];
            if (plr == null)
                return null;

            return plr;
        }

        /// <summary>
        /// The cast assumes the actor's behaviour is a PlayerActorHuskBehavior, the type that
        /// accepts the networked position, look direction, attack and damage calls below.
        /// </summary>
        static public void PlayerMoved(int peerId, Vector2 pos)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;

            ((PlayerActorHuskBehavior)actor.Behaviour).SetPosition(pos.X, pos.Y);
        }

        static public void PlayerRotated(int peerId, Vector2 dir)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;

            ((PlayerActorHuskBehavior)actor.Behaviour).SetLookDir(dir);
        }

        static public void PlayerAttack(int peerId, Vector2 dir)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;

            ((PlayerActorHuskBehavior)actor.Behaviour).NetAttack(dir);
        }

        static public void PlayerHurt(int peerId)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;

            ((PlayerActorHuskBehavior)actor.Behaviour).NetDamaged();
        }

        /// <summary>
        /// The player to respawn is chosen by plrPeerId, not by the sender's peerId; only the
        /// second index is looked up.
        /// </summary>
        static public void Respawn(int peerId, int plrPeerId)
        {
            PlayerInfo plr = GetPlayer(plrPeerId);
            if (plr == null)
                return;

            plr.Rejuvenate();
        }

        /// <summary>
        /// Spawning also targets plrPeerId and hands the position and unit id to GameBase.
        /// </summary>
        static public void SpawnPlayer(int peerId, int plrPeerId, Vector2 pos, int unitId)
        {
            PlayerInfo plr = GetPlayer(plrPeerId);
            if (plr == null)
                return;

            GameBase.Instance.SpawnPlayer(plr, pos, unitId);
        }

        static public void SetNumLives(int peerId, int num)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;

            plr.Lives = num;
        }

        /// <summary>
        /// SetNumLives replaces the count, while this adds num, which may be negative to remove
        /// lives.
        /// </summary>
        static public void ChangeNumLives(int peerId, int num)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;

            plr.Lives += num;
        }

        static public void SetNumCollectables(int peerId, int num)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;

            plr.Collectables = num;
        }

        /// <summary>
        /// The index comes from the player argument; peerId is not used here.
        /// </summary>
        static public void SetMoney(int peerId, int player, int num)
        {
            PlayerInfo plr = GetPlayer(player);
            if (plr == null)
                return;

            plr.Money = num;
        }

        static public void ChangeMoney(int peerId, int num)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;

            plr.Money += num;
        }

        static public void SetNumKeys(int peerId, int type, int num)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;

            plr.SetKeys(type, num);
        }
        
        /// <summary>
        /// The sender's peerId is passed on to NetSetHealth along with the new value.
        /// </summary>
        static public void SetPlayerHealth(int peerId, int hp)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;

            plr.NetSetHealth(peerId, hp);
        }

        static public void SetPlayerMana(int peerId, int mana)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;

            plr.Mana = mana;
        }

        /// <summary>
        /// The integer is cast to PotionType without a range check.
        /// </summary>
        static public void SetPlayerPotion(int peerId, int potion)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;

            plr.Potion = (PotionType)potion;
        }

        static public void ActivatedPotion(int peerId, int potion)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;

            // Unlike the action handlers, the potion and combo handlers test the behaviour type
            // first and do nothing when it is not a husk.
            if (plr.Actor != null && plr.Actor.Behaviour is PlayerActorHuskBehavior)
            {
                ((PlayerActorHuskBehavior)plr.Actor.Behaviour).ActivatePotion((PotionType)potion);
            }
        }

        static public void SetComboCount(int peerId, int comboCount)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;

            if (plr.Actor != null && plr.Actor.Behaviour is PlayerActorHuskBehavior)
            {
                ((PlayerActorHuskBehavior)plr.Actor.Behaviour).ComboCount = comboCount;
            }
        }

        /// <summary>
        /// Upgrades are loaded into the tweak data and applied to the PlayerInfo first. The husk,
        /// if present, then refreshes from the shared resources so the actor reflects the new
        /// values.
        /// </summary>
        static public void SetPlayerUpgrades(int peerId, SValue upgrades)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;

            plr.TweakData.LoadActiveUpgrades(upgrades);
            plr.RefreshTweakData();

            if (plr.Actor != null && plr.Actor.Behaviour is PlayerActorHuskBehavior)
            {
                ((PlayerActorHuskBehavior)plr.Actor.Behaviour).RefreshTweakData(GameBase.Instance.resources);
            }
        }

        /// <summary>
        /// The healed player is chosen by plrId. Healing is skipped when that player currently has
        /// no actor.
        /// </summary>
        static public void Healed(int peerId, int plrId, int amount)
        {
            var plr = GetPlayer(plrId);
            if (plr == null || plr.Actor == null)
                return;

            plr.ChangeHealth(amount);
        }

        /// <summary>
        /// From here on, each action handler casts to a class-specific husk behaviour, so it
        /// expects the indexed player to be of that class.
        /// </summary>
        static public void KnightHeal(int peerId, bool enable)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;

            ((PlayerKnightActorHuskBehavior)actor.Behaviour).NetHeal(enable);
        }

        static public void KnightWhirlwind(int peerId)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;

            ((PlayerKnightActorHuskBehavior)actor.Behaviour).NetWhirlwind();
        }

        static public void RangerPlantBomb(int peerId, Vector2 pos)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;

            ((PlayerRangerActorHuskBehavior)actor.Behaviour).NetPlaceBomb(pos);
        }

        static public void RangerDodged(int peerId)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;

            ((PlayerRangerActorHuskBehavior)actor.Behaviour).NetDodge();
        }

        static public void RangerSpread(int peerId)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;

            ((PlayerRangerActorHuskBehavior)actor.Behaviour).NetSpread();
        }

        static public void WizardSpray(int peerId, bool enable)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;

            ((PlayerWizardActorHuskBehavior)actor.Behaviour).NetSpray(enable);
        }

        static public void WizardNova(int peerId)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;

            ((PlayerWizardActorHuskBehavior)actor.Behaviour).NetNova();
        }

        static public void WizardMeteor(int peerId)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;

            ((PlayerWizardActorHuskBehavior)actor.Behaviour).NetMeteor();
        }

        static public void WarlockLightning(int peerId, Vector2 dir)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;

            ((PlayerWarlockActorHuskBehavior)actor.Behaviour).NetLightning(dir);
        }

        /// <summary>
        /// The from and to points are passed unchanged to the husk, along with the flag that
        /// distinguishes a storm strike.
        /// </summary>
        static public void WarlockLightningStrike(int peerId, bool stormStrike, Vector2 from, Vector2 to)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;

            ((PlayerWarlockActorHuskBehavior)actor.Behaviour).NetLightningStrike(stormStrike, from, to);
        }

        static public void WarlockNova(int peerId)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;

            ((PlayerWarlockActorHuskBehavior)actor.Behaviour).NetNova();
        }

        static public void WarlockStorm(int peerId)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;

            ((PlayerWarlockActorHuskBehavior)actor.Behaviour).NetStorm();
        }
    }
}
