/*
 * Registers as "ShopArea" and creates ShopArea nodes, with empty categories by default. It can
 * also build them from saved "cats" and "shape" values, restoring the shapes through the world
 * loader into parameter slot 1, as ShopArea.SerializeParameters writes them.
 */
namespace ARPGGame.ScriptNodes
{
    using System.Drawing;
    using OpenTK;
    using TiltedEngine;
    using TiltedEngine.WorldObjects;
    using TiltedEngine.WorldObjects.ScriptNodes;

    public class ShopAreaProducer : BaseScriptProducer
    {
        public override string Name { get { return "ShopArea"; } }

        public ShopAreaProducer(Sprite sprite, Color color)
            : base(sprite, color) { }

        public override WorldObject DoProduce()
        {
            return new ShopArea(icon, color, "");
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject p = param.GetObject();
            ShopArea spawnNode = new ShopArea(icon, color, p.Get("cats").GetString());
            
            // Shape scriptshapes
            WorldObjectScriptNodeParameter.Deserialize(p.Get("shape"), loader, (WorldObjectScriptNodeParameter)spawnNode.Parameters[1]);

            return spawnNode;
        }
    }
}
