/*
 * Creates HideObject nodes. A node made in the editor starts on the Hide state. A node loaded from
 * saved data takes its state index and target objects from an SValue object.
 */
namespace TiltedEngine.WorldObjects.ScriptNodes
{
    /// <summary>
    /// Builds HideObject script nodes; the loaded form reads an integer "state" and the "object"
    /// parameter.
    /// </summary>
    public class HideObjectProducer : BaseScriptProducer
    {
        public override string Name
        {
            get { return "HideObject"; }
        }

        public HideObjectProducer(Sprite sprite, System.Drawing.Color color)
            : base(sprite, color) { }

        public override WorldObject DoProduce()
        {
            // State 0 is "Hide".
            return new HideObject(icon, color, 0);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            var d = param.GetObject();

            // The saved integer indexes HideObject.states in the constructor, so a value outside 0
            // to 2 throws there.
            var node = new HideObject(icon, color, d.Get("state").GetInteger());
            // The targets are filled in after construction, into the node's second parameter.
            WorldObjectScriptNodeParameter.Deserialize(d.Get("object"),
                loader, (WorldObjectScriptNodeParameter)node.Parameters[1]);

            return node;
        }
    }
}
