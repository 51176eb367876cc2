/*
 * Creates DestroyObject nodes, either empty or with their Object parameter filled from saved data
 * through the world loader.
 */
using OpenTK;
using System.Drawing;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using TiltedEngine.WorldObjects.ScriptNodes;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class DestroyObjectProducer : BaseScriptProducer
    {
        public override string Name { get { return "DestroyObject"; } }

        public DestroyObjectProducer(Sprite sprite, Color color)
            : base(sprite, color)
        {
        }

        public override WorldObject DoProduce()
        {
            return new DestroyObject(icon, color);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            // The node is built first so that its parameter object exists to be passed to
            // Deserialize along with the loader.
            DestroyObject node = new DestroyObject(icon, color);
            WorldObjectScriptNodeParameter.Deserialize(param, loader, (WorldObjectScriptNodeParameter)node.Parameters[0]);
            return node;
        }
    }
}
