/*
 * Script node that enables, disables or flips the Enabled flag of each linked script node when
 * executed. Its first parameter is a multiple-choice string from states, saved as its index; its
 * second is a list of script nodes. SerializeParameters turns the chosen string into an index with
 * StateFromString, and the producer turns that index back into the string.
 */
using System.Drawing;
using TiltedEngine.WorldObjects.ScriptNodes;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class ToggleElement : BaseScriptNode
    {
        /// <summary>
        /// The order fixes the saved integer codes: 0 Enable, 1 Disable, 2 Toggle.
        /// </summary>
        public static readonly string[] states = {"Enable", "Disable", "Toggle"};

        public ToggleElement(Sprite icon, Color color, int state)
            : base(icon, color, true)
        {
            // state must be 0, 1 or 2, or indexing states throws IndexOutOfRangeException.
            Parameters = new IScriptNodeParameter[]
                {
                    new MultiChoiceScriptNodeParameter("State", states[state], states),
                    new WorldObjectScriptNodeParameter("Element", ValidParam, int.MaxValue)
                };
        }

        private bool ValidParam(WorldObject obj)
        {
            // Only BaseScriptNode objects are admitted, which the casts in OnExecute rely on.
            return obj is BaseScriptNode;
        }

        public override bool SyncExecution { get { return false; } }

        public override void OnExecute()
        {
            // A value other than the three strings matches no case and changes nothing.
            switch ((string) Parameters[0].Value)
            {
                case "Enable":
                    foreach (var element in ((WorldObjectScriptNodeParameter) Parameters[1]).Enumerate())
                        ((BaseScriptNode) element).Enabled = true;
                    break;

                case "Disable":
                    foreach (var element in ((WorldObjectScriptNodeParameter) Parameters[1]).Enumerate())
                        ((BaseScriptNode) element).Enabled = false;
                    break;

                case "Toggle":
                    // Each element is flipped on its own, so elements that start in different
                    // states stay different.
                    foreach (var element in ((WorldObjectScriptNodeParameter) Parameters[1]).Enumerate())
                        ((BaseScriptNode) element).Enabled = !((BaseScriptNode) element).Enabled;
                    break;
            }
        }

        public override SValue SerializeParameters()
        {
            var obj = new SObject();
            obj.Set("state", StateFromString((string) Parameters[0].Value, states));
            obj.Set("element", WorldObjectScriptNodeParameter.Serialize(((WorldObjectScriptNodeParameter) Parameters[1])));
            return obj;
        }

        /// <summary>
        /// Linear, case-sensitive search that returns the first match. For example, "Toggle" gives
        /// 2, and an unmatched string gives 0, the same as Enable.
        /// </summary>
        public static int StateFromString(string str, string[] states)
        {
            for (int i = 0; i < states.Length; ++i)
            {
                if (str == states[i])
                    return i;
            }
            return 0;
        }
    }

    public class ToggleElementProducer : BaseScriptProducer
    {
        public override string Name { get { return "ToggleElement"; } }

        public ToggleElementProducer(Sprite sprite, Color color)
            : base(sprite, color)
        {
        }

        public override WorldObject DoProduce()
        {
            return new ToggleElement(this.icon, this.color, 0);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            var coords = param.GetObject();

            // Reads back the index that SerializeParameters stored.
            var result = new ToggleElement(this.icon, this.color, coords.Get("state").GetInteger());
            WorldObjectScriptNodeParameter.Deserialize(coords.Get("element"), loader, (WorldObjectScriptNodeParameter) result.Parameters[1]);
            return result;
        }
    }
}
