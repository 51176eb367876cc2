/*
 * ParticleSpawner is an invisible world object that, while Enabled, places Particle objects into
 * one world container at a fixed interval until its time runs out. Each particle gets random
 * jitter in position and velocity and its own sprite copy. Each particle moves in a straight line
 * and expires when its sprite's remaining animation time is spent. Both Update methods return true
 * once their countdown reaches zero.
 */
using System;
using OpenTK;
using System.Drawing;

using TiltedEngine;
using TiltedEngine.WorldObjects;

namespace ARPGGame
{
    public class ParticleSpawner : WorldObject
    {
        Light light;
        /// <summary>
        /// A disabled spawner also hides its light.
        /// </summary>
        public override Light Light { get { if (!Enabled) return null; else return light; } }

        WorldNode world;
        float posSpread;
        Sprite sprite;
        Vector2 direction;
        float dirSpread;
        int time;
        int spawnRate;
        int layer;

        Random rnd;

        int spawnCounter;

        RectangleF size;

        public bool Enabled;

        public ParticleSpawner(WorldNode world, Vector2 pos, float posSpread, Sprite sprite, Vector2 direction, float dirSpread, float speed, int time, int spawnRate, int layer, Light light, Random rnd)
        {
            this.light = light;
            // The container is resolved once, at depth 0 for the spawn position, and every
            // particle is placed into it even when the spread moves it away.
            this.world = world.GetContainerAtDepth(pos.X, pos.Y, 0);
            this.Position = pos;
            this.posSpread = posSpread;
            this.sprite = sprite;
            this.direction = direction;
            // The spread is scaled by speed so jitter stays proportional to velocity. For example,
            // dirSpread 0.2 with speed 5 gives ±1 per axis.
            this.dirSpread = dirSpread * speed;
            this.time = time;
            this.spawnRate = spawnRate;
            this.layer = layer;
            this.rnd = rnd;

            // The first particle appears after spawnRate milliseconds, not on the first update.
            spawnCounter = spawnRate;
            this.direction.Normalize();
            this.direction.X *= speed;
            this.direction.Y *= speed;
            // Normalizing a zero direction gives NaN; such spawners only scatter.
            if (float.IsNaN(this.direction.X) || float.IsNaN(this.direction.Y))
                this.direction = Vector2.Zero;

            size = new RectangleF(0, 0, 1, 1);
            // Bounds come from a unit rectangle widened for the light by WorldDoodad.SetBounds.
            size = WorldDoodad.SetBounds(size, size, null, light);
            Enabled = true;
        }


        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            if (Enabled)
            {
                spawnCounter -= ms;
                // Time only counts down while enabled, so a disabled spawner never reports expiry
                // unless Stop is called.
                time -= ms;
                // The loop catches up on long frames. With spawnRate 20 and counter 20, a 50 ms
                // update takes the counter to -30, spawns twice and leaves it at 10.
                while (spawnCounter <= 0)
                {
                    spawnCounter += spawnRate;
                    Vector2 spawnPos, spawnDir;
                    // Each offset is uniform in [-posSpread, posSpread) per axis.
                    spawnPos = new Vector2(Position.X + ((float)rnd.NextDouble() - 0.5f) * 2 * posSpread, Position.Y + ((float)rnd.NextDouble() - 0.5f) * 2 * posSpread);
                    spawnDir = new Vector2(direction.X + ((float)rnd.NextDouble() - 0.5f) * 2 * dirSpread, direction.Y + ((float)rnd.NextDouble() - 0.5f) * 2 * dirSpread);
                    // Copying the sprite gives each particle independent animation timing.
                    world.Place(spawnPos.X, spawnPos.Y, new Particle(spawnPos, spawnDir, sprite.Copy(), layer), false);
                }
            }

            return time <= 0;
        }

        public void Stop()
        {
            // Zeroing time makes the next Update return true whether or not the spawner is
            // enabled.
            time = 0;
        }

        //Gets or sets the WorldObject's position
        public override Vector2 Position { get; set; }
        public override RectangleF Size { get { return size; } }
        public override RectangleF Bounds { get { return size; } }

        //The rendered sprite
        public override Sprite Sprite { get { return null; } }

        //The shadow struct for this WorldObject
        public override ShadowShape[] Shadows { get { return null; } }

        //The internal physics body
        public override FarseerPhysics.Dynamics.Body PhysicsBody { get { return null; } }

        //The sprite color (including alpha)
        public override Color SpriteColor { get { return Color.White; } }

        //The depth layer of this object
        public override int Layer { get { return -100; } }

        public override void Activate()
        {
        }

        public override void Deactivate()
        {
        }

        public override void Dispose()
        {
        }
    }

    class Particle : WorldObject
    {
        Vector2 pos;
        Vector2 dir;
        RectangleF size;
        int layer;
        Sprite sprite;
        int ttl;

        public override ShadowShape[] Shadows
        {
            get { return null; }
        }

        public override FarseerPhysics.Dynamics.Body PhysicsBody
        {
            get { return null; }
        }

        public override Light Light
        {
            get { return null; }
        }

        public override Color SpriteColor
        {
            get { return Color.White; }
        }

        public override Vector2 Position
        {
            get
            {
                return pos;
            }
            set
            {
            }
        }

        public override RectangleF Size
        {
            get { return size; }
        }

        public override RectangleF Bounds
        {
            get { return size; }
        }

        public override int Layer
        {
            get { return layer; }
        }

        public override Sprite Sprite
        {
            get { return sprite; }
        }

        public Particle(Vector2 pos, Vector2 dir, Sprite sprite, int layer)
        {
            this.pos = pos;
            this.dir = dir;
            this.sprite = sprite;
            this.layer = layer;
            // A particle lives for the rest of its sprite's animation from the sprite's current
            // time.
            ttl = sprite.Length - sprite.Time;
            // A zero-length update is run first so Frame and Origin are valid before the size is
            // computed.
            sprite.Update(0);
            size = new RectangleF(0, 0, 0, 0);
            size.X = sprite.Origin.X * sprite.Scale;
            size.Y = sprite.Origin.Y * sprite.Scale;
            size.Width = sprite.Frame.Width * sprite.Scale;
            size.Height = sprite.Frame.Height * sprite.Scale;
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
            // The direction is in units per 250 ms. For example, dir.X 4 over a 50 ms update moves
            // 0.8.
            pos.X += dir.X * ms / 250;
            pos.Y += dir.Y * ms / 250;
            ttl -= ms;
            if (ttl <= 0)
                return true;
            else
            {
                // Size is recomputed only when Sprite.Update returns true and is otherwise left as
                // last measured.
                if (Sprite.Update(ms))
                {
                    size.X = Sprite.Origin.X * Sprite.Scale;
                    size.Y = Sprite.Origin.Y * Sprite.Scale;
                    size.Width = Sprite.Frame.Width * Sprite.Scale;
                    size.Height = Sprite.Frame.Height * Sprite.Scale;
                }
                return false;
            }
        }
    }
}
