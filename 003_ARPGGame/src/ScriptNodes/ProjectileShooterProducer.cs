/*
 * Creates ProjectileShooter nodes, either with default settings or from saved parameters. It
 * passes on the resource bank it was given so each node can offer the available projectile names.
 * A fresh node starts pointing Up, while a loaded one takes the saved direction index and
 * projectile name.
 */
using System.Drawing;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.ScriptNodes;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using OpenTK;

namespace ARPGGame.ScriptNodes
{
    /// <summary>
    /// Creation procedure for script nodes.
    /// </summary>
    public class ProjectileShooterProducer : BaseScriptProducer
    {
        public override string Name
        {
            get { return "ProjectileShooter"; }
        }

        private ResourceBank res;

        public ProjectileShooterProducer(Sprite sprite, Color color, ResourceBank res) : base(sprite, color)
        {
            this.res = res;
        }

        public override WorldObject DoProduce()
        {
            return new ProjectileShooter(icon, color, res, 0, "");
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject obj = param.GetObject();
            SValue sproj = obj.Get("projectile");
            // The direction is read as an index into ProjectileShooter.directions, matching
            // SerializeParameters; a missing projectile entry falls back to
            // projectiles/fireball.xml.
            ProjectileShooter node = new ProjectileShooter(icon, color, res, obj.Get("direction").GetInteger(), sproj.Type == SValueType.Null ? "projectiles/fireball.xml" : sproj.GetString());
            return node;
        }
    }
}
