/*
 * Script node that applies one arithmetic operation with a fixed integer operand to every linked
 * Variable. The operation and the rounding are kept as strings in multi-choice parameters. They
 * are turned back into indices into the static arrays both when executing and when saving. The
 * producer rebuilds a node from those saved indices plus the linked objects.
 */
using System;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class ChangeVariable : BaseScriptNode
    {
        /// <summary>
        /// Saved files store positions in these arrays, so reordering or inserting entries changes
        /// the meaning of existing saves.
        /// </summary>
        private static readonly string[] modifiers = new string[] { "Set", "Add", "Subtract", "Multiply", "Divide", "Exponent" };
        private static readonly string[] roundings = new string[] { "Nearest", "Down", "Up" };

        public ChangeVariable(Sprite icon, System.Drawing.Color color, int mod, int round, int value)
            : base(icon, color, true)
        {
            // Parameter order is fixed: OnExecute and SerializeParameters read slots 0 to 3 by
            // position.
            Parameters = new IScriptNodeParameter[]
            {
                new WorldObjectScriptNodeParameter("Variables", ValidParam, int.MaxValue),
                new MultiChoiceScriptNodeParameter("Change", modifiers[mod], modifiers),
                new MultiChoiceScriptNodeParameter("Rounding", roundings[round], roundings),
                new IntegerScriptNodeParameter("Value", value, int.MinValue, int.MaxValue)
            };
        }

        /// <summary>
        /// Filter for the Variables parameter, which accepts only Variable objects.
        /// </summary>
        private bool ValidParam(WorldObject obj)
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
            int mod = ToggleElement.StateFromString((string)Parameters[1].Value, modifiers);
            int round = ToggleElement.StateFromString((string)Parameters[2].Value, roundings);
            int val = (int)Parameters[3].Value;

            Func<double, double> roundingFunc;
            // Rounding affects only Divide and Exponent; any index other than 1 or 2 uses
            // Math.Round, which rounds halves to even.
            switch (round)
            {
                default:
                    roundingFunc = Math.Round;
                    break;
                case 1:
                    roundingFunc = Math.Floor;
                    break;
                case 2:
                    roundingFunc = Math.Ceiling;
                    break;
            }

            foreach (var item in ((WorldObjectScriptNodeParameter)Parameters[0]).Enumerate())
            {
                Variable var = (Variable)item;

                // Set, Add, Subtract and Multiply use integer arithmetic directly. Dividing 5 by 2
                // gives 2.5, which becomes 2 with Nearest or Down and 3 with Up. Raising 2 to -1
                // gives 0.5, which becomes 0 with Nearest, 0 with Down and 1 with Up.
                switch (mod)
                {
                    case 0:
                        var.Value = val;
                        break;
                    case 1:
                        var.Value += val;
                        break;
                    case 2:
                        var.Value -= val;
                        break;
                    case 3:
                        var.Value *= val;
                        break;
                    case 4:
                        var.Value = (int)roundingFunc((double)var.Value / (double)val);
                        break;
                    case 5:
                        var.Value = (int)roundingFunc(Math.Pow((double)var.Value, (double)val));
                        break;
                }
            }
        }

        public override SValue SerializeParameters()
        {
            SObject o = new SObject();
            o.Set("vars", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[0]));
            // Stored as indices, not the displayed strings.
            o.Set("mod", (SValue)ToggleElement.StateFromString((string)Parameters[1].Value, modifiers));
            o.Set("round", (SValue)ToggleElement.StateFromString((string)Parameters[2].Value, roundings));
            o.Set("value", (SValue)(int)Parameters[3].Value);
            return o;
        }
    }

    public class ChangeVariableProducer : BaseScriptProducer
    {
        public override string Name { get { return "ChangeVariable"; } }

        public ChangeVariableProducer(Sprite sprite, System.Drawing.Color color)
            : base(sprite, color)
        { }

        public override WorldObject DoProduce()
        {
            // A new node defaults to Set, Nearest and value 0, with no variables linked.
            return new ChangeVariable(icon, color, 0, 0, 0);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject o =param.GetObject() ;
            // An index outside the arrays makes the constructor throw IndexOutOfRangeException.
            var node = new ChangeVariable(icon, color, o.Get("mod").GetInteger(), o.Get("round").GetInteger(), o.Get("value").GetInteger());
            WorldObjectScriptNodeParameter.Deserialize(o.Get("vars"), loader, (WorldObjectScriptNodeParameter)node.Parameters[0]);
            return node;
        }
    }
}
