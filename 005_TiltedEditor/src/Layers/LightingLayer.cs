/*
 * Editor layer for placing and tuning lights. It keeps three scene-wide colors (shadow, ambient,
 * diffuse) that are edited through form swatches and saved with the world's lighting, and it
 * exposes per-light multiplicative and additive colors and ranges that are edited for the current
 * selection. The constructor wires the form widgets to handlers; Update then tracks the single
 * selected light in selNode, filling or disabling those widgets as the selection changes, and the
 * handlers write widget values back into the selected lights. OnDraw marks lights and the
 * selection, and DoSave and Load move the scene colors and lights in and out of the saved world.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using OpenTK;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace TiltedEditor.Layers
{
    public class LightingLayer : ObjectLayer
    {
        /// <summary>
        /// The light whose values the per-light widgets currently show, or null when they are
        /// disabled; Update compares it with the selection so the widgets are refilled only when
        /// the selected light changes.
        /// </summary>
        private WorldLight selNode;
        protected override string ActionObjectName
        {
            get { return "light"; }
        }

        /// <summary>
        /// Scene-wide colors, not per light; set only by Clear, Load and the swatch pickers, and
        /// written out by DoSave.
        /// </summary>
        public Color ShadowColor
        {
            get;
            private set;
        }
        public Color AmbientColor
        {
            get;
            private set;
        }
        public Color DiffuseColor
        {
            get;
            private set;
        }

        /// <summary>
        /// Hooks handlers onto controls of TiltedEditorForm.Instance, so the form must already
        /// exist and hold these controls when the layer is built.
        /// </summary>
        public LightingLayer(System.Windows.Forms.ToolStripMenuItem renderedMenuItem, System.Windows.Forms.ToolStripMenuItem activateMenuItem, System.Windows.Forms.TabPage tabPage)
            :base(renderedMenuItem, activateMenuItem, tabPage)
        {
            TiltedEditorForm.Instance.shadowColor.Click += shadowColor_Click;
            TiltedEditorForm.Instance.ambientColor.Click += ambientColor_Click;
            TiltedEditorForm.Instance.diffuseColor.Click += diffuseColor_Click;

            TiltedEditorForm.Instance.lightMulColor1.Click += mulColor1_Click;
            TiltedEditorForm.Instance.lightMulColor2.Click += mulColor2_Click;
            TiltedEditorForm.Instance.lightMulColor3.Click += mulColor3_Click;
            TiltedEditorForm.Instance.lightMulRange.ValueChanged += lightMulRange_ValueChanged;
            TiltedEditorForm.Instance.lightAddColor1.Click += addColor1_Click;
            TiltedEditorForm.Instance.lightAddColor2.Click += addColor2_Click;
            TiltedEditorForm.Instance.lightAddColor3.Click += addColor3_Click;
            TiltedEditorForm.Instance.lightAddRange.ValueChanged += lightAddRange_ValueChanged;
        }

        private void lightMulRange_ValueChanged(object sender, EventArgs e)
        {
            // Slider units are tenths: a slider Value of 45 sets a range of 4.5 on each selected
            // light; Update converts the other way with ×10.
            float val = TiltedEditorForm.Instance.lightMulRange.Value / 10f;
            foreach (var obj in selectedItems)
            {
                obj.Light.MulRange = val;
            }
        }

        private void lightAddRange_ValueChanged(object sender, EventArgs e)
        {
            float val = TiltedEditorForm.Instance.lightAddRange.Value / 10f;
            foreach (var obj in selectedItems)
            {
                obj.Light.AddRange = val;
            }
        }

        private void mulColor1_Click(object sender, EventArgs e)
        {
            // The picker opens with the swatch's current color; its callback repaints the swatch
            // and writes the chosen color, as a vector, into every selected light, not only the
            // one the widgets show.
            new ColorPicker("Multiplicative color 1", false, TiltedEditorForm.Instance.lightMulColor1.BackColor, (c) =>
            {
                TiltedEditorForm.Instance.lightMulColor1.BackColor = c;
                TiltedEditorForm.Instance.lightMulColor1.Invalidate();

                foreach (var n in selectedItems)
                {
                    n.Light.MulColor1 = WorldSaver.Vector3FromColor(c);
                }
            }).Show();
        }
        /// <summary>
        /// Same pattern as mulColor1_Click, for the second and third multiplicative and the three
        /// additive colors.
        /// </summary>
        private void mulColor2_Click(object sender, EventArgs e)
        {
            new ColorPicker("Multiplicative color 2", false, TiltedEditorForm.Instance.lightMulColor2.BackColor, (c) =>
            {
                TiltedEditorForm.Instance.lightMulColor2.BackColor = c;
                TiltedEditorForm.Instance.lightMulColor2.Invalidate();

                foreach (var n in selectedItems)
                {
                    n.Light.MulColor2 = WorldSaver.Vector3FromColor(c);
                }
            }).Show();
        }
        private void mulColor3_Click(object sender, EventArgs e)
        {
            new ColorPicker("Multiplicative color 3", false, TiltedEditorForm.Instance.lightMulColor3.BackColor, (c) =>
            {
                TiltedEditorForm.Instance.lightMulColor3.BackColor = c;
                TiltedEditorForm.Instance.lightMulColor3.Invalidate();

                foreach (var n in selectedItems)
                {
                    n.Light.MulColor3 = WorldSaver.Vector3FromColor(c);
                }
            }).Show();
        }
        
        private void addColor1_Click(object sender, EventArgs e)
        {
            new ColorPicker("Additive color 1", false, TiltedEditorForm.Instance.lightAddColor1.BackColor, (c) =>
            {
                TiltedEditorForm.Instance.lightAddColor1.BackColor = c;
                TiltedEditorForm.Instance.lightAddColor1.Invalidate();

                foreach (var n in selectedItems)
                {
                    n.Light.AddColor1 = WorldSaver.Vector3FromColor(c);
                }
            }).Show();
        }
        private void addColor2_Click(object sender, EventArgs e)
        {
            new ColorPicker("Additive color 2", false, TiltedEditorForm.Instance.lightAddColor2.BackColor, (c) =>
            {
                TiltedEditorForm.Instance.lightAddColor2.BackColor = c;
                TiltedEditorForm.Instance.lightAddColor2.Invalidate();

                foreach (var n in selectedItems)
                {
                    n.Light.AddColor2 = WorldSaver.Vector3FromColor(c);
                }
            }).Show();
        }
        private void addColor3_Click(object sender, EventArgs e)
        {
            new ColorPicker("Additive color 3", false, TiltedEditorForm.Instance.lightAddColor3.BackColor, (c) =>
            {
                TiltedEditorForm.Instance.lightAddColor3.BackColor = c;
                TiltedEditorForm.Instance.lightAddColor3.Invalidate();

                foreach (var n in selectedItems)
                {
                    n.Light.AddColor3 = WorldSaver.Vector3FromColor(c);
                }
            }).Show();
        }
        
        public override void Clear()
        {
            base.Clear();

            // Defaults after a reset, kept until a loaded world or the pickers change them; the
            // swatches are synced right after.
            ShadowColor = Color.FromArgb(135, 128, 128);
            AmbientColor = Color.FromArgb(50, 50, 50);
            DiffuseColor = Color.FromArgb(255, 255, 255);
            RefreshWidgets();
        }

        /// <summary>
        /// Pushes the scene colors into their swatches; needed after any change not made through a
        /// picker, since the properties do not update widgets themselves.
        /// </summary>
        private void RefreshWidgets()
        {
            TiltedEditorForm.Instance.shadowColor.BackColor = ShadowColor;
            TiltedEditorForm.Instance.ambientColor.BackColor = AmbientColor;
            TiltedEditorForm.Instance.diffuseColor.BackColor = DiffuseColor;
        }

        public override void Selected()
        {
            base.Selected();

            // Resyncs the swatches with this layer's colors each time the layer is selected.
            RefreshWidgets();
        }

        private void shadowColor_Click(object sender, EventArgs e)
        {
            new ColorPicker("Shadow Color", false, TiltedEditorForm.Instance.shadowColor.BackColor, (c) =>
            {
                TiltedEditorForm.Instance.shadowColor.BackColor = c;
                TiltedEditorForm.Instance.shadowColor.Invalidate();
                // Only the layer property changes here, no light object is touched; the ambient
                // and diffuse pickers below do the same for their colors.
                ShadowColor = c;
            }).Show();
        }

        private void ambientColor_Click(object sender, EventArgs e)
        {
            new ColorPicker("Ambient Color", false, TiltedEditorForm.Instance.ambientColor.BackColor, (c) =>
            {
                TiltedEditorForm.Instance.ambientColor.BackColor = c;
                TiltedEditorForm.Instance.ambientColor.Invalidate();
                AmbientColor = c;
            }).Show();
        }

        private void diffuseColor_Click(object sender, EventArgs e)
        {
            new ColorPicker("Diffuse Color", false, TiltedEditorForm.Instance.diffuseColor.BackColor, (c) =>
            {
                TiltedEditorForm.Instance.diffuseColor.BackColor = c;
                TiltedEditorForm.Instance.diffuseColor.Invalidate();
                DiffuseColor = c;
            }).Show();
        }

        public override WorldObject SpawnItem()
        {
            // New lights start at Vector2.Zero with a fixed set of default parameters.
            return new WorldLight(new Light(Vector2.Zero, 15, Color.White, Color.LightYellow, Color.Orange, 4, Color.FromArgb(96, 64, 0),
                                            Color.FromArgb(64, 48, 0), Color.FromArgb(48, 32, 0)));
        }

        public override void SelectItemType(IWorldItemProducer obj)
        {
        }

        public override bool CheckIsValidItem(WorldObject obj)
        {
            // Only WorldLight objects belong to this layer; the WorldLight casts in Update and
            // OnDraw assume selected and valid items pass this check.
            return obj is WorldLight;
        }

        public override IWorldItemProducer GetItemProducer(string name)
        {
            return null;
        }

        public override IEnumerable GetSelectableObjects()
        {
            return null;
        }

        public override void Update(int ms, Camera cam, MouseEditorState mouseState, WorldNode world)
        {
            base.Update(ms, cam, mouseState, world);

            // The base update still runs first, but widget syncing happens only while this layer
            // is active.
            if (!Active)
                return;

            // Selection is no longer exactly one light: clear selNode, disable all per-light
            // controls and grey the swatches. The selNode != null test makes this run once per
            // change rather than on every update.
            if (selectedItems.Count != 1 && selNode != null)
            {
                selNode = null;

                TiltedEditorForm.Instance.lightMulColor1.Enabled =
                    TiltedEditorForm.Instance.lightMulColor2.Enabled =
                    TiltedEditorForm.Instance.lightMulColor3.Enabled = 
                    TiltedEditorForm.Instance.lightMulRange.Enabled =
                    TiltedEditorForm.Instance.lightAddColor1.Enabled =
                    TiltedEditorForm.Instance.lightAddColor2.Enabled =
                    TiltedEditorForm.Instance.lightAddColor3.Enabled =
                    TiltedEditorForm.Instance.lightAddRange.Enabled = 
                    false;


                TiltedEditorForm.Instance.lightMulColor1.BackColor =
                    TiltedEditorForm.Instance.lightMulColor2.BackColor =
                    TiltedEditorForm.Instance.lightMulColor3.BackColor = 
                    TiltedEditorForm.Instance.lightAddColor1.BackColor =
                    TiltedEditorForm.Instance.lightAddColor2.BackColor =
                    TiltedEditorForm.Instance.lightAddColor3.BackColor = 
                    Color.Gray;

                TiltedEditorForm.Instance.lightMulColor1.Invalidate();
                TiltedEditorForm.Instance.lightMulColor2.Invalidate();
                TiltedEditorForm.Instance.lightMulColor3.Invalidate();
                TiltedEditorForm.Instance.lightAddColor1.Invalidate();
                TiltedEditorForm.Instance.lightAddColor2.Invalidate();
                TiltedEditorForm.Instance.lightAddColor3.Invalidate();
            }
            else if (selectedItems.Count == 1 && selNode != selectedItems[0])
            {
                // A different single light was selected: enable the controls and load its values.
                // While the same light stays selected neither branch runs, so edits are not
                // overwritten on every update.
                selNode = (WorldLight)selectedItems[0];

                TiltedEditorForm.Instance.lightMulColor1.Enabled = 
                    TiltedEditorForm.Instance.lightMulColor2.Enabled = 
                    TiltedEditorForm.Instance.lightMulColor3.Enabled = 
                    TiltedEditorForm.Instance.lightMulRange.Enabled =
                    TiltedEditorForm.Instance.lightAddColor1.Enabled =
                    TiltedEditorForm.Instance.lightAddColor2.Enabled =
                    TiltedEditorForm.Instance.lightAddColor3.Enabled =
                    TiltedEditorForm.Instance.lightAddRange.Enabled = 
                    true;


                TiltedEditorForm.Instance.lightMulColor1.BackColor = WorldSaver.ColorFromVector3(selNode.Light.MulColor1);
                TiltedEditorForm.Instance.lightMulColor1.Invalidate();
                TiltedEditorForm.Instance.lightMulColor2.BackColor = WorldSaver.ColorFromVector3(selNode.Light.MulColor2);
                TiltedEditorForm.Instance.lightMulColor2.Invalidate();
                TiltedEditorForm.Instance.lightMulColor3.BackColor = WorldSaver.ColorFromVector3(selNode.Light.MulColor3);
                TiltedEditorForm.Instance.lightMulColor3.Invalidate();
                // Range ×10 truncated to the slider's integer, e.g. 4.56 gives 45. If setting
                // Value raises ValueChanged, the handler writes Value/10 back to this light, so
                // 4.56 can come back as 4.5.
                TiltedEditorForm.Instance.lightMulRange.Value = (int)(selNode.Light.MulRange * 10);
                TiltedEditorForm.Instance.lightAddColor1.BackColor = WorldSaver.ColorFromVector3(selNode.Light.AddColor1);
                TiltedEditorForm.Instance.lightAddColor1.Invalidate();
                TiltedEditorForm.Instance.lightAddColor2.BackColor = WorldSaver.ColorFromVector3(selNode.Light.AddColor2);
                TiltedEditorForm.Instance.lightAddColor2.Invalidate();
                TiltedEditorForm.Instance.lightAddColor3.BackColor = WorldSaver.ColorFromVector3(selNode.Light.AddColor3);
                TiltedEditorForm.Instance.lightAddColor3.Invalidate();
                TiltedEditorForm.Instance.lightAddRange.Value = (int)(selNode.Light.AddRange * 10);
            }
        }

        public override void OnDraw(Camera cam, WorldNode world, TiltedEditor.MouseEditorState mouseState, TiltedEditor.DrawState drawState)
        {
            // Only the Self pass draws anything; other draw states are ignored.
            switch (drawState)
            {
                case DrawState.Self:
                    {
                        // Gathers every valid light from every leaf under world, not just the
                        // selection.
                        List<WorldLight> items = new List<WorldLight>();
                        world.ExecuteOnAllChildLeafs((leaf) =>
                        {
                            foreach (var itm in leaf.Items)
                            {
                                if (IsValidItem(itm))
                                    items.Add((WorldLight)itm);
                            }
                        });

                        drawer.Begin(null, TiltedEngine.Drawing.BlendMode.AlphaBlend);
                        if (Active)
                        {
                            foreach (var itm in items)
                            {
                                // Markers for all lights show only while this layer is active. The
                                // last two numeric arguments grow with ScaleFact but have floors,
                                // max(1.5, 0.075 × ScaleFact) and max(6, 0.5 × ScaleFact): at
                                // ScaleFact 40 these give 3 and 20, at 10 they give 1.5 and 6.
                                drawer.DrawCircle(itm.Position, 0.5f, Math.Max(1.5f, 0.075f * cam.ScaleFact), (int)Math.Max(6, 0.5f * cam.ScaleFact), Color.White);
                            }
                        }

                        foreach (var itm in selectedItems)
                        {
                            // Outline of each selected light, with its corner at Position minus
                            // Size.
                            drawer.DrawRectangle(new Vector2(itm.Position.X - itm.Size.X, itm.Position.Y - itm.Size.Y), itm.Size.Width, itm.Size.Height,
                                                    1, Color.LimeGreen);
                        }

                        foreach (var itm in selectedItems)
                        {
                            // A red cross 0.25 units wide marks each selected position.
                            drawer.DrawLine(new Vector2(itm.Position.X - 0.125f, itm.Position.Y),
                                            new Vector2(itm.Position.X + 0.125f, itm.Position.Y), 1, Color.Red);

                            drawer.DrawLine(new Vector2(itm.Position.X, itm.Position.Y - 0.125f),
                                            new Vector2(itm.Position.X, itm.Position.Y + 0.125f), 1, Color.Red);
                        }

                        drawer.End();

                        // A separate Begin/End batch for the drag box, drawn after the selection
                        // marks.
                        drawer.Begin(null, TiltedEngine.Drawing.BlendMode.AlphaBlend);
                        // Rubber-band box while dragging: shown only with the left button held,
                        // the layer active and no move in progress.
                        if (mouseState.LeftDown && Active && !moving)
                        {
                            // Min/max normalize the corners so any drag direction gives a positive
                            // size, e.g. press (3, 5) and mouse (1, 2) give x 1, y 2, w 2, h 3.
                            float x = Math.Min(pressPos.X, mouseState.WorldPos.X);
                            float y = Math.Min(pressPos.Y, mouseState.WorldPos.Y);
                            float w = Math.Max(pressPos.X, mouseState.WorldPos.X) - x;
                            float h = Math.Max(pressPos.Y, mouseState.WorldPos.Y) - y;

                            drawer.DrawRectangle(new Vector2(x, y), w, h,
                                            2, Color.LimeGreen);
                        }
                        drawer.End();
                    }
                    break;
            }
        }
        protected override void DoSave(TiltedEngine.SObject save, WorldNode world, WorldSaver.SaveFilter filter)
        {
            // WorldSaver.SaveLighting writes the world's lights under the filter; the scene colors
            // are then added to that same object, so all lighting data sits under the "lighting"
            // key.
            WorldSaver saver = new WorldSaver(false);
            SObject lighting = saver.SaveLighting(world, filter);

            lighting.Set("shadow-color", WorldSaver.SerializeColor(ShadowColor));
            lighting.Set("ambient-color", WorldSaver.SerializeColor(AmbientColor));
            lighting.Set("diffuse-color", WorldSaver.SerializeColor(DiffuseColor));

            save["lighting"] = lighting;
        }
        public override void Load(WorldLoader loader, SObject save, WorldNode world)
        {
            var lighting = loader.LoadLighting(save, world);

            // With no lighting in the save, the scene colors keep their current values and no
            // lights are registered.
            if (lighting == null)
                return;

            ShadowColor = lighting.ShadowColor;
            AmbientColor = lighting.AmbientColor;
            DiffuseColor = lighting.DiffuseColor;
            RefreshWidgets();
            TiltedEditorForm.Instance.RefreshWorld();

            // Climbs to the root so lights in every part of the world, not just the given node,
            // are registered with WorldManagement for this layer.
            while (world.Parent != null)
                world = world.Parent;

            world.ExecuteOnAllChildLeafs((leaf) =>
            {
                foreach (var obj in leaf.Items)
                {
                    WorldLight light = obj as WorldLight;
                    if (light != null)
                    {
                        WorldManagement.Instance.RegisterItem(this, light);
                    }
                }
            });
        }
    }
}
