/*
 * A debug script node watches one linked node and reports its value to the console and the chat
 * inspect log whenever the shown text changes. On machines that are not network clients, Update
 * calls FetchData each tick and compares the formatted text of the new value with the last one
 * through DataMessage. Only on a change does it store the new value and print "label: text". The
 * linked node may be a variable, counter, global flag setter or checker, or script shape.
 * Executing the node does nothing.
 */
using System;
using System.Drawing;
using System.Linq;
using TiltedEngine;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class Inspect : BaseScriptNode
    {
        /// <summary>
        /// This field holds the last reported value. It starts as null, which formats as "Null", so
        /// a watched value that is still null at first produces no message.
        /// </summary>
        private object data = null;

        public Inspect(Sprite icon, Color color, String name)
            : base(icon, color, false)
        {
            // Slot 0 is the watched node and slot 1 is the text label put in front of each
            // message.
            Parameters = new IScriptNodeParameter[] {
                new WorldObjectScriptNodeParameter("Node", ValidParam, 1),
                new StringScriptNodeParameter("Name", name) {}
            };
        }

        private bool ValidParam(WorldObject obj)
        {
            return obj is Variable || obj is Counter  || obj is SetGlobalFlag || obj is CheckGlobalFlag || obj is ScriptShape;
        }

        private object FetchData()
        {
            // Only the first linked node is read. With none linked the result is null.
            WorldObject node = ((WorldObjectScriptNodeParameter)Parameters[0]).Enumerate().FirstOrDefault();
            if (node == null)
            {
                return null;
            }

            if (node is Variable)
            {
                return ((Variable)node).Value;
            }
            else if (node is Counter)
            {
                return ((Counter)node).CounterNum;
            }
            else if (node is SetGlobalFlag || node is CheckGlobalFlag)
            {
                // Both flag node types keep the flag name in their first parameter. A name missing
                // from the global flag table reports null instead of throwing.
                string name = (string)((BaseScriptNode)node).Parameters[0].Value;
                if (!SetGlobalFlag.GlobalFlags.ContainsKey(name))
                {
                    return null;
                }
                return SetGlobalFlag.GlobalFlags[name];
            }
            else if (node is ScriptShape)
            {
                // For a shape the value is how many actors are currently colliding with it.
                return ((ScriptShape)node).collidingActors.Count;
            }
            return null;
        }

        private string DataMessage(object data)
        {
            // The result falls back to "Null" when there is no value or no linked node.
            String str = "Null";
            WorldObject node = ((WorldObjectScriptNodeParameter)Parameters[0]).Enumerate().FirstOrDefault();
            if (data != null && node != null)
            {
                if (node is ScriptShape)
                {
                    // Shape counts get a suffix, so 3 actors format as "3 inside".
                    str = data.ToString() + " inside";
                }
                else
                {
                    str = data.ToString();
                }
            }
            return str;
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            // Network clients skip the check, so only the host or a single-player game prints
            // inspect lines.
            if (!Networking.Network.IsClient)
            {
                Object newData = FetchData();

                // Values are compared as formatted text, not as objects. A boxed count that stays
                // 3 gives "3" both times and prints nothing, even though the boxes are different
                // objects.
                if (DataMessage(newData) != DataMessage(data))
                {
                    data = newData;
                    // With the label Door and two actors in a shape, the message is "Door: 2
                    // inside".
                    String message = (string)Parameters[1].Value + ": " + DataMessage(data);

                    Console.WriteLine(message);
                    global::ARPGGame.GUI.ChatWidget.AddInspectLine(message);
                }
            }
            return base.Update(ms, worldNode);
        }

		public override bool SyncExecution { get { return false; } }

		public override void OnExecute()
		{
		}

		public override SValue SerializeParameters()
		{
			SObject val = new SObject();
			val.Set("node", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[0]));
			// Only the label string is stored for slot 1, while slot 0 uses the shared
			// linked-object format.
			val.Set("name", (string)Parameters[1].Value);
			return val;
		}
    }

    public class InspectProducer : BaseScriptProducer
    {
        public override string Name { get { return "Inspect"; } }
        public InspectProducer(Sprite sprite, Color color)
            : base(sprite, color)
        {
        }
        public override WorldObject DoProduce()
        {
            // A node made without saved data starts with an empty label.
            return new Inspect(icon, color, "");
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject val = param.GetObject();
            // The label goes to the constructor, and the watched node is then deserialized into
            // the slot the constructor created.
            Inspect inspectNode = new Inspect(icon, color, val.Get("name").GetString());
            WorldObjectScriptNodeParameter.Deserialize(val.Get("node"), loader, (WorldObjectScriptNodeParameter)inspectNode.Parameters[0]);


            return inspectNode;
        }
    }
}
