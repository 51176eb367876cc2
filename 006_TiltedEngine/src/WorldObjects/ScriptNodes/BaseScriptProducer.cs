/*
 * Common producer for script nodes: Produce and ProduceWithParams let a subclass build the node,
 * then place it at the given position and record this producer on it, so the object's ToString
 * reports the producer's Name.
 */
using TiltedEngine.WorldObjects.WorldObjectProducers;
using OpenTK;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public abstract class BaseScriptProducer : IWorldItemProducer
    {
        protected Sprite icon;
        protected System.Drawing.Color color;

        public BaseScriptProducer(Sprite sprite, System.Drawing.Color color)
        {
            this.icon = sprite;
            this.color = color;
        }

        public override string ToString()
        {
            return Name;
        }

        public abstract string Name { get; }
        public Sprite MinimapSprite { get { return null; } }

        public WorldObject Produce(Vector2 pos)
        {
            WorldObject obj = DoProduce();
            obj.Position = pos;
            obj.Producer = this;
            return obj;
        }

        /// <summary>
        /// The subclass decodes param. The producers shown expect the format that their node's
        /// SerializeParameters writes.
        /// </summary>
        public WorldObject ProduceWithParams(Vector2 pos, SValue param, WorldLoader loader)
        {
            WorldObject obj = DoProduceWithParams(param, loader);
            obj.Position = pos;
            obj.Producer = this;
            return obj;
        }

        public abstract WorldObject DoProduce();

        public abstract WorldObject DoProduceWithParams(SValue param, WorldLoader loader);
    }
}
