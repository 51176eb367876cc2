/*
 * Script shape that keeps a rectangular physics sensor sized from its Width and Height parameters
 * and filters actors by an ActorTypes bitfield. Initialize reads the parameters, sets ActorFilter
 * and creates the sensor body; OnDestroy destroys it. In the editor, Update rebuilds the body
 * whenever the size parameters change and keeps it at the shape's Position. Every Update then
 * calls UpdateActors before the base update. The producer and SerializeParameters share the keys
 * w, h and types.
 */
using System.Drawing;
using FarseerPhysics.Dynamics;
using TiltedEngine.WorldObjects.ScriptNodes;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class RectangleShape : ScriptShape
    {
        /// <summary>
        /// Labels for the bitfield, in the same order as the first four ActorCategory members.
        /// </summary>
        public static readonly string[] aTypes = {"Player", "Enemy", "Allied", "Neutral"};
        private Body body;
        /// <summary>
        /// Size the current body was built with; the editor uses it to detect edits.
        /// </summary>
        private float widthLastFrame;
        private float heightLastFrame;

        public override Body PhysicsBody{ get{return this.body;}}

        public RectangleShape(Sprite icon, Color color, float width, float height, int actorTypes)
            : base(icon, color)
        {
            // Width and Height are limited to 0–50 by their parameter objects. Later code unboxes
            // them as float, so Value must stay a boxed float.
            this.Parameters = new IScriptNodeParameter[]
                {
                    new FloatScriptNodeParameter("Width", width, 0, 50),
                    new FloatScriptNodeParameter("Height", height, 0, 50),
                    new BitfieldScriptNodeParameter("ActorTypes", actorTypes, aTypes)
                };
        }

        public override void Initialize(WorldNode world)
        {
            this.ActorFilter = (BitfieldScriptNodeParameter) this.Parameters[2];

            var width = (float)this.Parameters[0].Value;
            var height = (float)this.Parameters[1].Value;
            // Must run before Update in the editor, which reads body.Position.
            this.body = PhysicsSystem.CreateSensorBodyRectangle(this, width, height);
            this.widthLastFrame = width;
            this.heightLastFrame = height;
        }

        protected override void OnDestroy(WorldNodeLeaf worldNode)
        {
            PhysicsSystem.DestroyBody(this.body);
            base.OnDestroy(worldNode);
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            if (EnemyHiveMind.InEditor)
            {
                var width = (float)this.Parameters[0].Value;
                var height = (float)this.Parameters[1].Value;
                // Floats are compared exactly, so any change to either value rebuilds the sensor.
                if (width != this.widthLastFrame || height != this.heightLastFrame)
                {
                    // The old body is destroyed before the new one is made, so each shape has one
                    // sensor.
                    if (this.body != null)
                        PhysicsSystem.DestroyBody(this.body);
                    this.body = PhysicsSystem.CreateSensorBodyRectangle(this, width, height);
                    this.widthLastFrame = width;
                    this.heightLastFrame = height;
                }
                // Keeps the sensor under the shape as it is moved in the editor.
                if (this.body.Position != this.Position)
                
                    this.body.Position = this.Position;

            }

            this.UpdateActors(ms);
            return base.Update(ms, worldNode);
        }

        public override SValue SerializeParameters()
        {
            var val = new SObject();
            val.Set("w", SValue.FromFloat((float)Parameters[0].Value));
            val.Set("h", SValue.FromFloat((float)Parameters[1].Value));
            val.Set("types", SValue.FromInteger((int)Parameters[2].Value));
            return SValue.FromObject(val);
        }
    }

    public class RectangleShapeProducer : BaseScriptProducer
    {
        public override string Name { get { return "RectangleShape"; } }

        public RectangleShapeProducer(Sprite sprite, Color color)
            : base(sprite, color)
        {
        }

        public override WorldObject DoProduce()
        {
            // Default 1×1 rectangle with types 15, which has the four lowest bits set, as many as
            // aTypes has names.
            return new RectangleShape(this.icon, this.color, 1, 1, 15);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            var coords = param.GetObject();
            var types = coords.Get("types");
            // A types value that is not an integer falls back to 15.
            return new RectangleShape(this.icon, this.color, coords.Get("w").GetFloat(), coords.Get("h").GetFloat(), types.Type == SValueType.Integer ? types.GetInteger() : 15);
        }
    }
}
