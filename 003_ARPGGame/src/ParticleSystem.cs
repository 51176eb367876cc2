/*
 * Provides a single globally reachable helper that creates particles in the world: along a line,
 * around a ring, as a random burst, or through a longer-lived spawner. All of these share one
 * random generator. The helper keeps a reference to a world node, and Update moves that reference
 * toward the root one parent at a time.
 */
using System;
using TiltedEngine.WorldObjects;
using OpenTK;
using TiltedEngine;
using OpenTK.Graphics;

namespace ARPGGame
{
    class ParticleSystem
    {
        public static ParticleSystem Instance;

        private System.Random rnd;
        private TiltedEngine.WorldNode world;


        public ParticleSystem(TiltedEngine.WorldNode world)
        {
            // Each new instance replaces the static one; the last one constructed wins.
            Instance = this;
            this.rnd = new Random();
            this.world = world;
        }


        public void SpawnParticleLine(Vector2 p1, Vector2 p2, TiltedEngine.Sprite sprite, int density, float speed, float jitter, int layer)
        {
            //calc unit direction of the line
            Vector2 dirVec = p2 - p1;
            float len = dirVec.Length;
            // If both points are the same, the length is 0 and this produces NaN. The count below
            // is then 0, however, so nothing is spawned.
            dirVec /= len;

            //get total number of particles
            float numParticles = len * density;

            //calc step vector between particles
            var dir = dirVec / density;

            //spawn particles
            for (int i = 0; i < numParticles; i++)
            {
                //calc rotation
                var rot = (float)(rnd.NextDouble() * Math.PI * 2);

                //calc position for the particle based on jitter
                var pos = new Vector2(p1.X + ((float)this.rnd.NextDouble() - 0.5f) * 2 * jitter, p1.Y + ((float)this.rnd.NextDouble() - 0.5f) * 2 * jitter);
                //calc directional vector for the particle
                var dirSpeed = new Vector2((float)Math.Cos(rot) * speed, (float)Math.Sin(rot) * speed);

                //create particle
                var particle = new Particle(new Vector2(pos.X, pos.Y), dirSpeed, sprite.Copy(), layer);

                //place particle in the world
                this.world.Place(pos.X, pos.Y, particle, false);

                p1 += dir;
            }
        }


        /// <summary>
        /// Places num particles evenly around a circle of the given radius, each jittered and
        /// moving outward from the centre at the given speed.
        /// </summary>
        public void SpawnParticleRing(Vector2 pos, float radius, TiltedEngine.Sprite sprite, int num, float speed, float jitter, int layer)
        {
            //spawn particles
            for (int i = 0; i < num; i++)
            {
                //calc rotation
                var rot = (float)(Math.PI * 2) / num * i;

                //calc position for the particle based on jitter
                var particlePos = new Vector2(pos.X + (float)Math.Cos(rot) * radius + ((float)this.rnd.NextDouble() - 0.5f) * 2 * jitter, pos.Y + (float)Math.Sin(rot) * radius + ((float)this.rnd.NextDouble() - 0.5f) * 2 * jitter);
                //calc directional vector for the particle
                var dirSpeed = new Vector2((float)Math.Cos(rot) * speed, (float)Math.Sin(rot) * speed);

                //create particle
                var particle = new Particle(new Vector2(particlePos.X, particlePos.Y), dirSpeed, sprite.Copy(), layer);

                //place particle in the world
                this.world.Place(particlePos.X, particlePos.Y, particle, false);
            }
        }


        public void SpawnParticles(Vector2 pos, TiltedEngine.Sprite sprite, Vector2 direction, int min, int max, float speed, float spread, int layer, int startTime = 0)
        {
            // The spread is scaled by speed, so the random deviation stays proportional to the
            // particle velocity.
            spread *= speed;
            direction.Normalize();

            // normalize sets components to NaN if sqrLength equals 0
            direction.X = direction.X * speed;
            direction.Y = direction.Y * speed;
            if (float.IsNaN(direction.X) || float.IsNaN(direction.Y))
                direction.X = direction.Y = 0;

            Vector2 vector2 = new Vector2();

            // num particles
            int num = rnd.Next(min, max);
            var node = this.world.GetContainerAtDepth(pos.X, pos.Y, 0);
            for (int i = 0; i < num; ++i)
            {
                vector2.X = direction.X + ((float)rnd.NextDouble() - 0.5f) * 2f * spread;
                vector2.Y = direction.Y + ((float)rnd.NextDouble() - 0.5f) * 2f * spread;

                var newSprite = sprite.Copy();
                if (startTime > 0)
                    newSprite.Update(startTime);

                var p = new Particle(new Vector2(pos.X, pos.Y), new Vector2(vector2.X, vector2.Y), newSprite, layer);
                node.Place(pos.X, pos.Y, p);
            }
        }


        public ParticleSpawner SpawnParticleSpawner(Vector2 pos, float posSpread, TiltedEngine.Sprite sprite, Vector2 direction, float dirSpread, float speed, int time, int spawnRate, int layer, TiltedEngine.WorldObjects.Light light = null)
        {
            // The shared random generator is passed on, and the spawner is returned so the caller
            // can keep control of it.
            var spawner = new ParticleSpawner(this.world, new Vector2(pos.X, pos.Y), posSpread, sprite, direction, dirSpread, speed, time, spawnRate, layer, light, rnd);
            this.world.Place(pos.X, pos.Y, spawner);
            return spawner;
        }


        public void Update(int ms)
        {
            // Each call climbs one level, so after enough updates new particles go into the
            // topmost node.
            if (this.world.Parent != null)
                this.world = this.world.Parent;
        }
    }
}
