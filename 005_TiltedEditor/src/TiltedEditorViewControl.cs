/*
 * A GL view control for the editor. On each repaint it advances the camera, world, physics and
 * editor layers, then draws the scene through a chain of offscreen passes. Load builds the
 * resource bank, shaders, script node types and a repaint timer, then calls OnResize, which sets
 * the projection and rebuilds every render target. The paint handler turns the form's shared
 * MouseState into press and release edges and gathers renderables from every layer, sorting them
 * by layer and then by Y. It fills the optional minimap, shadow, ambient occlusion, glow and light
 * targets and composites them according to renderMode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using TiltedEngine;
using TiltedEditor.Layers;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using TiltedEngine.Drawing;
using TiltedEngine.BitmapText;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.ScriptNodes;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace TiltedEditor
{
	public class TiltedEditorViewControl : GLControl
	{
		/// <summary>
		/// True when the current process is named devenv; the constructor then returns at once, so
		/// no camera or event handlers are created in that host.
		/// </summary>
		public bool IsDesignerHosted
		{
			get
			{
				Process p = Process.GetCurrentProcess();
				return (p.ProcessName == "devenv");
			}
		}

		/// <summary>
		/// Frame clock; Paint reads it and restarts it, so each frame's elapsed time is the
		/// milliseconds since the previous paint.
		/// </summary>
		Stopwatch timer;

		/// <summary>
		/// All six render targets are disposed and recreated together in MakeOutTargets on every
		/// resize.
		/// </summary>
		RenderTarget minimapTarget;
		RenderTarget shadowTarget;
		RenderTarget glowTarget;
		RenderTarget lightTargetAdd;
		RenderTarget lightTargetMul;

		RenderTarget aoTarget;

		public ResourceBank ResourceBank
		{
			get;
			private set;
		}
		/// <summary>
		/// Paint replaces this with its topmost Parent each frame, so updates and pings always
		/// start from the root node.
		/// </summary>
		public WorldNode world;
		public Camera cam;

		Drawer drawer;

		/// <summary>
		/// Button states seen in the previous paint, compared with the current ones to derive
		/// one-frame press and release flags.
		/// </summary>
		bool mouseStateLeftDown;
		bool mouseStateRightDown;

		float gridSize;
		public PhysicsSystem physics;
		public string AssetPath;

		/// <summary>
		/// Built lazily in Paint and rebuilt whenever PhysicsSystem.PhysicsWorld becomes a
		/// different instance, so the overlay always draws the current physics world.
		/// </summary>
		FarseerPhysics.DebugViews.DebugViewOTK debugView = null;
		FarseerPhysics.Dynamics.World debugViewWorld = null;
		BitmapFont systemFont;

		Shader drawLight, drawGlow, blur, blurShadow, applyShadow, drawAO;
		/// <summary>
		/// Shadows, AmbientOcclusion and Glow show one intermediate target alone; any other value
		/// draws the full composite.
		/// </summary>
		RenderMode renderMode;

		/// <summary>
		/// Milliseconds until the info text is rebuilt; it starts at 0, so the first frame with the
		/// info text enabled rebuilds it immediately.
		/// </summary>
		int infoTextCountdown;
		StringBuilder infoText;

		Texture2D lightTex;
		/// <summary>
		/// Set in Load to the last LightingLayer in the form's Layers; Paint reads its Rendered,
		/// AmbientColor and ShadowColor every frame.
		/// </summary>
		LightingLayer lightingLayer;

		/// <summary>
		/// Creates the camera before Load runs so that OnResize and the zoom helpers have one to
		/// work on; the size given here is the control's initial size, which OnResize later
		/// replaces.
		/// </summary>
		public TiltedEditorViewControl()
		{
			if (IsDesignerHosted)
			{
				return;
			}

			Load += TiltedEditorViewControl_Load;
			Paint += TiltedEditorViewControl_Paint;

			cam = new Camera(Width, Height, 2 * 8, new EditorCameraBehaviour());
			cam.LookAt(0, 0);

			new EnemyHiveMind(cam);
		}
		
		/// <summary>
		/// Order matters here: drawer must be set before OnResize will do anything, ResourceBank
		/// must exist before LoadResources, and the script node types must be built before
		/// scripting layers fill their list box.
		/// </summary>
		void TiltedEditorViewControl_Load(object sender, EventArgs e)
		{
			foreach(var l in TiltedEditorForm.Instance.Layers)
			{
				if (l is LightingLayer)
				{
					lightingLayer = l as LightingLayer;
				}
			}

			// Once drawer is non-null, OnResize stops returning early.
			drawer = new Drawer();

			timer = Stopwatch.StartNew();

			physics = new PhysicsSystem(null);
			ResourceBank = new ResourceBank(
				new EditorWorldItemBehaviorFactory(),
				new ResourceContext(AssetPath));

			// A null modification loads only the base assets, without calling SetModification.
			LoadResources(null);

			Texture2D iconTex = new Texture2D(TiltedEditor.Properties.Resources.icons, "Icons", true);
			ScriptNodeTypeCollection nt;

			// Settings.ScriptNodeTypeCollection holds a Type; the constructor taking (Texture2D,
			// ResourceBank) is preferred, and the (Texture2D) one is the fallback.
			ConstructorInfo cons = TiltedEditorForm.Instance.Settings.ScriptNodeTypeCollection.GetConstructor(
				new Type[] { typeof(Texture2D), typeof(ResourceBank) });

			if (cons != null)
			{
				nt = (ScriptNodeTypeCollection) 
					cons.Invoke(new object[] { iconTex, ResourceBank });
			}
			else
			{
				cons = TiltedEditorForm.Instance.Settings.ScriptNodeTypeCollection.GetConstructor(
					new Type[] { typeof(Texture2D) });
				nt = (ScriptNodeTypeCollection)
					cons.Invoke(new object[] { iconTex });
			}

			infoTextCountdown = 0;
			infoText = new StringBuilder();
			gridSize = 1f;

			timer.Start();
			Stopwatch fpsTimer = Stopwatch.StartNew();
			fpsTimer.Start();
			// Limits repaints to about one every 8 ms, roughly 125 fps. A timer drives them: under
			// Mono an Idle handler that invalidates starves every other message (input, menus).
			var repaintTimer = new Timer { Interval = 8, Enabled = true };
			repaintTimer.Tick += (a, b) =>
			{
				// The WinForms timer ticks on the UI thread; a tick that comes early sleeps there
				// in 1 ms steps until 8 ms have passed since the last repaint.
				while (fpsTimer.ElapsedMilliseconds < 8)
				{
					System.Threading.Thread.Sleep(1);
				}
				fpsTimer.Restart();
				Invalidate();
			};

			// Layers are initialized only now, after resources and the node type collection exist.
			foreach (var l in TiltedEditorForm.Instance.Layers)
			{
				l.Initialize();

				var sc = l as ScriptingEditorLayer;
				if (sc != null)
				{
					sc.FillListbox(TiltedEditorForm.Instance.scriptingListBox, nt);
				}
			}
			// Builds the projection and render targets at the current size, since resize events
			// before this point were ignored.
			OnResize(Width, Height);
		}

		/// <summary>
		/// Disposes any existing targets and then builds new ones. The minimap and light targets
		/// match the window, AO is a quarter of its size, and shadow and glow have a fixed width
		/// with the window's aspect. For example, at 1280x720 the aspect is 0.5625, giving shadow
		/// 800x450, glow 400x225 and AO 320x180. Targets with two attachments feed the ping-pong
		/// blurs in Paint.
		/// </summary>
		private void MakeOutTargets(int w, int h)
		{
			if (minimapTarget != null)
			{
				minimapTarget.Dispose();
			}
			minimapTarget = null;

			if (shadowTarget != null)
			{
				shadowTarget.Dispose();
			}
			shadowTarget = null;

			if (aoTarget != null)
			{
				aoTarget.Dispose();
			}
			aoTarget = null;

			if (glowTarget != null)
			{
				glowTarget.Dispose();
			}
			glowTarget = null;

			if (lightTargetAdd != null)
			{
				lightTargetAdd.Dispose();
			}
			lightTargetAdd = null;
			if (lightTargetMul != null)
			{
				lightTargetMul.Dispose();
			}
			lightTargetMul = null;

			// Height over width, so the fixed-width shadow and glow targets keep the window's
			// proportions.
			float aspect = (float)h / (float)w;

			minimapTarget = new RenderTarget(w, h);
			minimapTarget.BeginBuildingRenderTarget();
			minimapTarget.AddRenderTarget();
			minimapTarget.FinalizeRenderTarget();

			shadowTarget = new RenderTarget(800, (int)(800 * aspect));
			shadowTarget.BeginBuildingRenderTarget();
			shadowTarget.AddRenderTarget();
			shadowTarget.AddRenderTarget();
			shadowTarget.FinalizeRenderTarget();

			aoTarget = new RenderTarget(w / 4, h / 4);
			aoTarget.BeginBuildingRenderTarget();
			aoTarget.AddRenderTarget();
			aoTarget.AddRenderTarget();
			aoTarget.FinalizeRenderTarget();

			glowTarget = new RenderTarget(400, (int)(400 * aspect));
			glowTarget.BeginBuildingRenderTarget();
			glowTarget.AddRenderTarget();
			glowTarget.AddRenderTarget();
			glowTarget.FinalizeRenderTarget();

			lightTargetAdd = new RenderTarget(w, h);
			lightTargetAdd.BeginBuildingRenderTarget();
			lightTargetAdd.AddRenderTarget();
			lightTargetAdd.FinalizeRenderTarget();

			lightTargetMul = new RenderTarget(w, h);
			lightTargetMul.BeginBuildingRenderTarget();
			lightTargetMul.AddRenderTarget();
			lightTargetMul.FinalizeRenderTarget();
		}

		/// <summary>
		/// A non-null mod is combined with the current working directory and set as the
		/// modification before everything reloads; the texture, shaders and font fields are then
		/// replaced by the newly loaded ones.
		/// </summary>
		public void LoadResources(string mod)
		{
			if(mod != null)
			{
				ResourceBank.Context.SetModification(System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), mod));
			}
			ResourceBank.LoadResources();

			ErrorLogger errorLogger = new ErrorLogger();
			lightTex = ResourceBank.LoadTexture("shaders/light.png", true);
			drawLight = ResourceBank.Context.LoadShader("shaders/drawlight.glsl", errorLogger);
			blur = ResourceBank.Context.LoadShader("shaders/blur.glsl", errorLogger);
			blurShadow = ResourceBank.Context.LoadShader("shaders/blurshadow.glsl", errorLogger);
			applyShadow = ResourceBank.Context.LoadShader("shaders/applyshadow.glsl", errorLogger);
			drawGlow = ResourceBank.Context.LoadShader("shaders/drawglow.glsl", errorLogger);
			drawAO = ResourceBank.Context.LoadShader("shaders/drawao.glsl", errorLogger);

			systemFont = ResourceBank.GetFont("arial.xml");
		}

		/// <summary>
		/// cam.X and cam.Y are the view's top-left corner and W and H its extent in world units, so
		/// this returns the world point at the center of the view.
		/// </summary>
		public Vector2 GetCameraPos()
		{
			return new Vector2(cam.X + cam.W / 2, cam.Y + cam.H / 2);
		}

		/// <summary>
		/// Picks the zoom at which bounds fill 80% of the view along its tighter axis, capped at
		/// 128, then centers on bounds. For example, an 800x600 pixel view and 100x50 bounds give
		/// min(8, 12) * 0.8 = 6.4. Zero-sized bounds divide to infinity, so the cap of 128 applies.
		/// </summary>
		public void ExpandCamera(RectangleF bounds)
		{
			float wantX = bounds.X + bounds.Width / 2;
			float wantY = bounds.Y + bounds.Height / 2;
			// cam.W * cam.ScaleFact and cam.H * cam.ScaleFact are the view's size in pixels.
			SetZoom(Math.Min(128, Math.Min(cam.W * cam.ScaleFact / bounds.Width, cam.H * cam.ScaleFact / bounds.Height) * .8f));
			cam.LookAt(wantX, wantY);
		}

		public void OnResize(int w, int h)
		{
			// Resize events come before Load makes the GL state; Load runs this once itself.
			if (drawer == null)
			{
				return;
			}
			GL.Enable(EnableCap.Blend);

			if (h == 0)
			{
				ClientSize = new Size(w, 1);
			}
			GL.Viewport(0, 0, w, h);

			GL.MatrixMode(MatrixMode.Projection);
			GL.LoadIdentity();
			// Top is 0 and bottom is h, so y grows downward in pixels, matching window
			// coordinates.
			GL.Ortho(0, w, h, 0, -1, 100);
			GL.MatrixMode(MatrixMode.Modelview);
			GL.LoadIdentity();

			MakeOutTargets(w, h);
			// The center is captured before SetSize changes W and H, so the same world point stays
			// in the middle of the view after the resize.
			Vector2 center = new Vector2(cam.X + cam.W / 2, cam.Y + cam.H / 2);
			cam.SetSize(w, h);
			cam.LookAt(center.X, center.Y);

			foreach (var l in TiltedEditorForm.Instance.Layers)
			{
				l.Resize(w, h);
			}
		}

		/// <summary>
		/// Walks up the Parent chain to the root node; Paint calls this each frame before using
		/// world.
		/// </summary>
		public void RefreshWorldParent()
		{
			while (world.Parent != null)
			{
				world = world.Parent;
			}
		}

		void TiltedEditorViewControl_Paint(object sender, PaintEventArgs pea)
		{
			// Recreates the overlay whenever the physics world instance has changed since the last
			// paint.
			if (debugView == null || debugViewWorld != PhysicsSystem.PhysicsWorld)
			{
				debugViewWorld = PhysicsSystem.PhysicsWorld;
				debugView = new FarseerPhysics.DebugViews.DebugViewOTK(PhysicsSystem.PhysicsWorld);
				debugView.LoadContent();
				debugView.AppendFlags(
					FarseerPhysics.DebugViewFlags.Shape
					| FarseerPhysics.DebugViewFlags.Joint
					| FarseerPhysics.DebugViewFlags.ContactPoints
					| FarseerPhysics.DebugViewFlags.ContactNormals
					| (FarseerPhysics.DebugViewFlags)(1 << 10)
					| FarseerPhysics.DebugViewFlags.CenterOfMass);
			}

			GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

			try
			{
				// On the first paint this covers the whole time since Load started the timer.
				int elapsedTime = (int)(timer.ElapsedMilliseconds);
				timer.Restart();
				
				RefreshWorldParent();

				cam.Update(elapsedTime);
				TiltedEngine.Audio.SoundEngine.Update();

				System.Drawing.Point mousePos = TiltedEditorForm.Instance.MouseState.Pos;
				// Converts pixels to world units: pixel / ScaleFact + camera origin. For example,
				// at ScaleFact 16 with cam.X 10, a mouse x of 160 maps to 20.
				TiltedEditorForm.Instance.MouseState.WorldPos = new Vector2(
					mousePos.X / cam.ScaleFact + cam.X,
					mousePos.Y / cam.ScaleFact + cam.Y);

				// A press is true only on the first frame a button is down and a release only on
				// the first frame it is up; the stored states are updated right after.
				TiltedEditorForm.Instance.MouseState.LeftPress = TiltedEditorForm.Instance.MouseState.LeftDown && !mouseStateLeftDown;
				TiltedEditorForm.Instance.MouseState.RightPress = TiltedEditorForm.Instance.MouseState.RightDown && !mouseStateRightDown;

				TiltedEditorForm.Instance.MouseState.LeftRelease = !TiltedEditorForm.Instance.MouseState.LeftDown && mouseStateLeftDown;
				TiltedEditorForm.Instance.MouseState.RightRelease = !TiltedEditorForm.Instance.MouseState.RightDown && mouseStateRightDown;

				mouseStateLeftDown = TiltedEditorForm.Instance.MouseState.LeftDown;
				mouseStateRightDown = TiltedEditorForm.Instance.MouseState.RightDown;

				TiltedEditorForm.Instance.statusLabelCoords.Text = string.Format(
					System.Globalization.CultureInfo.InvariantCulture,
					"X: {0:0.00}    Y: {1:0.00}    Zoom: {2:0}",
					TiltedEditorForm.Instance.MouseState.WorldPos.X,
					TiltedEditorForm.Instance.MouseState.WorldPos.Y,
					cam.ScaleFact);

				// The world is pinged with the visible rectangle, then updated and finalized,
				// before any layer sees it this frame.
				world.Ping(new RectangleF(cam.X, cam.Y, cam.W, cam.H), 0);
				world.Update(elapsedTime);
				world.UpdateFinalize();

				GL.LoadIdentity();
				// Maps world to pixels by translating by the camera origin and then scaling, so
				// one world unit spans ScaleFact pixels.
				Matrix4 mat = Matrix4.CreateTranslation(-cam.X, -cam.Y, 0f) * Matrix4.Scale(cam.ScaleFact);
				GL.LoadMatrix(ref mat);

				foreach (var l in TiltedEditorForm.Instance.Layers)
				{
					l.Update(
						elapsedTime,
						cam,
						TiltedEditorForm.Instance.MouseState,
						world);
				}

				// Paired with FinishStep further down; all drawing happens between the two calls.
				physics.BeginStep(elapsedTime);

				IEnumerable<WorldObject> rlist;
				List<WorldObject> renderables = new List<WorldObject>();

				foreach (var l in TiltedEditorForm.Instance.Layers)
				{
					rlist = l.GetRenderables(cam, world);
					if (rlist != null)
					{
						renderables.AddRange(rlist);
					}
				}
				// Sorts by Layer ascending and, within a layer, by Y ascending, so lower objects
				// draw later and on top. The default pass relies on this order to stop at the
				// first Layer above 0.
				renderables.Sort((a, b) =>
				{
					if (a.Layer == b.Layer)
					{
						return a.Position.Y.CompareTo(b.Position.Y);
					}
					else
					{
						return a.Layer.CompareTo(b.Layer);
					}
				});
				
				// Draws each producer's MinimapSprite, offset by its origin times its scale, into
				// minimapTarget; the default pass later adds that target over the scene in gray.
				if (TiltedEditorForm.Instance.minimapOverlayToolStripMenuItem.Checked)
				{
					minimapTarget.Bind();
					GL.ClearColor(Color.Black);
					GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
					drawer.Begin();
					foreach (var obj in renderables)
					{
						if (obj.Producer == null)
						{
							continue;
						}
						Sprite s = obj.Producer.MinimapSprite;
						if (s != null)
						{
							Vector2 pos = new Vector2(
								(obj.Position.X - obj.Size.X) - s.Origin.X * s.Scale,
								(obj.Position.Y - obj.Size.Y) - s.Origin.Y * s.Scale);
							float w1 = s.Frame.Width * s.Scale;
							float h1 = s.Frame.Height * s.Scale;

							drawer.DrawSprite(s.Texture, new RectangleF(pos.X, pos.Y, w1, h1), s.Frame, Color.White);
						}
					}
					drawer.End();
					minimapTarget.Unbind();
				}

				// Shadows of visible objects are drawn onto black in attachment 0.
				if (!TiltedEditorForm.Instance.hideShadowsToolStripMenuItem.Checked)
				{
					shadowTarget.Bind();
					GL.ClearColor(Color.Black);
					GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
					drawer.Begin();
					foreach (var obj in renderables)
					{
						if (obj.Shadows != null && !obj.Hidden)
						{
							foreach (var shadow in obj.Shadows)
							{
								drawer.DrawShadow(obj.Position, shadow, WorldDoodad.ShadowDirection);
							}
						}
					}
					drawer.End();

					shadowTarget.Unbind();

					// Three ping-pong rounds: a vertical blur from attachment 0 into 1, then a
					// horizontal blur from 1 back into 0, each with a delta of one texel. The
					// result therefore ends in attachment 0, which is the one later passes read.
					if (!TiltedEditorForm.Instance.hardShadowsToolStripMenuItem.Checked)
					{
						GL.ClearColor(Color.Transparent);
						shadowTarget.Bind();
						drawer.StartDrawingRTs();
						for (int i = 0; i < 3; ++i)
						{
							shadowTarget.SetRenderTarget(1);
							GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
							drawer.Begin(blurShadow);
							blurShadow.SetParam("delta", new Vector2(0, 1f / shadowTarget.Height));
							drawer.DrawRenderTarget(shadowTarget, Color.White, 0);
							drawer.End();
							shadowTarget.SetRenderTarget(0);
							GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
							drawer.Begin(blurShadow);
							blurShadow.SetParam("delta", new Vector2(1f / shadowTarget.Width, 0));
							drawer.DrawRenderTarget(shadowTarget, Color.White, 1);
							drawer.End();
						}
						drawer.StopDrawingRTs();
						shadowTarget.Unbind();
					}
				}

				// The target starts white, and only visible sprites with Layer above 0 are drawn
				// into it. Doodads are drawn only when their AO flag is set, and they supply a
				// cutoff and a bias.
				if (TiltedEditorForm.Instance.ambientOcclusionToolStripMenuItem.Checked)
				{
					aoTarget.Bind();
					GL.ClearColor(Color.White);
					GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
					drawer.Begin(drawAO);
					drawAO.SetParam("scale", cam.ScaleFact);
					foreach (var obj in renderables)
					{
						if (obj.Hidden || obj.Sprite == null || obj.Layer <= 0)
						{
							continue;
						}

						Sprite s = obj.Sprite;
						Vector2 pos = new Vector2(
							(obj.Position.X - obj.Size.X),
							(obj.Position.Y - obj.Size.Y));
						float w = s.Frame.Width * s.Scale;
						float h = s.Frame.Height * s.Scale;

						Vector3 aoParams = new Vector3();
						float aoCutoff = 0;

						DoodadType doodad = obj.Producer as DoodadType;
						if (doodad != null)
						{
							if (!doodad.AO)
							{
								continue;
							}

							aoCutoff = doodad.AOOrigin;
							aoParams.X = doodad.AOBias;
						}

						// The cutoff row in AO pixels, counted from the bottom. For example, with
						// Height 720 and an AO height of 180 the ratio is 4; a world offset of 5
						// at ScaleFact 16 is 80 screen pixels, or 20 AO pixels, so Y = 160.
						aoParams.Y = aoTarget.Height - (obj.Position.Y + aoCutoff - cam.Y) * (cam.ScaleFact) / (Height / aoTarget.Height);

						drawer.DrawSprite(s.Texture, new RectangleF(pos.X, pos.Y, w, h), s.Frame, Color.White, aoParams);
					}
					drawer.End();

					drawer.StartDrawingRTs();
					// The same two-axis ping-pong blur as the soft shadows, using the blur shader,
					// leaving the result in attachment 0.
					for (int i = 0; i < 3; ++i)
					{
						aoTarget.SetRenderTarget(1);
						GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
						drawer.Begin(blur);
						blur.SetParam("delta", new Vector2(0, 1f / aoTarget.Height));
						drawer.DrawRenderTarget(aoTarget, Color.White, 0);
						drawer.End();
						aoTarget.SetRenderTarget(0);
						GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
						drawer.Begin(blur);
						blur.SetParam("delta", new Vector2(1f / aoTarget.Width, 0));
						drawer.DrawRenderTarget(aoTarget, Color.White, 1);
						drawer.End();
					}
					drawer.StopDrawingRTs();

					aoTarget.Unbind();
				}

				// Each sprite is tinted with black at alpha 0 and its glow sprite, if any, with
				// opaque black; how those tints turn into glow is up to the drawGlow shader.
				if (lightingLayer.Rendered)
				{
					Color sc = Color.Black;
					Color c1 = Color.FromArgb(0, sc.R, sc.G, sc.B);
					Color c2 = Color.FromArgb(255, sc.R, sc.G, sc.B);

					glowTarget.Bind();
					GL.ClearColor(sc);
					GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
					drawer.Begin(drawGlow);
					foreach (var obj in renderables)
					{
						if (obj.Hidden || obj.Sprite == null)
						{
							continue;
						}

						Sprite s = obj.Sprite;
						Vector2 pos = new Vector2(
							(obj.Position.X - obj.Size.X),
							(obj.Position.Y - obj.Size.Y));
						float w = s.Frame.Width * s.Scale;
						float h = s.Frame.Height * s.Scale;
						drawer.DrawSprite(s.Texture, new RectangleF(pos.X, pos.Y, w, h), s.Frame, c1);

						if (obj.Sprite.Glow != null)
						{
							w = s.Glow.Frame.Width * s.Scale;
							h = s.Glow.Frame.Height * s.Scale;
							drawer.DrawSprite(s.Glow.Texture, new RectangleF(pos.X, pos.Y, w, h), s.Glow.Frame, c2);
						}
					}
					drawer.End();
					drawer.StartDrawingRTs();
					for (int i = 0; i < 3; ++i)
					{
						glowTarget.SetRenderTarget(1);
						drawer.Begin(blur);
						blur.SetParam("delta", new Vector2(0, 1f / glowTarget.Height));
						drawer.DrawRenderTarget(glowTarget, Color.White, 0);
						drawer.End();
						glowTarget.SetRenderTarget(0);
						drawer.Begin(blur);
						blur.SetParam("delta", new Vector2(1f / glowTarget.Width, 0));
						drawer.DrawRenderTarget(glowTarget, Color.White, 1);
						drawer.End();
					}
					drawer.StopDrawingRTs();
					glowTarget.Unbind();

					// Each visible light draws its texture, or lightTex by default, as an
					// AddRange-sized square centered on its position plus Offset. For example,
					// position (10,5) with AddRange 4 gives the rectangle (8,3,4,4).
					lightTargetAdd.Bind();
					GL.ClearColor(Color.Black);
					GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
					drawer.Begin(drawLight, BlendMode.Additive);
					foreach (var obj in renderables)
					{
						if (obj.Hidden || obj.Light == null)
						{
							continue;
						}
						Texture2D tex = lightTex;
						if (obj.Light.Texture != null)
						{
							tex = obj.Light.Texture;
						}
						float sz = obj.Light.AddRange;
						Vector2 pos = new Vector2(
							obj.Position.X - sz / 2,
							obj.Position.Y - sz / 2) + obj.Light.Offset;
						drawer.DrawSprite(
							tex,
							new RectangleF(pos.X, pos.Y, sz, sz),
							new Rectangle(0, 0, tex.Width, tex.Height),
							obj.Light.AddColor1,
							obj.Light.AddColor2,
							obj.Light.AddColor3);
					}
					drawer.End();
					lightTargetAdd.Unbind();

					// This target starts at the ambient color and lights are added onto it using
					// MulRange; it is later multiplied over the scene, so unlit areas take the
					// ambient color.
					lightTargetMul.Bind();
					GL.ClearColor(lightingLayer.AmbientColor);
					GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
					drawer.Begin(drawLight, BlendMode.Additive);
					foreach (var obj in renderables)
					{
						if (obj.Hidden || obj.Light == null)
						{
							continue;
						}
						Texture2D tex = lightTex;
						if (obj.Light.Texture != null)
						{
							tex = obj.Light.Texture;
						}
						float sz = obj.Light.MulRange;
						Vector2 pos = new Vector2(
							obj.Position.X - sz / 2,
							obj.Position.Y - sz / 2) + obj.Light.Offset;
						drawer.DrawSprite(
							tex,
							new RectangleF(pos.X, pos.Y, sz, sz),
							new Rectangle(0, 0, tex.Width, tex.Height),
							obj.Light.MulColor1,
							obj.Light.MulColor2,
							obj.Light.MulColor3);
					}
					drawer.End();
					lightTargetMul.Unbind();
				}

				GL.ClearColor(Color.CornflowerBlue);
				GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

				switch (renderMode)
				{
					case RenderMode.Shadows:
						drawer.StartDrawingRTs();
						drawer.Begin(applyShadow);
						drawer.DrawRenderTarget(shadowTarget, lightingLayer.ShadowColor, 0);
						drawer.End();
						drawer.StopDrawingRTs();
						break;
					case RenderMode.AmbientOcclusion:
						drawer.StartDrawingRTs();
						drawer.Begin();
						drawer.DrawRenderTarget(aoTarget, Color.White, 0);
						drawer.End();
						drawer.StopDrawingRTs();
						break;
					case RenderMode.Glow:
						drawer.StartDrawingRTs();
						drawer.Begin();
						drawer.DrawRenderTarget(glowTarget, Color.White, 0);
						drawer.End();
						drawer.StopDrawingRTs();
						break;
					default:
						drawer.Begin();
						// last is the layer boundary up to which parallax layers have been drawn;
						// each call passes it with the next boundary, so parallax layers
						// interleave with object layers.
						int last = Int32.MinValue;
						DrawHelper.DrawParallaxLayers(drawer, cam, last, -100);
						last = -100;
						drawer.End();
						foreach (var l in TiltedEditorForm.Instance.Layers)
						{
							l.Draw(cam, world, TiltedEditorForm.Instance.MouseState, DrawState.PreShadows);
						}
						drawer.Begin();
						foreach (var obj in renderables)
						{
							if (obj.Hidden || obj.Sprite == null)
							{
								continue;
							}
							// Because of the sort, the first Layer above 0 ends this pass; those
							// objects are drawn after shadows and AO are applied.
							if (obj.Layer > 0)
							{
								break;
							}
							if (obj.Layer != last)
							{
								DrawHelper.DrawParallaxLayers(drawer, cam, last, obj.Layer);
								last = obj.Layer;
							}

							Sprite s = obj.Sprite;
							Vector2 pos = new Vector2(
								(obj.Position.X - obj.Size.X),
								(obj.Position.Y - obj.Size.Y));
							float w = s.Frame.Width * s.Scale;
							float h = s.Frame.Height * s.Scale;
							drawer.DrawSprite(s.Texture, new RectangleF(pos.X, pos.Y, w, h), s.Frame, Color.White);
						}
						DrawHelper.DrawParallaxLayers(drawer, cam, last, 0);
						last = 0;
						drawer.End();

						// Shadows and AO are multiplied only over what has been drawn so far, the
						// layers at or below 0.
						drawer.StartDrawingRTs();
						if (!TiltedEditorForm.Instance.hideShadowsToolStripMenuItem.Checked)
						{
							drawer.Begin(applyShadow, BlendMode.Multiply);
							drawer.DrawRenderTarget(shadowTarget, lightingLayer.ShadowColor, 0);
							drawer.End();
						}
						if (TiltedEditorForm.Instance.ambientOcclusionToolStripMenuItem.Checked)
						{
							drawer.Begin(null, BlendMode.Multiply);
							drawer.DrawRenderTarget(aoTarget, Color.White, 0);
							drawer.End();
						}
						drawer.StopDrawingRTs();

						foreach (var l in TiltedEditorForm.Instance.Layers)
						{
							l.Draw(cam, world, TiltedEditorForm.Instance.MouseState, DrawState.PostShadows);
						}
						drawer.Begin();
						foreach (var obj in renderables)
						{
							if (obj.Hidden || obj.Sprite == null)
							{
								continue;
							}
							if (obj.Layer <= 0)
							{
								continue;
							}
							if (obj.Layer != last)
							{
								DrawHelper.DrawParallaxLayers(drawer, cam, last, obj.Layer);
								last = obj.Layer;
							}

							Sprite s = obj.Sprite;
							Vector2 pos = new Vector2(
								(obj.Position.X - obj.Size.X),
								(obj.Position.Y - obj.Size.Y));
							// Objects that are not doodads snap to the camera's scale through
							// Camera.Snap; doodads keep their exact positions.
							if(!(obj is WorldDoodad))
							{
								pos = Camera.Snap(pos.X, pos.Y, cam.ScaleFact);
							}
							float w = s.Frame.Width * s.Scale;
							float h = s.Frame.Height * s.Scale;
							drawer.DrawSprite(s.Texture, new RectangleF(pos.X, pos.Y, w, h), s.Frame, Color.White);
						}
						DrawHelper.DrawParallaxLayers(drawer, cam, last, 1000);
						drawer.End();

						// Additive light and glow are added first, then the scene is multiplied by
						// the ambient-based light target.
						if (lightingLayer.Rendered)
						{
							drawer.StartDrawingRTs();
							drawer.Begin(null, BlendMode.Additive);
							drawer.DrawRenderTarget(lightTargetAdd, Color.White, 0);
							drawer.DrawRenderTarget(glowTarget, Color.White, 0);
							drawer.End();
							drawer.Begin(null, BlendMode.Multiply);
							drawer.DrawRenderTarget(lightTargetMul, Color.White, 0);
							drawer.End();
							drawer.StopDrawingRTs();
						}

						if (TiltedEditorForm.Instance.minimapOverlayToolStripMenuItem.Checked)
						{
							drawer.StartDrawingRTs();
							drawer.Begin(null, BlendMode.Additive);
							drawer.DrawRenderTarget(minimapTarget, Color.Gray, 0);
							drawer.End();
							drawer.StopDrawingRTs();
						}

						if (TiltedEditorForm.Instance.showGridToolStripMenuItem.Checked)
						{
							Color lineColor = Color.FromArgb(128, 0, 0, 0);
							drawer.Begin();
							// For a positive cam.X, x - x % gridSize is the grid line at or left
							// of the view's edge.
							for (float x = cam.X - cam.X % gridSize; x < cam.X + cam.W * cam.ScaleFact; x += gridSize)
							{
								drawer.DrawLine(new Vector2(x, cam.Y), new Vector2(x, cam.Y + cam.H), 1f, lineColor);
							}
							for (float y = cam.Y - cam.Y % gridSize; y < cam.Y + cam.H * cam.ScaleFact; y += gridSize)
							{
								drawer.DrawLine(new Vector2(cam.X, y), new Vector2(cam.X + cam.W, y), 1f, lineColor);
							}
							drawer.End();
						}

						foreach (var l in TiltedEditorForm.Instance.Layers)
						{
							l.Draw(cam, world, TiltedEditorForm.Instance.MouseState, DrawState.PostAll);
						}

						drawer.Begin();
						DrawHelper.DrawParallaxLayers(drawer, cam, 1000, int.MaxValue);
						drawer.End();
						break;
				}

				if (TiltedEditorForm.Instance.informationTextToolStripMenuItem.Checked)
				{
					// Adding 1000 instead of resetting keeps the rebuilds close to once per
					// second.
					infoTextCountdown -= elapsedTime;
					if (infoTextCountdown <= 0)
					{
						infoTextCountdown += 1000;
						UpdateInfoText();
					}
					// Resets the model-view so the text is placed in pixel coordinates at (3,3)
					// rather than in world space.
					GL.LoadIdentity();
					drawer.Begin();
					drawer.DrawString(systemFont, infoText.ToString(), new Vector2(3, 3), Color.White);
					drawer.End();
				}

				physics.FinishStep();
				if (TiltedEditorForm.Instance.showPhysicsToolStripMenuItem.Checked)
				{
					// The world-to-pixel matrix from above paired with a pixel-space orthographic
					// projection for the physics overlay.
					Matrix4 projection3d = Matrix4.CreateTranslation(-cam.X, -cam.Y, 0f) * Matrix4.Scale(cam.ScaleFact);
					Matrix4 projection2d = Matrix4.CreateOrthographicOffCenter(0, Width, Height, 0, 0f, 1f);
					GL.LineWidth(1);
					GL.Enable(EnableCap.DepthTest);
					GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
					GL.Clear(ClearBufferMask.DepthBufferBit);
					debugView.RenderDebugData(ref projection2d, ref projection3d);
					GL.Disable(EnableCap.DepthTest);
				}

				// Every tile sprite of every tileset gets this frame's elapsed time.
				Dictionary<string, Tileset>.ValueCollection all = ResourceBank.GetAllTilesets();
				foreach (Tileset ts in all)
				{
					foreach (Sprite s in ts.Tiles)
					{
						s.Update(elapsedTime);
					}
				}

				// Cleared so each wheel movement is seen for only one frame.
				TiltedEditorForm.Instance.MouseState.WheelDelta = 0;

			}
			catch (Exception exp)
			{
				// Any exception from the frame body is written to the console and painting
				// continues; the buffers are still swapped below.
				Console.WriteLine(exp);
			}

			SwapBuffers();
		}

		/// <summary>
		/// Recounts the objects in every leaf of the world, then lets Settings.InfoTextFunc append
		/// further lines.
		/// </summary>
		void UpdateInfoText()
		{
			infoText.Clear();
			int objects = 0;
			int doodads = 0, items = 0, actors = 0;
			world.ExecuteOnAllChildLeafs((leaf) =>
			{
				foreach (WorldObject wo in leaf.Items)
				{
					Type t = wo.GetType();
					// Exact type comparisons: a subclass of WorldDoodad, WorldItem or WorldActor
					// counts toward the total only.
					if (t == typeof(WorldDoodad))
					{
						doodads++;
					}
					else if (t == typeof(WorldItem))
					{
						items++;
					}
					else if (t == typeof(WorldActor))
					{
						actors++;
					}
					objects++;
				}
			});

			infoText.AppendLine("Total objects: " + objects);
			infoText.AppendLine("Doodads: " + doodads);
			infoText.AppendLine("Items: " + items);
			infoText.AppendLine("Actors: " + actors);
			infoText.AppendLine(String.Empty);

			TiltedEditorForm.Instance.Settings.InfoTextFunc(world, infoText);
		}

		public void SetGridSize(float sz)
		{
			gridSize = sz;
		}

		public float GetGridSize()
		{
			return gridSize;
		}

		/// <summary>
		/// Static, so it reads the grid size from the form's gameView; with the grid disabled it
		/// snaps to 1/8. For example, with sz 0.5, x = 1.3 gives 1.3 - 0.3 = 1.0.
		/// </summary>
		public static Vector2 SnapToGrid(Vector2 pos)
		{
			TiltedEditorViewControl tevc = TiltedEditorForm.Instance.gameView;
			float sz = tevc.gridSize;
			if (!TiltedEditorForm.Instance.useGridToolStripMenuItem.Checked)
			{
				sz = 1f / 8f;
			}
			float x = pos.X;
			float y = pos.Y;
			// A float % keeps the sign of the dividend, so x - x % sz truncates toward zero.
			// Shifting negative values that are not exact multiples down by one cell first makes
			// them land on the cell below. For example, with sz=1 and x=-0.5: x becomes -1.5, and
			// -1.5 - (-0.5) = -1. An exact negative multiple such as -1 stays.
			if (x < 0 && x % sz != 0)
			{
				x -= sz;
			}
			if (y < 0 && y % sz != 0)
			{
				y -= sz;
			}
			float x2 = x - x % sz;
			float y2 = y - y % sz;
			return new Vector2(x2, y2);
		}

		/// <summary>
		/// Passes the world to every layer's Delete; which objects go is decided by each layer.
		/// </summary>
		public void Delete()
		{
			foreach (var l in TiltedEditorForm.Instance.Layers)
			{
				l.Delete(world);
			}
		}

		/// <summary>
		/// Moves to the next power of two above the integer part of the scale, at most 128. For
		/// example, 5 becomes 6, then 5, smears to 7 and becomes 8; 8 goes to 16; and below 1 the
		/// result is 1. From 127 or above nothing changes.
		/// </summary>
		public void ZoomIn()
		{
			int wantZoom = (int)cam.ScaleFact + 1;
			if (wantZoom >= 128)
			{
				return;
			}

			// hacky
			// get the next power of 2
			wantZoom = wantZoom - 1;
			wantZoom = wantZoom >> 1 | wantZoom;
			wantZoom = wantZoom >> 2 | wantZoom;
			wantZoom = wantZoom >> 4 | wantZoom;
			wantZoom = wantZoom >> 8 | wantZoom;
			wantZoom = wantZoom >> 16 | wantZoom;
			wantZoom = wantZoom + 1;

			SetZoom(wantZoom);
		}

		/// <summary>
		/// Moves to the largest power of two strictly below the integer part of the scale. For
		/// example, 8 becomes 7 and gives 4, 5 gives 4, and 2 gives 1; scales under 2 are left
		/// alone.
		/// </summary>
		public void ZoomOut()
		{
			int wantZoom = (int)cam.ScaleFact;
			if (wantZoom <= 1)
			{
				return;
			}
			// hacky
			wantZoom = wantZoom - 1;
			wantZoom = wantZoom >> 1 | wantZoom;
			wantZoom = wantZoom >> 2 | wantZoom;
			wantZoom = wantZoom >> 4 | wantZoom;
			wantZoom = wantZoom >> 8 | wantZoom;
			wantZoom = wantZoom >> 16 | wantZoom;

			// After the smear the value is 2^k - 1, so subtracting half of it leaves only the top
			// bit: 7 - 3 = 4.
			wantZoom -= wantZoom >> 1;

			SetZoom(wantZoom);
		}

		/// <summary>
		/// Keeps the view's pixel size, recomputes its world extent for the new scale and shifts
		/// the origin so the center stays put. For example, W = 50 at 16 (800 px) becomes 25 at 32,
		/// and X moves by 25 - 12.5 = 12.5.
		/// </summary>
		public void SetZoom(float zoom)
		{
			float curX = cam.W / 2;
			float curY = cam.H / 2;
			float wantW = cam.W * cam.ScaleFact;
			float wantH = cam.H * cam.ScaleFact;

			cam.ScaleFact = zoom;
			cam.W = wantW / cam.ScaleFact;
			cam.H = wantH / cam.ScaleFact;

			cam.X += curX - cam.W / 2;
			cam.Y += curY - cam.H / 2;
		}

		public void ResetCameraPos()
		{
			cam.LookAt(0, 0);
		}

		/// <summary>
		/// Forwards the layer number to every DoodadsEditorLayer; other layers ignore it.
		/// </summary>
		public void SetLayer(int l)
		{
			foreach (var fl in TiltedEditorForm.Instance.Layers)
			{
				DoodadsEditorLayer def = fl as DoodadsEditorLayer;
				if (def != null)
				{
					def.SetLayer(l);
				}
			}
		}

		/// <summary>
		/// Takes effect on the next paint, which selects its final pass from this value.
		/// </summary>
		public void SetRenderMode(RenderMode rm)
		{
			renderMode = rm;
		}
	}
}
