/*
 * A script node that only holds an integer: Initialize copies the configured initial value into
 * Value, execution does nothing, and save and load persist the current Value. Its producer builds
 * it with 0 or from serialized parameters.
 */
using System;
using System.Drawing;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class Variable : BaseScriptNode
    {
        public int Value;

        public Variable(Sprite icon, Color color, int startVal)
            : base(icon, color, false)
        {
            // Any int is accepted, including negative values.
            Parameters = new IScriptNodeParameter[]
            {
                new IntegerScriptNodeParameter("Initial value", startVal, int.MinValue, Int32.MaxValue),
            };
        }

        public override void Initialize(WorldNode world)
        {
            Value = (int)Parameters[0].Value;
        }

        public override bool SyncExecution
        {
            get { return false; }
        }

        public override void OnExecute()
        {
            //do nothing
        }

        /// <summary>
        /// Serializes as a bare integer rather than an object, which is why DoProduceWithParams
        /// calls param.GetInteger() directly.
        /// </summary>
        public override SValue SerializeParameters()
        {
            return (int)Parameters[0].Value;
        }

        public override void DoSave(SObject save)
        {
            save["value"] = Value;
        }

        public override void DoLoad(SObject save)
        {
            Value = save["value"].GetInteger();
        }
    }

    public class VariableProducer : BaseScriptProducer
    {
        public override string Name
        {
            get { return "Variable"; }
        }

        public VariableProducer(Sprite sprite, Color color)
            : base(sprite, color)
        {

        }

        public override WorldObject DoProduce()
        {
            return new Variable(icon, color, 0);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            return new Variable(icon, color, param.GetInteger());
        }
    }
}
