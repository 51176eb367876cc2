/*
 * Renders one frame of the game world with OpenGL: the tile layers, the visible world objects in
 * sorted order, optional offscreen passes for shadows, ambient occlusion, glow, lighting and a
 * minimap, and floating hit texts. Initialize must run before any drawing, because it loads the
 * font, the obscurer sprite and the shaders, builds the render targets and orders the tilesets.
 * Each frame, Draw gathers the visible objects, fills the enabled offscreen targets, draws tiles
 * and objects into the post-processing target or the screen, and blends the offscreen results over
 * the scene. EndFrame then resolves the chain of post-processing shaders onto the screen. Update
 * ages the hit texts, which the static AddHitText adds through the most recently constructed
 * instance, and the lastLayer field carries parallax progress from the tilemap pass through both
 * object passes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ARPGGame.Menus;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using TiltedEngine;
using TiltedEngine.BitmapText;
using TiltedEngine.Drawing;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.ScriptNodes;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using Color = System.Drawing.Color;
using Rectangle = System.Drawing.Rectangle;
using WorldObject = TiltedEngine.WorldObjects.WorldObject;

namespace ARPGGame
{
    /// <summary>
    /// Owns every render target and shader used for the world. Targets exist only for the effects
    /// enabled in RenderSettings, so the drawing code checks a setting before it touches the
    /// matching target.
    /// </summary>
    public class WorldDrawer
    {
        /// <summary>
        /// Single batching drawer shared by every pass. Each pass opens and closes its own
        /// Begin/End batch around its draws.
        /// </summary>
        private readonly Drawer drawer;
        /// <summary>
        /// Configured for one node only while that node's borders are being computed, and reset to
        /// nulls straight after.
        /// </summary>
        private BorderDrawHelper borderHelper;
        /// <summary>
        /// Live hit texts. Update moves them up and fades them, and removes each one once its Time
        /// reaches 500 ms.
        /// </summary>
        private readonly List<DamageText> dmgTexts;
        /// <summary>
        /// All loaded tilesets in ascending Level order, rebuilt by FlushLevel, so tiles of a
        /// higher level are drawn over those of a lower one.
        /// </summary>
        private List<Tileset> sortedTilesets;

        // Postprocessing framebuffers
        private RenderTarget minimapTarget, shadowTarget, glowTarget, lightTargetAdd, lightTargetMul, aoTarget, postTarget;
        // Postprocessing shaders
        private Shader drawLight, drawGlow, blur, blurShadow, applyShadow, drawAO, drawMap;
        /// <summary>
        /// Optional post effects, which EndFrame chains in the fixed order bloom, phosphor,
        /// curvature.
        /// </summary>
        private Shader postPhosphor, postCurvature, postBloom;
        /// <summary>
        /// Default light texture. It also serves as the "already loaded" flag in Initialize, so the
        /// shaders load only once even if Initialize runs again.
        /// </summary>
        private Texture2D lightTex;
        /// <summary>
        /// Font used for every hit text. It stays null until Initialize runs, so AddHitText needs
        /// Initialize to have been called first.
        /// </summary>
        private BitmapFont dmgTextFont;
        /// <summary>
        /// Sprite stretched over the unrevealed parts of the minimap.
        /// </summary>
        private Sprite mapObsSprite;
        /// <summary>
        /// Set by the constructor. AddHitText works through it, so hit texts always go to the most
        /// recently constructed drawer.
        /// </summary>
        private static WorldDrawer Instance;

        /// <summary>
        /// Scaled by 255 to become the minimap's alpha. Values outside 0 to 1 give an alpha that
        /// Color.FromArgb rejects with an exception.
        /// </summary>
        public float MinimapOpacity;
        public RenderSettings RenderSettings;
        /// <summary>
        /// Decided once in the constructor. MakeRenderTargets uses it to switch off shader effects,
        /// and Draw uses it to choose how the minimap is blended.
        /// </summary>
        private bool shaderSupport;
        /// <summary>
        /// Draw forces this back to false whenever the minimap target could not be built.
        /// </summary>
        public bool ShowMinimap;
        /// <summary>
        /// Parallax layer that drawing has reached so far. DrawTilemap leaves it at -100,
        /// DrawObjectsPreShadow leaves it at 0, and DrawObjectsPostShadow advances it past the
        /// positive layers.
        /// </summary>
        private int lastLayer;

        /// <summary>
        /// Clear colour of the multiplicative light target, which is the brightness of any area no
        /// light reaches.
        /// </summary>
        private Color AmbientColor;
        /// <summary>
        /// Tint applied when the shadow map is multiplied over the scene.
        /// </summary>
        private Color ShadowColor;
        /// <summary>
        /// Screen size stored by Initialize. It is reused when render targets are rebuilt and when
        /// shader resolutions are computed.
        /// </summary>
        private int Width, Height;
        /// <summary>
        /// Creates the drawer and its lists and records whether shaders can be used. Render targets
        /// and resources are not made until Initialize.
        /// </summary>
        public WorldDrawer(RenderSettings rs)
        {
            drawer = new Drawer();
            borderHelper = new BorderDrawHelper();
            dmgTexts = new List<DamageText>();
            sortedTilesets = new List<Tileset>();

            // Makes this the instance the static AddHitText writes to.
            Instance = this;
            ShowMinimap = false;
            RenderSettings = rs;

            //Test if shaders are supported
            try
            {
                // Probe call into the GL shader API. If the driver lacks the entry point, the
                // exception below marks shaders as unsupported.
                Shader.Unbind();
                shaderSupport = true;
            }
            catch (EntryPointNotFoundException)
            {
                shaderSupport = false;
            }
        }
        /// <summary>
        /// Builds a coloured hit text for one of five event kinds and queues it above a world
        /// position. Each kind is suppressed by its own setting: damage kinds by DamageTexts, heal
        /// and mana by PickupTexts. Any other enum value keeps the font's default colour and is
        /// always added.
        /// </summary>
        public static void AddHitText(Vector2 position, string text, HitTextType ttt)
        {
            // The string is built before the settings check, so a suppressed text is still built
            // and then simply dropped.
            BitmapString s = Instance.dmgTextFont.MakeText(int.MaxValue, text);

            switch (ttt)
            {
                case HitTextType.EnemyDamaged:
                    s.StringColor = Color.Yellow;
                    if (!Instance.RenderSettings.DamageTexts) return;
                    break;
                case HitTextType.EnemyCriticallyDamaged:
                    s.StringColor = Color.Fuchsia;
                    if (!Instance.RenderSettings.DamageTexts) return;
                    break;
                case HitTextType.PlayerDamaged:
                    s.StringColor = Color.Red;
                    if (!Instance.RenderSettings.DamageTexts) return;
                    break;
                case HitTextType.PlayerHealed:
                    s.StringColor = Color.Lime;
                    if (!Instance.RenderSettings.PickupTexts) return;
                    break;
                case HitTextType.PlayerGainedMana:
                    s.StringColor = Color.Cyan;
                    if (!Instance.RenderSettings.PickupTexts) return;
                    break;
            }

            // Centres the text on the position. Half its pixel width is converted to world units
            // through the menu scale and the camera zoom. For example, width 20, MenuScale 2 and
            // ScaleFact 32 shift it 10 * 2 / 32 = 0.625 units left.
            position.X -= (s.Width / 2) * GameMenu.MenuScale / GameBase.Instance.cam.ScaleFact;
            // Starts the text a third of a world unit above the given point.
            position.Y -= 0.33f;

            Instance.dmgTexts.Add(new DamageText(position, s));
        }
        /// <summary>
        /// Loads the resources the drawer needs and builds the render targets for the given screen
        /// size. It can be called again, for example when the size changes, and the shaders are
        /// then not reloaded.
        /// </summary>
        public void Initialize(ResourceBank resources, int width, int height)
        {
            Width = width;
            Height = height;

            dmgTextFont = resources.GetFont("menus/px-10.xml");
            mapObsSprite = resources.GetSprite("menus/minimap.xml:obscurer");

            // Shaders and the light texture load only on the first call, because lightTex stays
            // non-null afterwards.
            if (lightTex == null)
            {
                // A single logger collects errors from every shader load below.
                ErrorLogger logger = new ErrorLogger();
                lightTex = resources.LoadTexture("shaders/light.png", true);
                drawLight = resources.Context.LoadShader("shaders/drawlight.glsl", logger);
                blur = resources.Context.LoadShader("shaders/blur.glsl", logger);
                blurShadow = resources.Context.LoadShader("shaders/blurshadow.glsl", logger);
                applyShadow = resources.Context.LoadShader("shaders/applyshadow.glsl", logger);
                drawGlow = resources.Context.LoadShader("shaders/drawglow.glsl", logger);
                drawAO = resources.Context.LoadShader("shaders/drawao.glsl", logger);
                drawMap = resources.Context.LoadShader("shaders/drawmap.glsl", logger);

                postPhosphor = resources.Context.LoadShader("shaders/post/phosphor-simple.glsl", logger);
                postCurvature = resources.Context.LoadShader("shaders/post/curvature.glsl", logger);
                postBloom = resources.Context.LoadShader("shaders/post/bloom.glsl", logger);
            }

            // Targets must exist before the first Draw, and FlushLevel orders the tilesets the
            // tilemap pass iterates.
            MakeRenderTargets(width, height);
            FlushLevel();
        }
        /// <summary>
        /// Replaces the settings and, unless told to skip, rebuilds the targets so they match. When
        /// skipped, targets for newly enabled effects stay absent until the next rebuild.
        /// </summary>
        public void SetRenderSetting(RenderSettings settings, bool skipNewRenderTargets = false)
        {
            RenderSettings = settings;
            if (!skipNewRenderTargets) MakeRenderTargets(Width, Height);
        }
        /// <summary>
        /// Disposes every existing target and builds only the ones the current settings need. If
        /// framebuffer support is missing, or shaders are unsupported, it switches the shader
        /// effects off in the stored settings.
        /// </summary>
        private void MakeRenderTargets(int w, int h)
        {
            if (minimapTarget != null) minimapTarget.Dispose();
            minimapTarget = null;
            if (shadowTarget != null) shadowTarget.Dispose();
            shadowTarget = null;
            if (aoTarget != null) aoTarget.Dispose();
            aoTarget = null;
            if (glowTarget != null) glowTarget.Dispose();
            glowTarget = null;
            if (lightTargetAdd != null) lightTargetAdd.Dispose();
            lightTargetAdd = null;
            if (lightTargetMul != null) lightTargetMul.Dispose();
            lightTargetMul = null;
            if (postTarget != null) postTarget.Dispose();
            postTarget = null;

            // Aspect ratio used to size the fixed-width targets. For example, at 1280x720 the
            // ratio is 0.5625, giving a shadow target of 800x450, a glow target of 400x225 and an
            // AO target of 320x180.
            float ratio = (float)h / w;

            try
            {
                // Make framebuffers
                minimapTarget = new RenderTarget(w, h);
                // A target is built in three steps: begin, one AddRenderTarget per colour
                // attachment, then finalize.
                minimapTarget.BeginBuildingRenderTarget();
                minimapTarget.AddRenderTarget();
                minimapTarget.FinalizeRenderTarget();

                if (RenderSettings.ShadowQuality > 0)
                {
                    // Two attachments let the blur passes ping-pong between attachment 0 and
                    // attachment 1.
                    shadowTarget = new RenderTarget(800, (int)(800 * ratio));
                    shadowTarget.BeginBuildingRenderTarget();
                    shadowTarget.AddRenderTarget();
                    shadowTarget.AddRenderTarget();
                    shadowTarget.FinalizeRenderTarget();
                }

                if (RenderSettings.AmbientOcclusion)
                {
                    // Ambient occlusion is rendered at a quarter of the screen size, and
                    // DrawAmbientOcclusion relies on that ratio through Height / aoTarget.Height.
                    aoTarget = new RenderTarget(w / 4, h / 4);
                    aoTarget.BeginBuildingRenderTarget();
                    aoTarget.AddRenderTarget();
                    aoTarget.AddRenderTarget();
                    aoTarget.FinalizeRenderTarget();
                }

                if (RenderSettings.Glow)
                {
                    glowTarget = new RenderTarget(400, (int)(400 * ratio));
                    glowTarget.BeginBuildingRenderTarget();
                    glowTarget.AddRenderTarget();
                    glowTarget.AddRenderTarget();
                    glowTarget.FinalizeRenderTarget();
                }

                if (RenderSettings.Lighting)
                {
                    lightTargetAdd = new RenderTarget(w, h);
                    lightTargetAdd.BeginBuildingRenderTarget();
                    lightTargetAdd.AddRenderTarget();
                    lightTargetAdd.FinalizeRenderTarget();

                    lightTargetMul = new RenderTarget(w, h);
                    lightTargetMul.BeginBuildingRenderTarget();
                    lightTargetMul.AddRenderTarget();
                    lightTargetMul.FinalizeRenderTarget();
                }

                // Build the post-processing pass
                int cnt = 0;
                // Counts the post effects so the target gets a second attachment only when more
                // than one effect has to pass its result on.
                if (RenderSettings.PostPhosphor) cnt++;
                if (RenderSettings.PostCurvature) cnt++;
                if (RenderSettings.PostBloom) cnt++;

                if (cnt > 0)
                {
                    postTarget = new RenderTarget(w, h);
                    postTarget.BeginBuildingRenderTarget();
                    postTarget.AddRenderTarget(true);
                    // With two or more effects, each intermediate result needs its own attachment
                    // for the next effect to read.
                    if (cnt > 1) postTarget.AddRenderTarget(true);
                    postTarget.FinalizeRenderTarget();
                }
            }
            catch (EntryPointNotFoundException)
            {
                // The framebuffer API is missing, so no target can be used. The matching effects
                // are switched off so Draw never reaches for a null target.
                minimapTarget = null;
                shadowTarget = null;
                glowTarget = null;
                lightTargetAdd = null;
                lightTargetMul = null;
                aoTarget = null;
                RenderSettings.ShadowQuality = 0;
                RenderSettings.AmbientOcclusion = false;
                RenderSettings.Glow = false;
                RenderSettings.Lighting = false;
            }
            // In case of no shader support, turn off shading related settings.
            if (!shaderSupport)
            {
                // Without shaders, shadows, occlusion, glow and lighting cannot be drawn, so they
                // are disabled even when their targets were built.
                RenderSettings.ShadowQuality = 0;
                RenderSettings.AmbientOcclusion = false;
                RenderSettings.Glow = false;
                RenderSettings.Lighting = false;
            }
        }
        /// <summary>
        /// Present so callers have a matching start call; it does nothing.
        /// </summary>
        public void BeginFrame() { }
        /// <summary>
        /// Runs the post chain over the scene that Draw rendered into attachment 0 of postTarget.
        /// Each effect either writes to the other attachment or, if it is the last enabled one, to
        /// the screen. For example, with all three effects, bloom draws 0 into 1, phosphor draws 1
        /// into 0, and curvature draws 0 to the screen.
        /// </summary>
        public void EndFrame(Camera cam)
        {
            // Post-processing pass
            if (postTarget != null)
            {
                drawer.StartDrawingRTs();
                int curTarg = 0;

                // Bloom
                if (RenderSettings.PostBloom)
                {
                    // Chain drawing in any fashion neccesairy
                    if (!RenderSettings.PostPhosphor && !RenderSettings.PostCurvature)
                        postTarget.Unbind();
                    else
                    {
                        // Bloom always reads attachment 0, so when another effect follows it
                        // writes into 1.
                        postTarget.SetRenderTarget(1);
                        curTarg = 1;
                    }

                    drawer.Begin(postBloom);

                    // Resolution passed to the shader is the screen size divided by ScaleFact /
                    // 16. At ScaleFact 32 and 1280x720 this is 640x360.
                    float mul = cam.ScaleFact / 16f;
                    postBloom.SetParam("res", new Vector2(Width / mul, Height / mul));
                    drawer.DrawRenderTarget(postTarget, Color.White, 0);
                    drawer.End();
                }

                // Phosphor
                if (RenderSettings.PostPhosphor)
                {
                    // Remembers the attachment holding the current image before curTarg is flipped
                    // to the attachment phosphor writes to.
                    int clearTarg = curTarg;

                    // Chain drawing in any fashion neccesairy
                    if (!RenderSettings.PostCurvature)
                        postTarget.Unbind();
                    else
                    {
                        // Swaps to whichever attachment is not being read. This is 1 after bloom,
                        // or 0 → 1 when phosphor comes first.
                        if (curTarg == 1)
                        {
                            postTarget.SetRenderTarget(0);
                            curTarg = 0;
                        }
                        else
                        {
                            postTarget.SetRenderTarget(1);
                            curTarg = 1;
                        }
                    }

                    drawer.Begin(postPhosphor);

                    float mul = cam.ScaleFact / 16f;
                    postPhosphor.SetParam("res", new Vector2(Width / mul, Height / mul));
                    // Reads the attachment remembered in clearTarg, not the one now bound for
                    // writing.
                    drawer.DrawRenderTarget(postTarget, Color.White, clearTarg);
                    drawer.End();
                }

                // Curvature
                if (RenderSettings.PostCurvature)
                {
                    // Curvature is always last, so it draws to the screen from whichever
                    // attachment holds the latest result.
                    postTarget.Unbind();
                    drawer.Begin(postCurvature);

                    postCurvature.SetParam("distortion", RenderSettings.PostCurvatureAmount);
                    drawer.DrawRenderTarget(postTarget, Color.White, curTarg);
                    drawer.End();
                }
                drawer.StopDrawingRTs();
            }
        }
        /// <summary>
        /// Clears the screen to black and resets the matrix, for frames where no world is shown.
        /// </summary>
        public void DrawNothing()
        {
            GL.ClearColor(Color.Black);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            GL.LoadIdentity();
        }
        /// <summary>
        /// Advances each hit text by ms: it moves it up by ms / 425 world units, which is about
        /// 1.18 units over its 500 ms life, and updates its alpha. It also advances the minimap
        /// obscurer sprite's animation.
        /// </summary>
        public void Update(int ms)
        {
            mapObsSprite.Update(ms);

            // Iterates backwards so RemoveAt does not shift entries that have not been visited
            // yet.
            for (int i = dmgTexts.Count - 1; i >= 0; i--)
            {
                DamageText t = dmgTexts[i];

                t.Time += ms;
                t.Position.Y -= ms / 425f;
                if (t.Time >= 500)
                    dmgTexts.RemoveAt(i);
                else
                {
                    // Fade the font out
                    byte a = (byte)(255 - ((t.Time / 500) * 255));
                    // Keeps the text's RGB and replaces only its alpha.
                    t.BitmapString.StringColor = Color.FromArgb(a, t.BitmapString.StringColor);
                }
            }
        }

        /// <summary>
        /// Draws one frame of the world. The physics step is bracketed around the whole pass. The
        /// call order matters: the offscreen targets are filled first, then the screen is cleared,
        /// tiles and layer ≤ 0 objects are drawn, shadows and occlusion are multiplied in, layer
        /// &gt; 0 objects are drawn, and lighting, glow and the minimap are blended on top. Hit
        /// texts come last.
        /// </summary>
        public void Draw(int ms, Camera cam, WorldNode world, MinimapObscurer mapObs)
        {
            PhysicsSystem physics = GameBase.Instance.physics;
            physics.BeginStep(ms);

            // Find the worldnodes the camera sees
            List<WorldNodeLeaf> drawNodes = new List<WorldNodeLeaf>();
            List<WorldObject> drawObjects = new List<WorldObject>();

            // Clamp minimap usage in case of lack of support
            if (minimapTarget == null) ShowMinimap = false;
            // The minimap and shadow targets are cleared with the current clear colour, which
            // DrawShadows' blur may have left transparent on the previous frame, so black is set
            // again before they are cleared.
            if (ShowMinimap || RenderSettings.ShadowQuality >= 1) GL.ClearColor(Color.Black);

            if (ShowMinimap) DrawMinimap(cam, world, mapObs);

            // Snaps the camera to the pixel grid so the scene does not shimmer while the camera
            // moves at fractional positions.
            Vector2 pcam_pos = Camera.Snap(cam.X, cam.Y, cam.ScaleFact);
            float camx = pcam_pos.X;
            float camy = pcam_pos.Y;

            // Nodes are fetched with a 20-unit margin so objects stored in a node just outside the
            // view, but drawn into it, are still found. Exact culling against each object's bounds
            // follows.
            world.GetNodesWithin(drawNodes, new RectangleF(camx - 20, camy - 20, cam.W + 40, cam.H + 40));

            // Get all the sorted drawstuffs
            RectangleF view = new RectangleF(camx, camy, cam.W, cam.H);
            // Reused for every object to avoid an allocation per item. Bounds.X and Bounds.Y are
            // offsets from the object's position to the top-left of its box.
            RectangleF objBounds = new RectangleF(0, 0, 0, 0);
            foreach (WorldNodeLeaf nd in drawNodes)
                foreach (WorldObject o in nd.Items)
                {
                    if (o.Hidden) continue;

                    objBounds.X = o.Position.X - o.Bounds.X;
                    objBounds.Y = o.Position.Y - o.Bounds.Y;
                    objBounds.Width = o.Bounds.Width;
                    objBounds.Height = o.Bounds.Height;
                    // Script nodes are never drawn, even when they are visible.
                    if (view.IntersectsWith(objBounds) && !(o is BaseScriptNode))
                        drawObjects.Add(o);
                }

            // Orders by layer, then by Y so lower objects cover higher ones, then by X.
            // DrawObjectsPreShadow stops at the first positive layer and so depends on this
            // ascending layer order.
            drawObjects.Sort((a, b) =>
            {
                if (a.Layer == b.Layer)
                {
                    if (a.Position.Y == b.Position.Y)
                        return a.Position.X.CompareTo(b.Position.X);
                    return a.Position.Y.CompareTo(b.Position.Y);
                }
                return a.Layer.CompareTo(b.Layer);
            });

            // Camera translation
            Matrix4 transMat = Matrix4.CreateTranslation(-camx, -camy, 0.0f) * Matrix4.Scale(cam.ScaleFact);
            GL.LoadMatrix(ref transMat);

            // Draw things to render targets, such as lightmaps
            if (RenderSettings.ShadowQuality >= 1) DrawShadows(drawObjects);
            if (RenderSettings.AmbientOcclusion) DrawAmbientOcclusion(cam, drawObjects);
            if (RenderSettings.Glow) DrawGlow(drawObjects);
            if (RenderSettings.Lighting) DrawLights(drawObjects);

            // Reset GL state
            GL.ClearColor(Color.Black);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

            // Bind PP buffer
            if (postTarget != null)
            {
                // The scene goes into the post target's attachment 0 so EndFrame can process it.
                // Only colour is cleared there.
                postTarget.Bind();
                GL.Clear(ClearBufferMask.ColorBufferBit);
            }

            // Draw the map
            DrawTilemap(cam, world);

            // Draw WorldObjects
            DrawObjectsPreShadow(cam, drawObjects);

            // Bind shadows
            if (RenderSettings.ShadowQuality > 0 || RenderSettings.AmbientOcclusion)
            {
                // Shadows are tinted by ShadowColor and occlusion is white-based. Both are
                // multiplied over what has been drawn so far.
                drawer.StartDrawingRTs();
                if (RenderSettings.ShadowQuality > 0)
                {
                    drawer.Begin(applyShadow, BlendMode.Multiply);
                    drawer.DrawRenderTarget(shadowTarget, ShadowColor, 0);
                    drawer.End();
                }
                if (RenderSettings.AmbientOcclusion)
                {
                    drawer.Begin(null, BlendMode.Multiply);
                    drawer.DrawRenderTarget(aoTarget, Color.White, 0);
                    drawer.End();
                }
                drawer.StopDrawingRTs();
            }

            // Draw post-shadow objects
            DrawObjectsPostShadow(cam, drawObjects);

            if (RenderSettings.Lighting || RenderSettings.Glow || ShowMinimap)
            {
                drawer.StartDrawingRTs();
                // Light is added first, with glow in the same additive batch. The multiplicative
                // darkness map is then applied over the whole result, glow included.
                if (RenderSettings.Lighting)
                {
                    drawer.Begin(null, BlendMode.Additive);
                    drawer.DrawRenderTarget(lightTargetAdd, Color.White, 0);
                    if (RenderSettings.Glow)
                        drawer.DrawRenderTarget(glowTarget, Color.White, 0);
                    drawer.End();
                    drawer.Begin(null, BlendMode.Multiply);
                    drawer.DrawRenderTarget(lightTargetMul, Color.White, 0);
                    drawer.End();
                }
                else if (RenderSettings.Glow)
                {
                    drawer.Begin(null, BlendMode.Additive);
                    drawer.DrawRenderTarget(glowTarget, Color.White, 0);
                    drawer.End();
                }

                if (ShowMinimap)
                {
                    // Without shader support the minimap is simply added. Otherwise the drawMap
                    // shader blends it.
                    if (!shaderSupport)
                    {
                        drawer.Begin(null, BlendMode.Additive);
                    }
                    else
                    {
                        drawer.Begin(drawMap);
                    }
                    // The minimap opacity becomes the alpha of the tint.
                    drawer.DrawRenderTarget(minimapTarget, Color.FromArgb((int)(MinimapOpacity * 255), Color.White), 0);
                    drawer.End();
                }

                drawer.StopDrawingRTs();
            }

            physics.FinishStep();

            // Draw damage texts
            drawer.Begin();
            foreach (DamageText t in dmgTexts)
                drawer.DrawString(t.BitmapString, t.Position, GameMenu.MenuScale / cam.ScaleFact);

            DrawHelper.DrawParallaxLayers(drawer, cam, 1000);
            drawer.End();
        }

        /// <summary>
        /// Draws objects on layers above 0, with parallax layers inserted at each layer change. It
        /// continues from the lastLayer value of 0 that DrawObjectsPreShadow leaves behind.
        /// </summary>
        private void DrawObjectsPostShadow(Camera cam, IEnumerable<WorldObject> objects)
        {
            drawer.Begin();

            foreach (WorldObject o in objects)
            {
                // The list is sorted, so the ground-level objects at its start are skipped here;
                // they were drawn by the pre-shadow pass.
                if (o.Layer <= 0) continue;

                Sprite sprite = o.Sprite;
                if (sprite == null || sprite.Texture == null) continue;

                if (o.Layer != lastLayer)
                {
                    // Before the first object of a new layer, draws the parallax layers lying
                    // between the previous layer and this one.
                    DrawHelper.DrawParallaxLayers(drawer, cam, lastLayer, o.Layer);
                    lastLayer = o.Layer;
                }

                // Size is subtracted to turn the object's position into its sprite's top-left
                // corner.
                Vector2 pos = new Vector2(o.Position.X - o.Size.X, o.Position.Y - o.Size.Y);

                // Snap objects to the pixel grid
                if (!(o is WorldDoodad || o is WorldItem))
                    pos = Camera.Snap(pos.X, pos.Y, cam.ScaleFact);

                float w = sprite.Frame.Width * sprite.Scale, h = sprite.Frame.Height * sprite.Scale;
                drawer.DrawSprite(sprite.Texture, new RectangleF(pos.X, pos.Y, w, h), sprite.Frame, o.SpriteColor);
            }

            // Draws any parallax layers left above the last object's layer.
            DrawHelper.DrawParallaxLayers(drawer, cam, lastLayer, 1000);
            drawer.End();
        }
        /// <summary>
        /// Draws objects on layer 0 and below, interleaving parallax layers, and leaves lastLayer
        /// at 0 for the post-shadow pass. Unlike the post-shadow pass, it does not snap positions.
        /// </summary>
        private void DrawObjectsPreShadow(Camera cam, IEnumerable<WorldObject> objects)
        {
            drawer.Begin();

            // Draw the objects
            foreach (WorldObject o in objects)
            {
                // Relies on the ascending layer sort: the first positive layer ends this pass.
                if (o.Layer > 0) break;

                Sprite sprite = o.Sprite;
                if (sprite == null || sprite.Texture == null) continue;

                if (o.Layer != lastLayer)
                {
                    DrawHelper.DrawParallaxLayers(drawer, cam, lastLayer, o.Layer);
                    lastLayer = o.Layer;
                }

                Vector2 pos = new Vector2(o.Position.X - o.Size.X, o.Position.Y - o.Size.Y);

                float w = sprite.Frame.Width * sprite.Scale, h = sprite.Frame.Height * sprite.Scale;
                drawer.DrawSprite(sprite.Texture, new RectangleF(pos.X, pos.Y, w, h), sprite.Frame, o.SpriteColor);
            }

            // Draws any parallax layers between the last ground object and layer 0, so they come
            // before the shadows are applied.
            DrawHelper.DrawParallaxLayers(drawer, cam, lastLayer, 0);
            lastLayer = 0;
            drawer.End();
        }

        /// <summary>
        /// Fills two light maps: an additive one cleared to black, and a multiplicative one cleared
        /// to AmbientColor. Both are filled from each lit object with the drawLight shader. Each
        /// light is a square of side AddRange or MulRange centred on the object plus the light's
        /// Offset. For example, range 8 at (10,10) with no offset covers (6,6)–(14,14).
        /// </summary>
        private void DrawLights(IEnumerable<WorldObject> objects)
        {
            lightTargetAdd.Bind();
            GL.ClearColor(Color.Black);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

            // Draw lightmap
            drawer.Begin(drawLight, BlendMode.Additive);
            foreach (WorldObject o in objects)
            {
                if (o.Light == null) continue;

                Texture2D tex = lightTex;
                // A light's own texture replaces the default light texture when it has one.
                if (o.Light.Texture != null) tex = o.Light.Texture;
                float range = o.Light.AddRange;
                Vector2 pos = new Vector2(o.Position.X - range / 2, o.Position.Y - range / 2) + o.Light.Offset;
                drawer.DrawSprite(tex, new RectangleF(pos.X, pos.Y, range, range), new Rectangle(0, 0, tex.Width, tex.Height),
                    o.Light.AddColor1, o.Light.AddColor2, o.Light.AddColor3);
            }
            drawer.End();
            lightTargetAdd.Unbind();

            lightTargetMul.Bind();
            // Areas that no light reaches keep the ambient colour, which later multiplies the
            // scene.
            GL.ClearColor(AmbientColor);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

            // Darkness
            drawer.Begin(drawLight, BlendMode.Additive);
            foreach (WorldObject o in objects)
            {
                if (o.Light == null) continue;

                Texture2D tex = lightTex;
                if (o.Light.Texture != null) tex = o.Light.Texture;
                float range = o.Light.MulRange;
                Vector2 pos = new Vector2(o.Position.X - range / 2, o.Position.Y - range / 2) + o.Light.Offset;
                drawer.DrawSprite(tex, new RectangleF(pos.X, pos.Y, range, range), new Rectangle(0, 0, tex.Width, tex.Height),
                    o.Light.MulColor1, o.Light.MulColor2, o.Light.MulColor3);
            }
            drawer.End();
            lightTargetMul.Unbind();
        }

        /// <summary>
        /// Draws every visible object's sprite into the glow target: the base sprite tinted
        /// transparent black, and its glow sprite, if any, tinted opaque black. The drawGlow shader
        /// works on those tints. The result is then blurred three times.
        /// </summary>
        private void DrawGlow(IEnumerable<WorldObject> objects)
        {
            Color glowcol = Color.Black;
            Color glowcolor = Color.FromArgb(0, glowcol.R, glowcol.G, glowcol.B);
            Color glowcolor2 = Color.FromArgb(255, glowcol.R, glowcol.G, glowcol.B);

            glowTarget.Bind();
            GL.ClearColor(glowcol);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            drawer.Begin(drawGlow);

            // Draw sprites to the texture
            foreach (WorldObject o in objects)
            {
                Sprite sprite = o.Sprite;
                if (sprite == null) continue;

                Vector2 pos = new Vector2(o.Position.X - o.Size.X, o.Position.Y - o.Size.Y);
                float w = sprite.Frame.Width * sprite.Scale, h = sprite.Frame.Height * sprite.Scale;

                // Base sprite pass
                if (sprite.Texture != null)
                    drawer.DrawSprite(sprite.Texture, new RectangleF(pos.X, pos.Y, w, h), sprite.Frame, glowcolor);

                // Glow sprite pass
                if (sprite.Glow != null && sprite.Glow.Texture != null)
                {
                    // The glow frame can differ in size from the base frame, but it shares the
                    // base sprite's position and scale.
                    w = sprite.Glow.Frame.Width * sprite.Scale;
                    h = sprite.Glow.Frame.Height * sprite.Scale;
                    drawer.DrawSprite(sprite.Glow.Texture, new RectangleF(pos.X, pos.Y, w, h), sprite.Glow.Frame, glowcolor2);
                }
            }
            drawer.End();

            // Blur it
            drawer.StartDrawingRTs();
            // Each round blurs vertically from attachment 0 into 1, then horizontally from 1 back
            // into 0, so the final glow always ends in attachment 0, which Draw composites. Delta
            // is one texel, for example 1/225 vertically on a 400x225 target.
            for (int i = 0; i < 3; i++)
            {
                glowTarget.SetRenderTarget(1);
                drawer.Begin(blur);
                blur.SetParam("delta", new Vector2(0, 1.0f / glowTarget.Height));
                drawer.DrawRenderTarget(glowTarget, Color.White, 0);
                drawer.End();

                glowTarget.SetRenderTarget(0);
                drawer.Begin(blur);
                blur.SetParam("delta", new Vector2(1.0f / glowTarget.Width, 0));
                drawer.DrawRenderTarget(glowTarget, Color.White, 1);
                drawer.End();
            }
            glowTarget.Unbind();
            drawer.StopDrawingRTs();
        }

        /// <summary>
        /// Renders occlusion from objects on positive layers into the quarter-size AO target and
        /// blurs it three times. Both attachments are first cleared to white, which means no
        /// darkening when the target is multiplied over the scene.
        /// </summary>
        private void DrawAmbientOcclusion(Camera cam, IEnumerable<WorldObject> objects)
        {
            aoTarget.Bind();
            GL.ClearColor(Color.White);
            aoTarget.SetRenderTarget(1);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            aoTarget.SetRenderTarget(0);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            drawer.Begin(drawAO);
            drawAO.SetParam("scale", cam.ScaleFact);
            foreach (WorldObject o in objects)
            {
                if (o.Layer <= 0) continue;

                Sprite sprite = o.Sprite;
                if (sprite == null || sprite.Texture == null) continue;

                Vector2 pos = new Vector2(o.Position.X - o.Size.X, o.Position.Y - o.Size.Y);

                float w = sprite.Frame.Width * sprite.Scale, h = sprite.Frame.Height * sprite.Scale;
                Vector3 customData = Vector3.Zero;
                float origin = 0;

                // Doodad types can opt out with AO, and can supply the origin and bias. Any other
                // object uses origin 0 and bias 0.
                DoodadType type = o.Producer as DoodadType;
                if (type != null)
                {
                    if (!type.AO) continue;
                    origin = type.AOOrigin;
                    customData.X = type.AOBias;
                }

                // Gives the shader the object's base line as a row in the AO target, counted from
                // the bottom. For example, Height 720 with a 180-row target gives a factor of 4.
                // An object 5 units below cam.Y at ScaleFact 32 is 160 screen pixels down, which
                // is 40 AO rows, so Y = 180 − 40 = 140.
                customData.Y = aoTarget.Height - (o.Position.Y + origin - cam.Y) * cam.ScaleFact / (Height / aoTarget.Height);

                drawer.DrawSprite(sprite.Texture, new RectangleF(pos.X, pos.Y, w, h), sprite.Frame, Color.White, customData);
            }
            drawer.End();

            drawer.StartDrawingRTs();
            // Same ping-pong blur as the glow pass, ending in attachment 0.
            for (int i = 0; i < 3; i++)
            {
                aoTarget.SetRenderTarget(1);
                drawer.Begin(blur);
                blur.SetParam("delta", new Vector2(0, 1.0f / aoTarget.Height));
                drawer.DrawRenderTarget(aoTarget, Color.White, 0);
                drawer.End();

                aoTarget.SetRenderTarget(0);
                drawer.Begin(blur);
                blur.SetParam("delta", new Vector2(1.0f / aoTarget.Width, 0));
                drawer.DrawRenderTarget(aoTarget, Color.White, 1);
                drawer.End();
            }
            aoTarget.Unbind();
            drawer.StopDrawingRTs();
        }

        /// <summary>
        /// Draws every visible object's shadow shapes, cast in WorldDoodad.ShadowDirection, into
        /// the shadow target. Quality 1 uses them as drawn; quality 2 or higher blurs them.
        /// </summary>
        private void DrawShadows(IEnumerable<WorldObject> objects)
        {
            // Draw shadow geometry
            shadowTarget.Bind();
            // Uses whatever clear colour is current, which Draw sets to black before calling here.
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            drawer.Begin();
            foreach (WorldObject o in objects)
            {
                if (o.Shadows == null) continue;
                foreach (ShadowShape shadowShape in o.Shadows)
                    drawer.DrawShadow(o.Position, shadowShape, WorldDoodad.ShadowDirection);
            }
            drawer.End();
            shadowTarget.Unbind();

            // Blur it
            if (RenderSettings.ShadowQuality >= 2)
            {
                // Blur destinations are cleared to transparent. This clear colour stays set after
                // the method, which is why Draw resets it afterwards.
                GL.ClearColor(Color.Transparent);
                drawer.StartDrawingRTs();
                shadowTarget.Bind();
                for (int i = 0; i < 3; i++)
                {
                    // Vertical pass 0 → 1, then horizontal pass 1 → 0, so the blurred shadow ends
                    // in attachment 0, where Draw reads it.
                    shadowTarget.SetRenderTarget(1);
                    GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                    drawer.Begin(blurShadow);
                    blurShadow.SetParam("delta", new Vector2(0, 1.0f / shadowTarget.Height));
                    drawer.DrawRenderTarget(shadowTarget, Color.White, 0);
                    drawer.End();

                    shadowTarget.SetRenderTarget(0);
                    GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                    drawer.Begin(blurShadow);
                    blurShadow.SetParam("delta", new Vector2(1.0f / shadowTarget.Width, 0));
                    drawer.DrawRenderTarget(shadowTarget, Color.White, 1);
                    drawer.End();
                }
                shadowTarget.Unbind();
                drawer.StopDrawingRTs();
            }
        }

        /// <summary>
        /// Renders a zoomed-out map of objects that have a minimap sprite into the minimap target.
        /// It then covers the parts the obscurer marks as unseen, along with the area outside its
        /// grid.
        /// </summary>
        private void DrawMinimap(Camera cam, WorldNode world, MinimapObscurer mapObs)
        {
            // Calculate render area
            int scale = (int)(cam.ScaleFact / 16);
            if (scale <= 2) scale *= 2;
            float w = cam.W * scale, h = cam.H * scale;
            float camx = (cam.X + (cam.W / 2) - (w / 2)), camy = (cam.Y + (cam.H / 2) - (h / 2));

            // Try to fix camera jitter
            Vector2 pos = Camera.Snap(camx, camy, cam.ScaleFact / scale);
            camx = pos.X;
            camy = pos.Y;

            // Fetch the objects
            List<WorldNodeLeaf> drawNodes = new List<WorldNodeLeaf>();
            List<WorldObject> drawObjects = new List<WorldObject>();

            world.GetNodesWithin(drawNodes, new RectangleF(camx - 20, camy - 20, w + 40, h + 40));

            RectangleF view = new RectangleF(camx, camy, w, h);
            RectangleF objBounds = new RectangleF(0, 0, 0, 0);
            foreach (WorldNodeLeaf nd in drawNodes)
                foreach (WorldObject o in nd.Items)
                {
                    if (o.Producer == null || o.Producer.MinimapSprite == null || o.Hidden) continue;

                    objBounds.X = o.Position.X - o.Bounds.X;
                    objBounds.Y = o.Position.Y - o.Bounds.Y;
                    objBounds.Width = o.Bounds.Width;
                    objBounds.Height = o.Bounds.Height;
                    if (view.IntersectsWith(objBounds))
                        drawObjects.Add(o);
                }

            // Orders by layer, then by Y, with no X tiebreak.
            drawObjects.Sort((a, b) =>
            {
                if (a.Layer == b.Layer)
                    return a.Position.Y.CompareTo(b.Position.Y);
                return a.Layer.CompareTo(b.Layer);
            });

            // Camera translation
            Matrix4 transMat = Matrix4.CreateTranslation(-camx, -camy, 0.0f) * Matrix4.Scale(cam.ScaleFact / scale);
            GL.LoadMatrix(ref transMat);

            // Draw the objects
            minimapTarget.Bind();
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

            drawer.Begin();
            foreach (WorldObject o in drawObjects)
            {
                Sprite s = o.Producer.MinimapSprite;
                // Minimap sprites are placed using their own Origin times their scale, in addition
                // to the object's Size offset.
                Vector2 p = new Vector2(o.Position.X - o.Size.X - s.Origin.X * s.Scale, o.Position.Y - o.Size.Y - s.Origin.Y * s.Scale);
                float wi = s.Frame.Width * s.Scale, hi = s.Frame.Height * s.Scale;
                drawer.DrawSprite(s.Texture, new RectangleF(p.X, p.Y, wi, hi), s.Frame, Color.White);
            }

            // Draw the lovely obscuring grid
            bool[,] grid = mapObs.worldGrid;
            int width = 0;

            // Cell range covering the map view, with extra cells at the right and bottom edges,
            // clamped to the grid's dimensions below.
            int gridx = (int)(camx - mapObs.origin.X) / 2;
            int gridy = (int)(camy - mapObs.origin.Y) / 2;
            int gridwidth = (int)(camx + w - mapObs.origin.X) / 2 + 2;
            int gridheight = (int)(camy + h - mapObs.origin.Y) / 2 + 1;


            gridx = Math.Max(0, gridx);
            gridy = Math.Max(0, gridy);
            gridwidth = Math.Min(mapObs.Width, gridwidth);
            gridheight = Math.Min(mapObs.Height, gridheight);

            // Draw top and left cutout
            drawer.DrawSprite(mapObsSprite.Texture, new RectangleF(camx, camy, mapObs.origin.X - camx + 1, h), mapObsSprite.Frame, Color.White);
            drawer.DrawSprite(mapObsSprite.Texture, new RectangleF(camx, camy, w, mapObs.origin.Y - camy + 1), mapObsSprite.Frame, Color.White);

            // Draw right and down cutout
            float cut = (camx + w) - (mapObs.origin.X + mapObs.Width * 2) + 3;
            if (cut > 0) drawer.DrawSprite(mapObsSprite.Texture, new RectangleF(camx + w - cut, camy, cut, h), mapObsSprite.Frame, Color.White);
            cut = (camy + h) - (mapObs.origin.Y + mapObs.Height * 2);
            if (cut > 0) drawer.DrawSprite(mapObsSprite.Texture, new RectangleF(camx, camy + h - cut, w, cut), mapObsSprite.Frame, Color.White);

            // Draw the inner cutout
            for (int y = gridy; y < gridheight; y++)
            {
                // Covered cells are merged into horizontal runs. A revealed cell, or the last
                // column of the range, ends the run, which is then drawn as one strip. For
                // example, cells 3–5 covered and cell 6 revealed draw one strip starting (6−3)*2 =
                // 6 units from the origin, 6 units wide and 2 high.
                for (int x = gridx; x < gridwidth; x++)
                {
                    // Reaching the last column always flushes and resets the run, so a run never
                    // continues into the next row.
                    if (grid[x, y] || x == gridwidth - 1)
                    {
                        if (width > 0)
                        {
                            Vector2 pos2 = mapObs.origin + new Vector2((x - width) * 2, y * 2);
                            drawer.DrawSprite(mapObsSprite.Texture, new RectangleF(pos2.X, pos2.Y, width * 2, 2), mapObsSprite.Frame, Color.White);
                        }
                        width = 0;
                    }
                    else width++;
                }
            }

            drawer.End();
            minimapTarget.Unbind();
        }

        /// <summary>
        /// Draws every tileset level, in order, for the nodes under the camera. Each world unit
        /// samples an sc-by-sc pixel square of its tile's frame, so a tile texture repeats in
        /// sw-by-sh blocks across the world rather than once per cell. Parallax layers below -100
        /// are drawn first, and lastLayer is left at -100 for the object passes.
        /// </summary>
        public void DrawTilemap(Camera cam, WorldNode world)
        {
            List<WorldNodeLeaf> drawNodes = new List<WorldNodeLeaf>();
            world.GetNodesWithin(drawNodes, new RectangleF(cam.X, cam.Y, cam.W, cam.H));

            drawer.Begin();
            // Starting from int.MinValue draws every parallax layer below -100 behind the tiles.
            lastLayer = int.MinValue;
            DrawHelper.DrawParallaxLayers(drawer, cam, lastLayer, -100);
            lastLayer = -100;
            foreach (Tileset tileset in sortedTilesets)
            {
                // Sampling is based on the first tile, so a tileset must have at least one tile,
                // and its other tiles are sampled as if they had the same scale and frame size.
                // For example, Scale 0.0625 gives sc 16, and a 64x64 frame then gives sw = sh = 4
                // units.
                int sc = (int)(1.0f / tileset.Tiles[0].Scale);
                int sw = tileset.Tiles[0].Frame.Width / sc, sh = tileset.Tiles[0].Frame.Height / sc;

                // Go through all nodes
                foreach (WorldNodeLeaf node in drawNodes)
                {
                    float x = node.Bounds.Left, y = node.Bounds.Top;
                    TilemapTile[][] tiles = node.Tilemap(tileset.Level, tileset.Isometric, false);

                    // Isometric node arrays are half as wide and twice as tall: 10 by 40 instead
                    // of 20 by 20.
                    int scale = (tileset.Isometric ? 2 : 1);

                    // Handle borders
                    short[][] borders = null;
                    if (tileset.Borders != null && RenderSettings.TileBorders)
                    {
                        // Borders are computed once per node and level, then cached on the node
                        // with SetBorders.
                        borders = node.Borders(tileset.Level);
                        if (borders == null)
                        {
                            // Calculate borders
                            borderHelper.Configure(tileset, node, tiles);
                            borders = new short[20 / scale][];
                            for (int i = 0; i < 20 / scale; i++)
                            {
                                borders[i] = new short[20 * scale];
                                for (int j = 0; j < 20 * scale; j++)
                                    borders[i][j] = borderHelper.GetTileBorder(i, j);
                            }
                            node.SetBorders(tileset.Level, borders);
                            // Clears the helper so it does not keep holding this node and its
                            // tiles.
                            borderHelper.Configure(null, null, null);
                        }
                    }

                    // Nothing to draw for this node at this level.
                    if (tiles == null && borders == null) continue;

                    // Draw the tiles
                    int forto = 20 * scale;
                    int forti = 20 / scale;
                    for (int j = 0; j < forto; j++)
                    {
                        float nodey = node.Bounds.Top + j;

                        // Rows fully above the view are skipped, and the loop stops at the first
                        // row below it.
                        if (nodey + 1 < cam.Y) continue;
                        if (nodey > cam.Y + cam.H) break;

                        // Splits the coordinate into a tile block and a unit offset inside it. For
                        // example, with sh 4, y = 10 gives block 2 and offset 2, so the source row
                        // is Frame.Y + 2 * sc.
                        long tiley = (long)(uint)nodey / sh, offsety = (uint)nodey - (tiley * sh);

                        for (int i = 0; i < forti; i++)
                        {
                            float nodex = node.Bounds.Left + i;

                            if (nodex + 1 < cam.X) continue;
                            if (nodex > cam.X + cam.W) break;

                            long tilex = (long)(uint)nodex / sw, offsetx = (uint)nodex - (tilex * sw);

                            Vector2 pos = new Vector2(x + i, y + j);

                            // Draw tiles first
                            if (tiles != null && tiles[i][j].Tile != 0)
                            {
                                TilemapTile t = tiles[i][j];
                                Sprite s = tileset.Tiles[t.Tile - 1];
                                drawer.DrawSprite(s.Texture, new RectangleF(pos.X, pos.Y, 1, 1), new Rectangle((int)(s.Frame.X + (offsetx * sc)), (int)(s.Frame.Y + (offsety * sc)), sc, sc), t.Tint);
                                continue;
                            }
                            // Then borders
                            if (borders != null)
                            {
                                short b = borders[i][j];
                                // -1 marks a cell with no border.
                                if (b == -1) continue;
                                Sprite s = tileset.Borders[b];
                                drawer.DrawSprite(s.Texture, new RectangleF(pos.X, pos.Y, 1, 1), new Rectangle((int)(s.Frame.X + (offsetx * sc)), (int)(s.Frame.Y + (offsety * sc)), sc, sc), Color.White);
                            }
                        }
                    }
                }
            }

            drawer.End();
        }

        /// <summary>
        /// Rebuilds the level-ordered tileset list from the loaded resources. It must be called
        /// after the set of tilesets changes.
        /// </summary>
        public void FlushLevel()
        {
            sortedTilesets.Clear();
            Dictionary<string, Tileset>.ValueCollection tilesets = GameBase.Instance.resources.GetAllTilesets();
            foreach (Tileset t in tilesets)
                sortedTilesets.Add(t);
            // List.Sort is not stable, so tilesets that share a Level have no fixed order relative
            // to each other.
            sortedTilesets.Sort((a, b) => a.Level.CompareTo(b.Level));
        }

        /// <summary>
        /// Copies the ambient and shadow colours used by DrawLights and by shadow compositing. The
        /// Lighting object itself is not kept.
        /// </summary>
        public void SetLighting(Lighting lighting)
        {
            AmbientColor = lighting.AmbientColor;
            ShadowColor = lighting.ShadowColor;
        }
    }
}
