/*
 * A script node that changes every player's money with one operation chosen from set, add,
 * subtract, multiply or divide, using a float value limited to plus or minus 100000. The operation
 * is stored as a choice string and turned back into its index on execution and on serialization.
 * The producer rebuilds nodes from saved parameters, accepting the value as either an integer or a
 * float.
 */
using System.Drawing;
using ARPGGame.Networking;
using TiltedEngine;
using TiltedEngine.Networking;
using TiltedEngine.WorldObjects.ScriptNodes;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace ARPGGame.ScriptNodes
{
    public class ChangeMoney : BaseScriptNode
    {
        /// <summary>
        /// A saved "mod" is an index into this array, so the array's order fixes the meaning of
        /// stored numbers from 0 to 4.
        /// </summary>
        private static readonly string[] modifiers = new[] { "Set", "Add", "Subtract", "Multiply", "Divide" };

        public ChangeMoney(Sprite icon, Color color, int mod, float value)
            : base(icon, color, true)
        {
            // The mod value indexes modifiers directly, so it must be between 0 and 4.
            Parameters = new IScriptNodeParameter[] { new MultiChoiceScriptNodeParameter("Change", modifiers[mod], modifiers),
                                 new FloatScriptNodeParameter("Value", value, -100000, 100000)
            };
        }

        public override bool SyncExecution
        {
            get { return false; }
        }

        public override void OnExecute()
        {
            // The chosen string is converted back to its index, which picks the case below.
            var typ = ToggleElement.StateFromString((string)Parameters[0].Value, modifiers);
            float value = (float)Parameters[1].Value;
            foreach (PlayerInfo plr in GameBase.Instance.Players)
            {
                switch (typ)
                {
                    case 0:
                        // Casting truncates toward zero. Set or add with 2.7 uses 2, while
                        // multiplying 100 by 1.5 gives 150, because the product is computed before
                        // the cast.
                        plr.Money = (int)value;
                        break;
                    case 1:
                        plr.Money += (int)value;
                        break;
                    case 2:
                        plr.Money -= (int)value;
                        break;
                    case 3:
                        plr.Money = (int)(plr.Money * value);
                        break;
                    case 4:
                        // A zero divisor leaves money unchanged.
                        if (value != 0)
                            plr.Money = (int)(plr.Money / value);
                        break;
                }
            }
        }

        /// <summary>
        /// Only the index and the float are saved, which is the pair the producer reads back.
        /// </summary>
        public override SValue SerializeParameters()
        {
            SObject r = new SObject();
            r.Set("mod", ToggleElement.StateFromString((string)Parameters[0].Value, modifiers));
            r.Set("value", (float)Parameters[1].Value);
            return r;
        }
    }

    public class ChangeMoneyProducer : BaseScriptProducer
    {
        public override string Name
        {
            get { return "ChangeMoney"; }
        }

        public ChangeMoneyProducer(Sprite sprite, Color color)
            : base(sprite, color)
        {

        }

        public override TiltedEngine.WorldObjects.WorldObject DoProduce()
        {
            // A fresh node starts as "Set" with a value of 0.
            return new ChangeMoney(icon, color, 0, 0);
        }

        public override TiltedEngine.WorldObjects.WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject obj = param.GetObject();
            float value;
            // Accepting an integer as well as a float lets values stored as whole numbers load
            // without a float read.
            if (obj.Get("value").Type == SValueType.Integer)
            {
                value = obj.Get("value").GetInteger();
            }
            else
            {
                value = obj.Get("value").GetFloat();
            }
            return new ChangeMoney(icon, color, obj.Get("mod").GetInteger(), value);
        }
    }
}
