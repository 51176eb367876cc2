/*
 * A script node that, when executed, attaches a copy of a chosen sprite to every world object in
 * its "Attach to" parameter. It does so through ObjectAttachedEffect, using the node's layer,
 * looping flag and Y offset. Parameters are positional: 0 is the sprite name, 1 the layer, 2
 * looping, 3 the targets and 4 the Y offset. Initialize, OnExecute, SerializeParameters and the
 * producer all index them that way. Clients run the same placement. Play and Stop separately
 * manage one unattached WorldEffect at the node's own position.
 */
namespace ARPGGame.ScriptNodes
{
    using System.Drawing;
    using OpenTK;
    using TiltedEngine;
    using TiltedEngine.WorldObjects;
    using TiltedEngine.WorldObjects.ScriptNodes;

    public class PlayAttachedEffect : BaseScriptNode, IPlayableScriptNode
    {
        ResourceBank res;
        Sprite effectSpr;
        WorldNode worldNode;
        WorldEffect playing;

        public PlayAttachedEffect(Sprite icon, Color color, ResourceBank res, string obj, int layer, bool looping, Vector2 offset)
            : base(icon, color, true)
        {
            this.res = res;
            Parameters = new IScriptNodeParameter[]
            {
                new MultiChoiceScriptNodeParameter("Sprite", obj, res.GetAllSpriteNames()),
                new IntegerScriptNodeParameter("Layer", layer, -100, 1000),
                new BooleanScriptNodeParameter("Looping", looping),
                new WorldObjectScriptNodeParameter("Attach to", ValidParam, int.MaxValue),
                new FloatScriptNodeParameter("Y Offset", offset.Y, -10, 10)
            };
        }

        /// <summary>
        /// Script nodes cannot be picked as attachment targets.
        /// </summary>
        bool ValidParam(WorldObject obj)
        {
            return !(obj is BaseScriptNode);
        }

        public override void Initialize(WorldNode world)
        {
            this.worldNode = world;
            // The sprite is looked up once here; a later change to parameter 0 is not used by
            // OnExecute until Initialize runs again.
            this.effectSpr = res.GetSprite((string)Parameters[0].Value);
        }

        public override bool SyncExecution { get { return true; } }
        public override void OnExecute()
        {
            foreach (var worldObject in ((WorldObjectScriptNodeParameter)Parameters[3]).Enumerate())
            {
                Vector2 offset = new Vector2(0, (float)Parameters[4].Value);
                // Each target gets its own sprite copy, so animations run separately. The effect
                // is placed at the node's position, but it reports its position as the target's
                // plus the offset.
                ObjectAttachedEffect playing = new ObjectAttachedEffect(worldObject, offset, (string)Parameters[0].Value, effectSpr.Copy(), (bool)Parameters[2].Value, (int)Parameters[1].Value);
                worldNode.Place(Position.X, Position.Y, playing, false);
            }
        }
        public override void OnClientExecute()
        {
            this.OnExecute();
        }

        public override SValue SerializeParameters()
        {
            SObject p = new SObject();
            p.Set("effect", (string)Parameters[0].Value);
            p.Set("layer", (int)Parameters[1].Value);
            p.Set("looping", (bool)Parameters[2].Value);
            p.Set("objects", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[3]));
            p.Set("y-offset", (float)Parameters[4].Value);
            return p;
        }

        public void Play(WorldNode node, bool looping)
        {
            Sprite sprite = res.GetSprite((string)Parameters[0].Value);
            if (sprite == null)
                return;

            // Play's looping argument is separate from parameter 2. When true, it sets 60000 ms of
            // playtime; otherwise the playtime stays as WorldEffect sets it.
            playing = new WorldEffect(Position, sprite.Copy(), (int)Parameters[1].Value);
            node.Place(Position.X, Position.Y, playing, false);
            if (looping)
                playing.SetPlaytime(60000);
        }

        /// <summary>
        /// Only the most recent Play is tracked, so earlier effects from repeated Play calls are
        /// not stopped here.
        /// </summary>
        public void Stop(WorldNode node)
        {
            if (playing != null)
                playing.Stop();
            playing = null;
        }
    }
}
