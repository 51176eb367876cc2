/*
 * A short-lived world object that gives off a light and nothing else: it has no sprite, shadow or
 * physics body. Its size and bounds are a square built from the light's AddRange and centred on
 * the object. Update counts its fixed lifetime down and reports true once it has run out.
 */
#region Using Directives

using System.Collections.Generic;
using System.Drawing;

using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

using TiltedEngine;
using TiltedEngine.Networking;
using TiltedEngine.Audio;

using FarseerPhysics.Dynamics;

using ARPGGame.Menus;

using WorldNode = TiltedEngine.WorldNode;
using WorldNodeLeaf = TiltedEngine.WorldNodeLeaf;
using WorldObject = TiltedEngine.WorldObjects.WorldObject;
using WorldActor = TiltedEngine.WorldObjects.WorldActor;
using ARPGGame.ActorBehaviors.Players;
using ARPGGame.ActorBehaviors.Players.Wizard;
#endregion

namespace ARPGGame.ActorBehaviors.Players.Wizard
{
    // Marker for the wizard's Meteor
    public class WizardMeteorMarker : WorldObject
    {
        private TiltedEngine.WorldObjects.Light light;
        private RectangleF size;
        private int layer;
        private Vector2 pos;
        private Sprite sprite;

        private int life;

        /// <summary>
        /// Every visual member except Light returns null or a fixed value, so the marker can only
        /// be seen through its light.
        /// </summary>
        public override ShadowShape[] Shadows { get { return null; } }
        public override Body PhysicsBody { get { return null; } }
        public override Color SpriteColor { get { return Color.White; } }
        public override TiltedEngine.WorldObjects.Light Light { get { return light; } }
        public override RectangleF Size { get { return size; } }
        public override RectangleF Bounds { get { return size; } }
        public override int Layer { get { return layer; } }
        public override Vector2 Position { get { return pos; } set { pos = value; } }
        public override TiltedEngine.Sprite Sprite { get { return null; } }


        public WizardMeteorMarker(Vector2 pos, Sprite particle, TiltedEngine.WorldObjects.Light light)
        {
            this.pos = pos;
            this.sprite = particle;
            this.light = light;
            // The lifetime is in milliseconds, since Update subtracts each frame's ms from it.
            this.life = 1200;
            // Layer 100 is fixed for every marker.
            this.layer = 100;
            // The rectangle is relative to the position. With AddRange 8 it is (-4, -4, 8, 8), so
            // the culling bounds cover the light's reach.
            this.size = new RectangleF((-light.AddRange / 2f), (-light.AddRange / 2f), (light.AddRange), (light.AddRange));

        }

        /// <summary>
        /// There are no resources or registrations here to set up or release.
        /// </summary>
        public override void Activate() { }
        public override void Deactivate() { }
        public override void Dispose() { }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            // With 16 ms frames, 1200 reaches 0 on the 75th call, and that call returns true.
            life -= ms;
            return life <= 0;
        }
    }
}
