/*
 * A connectable script node that, when executed, removes every world object chosen in its Object
 * parameter from the base world. Script nodes themselves can't be chosen.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using System.Drawing;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class DestroyObject : BaseScriptNode
    {
        public DestroyObject(Sprite icon, Color color) 
            : base(icon, color, true)
        {
            Parameters = new IScriptNodeParameter[] {
                new WorldObjectScriptNodeParameter("Object",
                    ValidParam,
                    int.MaxValue)
            };
        }

        private bool ValidParam(WorldObject obj)
        {
            return !(obj is BaseScriptNode);
        }

        /// <summary>
        /// True, so a server broadcasts each run by NodeId; OnClientExecute performs the same
        /// removal.
        /// </summary>
        public override bool SyncExecution { get { return true; } }

        public override void OnExecute()
        {
            foreach (var obj in ((WorldObjectScriptNodeParameter)Parameters[0]).Enumerate())
            {
                EnemyHiveMind.Instance.BaseWorld.Remove(obj);
            }
        }

        public override void OnClientExecute()
        {
            OnExecute();
        }

        public override SValue SerializeParameters()
        {
            // Uses the same helper class that DestroyObjectProducer calls to read the parameter
            // back.
            return WorldObjectScriptNodeParameter.Serialize(((WorldObjectScriptNodeParameter)Parameters[0]));
        }
    }
}
