/*
 * Script node that sets, clears or toggles a named boolean in a static dictionary shared by every
 * instance and read by CheckGlobalFlag. It reports SyncExecution as true and runs the same logic
 * in OnClientExecute, so executing on a client changes that process's dictionary too.
 */
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using TiltedEngine.WorldObjects.ScriptNodes;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class SetGlobalFlag : BaseScriptNode
    {
        public static Dictionary<string, bool> GlobalFlags = new Dictionary<string, bool>();

        public SetGlobalFlag(Sprite icon, Color color, string flag, int state)
            : base(icon, color, true)
        {
            // state indexes ToggleElement.states, so it must be a valid index into that array.
            this.Parameters = new IScriptNodeParameter[] {
                new StringScriptNodeParameter("Flag", flag),
                new MultiChoiceScriptNodeParameter("State", ToggleElement.states[state], ToggleElement.states)
            };
        }

        public override bool SyncExecution
        {
            get { return true; }
        }

        public override void OnExecute()
        {
            bool b;
            // A missing flag starts from false, so Toggle on an unknown name stores true.
            if (!GlobalFlags.TryGetValue((string)Parameters[0].Value, out b))
                b = false;
            switch ((string)Parameters[1].Value)
            {
                case "Enable":
                    b = true;
                    break;
                case "Disable":
                    b = false;
                    break;
                case "Toggle":
                    b = !b;
                    break;
            }
            // The key is written even when the state matched no case, storing the current or
            // default value unchanged.
            GlobalFlags[(string)Parameters[0].Value] = b;
        }

        public override void OnClientExecute()
        {
            OnExecute();
        }
        public override SValue SerializeParameters()
        {
            SObject so = new SObject();
            so.Set("flag", (string)Parameters[0].Value);
            // Saved as the state's index, which DoProduceWithParams passes back to the
            // constructor.
            so.Set("state", ToggleElement.StateFromString((string)Parameters[1].Value, ToggleElement.states));
            return so;
        }
    }

    public class SetGlobalFlagProducer : BaseScriptProducer
    {
        public override string Name
        {
            get { return "SetGlobalFlag"; }
        }

        public SetGlobalFlagProducer(Sprite sprite, Color color)
            : base(sprite, color)
        {
        }

        public override WorldObject DoProduce()
        {
            return new SetGlobalFlag(icon, color, "", 0);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject so = param.GetObject();
            SetGlobalFlag sgf = new SetGlobalFlag(icon, color, so.Get("flag").GetString(), so.Get("state").GetInteger());
            return sgf;
        }
    }
}
