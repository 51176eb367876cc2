/*
 * A sprite-only world object that follows another object. Position is always the target's position
 * plus a fixed offset, and setting it does nothing. It plays for the sprite's remaining time, or
 * without end when looping. It stops when the target raises its destroy event, which calls Stop,
 * and it unsubscribes that callback in OnDestroy. Update returns true once the timer is at zero or
 * below. Size and Bounds are recomputed whenever the sprite reports an update, and the object has
 * no physics body, shadow or light.
 */
namespace ARPGGame.ScriptNodes
{
    using System.Drawing;
    using FarseerPhysics.Dynamics;
    using OpenTK;
    using TiltedEngine;
    using TiltedEngine.WorldObjects;
    using TiltedEngine.WorldObjects.ScriptNodes;

    public class ObjectAttachedEffect : WorldObject
    {
        RectangleF size;
        int layer;
        WorldObject attachTo;
        Sprite sprite;
        Vector2 offset;
        bool looping;
        int ttl;
        int evntClbk;

        public string SpriteName { get; private set; }
        public WorldObject AttachedTo { get { return attachTo; } }

        public override ShadowShape[] Shadows { get { return null; } }
        public override Body PhysicsBody { get { return null; } }
        public override Light Light { get { return null; } }
        public override Color SpriteColor { get { return Color.White; } }
        public override RectangleF Size { get { return this.size; } }
        public override RectangleF Bounds { get { return this.size; } }
        public override int Layer { get { return layer; } }
        public override Vector2 Position { get { return attachTo.Position + offset; } set { } }
        public override Sprite Sprite { get { return this.sprite; } }
        public Vector2 Offset { get { return this.offset; } }
        public bool Looping { get { return looping; } }

        public ObjectAttachedEffect(WorldObject attachTo, Vector2 offset, string spriteName, Sprite sprite, bool looping, int layer)
            : base()
        {
            this.attachTo = attachTo;
            this.sprite = sprite;
            this.layer = layer;
            this.looping = looping;
            this.offset = offset;
            // Lifetime is whatever is left of the sprite: length 800 with time 200 gives 600 ms.
            // If the sprite is already at its end, even a looping effect ends on its first Update.
            this.ttl = sprite.Length - sprite.Time;
            this.SpriteName = spriteName;
            this.sprite.Update(0);
            // Origin times Scale sets the rectangle's X and Y: origin (16, 32) at scale 0.5 gives
            // (8, 16).
            size.X = sprite.Origin.X * sprite.Scale;
            size.Y = sprite.Origin.Y * sprite.Scale;
            size.Width = (sprite.Frame.Width * sprite.Scale);
            size.Height = (sprite.Frame.Height * sprite.Scale);

            // The callback id is kept so OnDestroy can unsubscribe. Stop sets ttl to 0, which ends
            // the effect on its next Update even when looping.
            evntClbk = attachTo.AddEventCallback(WorldObjectEvent.DestroyEvent, (WorldObject obj) => this.Stop());
        }

        public override void Activate() { }
        public override void Deactivate() { }
        public override void Dispose() { }

        protected override void OnDestroy(WorldNodeLeaf worldNode)
        {
            this.attachTo.RemoveEventCallback(evntClbk);
            base.OnDestroy(worldNode);
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            // When looping, ttl is never counted down, so the effect lasts until Stop or a
            // SetPlaytime of zero or less.
            if (!this.looping)
                ttl -= ms;

            if (this.ttl > 0)
            {
                if (Sprite.Update(ms))
                {
                    size.X = Sprite.Origin.X * Sprite.Scale;
                    size.Y = Sprite.Origin.Y * Sprite.Scale;
                    size.Width = (Sprite.Frame.Width * Sprite.Scale);
                    size.Height = (Sprite.Frame.Height * Sprite.Scale);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces the remaining time. For a looping effect the value is not counted down and only
        /// matters if it is zero or less.
        /// </summary>
        public void SetPlaytime(int ms)
        {
            ttl = ms;
        }

        public void Stop()
        {
            ttl = 0;
        }
    }
}
