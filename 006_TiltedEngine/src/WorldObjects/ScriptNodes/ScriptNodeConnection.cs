namespace TiltedEngine.WorldObjects.ScriptNodes
{
    /// <summary>
    /// An outgoing link of a script node. A Delay of 0 runs the target at once, any other delay
    /// (in ms) queues it in the event system.
    /// </summary>
    public class ScriptNodeConnection
    {
        public BaseScriptNode ScriptNode { get; private set; }
        public int Delay { get; set; }

        public ScriptNodeConnection(BaseScriptNode target, int delay)
        {
            ScriptNode = target;
            Delay = delay;
        }

        /// <summary>
        /// Shown in the editor's connection list.
        /// </summary>
        public override string ToString()
        {
            return ScriptNode + " #" + ScriptNode.NodeId;
        }
    }
}
