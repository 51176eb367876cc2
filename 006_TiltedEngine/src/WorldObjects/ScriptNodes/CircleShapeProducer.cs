/*
 * Creates CircleShape nodes with a default diameter of 1 and actor types 15. It loads them either
 * from a bare float or from an object with diameter and types keys.
 */
using System;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using OpenTK;
using System.Drawing;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class CircleShapeProducer : BaseScriptProducer
    {
        public override string Name { get { return "CircleShape"; } }

        public CircleShapeProducer(Sprite sprite, System.Drawing.Color color)
            : base(sprite, color)
        {
        }

        public override WorldObject DoProduce()
        {
            return new CircleShape(icon, color, 1f, 15);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            // A float param holds only the diameter, so the actor types fall back to the default.
            if (param.Type == SValueType.Float)
            {
                // Support old format
                return new CircleShape(icon, color, param.GetFloat(), 15); // 15 == ALL
            }
            
            SObject obj = param.GetObject();
            return new CircleShape(icon, color, 
                obj.Get("diameter").GetFloat(), obj.Get("types").GetInteger());
        }
    }
}
