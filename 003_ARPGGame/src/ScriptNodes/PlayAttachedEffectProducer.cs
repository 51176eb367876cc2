/*
 * Registers under "PlayAttachedEffect" and builds PlayAttachedEffect nodes. DoProduce uses
 * defaults: empty sprite name, layer 20, not looping, zero offset. DoProduceWithParams reads the
 * keys that SerializeParameters writes and restores the attachment targets through the world
 * loader.
 */
namespace ARPGGame.ScriptNodes
{
    using System.Drawing;
    using OpenTK;
    using TiltedEngine;
    using TiltedEngine.WorldObjects;
    using TiltedEngine.WorldObjects.ScriptNodes;

    public class PlayAttachedEffectProducer : BaseScriptProducer
    {
        ResourceBank res;

        public override string Name { get { return "PlayAttachedEffect"; } }

        public PlayAttachedEffectProducer(Sprite sprite, Color color, ResourceBank res)
            : base(sprite, color) { this.res = res; }

        public override WorldObject DoProduce()
        {
            return new PlayAttachedEffect(icon, color, res, "", 20, false, Vector2.Zero);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject p = param.GetObject();
            SValue yOffsetVal = p.Get("y-offset");

            Vector2 offset = new Vector2();
            // Any "y-offset" value that is not of Float type leaves the offset at zero.
            if (yOffsetVal.Type == SValueType.Float)
                offset.Y = yOffsetVal.GetFloat();

            PlayAttachedEffect spawnNode = new PlayAttachedEffect(icon, color, res, p.Get("effect").GetString(), p.Get("layer").GetInteger(), p.Get("looping").GetBoolean(), offset);

            // Targets are restored into parameter slot 3, which must match the node's parameter
            // order.
            WorldObjectScriptNodeParameter.Deserialize(p.Get("objects"), loader, (WorldObjectScriptNodeParameter)spawnNode.Parameters[3]);

            return spawnNode;
        }
    }
}
