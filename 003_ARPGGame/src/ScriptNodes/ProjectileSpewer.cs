/*
 * A script node that, while enabled, fires projectiles from its own position in one of four
 * directions, with random spread and a fixed interval. It fires only while some player is within
 * 25 units. The editor-facing Parameters array holds direction, projectile name, spread and rate.
 * Initialize copies them into fields, and SerializeParameters writes them back, with the direction
 * stored as an index. The producer builds a node with defaults or from saved parameters.
 * Non-client peers broadcast each change to Enabled.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Text;

using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

using TiltedEngine;
using TiltedEngine.Networking;

using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using TiltedEngine.WorldObjects.ScriptNodes;
#endregion

namespace ARPGGame.ScriptNodes
{
    public class ProjectileSpewer : BaseScriptNode
    {
        /// <summary>
        /// Saved data stores a position in this array, so the order must stay fixed.
        /// </summary>
        public static readonly string[] directions = { "Up", "Down", "Left", "Right" };

        private ProjectileType proj;
        private float dirAng;
        private int spawnRate;
        private float spread;

        private int counter;
        private bool enabledLastFrame;

        public ProjectileSpewer(Sprite icon, Color color, ResourceBank res, int dir, string proj, float spread, int spawnRate) : base(icon, color, true)
        {
            Parameters = new IScriptNodeParameter[] {
                new MultiChoiceScriptNodeParameter("Direction", directions[dir], directions),
                new MultiChoiceScriptNodeParameter("Projectile", proj, res.GetAllProjectileNames()),
                new FloatScriptNodeParameter("Spread", spread, 0f, 2),
                new IntegerScriptNodeParameter("Spawn rate", spawnRate, 5, 1000)
            };

            this.enabledLastFrame = true;
        }

        public override void Initialize(WorldNode world)
        {
            switch ((string)Parameters[0].Value)
            {
                // Atan2(y, x) gives Up -π/2, Down π/2, Left π and Right 0.
                case "Up": dirAng = (float)System.Math.Atan2(-1, 0); break;
                case "Down": dirAng = (float)System.Math.Atan2(1, 0); break;
                case "Left": dirAng = (float)System.Math.Atan2(0, -1); break;
                case "Right": dirAng = (float)System.Math.Atan2(0, 1); break;
            }
            // Without a game instance proj stays unset, and Update then returns before using it.
            if(GameBase.Instance != null)
                proj = GameBase.Instance.resources.GetProjectile((string)Parameters[1].Value);
            this.spread = (float)Parameters[2].Value;
            this.spawnRate = (int)Parameters[3].Value;
            // The counter starts full, so the first shot comes spawnRate ms after firing begins.
            this.counter = spawnRate;
        }

        public override bool SyncExecution { get { return false; } }

        public override void OnExecute()
        {

        }

        public override bool Update(int ms, TiltedEngine.WorldNodeLeaf worldNode)
        {
            if (GameBase.Instance == null) return base.Update(ms, worldNode);

            // enabledLastFrame starts true, so the first broadcast comes when the node is first
            // disabled. Clients never update it or send.
            if (Enabled != enabledLastFrame && !Network.IsClient)
            {
                Network.SendToAll("EnableScriptNode", NodeId, Enabled);
                enabledLastFrame = Enabled;
            }

            if (Enabled)
            {
                var pls = GameBase.Instance.GetPlayers();
                bool plsClose = true;
                foreach(var pl in pls)
                {
                    float d2 = (pl.Position - this.Position).LengthSquared;
                    // 625 is 25 squared, so one player within 25 units is enough to fire.
                    if (d2 < 625f)
                    {
                        plsClose = false;
                        break;
                    }
                }

                if (!plsClose)
                {
                    // The counter only runs down while a player is near; otherwise it keeps its
                    // value.
                    counter -= ms;
                    // A short rate can fire several shots in one frame. With rate 5 and ms 16 the
                    // counter goes 5 → -11 → -6 → -1 → 4, which gives three projectiles and keeps
                    // the remainder 4.
                    while (counter <= 0)
                    {
                        counter += spawnRate;

                        WorldProjectile wp = proj.Produce(this, new Vector2(this.Position.X, this.Position.Y), 1f, false);

                        // The offset is uniform in ±π/2·spread, so spread 0.5 gives ±45° and the
                        // maximum spread of 2 gives a full circle.
                        float d = dirAng + (float)(EnemyHiveMind.Random.NextDouble() - 0.5) * (float)System.Math.PI * spread;
                        wp.SetDirection((float)System.Math.Cos(d), (float)System.Math.Sin(d));

                        worldNode.Place(wp.Position.X, wp.Position.Y, wp, false);
                    }
                }
            }

            return base.Update(ms, worldNode);
        }

        public override SValue SerializeParameters()
        {
            SObject obj = new SObject();
            // The direction is saved as an index because DoProduceWithParams passes an int to the
            // constructor, which indexes directions.
            obj.Set("direction", ProjectileShooter.ArrEntry(directions, (string)Parameters[0].Value));
            obj.Set("projectile", (string)Parameters[1].Value);
            obj.Set("spread", (float)Parameters[2].Value);
            obj.Set("spawn-rate", (int)Parameters[3].Value);
            return SValue.FromObject(obj);
        }
    }

    public class ProjectileSpewerProducer : BaseScriptProducer
    {
        private ResourceBank res;

        public override string Name { get { return "ProjectileSpewer"; } }

        public ProjectileSpewerProducer(Sprite sprite, Color color, ResourceBank res) : base(sprite, color) { this.res = res; }

        public override WorldObject DoProduce()
        {
            // The defaults are direction index 0 ("Up"), an empty projectile name, spread 0.5 and
            // one shot every 50 ms.
            return new ProjectileSpewer(icon, color, res, 0, "", 0.5f, 50);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject obj = param.GetObject();
            return new ProjectileSpewer(icon, color, res, obj.Get("direction").GetInteger(), obj.Get("projectile").GetString(), obj.Get("spread").GetFloat(), obj.Get("spawn-rate").GetInteger());
        }
    }
}
