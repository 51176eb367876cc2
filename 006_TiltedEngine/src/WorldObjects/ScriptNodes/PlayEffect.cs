/*
 * Script node that spawns a sprite effect at its position. On execution it places the effect on
 * the root of the world tree at the chosen layer, and because SyncExecution is true it does the
 * same on clients. Play and Stop offer a separate path that places or stops one tracked effect in
 * a given node.
 */
using TiltedEngine.Drawing;
using OpenTK.Input;
using OpenTK.Graphics.OpenGL;
using System.Drawing;
using OpenTK;
using System.Xml.XPath;
using FarseerPhysics.Collision.Shapes;
using TiltedEngine.Audio;
using System.Xml.Linq;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class PlayEffect : BaseScriptNode, IPlayableScriptNode
    {
        private ResourceBank res;
        private Sprite effectSpr;

        public PlayEffect(Sprite icon, Color color, ResourceBank res, string obj, int layer) : base(icon, color, true)
        {
            this.res = res;
            Parameters = new IScriptNodeParameter[]
            {
                new MultiChoiceScriptNodeParameter("Sprite", obj, res.GetAllSpriteNames()),
                new IntegerScriptNodeParameter("Layer", layer, -100, 1000)
            };
        }

        private WorldNode worldNode;
        public override void Initialize(WorldNode world)
        {
            worldNode = world;
            // The sprite is resolved once here, so OnExecute uses whatever name was selected at
            // initialization.
            effectSpr = res.GetSprite((string)Parameters[0].Value);
        }

        public override bool SyncExecution { get { return true; } }
        public override void OnExecute() 
        {
            // Walks up to the root and keeps it in worldNode, so later executions start at the
            // root.
            while (worldNode.Parent != null)
            {
                worldNode = worldNode.Parent;
            }
            // Each execution gets its own Copy() of the sprite rather than the shared effectSpr.
            WorldEffect effect = new WorldEffect(this.Position, effectSpr.Copy(), (int)Parameters[1].Value);
            worldNode.Place(Position.X, Position.Y, effect, false);
        }

        public override void OnClientExecute()
        {
            OnExecute();
        }

        public override SValue SerializeParameters()
        {
            SObject soundSrc = new SObject();
            soundSrc.Set("effect", (string)Parameters[0].Value);
            soundSrc.Set("layer", (int)Parameters[1].Value);
            return soundSrc;
        }

        private WorldEffect playing; 

        /// <summary>
        /// Unlike OnExecute, this looks the sprite up on every call, does nothing if the name is
        /// unknown and uses layer 20 instead of the Layer parameter. Looping extends the playtime
        /// to 60000 ms.
        /// </summary>
        public void Play(WorldNode node, bool looping)
        {
            Sprite spr = res.GetSprite((string)Parameters[0].Value);
            if(spr != null)
            {
                playing = new WorldEffect(Position, spr.Copy(), 20);
                node.Place(Position.X, Position.Y, playing);
                if (looping)
                {
                    playing.SetPlaytime(60000);
                }
            }
        }

        /// <summary>
        /// Only the most recent effect from Play is tracked; an earlier one is not stopped.
        /// </summary>
        public void Stop(WorldNode node)
        {
            if(playing != null)
            {
                playing.Stop();
            }
            playing = null;
        }
    }
}
