using System.Linq;
using System.Text;
using OpenTK.Graphics;
using TiltedEngine.WorldObjects.ScriptNodes;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    /// <summary>
    /// Script node that pushes a fading parallax layer onto the camera; it also works as a playable
    /// node whose layer can be stopped again.
    /// </summary>
    public class AddParallaxLayer : BaseScriptNode, IPlayableScriptNode
    {
        ResourceBank res;
        ParallaxLayer playing;

        public AddParallaxLayer(Sprite icon, System.Drawing.Color color, ResourceBank res, string sprite, int layer, int fadeIn, OpenTK.Vector2 parallax, OpenTK.Vector2 scroll)
            : base(icon, color, true)
        {
            this.res = res;

            // Indices here are read back by MakeParallaxLayer and SerializeParameters, so
            // reordering this array breaks both.
            Parameters = new IScriptNodeParameter[]
            {
                new MultiChoiceScriptNodeParameter("Sprite", sprite, res.GetAllSpriteNames()),
                new IntegerScriptNodeParameter("Layer", layer, -1000, 10000),
                new IntegerScriptNodeParameter("Fade-in time", fadeIn, 0, 1000000),
                new FloatScriptNodeParameter("X Parallax", parallax.X, -1000.0f, 1000.0f),
                new FloatScriptNodeParameter("Y Parallax", parallax.Y, -1000.0f, 1000.0f),
                new FloatScriptNodeParameter("X Scroll", scroll.X, -1000.0f, 1000.0f),
                new FloatScriptNodeParameter("Y Scroll", scroll.Y, -1000.0f, 1000.0f),
            };
        }

        /// <summary>
        /// Returns null when the named sprite is not in the resource bank, for example the empty
        /// name used by the default producer.
        /// </summary>
        private ParallaxLayer MakeParallaxLayer()
        {
            string sprName = (string)Parameters[0].Value;
            Sprite spr = res.GetSprite(sprName);

            if(spr != null)
            {
                OpenTK.Vector2 parallax = new OpenTK.Vector2((float)Parameters[3].Value, (float)Parameters[4].Value);
                OpenTK.Vector2 scroll = new OpenTK.Vector2((float)Parameters[5].Value, (float)Parameters[6].Value);

                // The sprite is copied so each layer animates on its own and does not share frame
                // state with the bank's sprite.
                return new ParallaxLayer(spr.Copy(), sprName, (int)Parameters[1].Value, (int)Parameters[2].Value, parallax, scroll);
            }

            return null;
        }

        public override bool SyncExecution { get { return true; } }

        /// <summary>
        /// Unlike Play, nothing keeps the layer here, so it can only end by other means.
        /// </summary>
        public override void OnExecute()
        {
            var layer = MakeParallaxLayer();

            if (layer != null)
                EnemyHiveMind.Instance.Camera.AddParallaxLayer(layer);
        }

        public override void OnClientExecute()
        {
            OnExecute();
        }

        public override SValue SerializeParameters()
        {
            var data = new SObject();

            data.Set("sprite", (string)Parameters[0].Value);
            data.Set("layer", (int)Parameters[1].Value);
            data.Set("fade-in", (int)Parameters[2].Value);
            data.Set("x-parallax", (float)Parameters[3].Value);
            data.Set("y-parallax", (float)Parameters[4].Value);
            data.Set("x-scroll", (float)Parameters[5].Value);
            data.Set("y-scroll", (float)Parameters[6].Value);

            return data;
        }

        /// <summary>
        /// A second Play before Stop overwrites the kept reference, and the earlier layer stays on
        /// the camera.
        /// </summary>
        public void Play(WorldNode node, bool looping)
        {
            playing = MakeParallaxLayer();

            if(playing != null)
                EnemyHiveMind.Instance.Camera.AddParallaxLayer(playing);
        }

        public void Stop(WorldNode node)
        {
            // Stop(0) becomes a one-millisecond fade-out, so the layer is removed on its next
            // update.
            if (playing != null)
                playing.Stop(0);

            playing = null;
        }
    }

    public class AddParallaxLayerProducer : BaseScriptProducer
    {
        ResourceBank res;

        public override string Name
        {
            get { return "AddParallaxLayer"; }
        }
        
        public AddParallaxLayerProducer(Sprite sprite, System.Drawing.Color color, ResourceBank res)
            : base(sprite, color)
        {
            this.res = res;
        }

        public override WorldObject DoProduce()
        {
            // Defaults: layer 100, a 1000 ms fade-in, no parallax and no scroll.
            return new AddParallaxLayer(icon, color, res, "", 100, 1000, OpenTK.Vector2.Zero, OpenTK.Vector2.Zero);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            var d = param.GetObject();

            var parallax = new OpenTK.Vector2(d.Get("x-parallax").GetFloat(), d.Get("y-parallax").GetFloat());
            var scroll = new OpenTK.Vector2(d.Get("x-scroll").GetFloat(), d.Get("y-scroll").GetFloat());

            return new AddParallaxLayer(icon, color, res, d.Get("sprite").GetString(),
                d.Get("layer").GetInteger(), d.Get("fade-in").GetInteger(), parallax, scroll);
        }
    }

    /// <summary>
    /// The class for the background elements that will move with a parallax effect
    /// </summary>
    public class ParallaxLayer
    {
        /// <summary>
        /// The sprite of the layer
        /// </summary>
        public readonly Sprite Sprite;
        /// <summary>
        /// Resource name kept so the layer can be serialized and looked up again by name.
        /// </summary>
        string spriteRes;

        /// <summary>
        /// The layer of the layer
        /// </summary>
        public readonly int Layer;

        /// <summary>
        /// The normal parallax in relation to the camera position
        /// </summary>
        public readonly OpenTK.Vector2 Parallax;

        /// <summary>
        /// The absolute scrolling position
        /// </summary>
        public readonly OpenTK.Vector2 Scroll;

        /// <summary>
        /// The time since the creation
        /// </summary>
        public int Time;

        /// <summary>
        /// The alpha value of the layer
        /// </summary>
        public float Alpha;

        /// <summary>
        /// Positive while fading in, negative while fading out, zero when steady.
        /// </summary>
        int fadeTime;
        /// <summary>
        /// Keeps the sign of the current fade, so the alpha ratio stays between 0 and 1.
        /// </summary>
        int maxFadeTime;

        /// <summary>
        /// Serialize the parallax layer object into a <see cref="SValue"/>
        /// </summary>
        /// <param name="layer">The layer to serialize</param>
        /// <returns>The serialized data</returns>
        public static SValue Serialize(ParallaxLayer layer)
        {
            SObject res = new SObject();

            res.Set("sprite", layer.spriteRes);
            res.Set("layer", layer.Layer);
            res.Set("time", layer.Time);
            res.Set("fade-time", layer.fadeTime);
            res.Set("max-fade-time", layer.maxFadeTime);

            res.Set("x-parallax", layer.Parallax.X);
            res.Set("y-parallax", layer.Parallax.Y);
            res.Set("x-scroll", layer.Scroll.X);
            res.Set("y-scroll", layer.Scroll.Y);

            return res;
        }

        /// <summary>
        /// Deserialize the parallax layer
        /// </summary>
        /// <param name="res">The resource context to use</param>
        /// <param name="data">The serialized parallax layer</param>
        /// <returns>The deserialized parallax layer</returns>
        public static ParallaxLayer Deserialize(ResourceBank res, SValue data)
        {
            var d = data.GetObject();
            if (d == null) return null;

            string ss = d.Get("sprite").GetString();
            Sprite spr = res.GetSprite(ss);
            if (spr == null) return null;
            var parallax = new OpenTK.Vector2(d.Get("x-parallax").GetFloat(), d.Get("y-parallax").GetFloat());
            var scroll = new OpenTK.Vector2(d.Get("x-scroll").GetFloat(), d.Get("y-scroll").GetFloat());

            // Passing 0 as fade-in and then restoring the saved fade fields resumes a fade at the
            // point where it was saved.
            return new ParallaxLayer(spr, ss, d.Get("layer").GetInteger(), 0, parallax, scroll) {
                Time = d.Get("time").GetInteger(),
                fadeTime = d.Get("fade-time").GetInteger(),
                maxFadeTime = d.Get("max-fade-time").GetInteger()
            };
        }

        /// <summary>
        /// Creates a new parallax layer
        /// </summary>
        /// <param name="sprite">The sprite</param>
        /// <param name="spriteRes">The string resource of the sprite</param>
        /// <param name="layer">The layer</param>
        /// <param name="fadeIn">The fade in time</param>
        /// <param name="parallax">The parallax</param>
        /// <param name="scroll">The scroll</param>
        public ParallaxLayer(Sprite sprite, string spriteRes, int layer, int fadeIn,
            OpenTK.Vector2 parallax, OpenTK.Vector2 scroll)
        {
            this.Sprite = sprite;
            this.spriteRes = spriteRes;
            Layer = layer;
            Parallax = parallax;
            Scroll = scroll;

            maxFadeTime = fadeIn;
            fadeTime = maxFadeTime;
            if (fadeIn <= 0) Alpha = 1;
        }

        /// <summary>
        /// Updates the parallax layer
        /// </summary>
        /// <param name="ms">The time in ms</param>
        /// <returns>Whether the parallax layer should be kept; false once it has faded out</returns>
        public bool Update(int ms)
        {
            // Throws if the sprite is null.
            Sprite.Update(ms);

            Time += ms;

            if (fadeTime > 0)
            {
                fadeTime -= ms;

                // Example: max 1000, fade 750 after 250 ms gives alpha 0.25.
                Alpha = 1 - (float)fadeTime / maxFadeTime;

                if(fadeTime <= 0)
                {
                    fadeTime = 0;
                    Alpha = 1;
                }
            }
            else if(fadeTime < 0)
            {
                fadeTime += ms;

                Alpha = (float)fadeTime / maxFadeTime;

                if(fadeTime >= 0)
                {
                    fadeTime = 0;
                    Alpha = 1;

                    // Alpha is reset to 1 only as the layer is dropped; the caller should discard
                    // it on false.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the offset of the parallax layer from the center of the screen
        /// </summary>
        /// <param name="camPos">The position of the camera</param>
        /// <returns>The offset of the layer</returns>
        public OpenTK.Vector2 GetOffset(OpenTK.Vector2 camPos)
        {
            float x = camPos.X * Parallax.X;
            float y = camPos.Y * Parallax.Y;

            // Example: parallax 0.5, camera x 100, scroll 20 per second after 2 s gives 40 + 50 -
            // 100 = -10.
            return ((Scroll * Time / 1000) + new OpenTK.Vector2(x, y)) - camPos;
        }

        /// <summary>
        /// Stops the layer and fades out the layer
        /// </summary>
        /// <param name="time">The time it should take to fade out, if no time is set, it is immediate</param>
        public void Stop(int time)
        {
            // At least 1 ms so the fade stays negative and the division in Update never uses zero.
            if (time <= 0) time = 1;

            maxFadeTime = -time;
            fadeTime = maxFadeTime;
        }
    }
}
