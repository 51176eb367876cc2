/*
 * A world object backed by a Farseer body, whose collision, hit, update, layer and destruction
 * handling are handed to an IWorldItemBehavior. Position reads and writes the body directly. Size
 * and bounds are rebuilt from the sprite whenever its animation reports a change. Destroy only
 * marks the item, and the next Update then reports true. OnDestroy runs the behaviour hook and
 * spawns the destruction effect, and Dispose removes the body.
 */
using System.Drawing;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Common;
using FarseerPhysics.Factories;
using OpenTK;
using TiltedEngine.WorldObjects.WorldItemBehaviors;

namespace TiltedEngine.WorldObjects
{
    public class WorldItem : WorldObject
    {
        public override System.Drawing.RectangleF Size
        {
            get { return size; }
        }
        public override System.Drawing.RectangleF Bounds
        {
            get { return bounds; }
        }
        public override int Layer
        {
            get { return Behavior.Layer; }
        }
        public override System.Drawing.Color SpriteColor
        {
            get
            {
                return Color.White;
            }
        }
        public override OpenTK.Vector2 Position
        {
            get
            {
                return body.Position;
            }
            set
            {
                body.Position = value;
            }
        }
        public override Sprite Sprite
        {
            get { return sprite; }
        }
        public override ShadowShape[] Shadows
        {
            get { return shadows; }
        }
        public override FarseerPhysics.Dynamics.Body PhysicsBody
        {
            get { return body; }
        }

        private RectangleF size;
        private RectangleF bounds;
        private Sprite destroySprite;

        public IWorldItemBehavior Behavior
        {
            get;
            private set;
        }
        public Sprite sprite;
        private ShadowShape[] shadows;
        private Light light;
        public override Light Light
        {
            get { return light; }
        }
        private bool destroyed;

        private Body body;

        public WorldItem(Sprite sprite, Sprite destroySprite, IWorldItemBehavior behavior, CollisionModel collision, ShadowShape[] shadows, Light light)
        {
            this.sprite = sprite;
            this.destroySprite = destroySprite;
            // Size and bounds stay empty rectangles until the first sprite update that reports a
            // change.
            this.size = new RectangleF(0, 0, 0, 0);
            this.bounds = new RectangleF(0, 0, 0, 0);
            this.shadows = shadows;
            this.destroyed = false;
            this.Behavior = behavior;
            this.light = light;
            body = PhysicsSystem.CreateItemBody(this, collision);
        }

        public bool OnCollision(WorldActor actor)
        {
            return Behavior.OnCollision(actor, this);
        }

        public void OnSeparation(WorldActor actor)
        {
            Behavior.OnSeparation(actor, this);
        }

        protected override bool OnHit(WorldObject attacker, int dmg, object hitEffect)
        {
            return Behavior.OnHit(attacker, this, dmg);
        }

        public void Destroy()
        {
            destroyed = true;
        }

        public override void Activate() { }
        public override void Deactivate() { }
        protected override void OnDestroy(WorldNodeLeaf worldNode)
        {
            Behavior.OnDestroy(worldNode, this);
            // The effect is placed at the item's current body position on the item's layer, and
            // only when a destroy sprite was given.
            if (destroySprite != null)
                worldNode.Place(Position.X, Position.Y, new WorldEffect(Position, destroySprite, Layer), false);
        }

        public override void Dispose()
        {
            PhysicsSystem.DestroyBody(body);
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            if (sprite.Update(ms))
            {
                // Origin and frame are scaled together: a 32 by 16 frame at scale 2 gives a size
                // of 64 by 32, offset by twice the origin.
                size.X = sprite.Origin.X * sprite.Scale;
                size.Y = sprite.Origin.Y * sprite.Scale;
                size.Width = sprite.Frame.Width * sprite.Scale;
                size.Height = sprite.Frame.Height * sprite.Scale;
                // Bounds are recomputed from the new size together with the shadows and light.
                bounds = WorldDoodad.SetBounds(size, bounds, shadows, light);
            }
            // Once the item is destroyed, the short-circuit skips the behaviour's OnUpdate and
            // true is returned.
            return (destroyed || Behavior.OnUpdate(ms, worldNode, this));
        }
    }
}
