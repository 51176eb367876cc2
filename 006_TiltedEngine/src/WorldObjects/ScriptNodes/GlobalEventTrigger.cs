/*
 * Links script nodes to named global events in both directions. When its subscribed event fires,
 * the node runs its connections; when it is executed from elsewhere, it fires the event chosen in
 * its parameter.
 */
using OpenTK;
using System.Drawing;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class GlobalEventTrigger : BaseScriptNode
    {
        private string eventId;
        private bool shouldFire;

        public GlobalEventTrigger(Sprite icon, Color color, string evnt) 
            : base(icon, color, true)
        {
            Parameters = new IScriptNodeParameter[] {
                new MultiChoiceScriptNodeParameter("Event", evnt, EventSystem.Instance.GameEvents)
            };

            this.shouldFire = true;
            this.eventId = evnt;

            // Subscribes with the constructor's event name. Later edits to the parameter change
            // only which event OnExecute fires.
            EventSystem.Instance.Subscibe(eventId, EventFired);
        }

        private void EventFired()
        {
            // Clearing shouldFire during this Execute keeps OnExecute from firing the event that
            // just arrived, while the connections still run.
            shouldFire = false;
            Execute();
            shouldFire = true;
        }

        public override bool SyncExecution { get { return false; } }

        public override void OnExecute()
        {
            if (shouldFire) EventSystem.Instance.FireEvent((string)Parameters[0].Value);
        }

        public override SValue SerializeParameters()
        {
            return SValue.FromString((string)Parameters[0].Value);
        }
    }
}
