/*
 * Script node that compares one linked Variable with a fixed integer and then executes either the
 * On True or the On False list of script nodes. The comparison is picked by a string from the
 * compares array and is converted to its index when executing and when saving. The producer
 * restores the node from those indices and from the three linked-object lists.
 */
using System.Linq;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class CheckVariable : BaseScriptNode
    {
        /// <summary>
        /// Saved files hold indices into this array, so its order must stay stable.
        /// </summary>
        private static readonly string[] compares = new string[] { "Equal", "Greater", "Less", "GreaterOrEqual", "LessOrEqual", "NotEqual", "Divisible" };

        public CheckVariable(Sprite icon, System.Drawing.Color color, int cmpFunc, int cmpVal)
            : base(icon, color, true)
        {
            // Slots are read by position: 0 is the variable, 1 and 2 are the comparison, and 3 and
            // 4 are the branch targets, which accept only script nodes.
            Parameters = new IScriptNodeParameter[]
            {
                new WorldObjectScriptNodeParameter("Variable", ValidVariable, 1),
                new MultiChoiceScriptNodeParameter("Compare function", compares[cmpFunc], compares),
                new IntegerScriptNodeParameter("Compare value", cmpVal, int.MinValue, int.MaxValue),
                new WorldObjectScriptNodeParameter("On True", ValidParam, int.MaxValue),
                new WorldObjectScriptNodeParameter("On False", ValidParam, int.MaxValue)
            };
        }

        private bool ValidParam(WorldObject obj)
        {
            return obj is BaseScriptNode;
        }

        private bool ValidVariable(WorldObject obj)
        {
            return obj is Variable;
        }

        public override bool SyncExecution
        {
            get
            {
                return false;
            }
        }

        public override void OnExecute()
        {
            int cmpFunc = ToggleElement.StateFromString((string)Parameters[1].Value, compares);
            int cmpVal = (int)Parameters[2].Value;
            bool result = false;

            // Only the first linked object is used, and First throws if none is linked.
            Variable var = (Variable)((WorldObjectScriptNodeParameter)Parameters[0]).Enumerate().First();
            // The variable is always the left operand: Greater with compare value 5 is true for a
            // variable holding 6.
            switch (cmpFunc)
            {
                case 0:
                    result = var.Value == cmpVal;
                    break;
                case 1:
                    result = var.Value > cmpVal;
                    break;
                case 2:
                    result = var.Value < cmpVal;
                    break;
                case 3:
                    result = var.Value >= cmpVal;
                    break;
                case 4:
                    result = var.Value <= cmpVal;
                    break;
                case 5:
                    result = var.Value != cmpVal;
                    break;
                case 6:
                    // Divisible stays false when the compare value is 0, so no division by zero
                    // occurs. Otherwise 12 with 4 leaves remainder 0 and gives true, while 10 with
                    // 4 leaves 2 and gives false.
                    if (cmpVal != 0)
                    {
                        result = var.Value % cmpVal == 0;
                    }
                    break;
            }

            // Exactly one branch runs, and an empty branch list does nothing.
            WorldObjectScriptNodeParameter output = (WorldObjectScriptNodeParameter)Parameters[result ? 3 : 4];

            // Targets run in the order the parameter enumerates them, each through its own
            // Execute.
            foreach (var item in output.Enumerate())
            {
                ((BaseScriptNode)item).Execute();
            }
        }

        public override SValue SerializeParameters()
        {
            SObject o = new SObject();
            o.Set("vars", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[0]));
            o.Set("cmp-func", (SValue)ToggleElement.StateFromString((string)Parameters[1].Value, compares));
            o.Set("cmp-val", (SValue)((int)Parameters[2].Value));
            o.Set("on-true", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[3]));
            o.Set("on-false", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[4]));
            return o;
        }
    }

    public class CheckVariableProducer : BaseScriptProducer
    {
        public override string Name { get { return "CheckVariable"; } }

        public CheckVariableProducer(Sprite sprite, System.Drawing.Color color)
            : base(sprite, color)
        { }

        public override WorldObject DoProduce()
        {
            // Defaults to Equal against 0 with nothing linked.
            return new CheckVariable(icon, color, 0, 0);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject o = param.GetObject();
            var node = new CheckVariable(icon, color, o.Get("cmp-func").GetInteger(), o.Get("cmp-val").GetInteger());
            WorldObjectScriptNodeParameter.Deserialize(o.Get("vars"), loader, (WorldObjectScriptNodeParameter)node.Parameters[0]);
            // Each linked list is restored from its own key through the same loader.
            WorldObjectScriptNodeParameter.Deserialize(o.Get("on-true"), loader, (WorldObjectScriptNodeParameter)node.Parameters[3]);
            WorldObjectScriptNodeParameter.Deserialize(o.Get("on-false"), loader, (WorldObjectScriptNodeParameter)node.Parameters[4]);
            return node;
        }
    }
}
