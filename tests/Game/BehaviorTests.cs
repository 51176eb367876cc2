/*
 * Runs the full game in a window through WindowDomain and StartTests. It starts an easy
 * single-player game and steps it frame by frame to check enemy targeting and damage, player
 * movement and death, a burn effect's tint and expiry, and boss health events. Play starts the
 * game and runs three frames, and enemies are placed only after that. Frames runs one 16-unit
 * update followed by a draw each time. Waiting loops have a frame cap, so a behavior that never
 * happens ends in a failed assertion instead of a hang.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using ARPGGame;
using ARPGGame.ActorBehaviors;
using ARPGGame.ActorBehaviors.HitEffects;
using ARPGGame.Menus;
using OpenTK;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using Xunit;
using Window = ARPGGame.ARPGGame;

namespace Tests.Game
{
    /// <summary>
    /// Enemies and players in a started game (they open the game window, so they need a display).
    /// </summary>
    public class BehaviorTests
    {
        // Holds the stick of player 0 in one direction.
        class Stick : IPlayerControls
        {
            /// <summary>
            /// Only Direction can be set; every button reads false and Update does nothing, so the
            /// player only walks.
            /// </summary>
            public Vector2 Direction { get; set; }
            public IPlayerControlBinding Binding { get { return null; } }
            public bool Attack1 { get { return false; } }
            public bool Attack1Press { get { return false; } }
            public bool Attack2 { get { return false; } }
            public bool Attack2Press { get { return false; } }
            public bool Attack3 { get { return false; } }
            public bool Attack3Press { get { return false; } }
            public bool Attack4 { get { return false; } }
            public bool Attack4Press { get { return false; } }
            public bool Potion { get { return false; } }
            public bool PotionPress { get { return false; } }
            public bool Back { get { return false; } }
            public bool BackPress { get { return false; } }
            public bool Info { get { return false; } }
            public bool InfoPress { get { return false; } }
            public int RestrictDirections { get { return 0; } }
            public void Update() { }
        }

        // A warlock has no block, dodge or shield, so every hit lands.
        static PlayerInfo Play(GameBase game)
        {
            var player = new PlayerInfo("Tester", new SharedPlayerInfo(), PlayerClass.WARLOCK, 0, new PlayerTweakData(PlayerClass.WARLOCK), 0, 0, true);
            player.Lives = 2;
            // The default mod's ID selects the content the game starts with.
            game.StartGame(Difficulty.EASY, new List<PlayerInfo> { player }, game.modList.DefaultMod.ID);
            player.Rejuvenate();
            // Tests place enemies only after these three frames have run.
            Frames(game, 3);
            return player;
        }

        static void Frames(GameBase game, int n)
        {
            for (int i = 0; i < n; i++)
            {
                // Update and draw get the same 16 units, so ten frames are 160 units of game time.
                game.Update(16);
                game.Draw(16);
            }
        }

        static WorldActor Enemy(GameBase game, Vector2 pos)
        {
            // The type is found by its resource path, and the actor is placed into the hive mind's
            // BaseWorld.
            var enemy = (WorldActor)game.resources.GetActor("actors/enemies/melee.xml").Produce(pos);
            EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, enemy, true);
            return enemy;
        }

        [Fact]
        public void EnemyAggroesOnPlayerInRangeAndHitsHim()
        {
            WindowDomain.Run(() =>
            {
                using (Window window = StartTests.Open())
                {
                    PlayerInfo player = Play(window.game);
                    // 1.5 units to the right of the player, near enough that the enemy is expected
                    // to pick the player as its target.
                    WorldActor enemy = Enemy(window.game, player.Actor.Position + new Vector2(1.5f, 0));
                    int health = player.Health;
                    // Runs up to 200 frames, stopping at the first drop in health.
                    for (int i = 0; i < 200 && player.Health == health; i++)
                        Frames(window.game, 1);
                    Assert.Same(player.Actor, ((BaseEnemyBehavior)enemy.Behaviour).Target);
                    Assert.True(player.Health < health);
                }
            });
        }

        [Fact]
        public void PlayerMovesByHisControlsAndDiesAtZeroHealth()
        {
            WindowDomain.Run(() =>
            {
                using (Window window = StartTests.Open())
                {
                    PlayerInfo player = Play(window.game);
                    WorldActor hero = player.Actor;
                    // Player 0's controls are replaced by a stick held at (0, 1). After ten frames
                    // Y must have grown by more than 0.1.
                    window.game.Controls.PlayerControls[0] = new Stick { Direction = new Vector2(0, 1) };
                    Vector2 start = hero.Position;
                    Frames(window.game, 10);
                    Assert.True(hero.Position.Y > start.Y + 0.1f);

                    // A hit for exactly the current health. One frame later the player and the
                    // actor are both dead, and a death delay is pending.
                    hero.Hit(null, player.Health, null);
                    Frames(window.game, 1);
                    Assert.True(player.Dead);
                    Assert.True(hero.Dead);
                    Assert.True(player.DeathDelay > 0);
                }
            });
        }

        [Fact]
        public void BurnTintsAndHurtsTheEnemyThenWearsOff()
        {
            WindowDomain.Run(() =>
            {
                using (Window window = StartTests.Open())
                {
                    PlayerInfo player = Play(window.game);
                    WorldActor enemy = Enemy(window.game, player.Actor.Position + new Vector2(0, 3));
                    var behaviour = (BaseEnemyBehavior)enemy.Behaviour;
                    Sprite fire = window.game.resources.GetSprite("effects/particles.xml:fire-particle");
                    // AddHitEffect accepts the first burn and refuses an identical second one
                    // while the first is active.
                    Assert.True(behaviour.AddHitEffect(new BurnHitEffect(player.Actor, 1000, 4, fire)));
                    Assert.False(behaviour.AddHitEffect(new BurnHitEffect(player.Actor, 1000, 4, fire)));
                    Frames(window.game, 10);
                    // Compared as ARGB because Color equality also compares names, and
                    // Color.Orange has one while a computed color does not.
                    Assert.Equal(Color.Orange.ToArgb(), enemy.SpriteColor.ToArgb());

                    // Ninety frames in all, 1440 units. By then the effect is gone, the enemy has
                    // lost health, and the tint is back to white.
                    Frames(window.game, 80);
                    Assert.False(behaviour.HasHitEffect(1));
                    Assert.False(behaviour.FullHealth);
                    Assert.Equal(Color.White.ToArgb(), enemy.SpriteColor.ToArgb());
                }
            });
        }

        [Fact]
        public void BossInAFightShowsItsHealthAndFiresEachThresholdOnce()
        {
            WindowDomain.Run(() =>
            {
                using (Window window = StartTests.Open())
                {
                    PlayerInfo player = Play(window.game);
                    var boss = (WorldActor)window.game.resources.GetActor("actors/enemies/boss_knight.xml").Produce(player.Actor.Position + new Vector2(2, 0));
                    EnemyHiveMind.Instance.BaseWorld.Place(boss.Position.X, boss.Position.Y, boss, true);
                    var fired = new List<string>();
                    // Each lambda captures its own e, since a C# foreach variable is new on every
                    // pass, so fired records which thresholds occurred, in order.
                    foreach (string e in new[] { "Boss 75%", "Boss 50%", "Boss 25%" })
                        EventSystem.Instance.Subscibe(e, () => fired.Add(e));
                    EventSystem.Instance.FireEvent("Activate Boss");
                    var behaviour = (BaseEnemyBehavior)boss.Behaviour;
                    // Frames run until the boss has a target, at most 100.
                    for (int i = 0; i < 100 && behaviour.Target == null; i++)
                        Frames(window.game, 1);

                    // Damage of 2 per frame until two events have fired, at most 500 frames. Five
                    // more frames follow, and "Boss 25%" must still not have fired.
                    for (int i = 0; i < 500 && fired.Count < 2; i++)
                    {
                        behaviour.DamagedFromNet(2, Vector2.Zero, null);
                        Frames(window.game, 1);
                    }
                    Frames(window.game, 5);
                    Assert.Equal(new[] { "Boss 75%", "Boss 50%" }, fired);
                    Assert.True(window.game.GetMenu<GameHUD>().Document.GetWidget("boss-hp").Visible);
                }
            });
        }
    }
}
