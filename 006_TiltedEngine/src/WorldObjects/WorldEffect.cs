/*
 * Short-lived object that plays a sprite for a set time at a fixed position, with no physics body,
 * light or shadows. Its lifetime starts at the sprite's Length and is counted down by Update,
 * which reports removal once the time is used up. SetPlaytime and Stop replace the remaining time.
 */
using System.Drawing;
using FarseerPhysics.Dynamics;
using OpenTK;

namespace TiltedEngine.WorldObjects
{
    public class WorldEffect : WorldObject
    {
        private RectangleF size;
        private int layer;
        private Vector2 pos;
        private Sprite sprite;
        /// <summary>
        /// Milliseconds left; Update returns true once this is 0 or below.
        /// </summary>
        private int ttl;

        public override ShadowShape[] Shadows { get { return null; } }
        public override Body PhysicsBody { get { return null; } }
        public override Light Light {get{return null;}}
        public override Color SpriteColor { get { return Color.White; } }
        public override RectangleF Size { get { return this.size; } }
        /// <summary>
        /// Bounds is the same rectangle as Size.
        /// </summary>
        public override RectangleF Bounds { get { return this.size; } }
        public override int Layer { get { return this.layer; } }

        public override Vector2 Position
        {
            get { return this.pos; }
            set { this.pos = value; }
        }

        public override Sprite Sprite { get { return this.sprite; } }


        public WorldEffect(Vector2 pos, Sprite sprite, int layer)
        {
            this.pos = pos;
            this.sprite = sprite;
            this.layer = layer;
            this.ttl = sprite.Length;
            // The sprite is stepped by zero before its Frame and Origin are read for the size.
            sprite.Update(0);
            this.size = new RectangleF(0, 0, 0, 0);
            this.size.X = sprite.Origin.X*sprite.Scale;
            this.size.Y = sprite.Origin.Y*sprite.Scale;
            this.size.Width = sprite.Frame.Width*sprite.Scale;
            this.size.Height = sprite.Frame.Height*sprite.Scale;
        }

        public override void Activate()
        {
        }

        public override void Deactivate()
        {
        }

        public override void Dispose()
        {
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            // Example: Length 500 with steps of 200 leaves 300 and 100 (returns false), then −100
            // (returns true).
            this.ttl -= ms;
            if (this.ttl > 0)
            {
                // The size is recomputed only when the sprite reports a change.
                if (this.Sprite.Update(ms))
                {
                    this.size.X = this.Sprite.Origin.X * this.Sprite.Scale;
                    this.size.Y = this.Sprite.Origin.Y * this.Sprite.Scale;
                    this.size.Width = this.Sprite.Frame.Width * this.Sprite.Scale;
                    this.size.Height = this.Sprite.Frame.Height * this.Sprite.Scale;
                }
                return false;
            }
            return true;
        }

        public void SetPlaytime(int ms)
        {
            this.ttl = ms;
        }

        public void Stop()
        {
            // With ttl at 0, the next Update returns true for any ms of 0 or more.
            this.ttl = 0;
        }
    }
}
