/*
 * Holds one player's class, tweak data, health, mana, money, potion and controls. It also points
 * to a SharedPlayerInfo for collectables, lives and keys. Setters send changes over Network: the
 * local player sends potion, health and mana, and the server sends money and every shared field.
 * Under the SharedHpPool modifier, health becomes one pool: MaxHealth adds up connected players,
 * ChangeHealth copies the result to each of them, and NetSetHealth applies incoming values. Save
 * writes a list of players to an SValue array, and Load rebuilds them around one new shared
 * object.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

using TiltedEngine;
using TiltedEngine.Networking;

using ARPGGame.WorldItemBehaviors;

using WorldActor = TiltedEngine.WorldObjects.WorldActor;
#endregion

namespace ARPGGame
{
    public class PlayerInfo
    {
        private SharedPlayerInfo sharedData;

        public readonly PlayerClass Class;
        public readonly int ClassVariation;

        public WorldActor Actor;
        private readonly PlayerNullControls nullControls;
        private readonly int controlId;

        private PotionType potion = PotionType.None;
        private int _money = 0;
        private int lives;
        private int health;
        private int maxHealth;
        private int mana;
        private int maxMana;

        /// <summary>
        /// Remote players, and everyone while controls are frozen, get the do-nothing controls.
        /// Only a local player reads input from its controlId slot.
        /// </summary>
        public IPlayerControls Controls { get { return GameBase.Instance.FreezeControls || !IsLocalPlayer ? (IPlayerControls)nullControls : GameBase.Instance.Controls.PlayerControls[controlId]; } }
        public PotionType Potion
        {
            get { return potion; }
            set { potion = value; if (IsLocalPlayer) Network.SendToAll("SetPlayerPotion", (int)potion); }
        }
        public int Money
        {
            get { return _money; }
            set { _money = value; if (Network.IsServer) Network.SendToAll("SetMoney", this.PeerID, value); }
        }
        public int Collectables
        {
            get { return sharedData.Collectables; }
            set { sharedData.Collectables = value; }
        }
        public int Lives
        {
            // With the SharedPlayerInfo constructor shown here, SharedLives is always true, so
            // both getter and setter use the shared count unless a modifier overrides the getter.
            get { return GameBase.Instance.GameModifiers.InfiniteLives ? 1 : GameBase.Instance.GameModifiers.NoLives ? 0 : sharedData.SharedLives ? sharedData.Lives : lives; }
            set { if (sharedData.SharedLives) sharedData.Lives = value; else lives = value; }
        }
        public PlayerTweakData TweakData;
        public int Health
        {
            get { return health; }
            set { health = value; }
        }

        public int MaxHealth
        {
            get
            {
                // Under the shared pool this is the sum over connected players, for example 100 +
                // 80 = 180. This player's own max counts only while it is connected.
                if (!GameBase.Instance.GameModifiers.SharedHpPool) return maxHealth;
                int total = 0;
                foreach(PlayerInfo pi in GameBase.Instance.Players)
                {
                    if (!pi.Disconnected)
                        total += pi.maxHealth;
                }
                return total;
            }
        }

        /// <summary>
        /// Under the shared pool, a value from peer 0 is an absolute health set on every connected
        /// player. A value from any other peer is a change applied through ChangeHealth, which
        /// matches the change that clients send there. Without the pool it is always an absolute
        /// value for this player.
        /// </summary>
        public void NetSetHealth(int peerId, int hp)
        {
            if (GameBase.Instance.GameModifiers.SharedHpPool)
            {
                if (peerId == 0)
                {
                    if (!this.Disconnected)
                    {
                        foreach (PlayerInfo pi in GameBase.Instance.Players)
                        {
                            if (!pi.Disconnected)
                                pi.health = hp;
                        }
                    }
                }
                else
                {
                    this.ChangeHealth(hp);
                }
            }
            else
            {
                this.Health = hp;
            }
        }

        public void ChangeHealth(int d)
        {
            // The value is clamped to 0..MaxHealth, and under the pool that is the summed maximum.
            // For example, health 50 with d = -70 gives 0.
            this.health = Math.Min(MaxHealth, Math.Max(0, health + d));

            if (GameBase.Instance.GameModifiers.SharedHpPool)
            {
                if (!Disconnected)
                {
                    foreach (PlayerInfo pi in GameBase.Instance.Players)
                    {
                        if (!pi.Disconnected)
                        {
                            pi.health = health;

                            // A copied value can kill a local player without their own damage path
                            // running, so their actor is checked for death here.
                            if (pi.IsLocalPlayer && pi.Dead && pi.Actor != null && pi.Actor.Behaviour is ActorBehaviors.Players.PlayerActorBehavior)
                                ((ActorBehaviors.Players.PlayerActorBehavior)pi.Actor.Behaviour).CheckDead();
                        }
                    }
                }
            }

            // Under the pool a client sends the change d, so peers add it to their own pool;
            // otherwise every sender sends its absolute health.
            if (IsLocalPlayer)
            {
                Network.SendToAll("SetPlayerHealth", (
                    (Network.IsClient && GameBase.Instance.GameModifiers.SharedHpPool) ? d : health));
            }
        }

        public bool Dead
        {
            // Health starts at 0 in the constructor, so a new player counts as dead until health
            // is set by Rejuvenate, Load or the network.
            get { return Health <= 0; }
        }

        public int Mana
        {
            get { return mana; }
            set
            {
                // Only the upper bound is clamped; a negative value is kept.
                mana = Math.Min(MaxMana, value);
                if (IsLocalPlayer)
                {
                    Network.SendToAll("SetPlayerMana", mana);
                }
            }
        }

        public int MaxMana
        {
            get { return maxMana; }
            set { maxMana = value; }
        }

        public bool FullHealth { get { return Health >= MaxHealth; } }

        public bool FullMana { get { return Mana >= MaxMana; } }

        public bool ComboEnabled { get; private set; }

        public bool IsLocalPlayer { get; private set; }

        public string Name { get; set; }

        public string ActorString { get; private set; }
        // Network objects
        public readonly int PeerID;
        public bool LoadingLevel = false;
        public int DeathDelay = 0;

        public bool Disconnected = false;

        public bool DroppingIn = false;

        public PlayerInfo(string name, SharedPlayerInfo sharedData, PlayerClass pc, int classVariation, PlayerTweakData tweak, int controlId, int peerId, bool localPlayer)
        {
            this.Name = name;
            this.PeerID = peerId;
            this.controlId = controlId;
            this.sharedData = sharedData;
            this.TweakData = tweak;
            this.Class = pc;
            this.ClassVariation = classVariation;
            this.nullControls = new PlayerNullControls();
            this.IsLocalPlayer = localPlayer;
            this.ComboEnabled = tweak.Get("combo").GetBoolean();
            this.maxHealth = tweak.Get("max-health").GetInteger();
            this.maxMana = tweak.Get("max-mana").GetInteger();
            this.ActorString = Menus.LobbyMenu.GetPlayerFile(pc, classVariation);
        }

        public void RefreshTweakData()
        {
            // When the maxima change, a local player's current health and mana move by the same
            // amount. Raising max health from 100 to 120 adds 20, and a reduction takes it away,
            // clamped at 0.
            int preMaxHealth = this.maxHealth, preMaxMana = this.maxMana;

            this.maxHealth = this.TweakData.Get("max-health").GetInteger();
            this.MaxMana = this.TweakData.Get("max-mana").GetInteger();
            this.ComboEnabled = this.TweakData.Get("combo").GetBoolean();

            if (IsLocalPlayer)
            {
                this.ChangeHealth(this.maxHealth - preMaxHealth);
                this.Mana += this.maxMana - preMaxMana;
            }
        }

        public void Rejuvenate()
        {
            // This adds the player's own maximum and is then clamped. Under the pool, health 0
            // with own max 100 and pool max 180 becomes 100, not 180.
            this.ChangeHealth(this.maxHealth);
            this.Mana = this.MaxMana;
        }

        public bool HasKey(int type)
        {
            return this.sharedData.Key(type) > 0;
        }

        public bool ConsumeKey(int type)
        {
            // With no key of that type, nothing changes and false is returned.
            if (sharedData.Key(type) <= 0)
                return false;
            sharedData.Key(type, sharedData.Key(type) - 1);
            return true;
        }

        public void AddKey(int type)
        {
            sharedData.Key(type, sharedData.Key(type) + 1);
        }

        public int GetKey(int type)
        {
            return sharedData.Key(type);
        }

        public void SetKeys(int type, int num)
        {
            sharedData.Key(type, num);
        }

        public void ClearKeys()
        {
            // Each of the ten types is written on its own, so a server sends one SetNumKeys per
            // type.
            for (int i = 0; i < SharedPlayerInfo.NUM_KEY_TYPES; i++)
            {
                sharedData.Key(i, 0);
            }
        }

        public static SValue Save(IList<PlayerInfo> players)
        {
            SValue[] v = new SValue[players.Count];
            int i = 0;
            foreach (PlayerInfo pi in players)
            {
                SObject o = new SObject();
                o.Set("name", pi.Name);
                o.Set("class", (int)pi.Class);
                o.Set("health", pi.Health);
                o.Set("mana", pi.Mana);
                // Lives goes through the getter, so a modifier's 1 or 0 is what gets saved.
                o.Set("lives", pi.Lives);
                o.Set("collectables", pi.Collectables);
                o.Set("disconnected", pi.Disconnected);
                o.Set("potion", (int)pi.Potion);
                o.Set("money", pi.Money);
                o.Set("upgrades", pi.TweakData.SaveActiveUpgrades());
                o.Set("class-variation", pi.ClassVariation);
                // Keys are stored as flat pairs [type, count, type, count, …], twenty ints for ten
                // types.
                int[] keys = new int[SharedPlayerInfo.NUM_KEY_TYPES * 2];
                for (int j = 0; j < keys.Length; j += 2)
                {
                    keys[j] = j / 2; // type
                    keys[j + 1] = pi.GetKey(j / 2); // num
                }

                o.Set("keys", keys);
                v[i++] = o;
            }
            return v;
        }

        public static List<PlayerInfo> Load(SValue data, int myPeerId, bool local)
        {
            SValue[] v = data.GetArray();
            List<PlayerInfo> list = new List<PlayerInfo>();
            // Every loaded player shares this one instance, so the last player's keys, lives and
            // collectables overwrite earlier ones.
            SharedPlayerInfo spi = new SharedPlayerInfo();

            for (int i = 0; i < v.Length; i++)
            {
                SObject o = v[i].GetObject();
                PlayerClass pc = (PlayerClass)o.Get("class").GetInteger();
                int classVariation = o.Get("class-variation").GetInteger();
                PlayerTweakData tweak = new PlayerTweakData(pc);
                tweak.LoadActiveUpgrades(o.Get("upgrades"));
                var pi = new PlayerInfo(o.Get("name").GetString(),
                    spi, pc, classVariation, tweak, local ? i : 0, i, local || myPeerId == i);
                // These setters can broadcast: Money on a server, Potion and Mana for local
                // players, and lives, collectables and keys on a server.
                pi.Money = o.Get("money").GetInteger();
                pi.Health = o.Get("health").GetInteger();
                // MaxMana is already set from tweak data in the constructor, so the saved mana is
                // clamped against it.
                pi.Mana = o.Get("mana").GetInteger();
                pi.Potion = (PotionType)o.Get("potion").GetInteger();
                pi.Lives = o.Get("lives").GetInteger();
                pi.Collectables = o.Get("collectables").GetInteger();
                pi.Disconnected = o.Get("disconnected").GetBoolean();
                int[] keys = o.Get("keys").GetIntegerArray();
                for (int j = 0; j < keys.Length; j += 2)
                {
                    pi.SetKeys(keys[j], keys[j + 1]);
                }
                list.Add(pi);
            }

            return list;
        }
    }

    /// <summary>
    /// Counters that players point to in common; a server broadcasts every change so clients stay
    /// in step.
    /// </summary>
    public class SharedPlayerInfo
    {
        public const int NUM_KEY_TYPES = 10;

        private int _collectables;
        private int _lives;
        private int[] _keys;

        public readonly bool SharedLives;

        public int Collectables
        {
            get { return _collectables; }
            set { _collectables = value;
                if (Network.IsServer) 
                    Network.SendToAll("SetNumCollectables", value);
            }
        }
        public int Lives
        {
            get { return _lives; }
            set { _lives = value;
                if (Network.IsServer) 
                    Network.SendToAll("SetNumLives", value);
            }
        }

        /// <summary>
        /// type must be in 0..NUM_KEY_TYPES-1, or the array index throws.
        /// </summary>
        public int Key(int type)
        {
            return _keys[type];
        }

        public void Key(int type, int num)
        {
            _keys[type] = num;
            if (Network.IsServer)
            {
                Network.SendToAll("SetNumKeys", type, num);
            }
        }

        public SharedPlayerInfo()
        {
            this.SharedLives = true;
            _keys = new int[NUM_KEY_TYPES];
        }
    }
}
