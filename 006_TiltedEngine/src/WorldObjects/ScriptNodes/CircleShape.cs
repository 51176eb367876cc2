/*
 * A circular trigger area. Initialize builds a physics sensor circle from the Diameter parameter
 * and takes the ActorTypes bitfield as the actor filter that ScriptShape uses. In the editor, each
 * Update rebuilds the sensor when the diameter is edited and moves it to follow the node; in every
 * mode it then refreshes the colliding actors through UpdateActors. Its parameters serialize as an
 * object with diameter and types keys.
 */
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics.Contacts;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class CircleShape : ScriptShape
    {
        Body body;
        float diameterLastFrame;

        public override Body PhysicsBody { get { return body; } }

        public CircleShape(Sprite icon, System.Drawing.Color color, float diameter, int actorTypes)
            : base(icon, color)
        {
            Parameters = new IScriptNodeParameter[] {
                new FloatScriptNodeParameter("Diameter", diameter, 0f, 50f),
                new BitfieldScriptNodeParameter("ActorTypes", actorTypes, RectangleShape.aTypes)
            };
        }

        /// <summary>
        /// Must run before Update, which reads body and the filter. The sensor takes a radius, so a
        /// diameter of 3 gives a radius of 1.5.
        /// </summary>
        public override void Initialize(WorldNode world)
        {
            ActorFilter = (BitfieldScriptNodeParameter)Parameters[1];

            float diameter = (float)Parameters[0].Value;
            body = PhysicsSystem.CreateSensorBodyCircle(this, diameter / 2f);
            this.diameterLastFrame = diameter;
        }

        protected override void OnDestroy(TiltedEngine.WorldNodeLeaf worldNode)
        {
            PhysicsSystem.DestroyBody(body);
            base.OnDestroy(worldNode);
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            if (EnemyHiveMind.InEditor)
            {
                float nowDiameter = (float)Parameters[0].Value;
                // Compared against the value cached at the last rebuild, so the body is recreated
                // only when the diameter actually changes.
                if (nowDiameter != diameterLastFrame)
                {
                    if (body != null)
                    {
                        PhysicsSystem.DestroyBody(body);
                    }
                    body = PhysicsSystem.CreateSensorBodyCircle(this, nowDiameter / 2f);
                    diameterLastFrame = nowDiameter;
                }

                if (body.Position != Position)
                {
                    body.Position = Position;
                }
            }

            UpdateActors(ms);

            return base.Update(ms, worldNode);
        }

        /// <summary>
        /// These key names must match the ones CircleShapeProducer reads back.
        /// </summary>
        public override SValue SerializeParameters()
        {
            SObject obj = new SObject();

            obj.Set("diameter", SValue.FromFloat((float)Parameters[0].Value));
            obj.Set("types", SValue.FromInteger((int)Parameters[1].Value));

            return SValue.FromObject(obj);
        }
    }
}
