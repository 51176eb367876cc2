using OpenTK;
using OpenTK.Graphics.OpenGL;
using TiltedEngine.WorldObjects;
using System.Drawing;
using LidgrenNetwork = Lidgren.Network;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    /// <summary>
    /// A script node that only links other nodes and does nothing when executed.
    /// </summary>
    public class ScriptLink : BaseScriptNode
    {
        /// <summary>
        /// Initializes a new instance of the ScriptLink class.
        /// </summary>
        public ScriptLink(Sprite icon, Color color)
            : base(icon, color, true)
        {
        }

        /// <summary>
        /// Returns true if this action need to complete before the next is executed (after the delay).
        /// </summary>
        public override bool SyncExecution
        {
            // Always false, so the following node never waits on this one.
            get { return false; }
        }

        /// <summary>
        /// Called whenever the action should execute, after the execution delay has passed.
        /// </summary>
        public override void OnExecute()
        {
        }
    }
    /// <summary>
    /// Creates ScriptLink nodes. Both produce methods return the same node, and the loader
    /// parameters are ignored.
    /// </summary>
    public class ScriptLinkProducer : BaseScriptProducer
    {
        public override string Name { get { return "ScriptLink"; } }

        /// <summary>
        /// Initializes a new instance of the ScriptLinkProducer class.
        /// </summary>
        public ScriptLinkProducer(Sprite sprite, Color color)
            : base(sprite, color)
        {
        }
        public override WorldObject DoProduce()
        {
            return new ScriptLink(icon, color);
        }

        /// <summary>
        /// A link has no settings, so param and loader are not read.
        /// </summary>
        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            return new ScriptLink(icon, color);
        }
    }
}
