using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using System.Drawing;
using FarseerPhysics;

namespace TiltedEngine.WorldObjects
{
    /// <summary>
    /// A decorative world object with states, shadows, an optional light and optional physics.
    /// </summary>
    public class WorldDoodad : WorldObject
    {
        /// <summary>
        /// The bounds of this doodad.
        /// </summary>
        RectangleF size;
        /// <summary>
        /// The bounds of this doodad relative to its position.
        /// </summary>
        RectangleF bounds;
        /// <summary>
        /// The rendering layer of this doodad.
        /// </summary>
        public int layer;

        /// <summary>
        /// Position of the doodad.
        /// </summary>
        Vector2 _pos;

        /// <summary>
        /// Shadow direction of all doodads.
        /// </summary>
        public static Vector2 ShadowDirection = new Vector2(1.5f, -2.5f);

        /// <summary>
        /// The sprite of this doodad.
        /// </summary>
        Sprite sprite;
        /// <summary>
        /// The shadow shape of this doodad.
        /// </summary>
        ShadowShape[] shadows;
        /// <summary>
        /// The light source of this doodad.
        /// </summary>
        Light light;

        /// <summary>
        /// The currently active state this doodad is in.
        /// </summary>
        string currState;
        /// <summary>
        /// Dictionary containing all possible states and their respective sprites.
        /// </summary>
        Dictionary<string, Sprite> states;
        /// <summary>
        /// List of all state transitions, tuples containing FROM-state and TO-state.
        /// </summary>
        List<Tuple<string,string>> transitions;
        /// <summary>
        /// How many milliseconds the doodad will stay in it's current state, unless an event transitions it.
        /// </summary>
        int stateTimer;

        /// <summary>
        /// The body of this doodad
        /// </summary>
        Body body;
        /// <summary>
        /// Is physics enabled on this doodad. Not constant!
        /// </summary>
        bool _physicsEnabled;

        public override RectangleF Size { get { return size; } }
        public override RectangleF Bounds { get { return bounds; } }
        public override int Layer{ get{ return layer; } }
        public override Color SpriteColor{ get{ return Color.White; } }
        public override Vector2 Position { 
            get { 
                // While physics is on, the body owns the position and _pos is stale; it is only
                // refreshed when physics is switched off.
                if(PhysicsEnabled)
                    return body.Position;
                return _pos;
                } 
            set {
                if(PhysicsEnabled)
                    body.Position = value;
                else
                    _pos = value;
            } 
        }
        public override Sprite Sprite { get { return sprite; } }
        public override ShadowShape[] Shadows { get { return shadows; } }
        public override Body PhysicsBody { get { return body; } }
        public override Light Light { get{ return light; } }
        public string CurrentState { get { return currState; } }

        /// <summary>
        /// Is Farseer Physics enabled on this doodad.
        /// </summary>
        public bool PhysicsEnabled
        {
            get { return _physicsEnabled; }
            set
            {
                // Returning early on an unchanged value keeps a repeated false from overwriting
                // _pos with the body position again.
                if (_physicsEnabled == value)
                    return;
                if (body != null)
                {
                    // Copy the body position before disabling, so Position keeps reporting the
                    // same place once it falls back to _pos.
                    if (!value)
                        _pos = body.Position;
                    else
                        body.Position = _pos;
                    body.Enabled = value;
                    _physicsEnabled = value;
                }
                else
                    _physicsEnabled = false;
            }
        }

        /// <summary>
        /// Initializes a new instance of the WorldDoodad class.
        /// </summary>
        public WorldDoodad(Sprite sprite, int layer, CollisionModel collision, ShadowShape[] shadows, string defaultState, Dictionary<string, Sprite> states, List<Tuple<string, string>> transitions, Light light)
        {
            this.sprite = sprite;
            this.size = new RectangleF(0,0,0,0);
            this.bounds = new RectangleF(0, 0, 0, 0);
            this.layer = layer;
            this.shadows = shadows;
            this.light = light;
            currState = defaultState;
            this.states = states;
            this.transitions = transitions;
            // The first state timer lasts one run of the initial sprite, so a timed transition
            // fires after the animation has played once.
            stateTimer = sprite.Length;

            if (collision != null)
            {
                // The body must exist before PhysicsEnabled is set, because the setter forces the
                // flag to false when body is null.
                this.body = PhysicsSystem.CreateDoodadBody(this, collision);
                _pos = body.Position;
                PhysicsEnabled = true;
            }
            else
                PhysicsEnabled = false;
        }
        /// <summary>
        /// Called when added to a screen.
        /// </summary>
        public override void Activate()
        {
        }

        /// <summary>
        /// Called when removed from a screen.
        /// </summary>
        public override void Deactivate()
        {
        }


        /// <summary>
        /// Called when this is being disposed.
        /// </summary>
        public override void Dispose()
        {
            // This runs even when the doodad was built without a collision model, in which case
            // body is null.
            PhysicsSystem.DestroyBody(body);
        }

        /// <summary>
        /// Returns true if this needs to be updated before the world.
        /// </summary>
        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            // Size and bounds are only recomputed when the sprite reports a change, so they stay
            // zero until the first such update.
            if (this.Sprite.Update(ms))
            {
                size.X = this.Sprite.Origin.X * this.Sprite.Scale;
                size.Y = this.Sprite.Origin.Y * this.Sprite.Scale;
                size.Width = this.Sprite.Frame.Width * this.Sprite.Scale;
                size.Height = this.Sprite.Frame.Height * this.Sprite.Scale;
                bounds = SetBounds(size, bounds, shadows, light);
            }
            if (transitions != null)
            {
                // The timer keeps counting down below zero while no transition leaves the current
                // state, so the check below runs on every later update.
                stateTimer -= ms;
                if (stateTimer <= 0)
                {
                    // Only the first listed transition from the current state is taken; later
                    // entries with the same FROM-state are never reached by the timer.
                    foreach (var tuple in transitions)
                        if (tuple.Item1 == currState)
                        {
                            ChangeState(tuple.Item2);
                            break;
                        }
                }
            }
            return false;
        }

        /// <summary>
        /// Change this doodad to a new state.
        /// </summary>
        public void ChangeState(string newState, bool dontFireEvent = false)
        {
            // Changing to the current state or to an unknown state does nothing: the timer is not
            // reset and no event fires.
            if (currState == newState)
                return;
            if (!states.ContainsKey(newState))
                return;
            currState = newState;
            sprite = states[currState];
            stateTimer = sprite.Length;
            // The new sprite is reset and updated with zero milliseconds so that Frame holds its
            // first frame before size is read from it.
            sprite.Reset();
            sprite.Update(0);
            size.X = this.Sprite.Origin.X * this.Sprite.Scale;
            size.Y = this.Sprite.Origin.Y * this.Sprite.Scale;
            size.Width = this.Sprite.Frame.Width * this.Sprite.Scale;
            size.Height = this.Sprite.Frame.Height * this.Sprite.Scale;
            bounds = SetBounds(size, bounds, shadows, light);
            if (!dontFireEvent)
                FireEvent(WorldObjectEvent.StateChanged);
        }

        /// <summary>
        /// Returns bounds relative to the doodad position that cover the sprite, every shadow point
        /// with its copy shifted by ShadowDirection, and the square reach of the light. Only the
        /// size argument is read; the incoming bounds value is overwritten.
        /// </summary>
        public static RectangleF SetBounds(RectangleF size, RectangleF bounds, ShadowShape[] shadows, Light light)
        {
            bounds.X = 0;
            bounds.Y = 0;
            bounds.Width = size.Width;
            bounds.Height = size.Height;

            if (shadows != null)
                foreach (var poly in shadows)
                    foreach (var pos in poly.Positions)
                    {
                        bounds = Expand(bounds, pos);
                        // Each shadow point is included twice, once as given and once moved by
                        // ShadowDirection, so the bounds hold the whole cast shadow.
                        bounds = Expand(bounds, pos + ShadowDirection);
                    }

            if (light != null)
            {
                // A range is treated as a diameter: with AddRange 100 the light reaches 50 units
                // each way from its offset.
                bounds = Expand(bounds, light.Offset + new Vector2(light.AddRange / 2, light.AddRange / 2));
                bounds = Expand(bounds, light.Offset - new Vector2(light.AddRange / 2, light.AddRange / 2));
                bounds = Expand(bounds, light.Offset + new Vector2(light.MulRange / 2, light.MulRange / 2));
                bounds = Expand(bounds, light.Offset - new Vector2(light.MulRange / 2, light.MulRange / 2));
            }

            // The X and Y results are negated and offset by the sprite origin. For example, with
            // the box starting at -20 and size.X 10, X becomes 30.
            bounds.X = (-bounds.X) + size.X;
            bounds.Y = (-bounds.Y) + size.Y;

            return bounds;
        }

        /// <summary>
        /// Grows the rectangle just enough to contain pos. A point already inside leaves it
        /// unchanged.
        /// </summary>
        private static RectangleF Expand(RectangleF bounds, Vector2 pos)
        {
            if (bounds.X > pos.X)
            {
                // Widening by the amount the left edge moves keeps the right edge where it was.
                bounds.Width += (bounds.X - pos.X);
                bounds.X = pos.X;
            }
            if (bounds.X + bounds.Width < pos.X)
                bounds.Width += (pos.X - (bounds.X + bounds.Width));
            if (bounds.Y > pos.Y)
            {
                bounds.Height += (bounds.Y - pos.Y);
                bounds.Y = pos.Y;
            }
            if (bounds.Y + bounds.Height < pos.Y)
                bounds.Height += (pos.Y - (bounds.Y + bounds.Height));

            return bounds;
        }
    }

    /// <summary>
    /// A light source.
    /// </summary>
    public class Light
    {
        /// <summary>
        /// The position offset of this light.
        /// </summary>
        public Vector2 Offset { get; private set; }

        /// <summary>
        /// The range this light uses when applying the multiplication component.
        /// </summary>
        public float MulRange { get; set; }

        /// <summary>
        /// The color used in the center of the multiplication component.
        /// </summary>
        public Vector3 MulColor1 { get; set; }

        /// <summary>
        /// The color used in the middle of the multiplication component.
        /// </summary>
        public Vector3 MulColor2 { get; set; }

        /// <summary>
        /// The color used at the edges of the multiplication component.
        /// </summary>
        public Vector3 MulColor3 { get; set; }

        /// <summary>
        /// The range this light uses when applying the addition component.
        /// </summary>
        public float AddRange { get; set; }

        /// <summary>
        /// The color used in the center of the addition component.
        /// </summary>
        public Vector3 AddColor1 { get; set; }

        /// <summary>
        /// The color used in the middle of the addition component.
        /// </summary>
        public Vector3 AddColor2 { get; set; }

        /// <summary>
        /// The color used at the edges of the addition component.
        /// </summary>
        public Vector3 AddColor3 { get; set; }
        public TiltedEngine.Drawing.Texture2D Texture;

        public Light ( Vector2 offset, float mRange, Color mColor1, Color mColor2, Color mColor3,
            float aRange, Color aColor1, Color aColor2, Color aColor3)
        {
            this.Offset = offset;

            this.MulRange = mRange;
            this.AddRange = aRange;

            this.MulColor1 = GetColor(mColor1);
            this.MulColor2 = GetColor(mColor2);
            this.MulColor3 = GetColor(mColor3);

            this.AddColor1 = GetColor(aColor1);
            this.AddColor2 = GetColor(aColor2);
            this.AddColor3 = GetColor(aColor3);
        }

        /// <summary>
        /// Scales each 0 to 255 channel into the 0 to 1 range, so 255 becomes 1.0. Alpha is
        /// dropped.
        /// </summary>
        private static Vector3 GetColor(System.Drawing.Color c)
        {
            return new Vector3((float)c.R / 255, (float)c.G / 255, (float)c.B / 255);
        }
    }
}
