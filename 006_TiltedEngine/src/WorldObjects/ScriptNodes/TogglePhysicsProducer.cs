/*
 * Creates TogglePhysics script nodes under the name "TogglePhysics", either with state 0 or from
 * saved data. In saved data, "state" sets the state and the "doodad" entry is deserialized through
 * the loader into the node's second parameter.
 */
namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class TogglePhysicsProducer : BaseScriptProducer
    {
        public override string Name
        {
            get { return "TogglePhysics"; }
        }

        public TogglePhysicsProducer(Sprite sprite, System.Drawing.Color color)
            : base(sprite, color) { }

        public override WorldObject DoProduce()
        {
            return new TogglePhysics(icon, color, 0);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            var d = param.GetObject();

            var g = new TogglePhysics(icon, color, d.Get("state").GetInteger());
            WorldObjectScriptNodeParameter.Deserialize(d.Get("doodad"),
                loader, (WorldObjectScriptNodeParameter)g.Parameters[1]);

            return g;
        }
    }
}
