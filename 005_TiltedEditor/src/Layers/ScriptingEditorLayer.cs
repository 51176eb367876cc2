/*
 * Edits script nodes in the world: it draws nodes, their connections, parameter links and shape
 * outlines, and turns mouse, key and form input into changes to node connections and parameters.
 * The constructor attaches handlers to shared form controls, and those handlers write to every
 * selected node when they fire. Update first handles picking mode or the Ctrl+Alt connect click,
 * then runs the inherited update, then rebuilds the property panel when the last selected node
 * changes; each panel control also writes to all selected nodes. A world-object parameter button
 * fills settingWorldObjectParam, which switches Update into picking mode until Escape, and OnDraw
 * frames the view while that mode lasts. Load depends on nodeTypes, which FillListbox stores.
 */
#region Using Statements
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using System.Drawing;

using OpenTK;
using OpenTK.Graphics.OpenGL;

using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics;

using TiltedEngine;
using TiltedEngine.Drawing;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using TiltedEngine.WorldObjects.ScriptNodes;
#endregion

namespace TiltedEditor.Layers
{
    /// <summary>
    /// Selection, moving and the fields selectedItems, pressPos, moving, lmbConsumed and drawer
    /// come from ObjectLayer; CheckIsValidItem limits this layer to BaseScriptNode objects.
    /// </summary>
    class ScriptingEditorLayer : ObjectLayer
    {
        // script stuff
        private ScriptNodeTypeCollection nodeTypes;
        /// <summary>
        /// Non-null means picking mode. Each entry is the parameter at the same index on one
        /// selected node, so one pick is applied to all of them. Deselected, Clear and Escape set
        /// it back to null.
        /// </summary>
        private List<WorldObjectScriptNodeParameter> settingWorldObjectParam;


        /// <summary>
        /// The node whose values fill the panel. Update compares it with the last selected item to
        /// decide whether to rebuild the panel, so setting it to null forces a rebuild. OnDraw also
        /// uses it to pick which node's chosen connection gets highlighted.
        /// </summary>
        private BaseScriptNode selNode;

        /// <summary>
        /// Handlers are attached once here and read selectedItems only when they fire, so they
        /// always act on the selection current at that moment.
        /// </summary>
        public ScriptingEditorLayer(ToolStripMenuItem renderedMenuItem, ToolStripMenuItem activateMenuItem, TabPage tabPage)
            : base(renderedMenuItem, activateMenuItem, tabPage)
        {
            TiltedEditorForm.Instance.nodeEnabled.CheckedChanged += new EventHandler((object sender, EventArgs e) =>
            {
                // selectedItems is null only while Update sets this control itself.
                if (selectedItems == null)
                    return;

                var en = TiltedEditorForm.Instance.nodeEnabled.Checked;
                // changed stays false when every selected node already has the checkbox state, so
                // no history entry is added for a no-op.
                bool changed = false;

                foreach (WorldObject item in selectedItems)
                {
                    if (((BaseScriptNode)item).Enabled != en)
                    {
                        ((BaseScriptNode)item).Enabled = en;
                        changed = true;
                    }
                }

                if (changed)
                {
                    // Example: checking the box while two disabled nodes are selected enables both
                    // and records "Enabled script node".
                    TiltedEditorForm.Instance.AddHistory((TiltedEditorForm.Instance.nodeEnabled.Checked ? "Enabled " : "Disabled ") + ActionObjectName);
                }
            });
            // Shows the delay of the connection chosen in the list. Setting Value here fires the
            // delay handler below, which writes the same value back.
            TiltedEditorForm.Instance.nodeConnectionList.SelectedValueChanged += new EventHandler((object sender, EventArgs e) =>
            {
                // SelectedIndex is -1 when nothing is selected, for example right after the list
                // is cleared.
                if (TiltedEditorForm.Instance.nodeConnectionList.SelectedIndex < 0)
                    return;

                ScriptNodeConnection conn = (ScriptNodeConnection)TiltedEditorForm.Instance.nodeConnectionList.Items[TiltedEditorForm.Instance.nodeConnectionList.SelectedIndex];
                TiltedEditorForm.Instance.nodeConnectionDelay.Value = conn.Delay;
            });
            // Writes the edited delay straight into the connection object that Update put into the
            // list, so the node's own connection changes. No history entry is recorded.
            TiltedEditorForm.Instance.nodeConnectionDelay.ValueChanged += new EventHandler((object sender, EventArgs e) =>
            {
                if (TiltedEditorForm.Instance.nodeConnectionList.SelectedIndex < 0)
                    return;

                ScriptNodeConnection conn = (ScriptNodeConnection)TiltedEditorForm.Instance.nodeConnectionList.Items[TiltedEditorForm.Instance.nodeConnectionList.SelectedIndex];
                // The decimal-to-int cast drops any fractional part of the control's value.
                conn.Delay = (int)TiltedEditorForm.Instance.nodeConnectionDelay.Value;
            });
            // Applies the trigger count to every selected node without a history entry; the null
            // guard skips the write while Update loads the value from selNode.
            TiltedEditorForm.Instance.nodeTriggerTimes.ValueChanged += new EventHandler((object sender, EventArgs e) =>
            {
                if (selectedItems == null)
                    return;

                var val = (int)TiltedEditorForm.Instance.nodeTriggerTimes.Value;

                foreach (WorldObject item in selectedItems)
                {
                    ((BaseScriptNode)item).TriggerTimes = val;
                }
            });
        }

        /// <summary>
        /// Used in history text such as "Connected script node".
        /// </summary>
        protected override string ActionObjectName
        {
            get { return "script node"; }
        }

        /// <summary>
        /// Leaving the layer also cancels any pending world-object pick.
        /// </summary>
        public override void Deselected()
        {
            base.Deselected();

            settingWorldObjectParam = null;
        }

        /// <summary>
        /// Clearing also leaves picking mode, so no parameter list outlives the cleared state.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            settingWorldObjectParam = null;
        }

        /// <summary>
        /// Prefers the form's unfilteredScripts collection and falls back to the list box's own
        /// items only when that is null.
        /// </summary>
        public override IEnumerable GetSelectableObjects()
        {
            return TiltedEditorForm.Instance.unfilteredScripts ?? (IEnumerable)TiltedEditorForm.Instance.scriptingListBox.Items;
        }

        /// <summary>
        /// Returns no renderables; all script-node drawing happens in OnDraw.
        /// </summary>
        public override List<WorldObject> OnGetRenderables(Camera cam, WorldNode world)
        {
            return null;
        }

        /// <summary>
        /// Draws in separate Begin/End batches in a fixed order: node sprites, rings and connection
        /// arrows, shape outlines; then parameter links; then an additive highlight and a lime
        /// outline for the selection; then effect sprites; and last the drag rectangle or the
        /// picking frame. Later batches appear over earlier ones.
        /// </summary>
        public override void OnDraw(Camera cam, WorldNode world, MouseEditorState mouseState, DrawState drawState)
        {
            // Only the default pass draws; every other draw state produces nothing from this
            // layer.
            if (drawState != DrawState.Default)
                return;

            // Gathers every valid script node from all leaves of the world tree, so the draw
            // passes below share one list.
            List<BaseScriptNode> items = new List<BaseScriptNode>();
            world.ExecuteOnAllChildLeafs(delegate(WorldNodeLeaf leaf)
            {
                foreach (WorldObject obj in leaf.Items)
                {
                    if (IsValidItem(obj))
                        items.Add((BaseScriptNode)obj);
                }
            });

            // Sorts by layer, then by Y, so lower layers draw first and, within a layer, smaller Y
            // draws first. Example: two nodes on layer 1 at Y 3 and Y 8 draw the Y 3 node first,
            // and the Y 8 node covers it.
            items.Sort((BaseScriptNode a, BaseScriptNode b) =>
                {
                    if (a.Layer == b.Layer)
                        return a.Position.Y.CompareTo(b.Position.Y);
                    return a.Layer.CompareTo(b.Layer);
                });

            drawer.Begin(null);

            // sl is the connection chosen in the form's list; it is drawn highlighted only on the
            // arrow that leaves selNode.
            ScriptNodeConnection sl = null;
            if (TiltedEditorForm.Instance.nodeConnectionList.SelectedIndex != -1)
                sl = (ScriptNodeConnection)TiltedEditorForm.Instance.nodeConnectionList.Items[TiltedEditorForm.Instance.nodeConnectionList.SelectedIndex];

            // draw script nodes
            foreach (var item in items)
            {
                // Hidden nodes are skipped in every pass below, including their arrows and
                // parameter links.
                if (item.Hidden) continue;

                // The sprite's top-left corner is Position minus Size; its drawn width and height
                // are the frame size times Sprite.Scale.
                Vector2 pos = item.Position - new Vector2(item.Size.X, item.Size.Y);

                Texture2D tex = item.Sprite.Texture;
                drawer.DrawSprite(tex, new RectangleF(pos.X, pos.Y, item.Sprite.Frame.Width * item.Sprite.Scale, item.Sprite.Frame.Height * item.Sprite.Scale),
                    new Rectangle(item.Sprite.Frame.X, item.Sprite.Frame.Y,
                        item.Sprite.Frame.Width, item.Sprite.Frame.Height), item.Color);
            }

            // Base line width grows with zoom but never drops below 1. Example: ScaleFact 40 gives
            // 2, and ScaleFact 10 gives 0.5, which is raised to 1.
            float llw = Math.Max(1, 0.05f * cam.ScaleFact);
            foreach (var item in items)
            {
                if (item.Hidden) continue;

                // Circle segment count follows zoom with a floor of 5; ScaleFact 30 gives 15
                // segments.
                int circv = (int)Math.Max(5, 0.5f * cam.ScaleFact);

                // Each node gets a ring of radius 0.75, and connection arrows start and end on
                // these rings.
                drawer.DrawCircle(item.Position, 0.75f, llw, circv, item.Color);

                if (item.Connections != null)
                {
                    foreach (ScriptNodeConnection conn in item.Connections)
                    {
                        // Arrows to hidden nodes are not drawn.
                        if (conn.ScriptNode.Hidden) continue;

                        Vector2 avec = item.Position - conn.ScriptNode.Position;
                        float vlen = avec.Length;
                        // Arrows are drawn only when the two centres are more than 1.5 apart, the
                        // sum of two ring radii. Closer nodes would make the shortened arrow cross
                        // over itself, and the check also keeps vlen away from zero before the
                        // division.
                        if (vlen > 1.5f)
                        {
                            // avec becomes a 0.75-long vector from the target toward this node.
                            // Example: this node at (0,0) and target at (4,0) give avec (-0.75,0),
                            // so the arrow runs from (0.75,0) to (3.25,0).
                            avec = avec / vlen * 0.75f;
                            Vector2 bpos = item.Position - avec;
                            Vector2 epos = conn.ScriptNode.Position + avec;

                            Color col = item.Color;

                            float sz = 1;
                            // The connection chosen in the form is drawn at double width, and its
                            // colour is scaled by 1.5 and clamped at 255 per channel. Example: R
                            // 200 becomes 255 and R 100 becomes 150. The three-channel FromArgb
                            // yields a fully opaque colour.
                            if (conn == sl&& selNode == item)
                            {
                                sz *= 2;
                                col = Color.FromArgb(Math.Min(255, (int)(col.R * 1.5f)), Math.Min(255, (int)(col.G * 1.5f)), Math.Min(255, (int)(col.B * 1.5f)));
                            }

                            drawer.DrawArrow(bpos, epos, sz * llw, 0.75f, col);
                        }
                    }
                }
            }
           
            // draw script node shapes
            foreach (BaseScriptNode item in items)
            {
                if (item.Hidden) continue;

                // Shape nodes take their outline from their parameters: for CircleShape the first
                // parameter is used as a diameter and halved into the radius.
                if (item is CircleShape)
                {
                    float r = (float)item.Parameters[0].Value;
                    r /= 2;
                    // Segment count scales with radius and zoom, with a floor of 5; radius 4 at
                    // ScaleFact 20 gives 60 segments.
                    int circv = (int)Math.Max(5, r * cam.ScaleFact * 0.75f);
                    // Selected shapes get an opaque outline three base widths wide; unselected
                    // ones use alpha 127 and two base widths.
                    bool selit = selectedItems.Contains(item);
                    int lw = selit ? 3 : 2;
                    Color col = selit ? Color.AliceBlue : Color.FromArgb(127, Color.AliceBlue.R, Color.AliceBlue.G, Color.AliceBlue.B);
                    drawer.DrawCircle(item.Position, r, lw * llw, circv, col);
                }
                if (item is RectangleShape)
                {
                    // The first two parameters are width and height, centred on the node. Example:
                    // 6 by 4 at (10,10) gives the corner (7,8).
                    float width = (float)item.Parameters[0].Value;
                    float height = (float)item.Parameters[1].Value;
                    Vector2 pos = new Vector2(item.Position.X - width / 2, item.Position.Y - height / 2);
                    bool selit = selectedItems.Contains(item);
                    int lw = selit ? 3 : 2;
                    Color col = selit ? Color.AliceBlue : Color.FromArgb(127, Color.AliceBlue.R, Color.AliceBlue.G, Color.AliceBlue.B);
                    drawer.DrawRectangle(pos, width, height, lw * llw, col);
                }
            }

            drawer.End();

            drawer.Begin(null);


            // Dash setting derived from zoom, at least 1. The dynamic links below pass half of it
            // with integer division, so a valw of 1 becomes 0 there.
            int valw = Math.Max(1, (int)(cam.ScaleFact * 0.5f));

            // draw script params
            foreach (BaseScriptNode item in items)
            {
                if (item.Hidden) continue;

                if (item.Parameters != null)
                {
                    foreach (IScriptNodeParameter par in item.Parameters)
                    {
                        // Of all parameter types, only world-object parameters are drawn: a dashed
                        // arrow goes to each static target object and to the owner node of each
                        // dynamic collection.
                        if (par is WorldObjectScriptNodeParameter)
                        {
                            WorldObjectScriptNodeParameter worldParam = (WorldObjectScriptNodeParameter)par;

                            // Static targets are plain world objects; the arrow uses the same 1.5
                            // distance rule and 0.75 end offset as the connection arrows.
                            foreach (WorldObject obj in worldParam.EnumerateStatic())
                            {
                                Vector2 avec = item.Position - obj.Position;
                                float vlen = avec.Length;
                                if (vlen > 1.5f)
                                {
                                    avec = avec / vlen * 0.75f;
                                    Vector2 bpos = item.Position - avec;
                                    Vector2 epos = obj.Position + avec;

                                    drawer.DrawDashedArrow(bpos, epos, (int)valw, llw, 0.5f, item.Color);
                                }

                                // For a selected node, every object it references is also outlined
                                // in the node's colour, with a line at least 1 wide.
                                if (selectedItems.Contains(item))
                                {
                                    drawer.DrawRectangle(new Vector2(obj.Position.X - obj.Size.X, obj.Position.Y - obj.Size.Y),
                                        obj.Size.Width, obj.Size.Height, Math.Max(1, 0.033f * cam.ScaleFact),
                                        item.Color);
                                }
                            }
                            // A dynamic target is a collection belonging to another script node,
                            // so the arrow and outline use that owner node's position and size.
                            foreach (WorldObjectCollection coll in worldParam.EnumerateDynamic())
                            {
                                BaseScriptNode snode = coll.Owner;

                                Vector2 avec = item.Position - snode.Position;
                                float vlen = avec.Length;
                                if (vlen > 1.5f)
                                {
                                    avec = avec / vlen * 0.75f;
                                    Vector2 bpos = item.Position - avec;
                                    Vector2 epos = snode.Position + avec;

                                    drawer.DrawDashedArrow(bpos, epos, valw / 2, llw * 1.5f, 0.5f, item.Color);
                                }

                                if (selectedItems.Contains(item))
                                {
                                    drawer.DrawRectangle(new Vector2(snode.Position.X - snode.Size.X, snode.Position.Y - snode.Size.Y),
                                        snode.Size.Width, snode.Size.Height, Math.Max(1, 0.033f * cam.ScaleFact),
                                        item.Color);
                                }
                            }
                        }
                    }
                }
            }

            drawer.End();

            // Each selected sprite is drawn again, tinted gray with additive blending, which
            // brightens it over its normal drawing.
            drawer.Begin(null, BlendMode.Additive);


            foreach (WorldObject item in selectedItems)
            {
                Vector2 pos = item.Position - new Vector2(item.Size.X, item.Size.Y);

                Texture2D tex = item.Sprite.Texture;
                drawer.DrawSprite(tex, new RectangleF(pos.X, pos.Y, item.Sprite.Frame.Width * item.Sprite.Scale, item.Sprite.Frame.Height * item.Sprite.Scale),
                    new Rectangle(item.Sprite.Frame.X, item.Sprite.Frame.Y,
                        item.Sprite.Frame.Width, item.Sprite.Frame.Height), Color.Gray);
            }

            drawer.End();

            drawer.Begin();

            // A thin lime outline then marks each selected object's full scaled sprite rectangle.
            foreach (WorldObject item in selectedItems)
            {
                drawer.DrawRectangle(new Vector2(item.Position.X - item.Size.X, item.Position.Y - item.Size.Y), item.Sprite.Frame.Width * item.Sprite.Scale, item.Sprite.Frame.Height * item.Sprite.Scale,
                     1, Color.LimeGreen);
            }

            drawer.End();

            // draw scripting effects and emitters

            List<WorldEffect> effects = new List<WorldEffect>();
            // WorldEffect objects are gathered apart from script nodes and drawn afterwards with a
            // white tint, in the same layer-then-Y order.
            world.ExecuteOnAllChildLeafs(delegate(WorldNodeLeaf leaf)
            {
                foreach (WorldObject obj in leaf.Items)
                {
                    if (obj is WorldEffect)
                        effects.Add((WorldEffect)obj);
                }
            });

            effects.Sort((WorldEffect a, WorldEffect b) =>
            {
                if (a.Layer == b.Layer)
                    return a.Position.Y.CompareTo(b.Position.Y);
                return a.Layer.CompareTo(b.Layer);
            });

            drawer.Begin();

            foreach (var item in effects)
            {
                if (item.Hidden) continue;

                Texture2D tex = item.Sprite.Texture;

                Vector2 pos = item.Position - new Vector2(item.Size.X, item.Size.Y);

                drawer.DrawSprite(tex, new RectangleF(pos.X, pos.Y, item.Sprite.Frame.Width * item.Sprite.Scale, item.Sprite.Frame.Height * item.Sprite.Scale),
                    new Rectangle(item.Sprite.Frame.X, item.Sprite.Frame.Y,
                        item.Sprite.Frame.Width, item.Sprite.Frame.Height), Color.White);

            }

            drawer.End();

            // dragging highlight
            if (mouseState.LeftDown && Active && !TiltedEditorForm.Instance.KeyFilter.IsAltPressed() && !moving && settingWorldObjectParam == null)
            {
                // The box-selection rectangle is drawn only while the left button is held on the
                // active layer, without Alt, while not moving items and not picking. Its corner is
                // the minimum of the press and current positions, so dragging up-left also works.
                // Example: press at (5,5) and mouse at (2,9) give corner (2,5) and size 3 by 4.
                float hdx = Math.Min(pressPos.X, mouseState.WorldPos.X);
                float hdy = Math.Min(pressPos.Y, mouseState.WorldPos.Y);
                float hw = Math.Max(pressPos.X, mouseState.WorldPos.X) - hdx;
                float hh = Math.Max(pressPos.Y, mouseState.WorldPos.Y) - hdy;

                drawer.Begin();

                drawer.DrawRectangle(new Vector2(hdx, hdy), hw, hh, 2, Color.LimeGreen);

                drawer.End();
            }

            // While picking, a thick turquoise frame around the whole camera view marks the mode.
            if (settingWorldObjectParam != null)
            {
                drawer.Begin();

                drawer.DrawRectangle(new Vector2(cam.X, cam.Y), cam.W, cam.H, 16.0f, Color.DarkTurquoise);

                drawer.End();
            }
        }

        /// <summary>
        /// Called per frame. Returns at once when the layer is inactive. Otherwise it handles
        /// picking mode or the connect click first, then calls base.Update, then syncs the panel
        /// with the resulting selection.
        /// </summary>
        public override void Update(int ms, Camera cam, MouseEditorState mouseState, WorldNode world)
        {
            if (!Active) return;

            // Picking mode needs at least one pending parameter. While it lasts, clicks edit the
            // pending parameters, and each handled click sets lmbConsumed before base.Update runs.
            if (settingWorldObjectParam != null && settingWorldObjectParam.Count > 0)
            {
                // change trigger objects

                List<WorldObject> items = null;
                // Objects under the cursor are picked with a zero-size rectangle and sorted
                // top-first, by higher layer and then larger Y. This is the reverse of the draw
                // order, so the first match is the one drawn on top.
                if (mouseState.LeftPress || mouseState.RightRelease)
                {
                    items = new List<WorldObject>();
                    world.PickObject(items, new RectangleF(mouseState.WorldPos.X, mouseState.WorldPos.Y, 0, 0));

                    items.Sort((WorldObject a, WorldObject b) =>
                        {
                            if (a.Layer == b.Layer)
                                return b.Position.Y.CompareTo(a.Position.Y);
                            return b.Layer.CompareTo(a.Layer);
                        });
                }

                // A right press only sets lmbConsumed; the action itself waits for the release.
                if (mouseState.RightPress)
                {
                    lmbConsumed = true;
                }
                else if (mouseState.RightRelease)
                {
                    // scriptnodes
                    BaseScriptNode snode = null;
                    // On right release, finds the topmost script node under the cursor that has
                    // collections, then offers those collections in a context menu.
                    foreach (WorldObject obj in items)
                    {
                        BaseScriptNode item = obj as BaseScriptNode;
                        if (item != null && item.WorldObjectCollections != null && ItemClicked(mouseState.WorldPos, obj))
                        {
                            snode = item;
                            break;
                        }
                    }

                    if (snode != null)
                    {
                        List<MenuItem> menuItems = new List<MenuItem>();
                        for (int i = 0; i < snode.WorldObjectCollections.Length; i++)
                        {
                            WorldObjectCollection coll = snode.WorldObjectCollections[i];
                            MenuItem menut = new MenuItem(coll.Name);
                            // Ctrl is read when the menu is built, not when an entry is clicked.
                            // With Ctrl held, the entry removes the collection from every pending
                            // parameter; without it, the entry adds it.
                            bool ctrl = TiltedEditorForm.Instance.KeyFilter.IsCtrlPressed();
                            menut.Click += new EventHandler((object sender, EventArgs e) =>
                                {
                                    // The handler runs after the user picks an entry and reads
                                    // settingWorldObjectParam at that moment.
                                    foreach (WorldObjectScriptNodeParameter worldParam in settingWorldObjectParam)
                                    {
                                        if (!ctrl)
                                            worldParam.AddNode(coll);
                                        else
                                            worldParam.RemoveNode(coll);
                                    }
                                });
                            menuItems.Add(menut);
                        }

                        ContextMenu m = new ContextMenu(menuItems.ToArray());
                        TiltedEditorViewControl view = TiltedEditorForm.Instance.gameView;
                        // The menu opens in the game view at the mouse's screen position.
                        m.Show(view, mouseState.Pos);
                    }

                    // The click counts as consumed even when no node with collections was under
                    // the cursor.
                    lmbConsumed = true;
                }
                else if (mouseState.LeftPress)
                {
                    // change script nodes
                    WorldObject first = null;
                    foreach (WorldObject item in items)
                    {
                        // The first pending parameter's IsValid decides for all of them, since
                        // every entry comes from the same parameter index on nodes that share a
                        // producer. The topmost valid object hit by the click wins.
                        if (settingWorldObjectParam[0].IsValid(item) && ItemClicked(mouseState.WorldPos, item))
                        {
                            first = item;
                            break;
                        }
                    }

                    if (first != null)
                    {
                        // Ctrl-click removes the object from every pending parameter, and a plain
                        // click adds it.
                        foreach (WorldObjectScriptNodeParameter worldParam in settingWorldObjectParam)
                        {
                            if (!TiltedEditorForm.Instance.KeyFilter.IsCtrlPressed())
                                worldParam.AddNode(first);
                            else
                                worldParam.RemoveNode(first);
                        }
                    }

                    lmbConsumed = true;
                }

                // reset script nodes

                if (TiltedEditorForm.Instance.KeyFilter.IsKeyPressed(Keys.Space))
                {
                    // Space empties every pending parameter's target list while picking continues.
                    foreach (WorldObjectScriptNodeParameter worldParam in settingWorldObjectParam)
                    {
                        worldParam.ClearNodes();
                    }
                }

                if (TiltedEditorForm.Instance.KeyFilter.IsKeyPressed(Keys.Escape))
                {
                    // Escape records one history entry for the whole picking session, named after
                    // the first parameter. It then leaves picking mode and clears the panel;
                    // resetting selNode makes the next Update rebuild the panel.
                    TiltedEditorForm.Instance.AddHistory("Changed \"" + settingWorldObjectParam[0].Name + "\"");
                    settingWorldObjectParam = null;
                    selNode = null;
                    TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Clear();
                }
            }
            else if (mouseState.LeftPress && TiltedEditorForm.Instance.KeyFilter.IsAltPressed() && TiltedEditorForm.Instance.KeyFilter.IsCtrlPressed())
            {
                // Ctrl+Alt+left click toggles a connection from each other selected node to the
                // clicked node: an existing connection to it is removed, and otherwise a new one
                // with delay 0 is added.
                List<WorldObject> items = new List<WorldObject>();
                world.PickObject(items, new RectangleF(mouseState.WorldPos.X, mouseState.WorldPos.Y, 0, 0));
                items.Sort((WorldObject a, WorldObject b) =>
                    {
                        if (a.Layer == b.Layer)
                            return b.Position.Y.CompareTo(a.Position.Y);
                        return b.Layer.CompareTo(a.Layer);
                    });

                foreach (WorldObject iobj in items)
                {
                    if (IsValidItem(iobj) && ItemClicked(mouseState.WorldPos, iobj))
                    {
                        BaseScriptNode iscrpt = (BaseScriptNode)iobj;
                        // If the topmost hit node has no Connections list, the loop goes on to the
                        // next object under the cursor.
                        if (iscrpt.Connections != null)
                        {
                            foreach (WorldObject iother in selectedItems)
                            {
                                // A node is never connected to itself.
                                if (iother != iobj)
                                {
                                    BaseScriptNode destp = (BaseScriptNode)iobj;
                                    BaseScriptNode srcp = (BaseScriptNode)iother;
                                    // Selected nodes without a Connections list are left
                                    // unchanged.
                                    if (srcp.Connections != null)
                                    {
                                        bool removed = false;
                                        foreach (ScriptNodeConnection item in srcp.Connections)
                                        {
                                            if (item.ScriptNode == destp)
                                            {
                                                // The break right after the removal ends the
                                                // enumeration before it could continue over the
                                                // changed collection.
                                                srcp.Connections.Remove(item);

                                                removed = true;
                                                break;
                                            }
                                        }

                                        if (!removed)
                                        {
                                            srcp.Connections.Add(new ScriptNodeConnection(destp, 0));
                                        }
                                    }
                                }
                            }

                            // Clearing selNode makes the panel rebuild, so the connection list
                            // shows the new state.
                            selNode = null;

                            // The entry is recorded whenever a qualifying node was clicked, even
                            // if no other node was selected and nothing changed.
                            TiltedEditorForm.Instance.AddHistory("Connected " + ActionObjectName);

                            // Only the topmost qualifying node under the cursor is used.
                            break;
                        }
                    }
                }
            }

            base.Update(ms, cam, mouseState, world);

            // check if only script nodes are selected
            bool isScriptNode = true;

            // isScriptNode ends up true only when the selection is non-empty and every item has
            // the same producer as the first one.
            if (selectedItems.Count > 0)
            {
                IWorldItemProducer prod = selectedItems[0].Producer;
                foreach (WorldObject item in selectedItems)
                {
                    if (item.Producer != prod)
                    {
                        isScriptNode = false;
                        break;
                    }
                }
            }
            else
                isScriptNode = false;

            if (!isScriptNode || selectedItems.Count == 0)
            {
                // The panel is torn down once when the selection stops qualifying; a null selNode
                // marks it as already cleared, so later frames skip this block.
                if (selNode != null)
                {
                    selNode = null;
                    TiltedEditorForm.Instance.nodeEnabled.Enabled = false;
                    TiltedEditorForm.Instance.nodeGroupBox.Text = "";
                    TiltedEditorForm.Instance.nodeConnectionList.Enabled = false;
                    TiltedEditorForm.Instance.nodeConnectionDelay.Enabled = false;
                    TiltedEditorForm.Instance.nodeTriggerTimes.Enabled = false;
                    TiltedEditorForm.Instance.nodeLb1.Enabled = false;
                    TiltedEditorForm.Instance.nodeLb2.Enabled = false;
                    TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Clear();
                    return;
                }
            }

            // The panel is rebuilt only when the last selected item differs from selNode. That
            // item supplies the shown values, while edits apply to all selected nodes.
            if (isScriptNode && selNode != (BaseScriptNode)selectedItems[selectedItems.Count - 1])
            {
                selNode = (BaseScriptNode)selectedItems[selectedItems.Count - 1];
                TiltedEditorForm.Instance.nodeEnabled.Enabled = true;
                // selectedItems is nulled while Checked is set, so the nodeEnabled handler returns
                // early. Without this, it would copy the last node's state onto every selected
                // node and record history.
                var enObjs = selectedItems;
                selectedItems = null;
                TiltedEditorForm.Instance.nodeEnabled.Checked = selNode.Enabled;
                selectedItems = enObjs;
                TiltedEditorForm.Instance.nodeGroupBox.Text = selNode.Producer.Name;
                // Connection editing is offered only for a single selected node that has at least
                // one connection.
                if (selNode.Connections == null || selNode.Connections.Count == 0 || selectedItems.Count > 1)
                {
                    TiltedEditorForm.Instance.nodeConnectionDelay.Enabled = false;
                    TiltedEditorForm.Instance.nodeConnectionList.Enabled = false;
                }
                else
                {
                    TiltedEditorForm.Instance.nodeConnectionDelay.Enabled = true;
                    TiltedEditorForm.Instance.nodeConnectionList.Enabled = true;
                    TiltedEditorForm.Instance.nodeConnectionList.Items.Clear();
                    foreach (ScriptNodeConnection conn in selNode.Connections)
                        TiltedEditorForm.Instance.nodeConnectionList.Items.Add(conn);
                    // Selecting the last entry fires SelectedValueChanged, which loads that
                    // connection's delay into the delay control.
                    TiltedEditorForm.Instance.nodeConnectionList.SelectedIndex = TiltedEditorForm.Instance.nodeConnectionList.Items.Count - 1;
                }

                TiltedEditorForm.Instance.nodeTriggerTimes.Enabled = true;
                TiltedEditorForm.Instance.nodeLb1.Enabled = true;
                TiltedEditorForm.Instance.nodeLb2.Enabled = true;

                // don't call onSelectionChanged
                var nObjs = selectedItems;
                selectedItems = null;
                // Same null trick as above, so setting the value does not push it onto every
                // selected node.
                TiltedEditorForm.Instance.nodeTriggerTimes.Value = selNode.TriggerTimes;
                selectedItems = nObjs;

                // build parameters
                TiltedEditorForm.Instance.scriptPropertiesPanel.SuspendLayout();
                TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Clear();
                int ny = 0;

                // Playable nodes get Play and Stop buttons. Play stops first, so it restarts, and
                // passes whether Shift is held.
                if (selNode is IPlayableScriptNode)
                {
                    Button playButton = new Button();
                    playButton.Name = "Play";
                    playButton.Text = "Play";
                    playButton.Width = 75;
                    playButton.Location = new System.Drawing.Point(0, 0);
                    // The handlers read the selNode field and the captured world when clicked, so
                    // they act on whichever node is current at that time.
                    playButton.Click += new EventHandler((object sender, EventArgs e) =>
                    {
                        ((IPlayableScriptNode)selNode).Stop(world);
                        ((IPlayableScriptNode)selNode).Play(world, Control.ModifierKeys == Keys.Shift);
                    });
                    Button stopButton = new Button();
                    stopButton.Name = "Stop";
                    stopButton.Text = "Stop";
                    stopButton.Width = 75;
                    stopButton.Location = new System.Drawing.Point(80, 0);
                    stopButton.Click += new EventHandler((object sender, EventArgs e) =>
                    {
                        ((IPlayableScriptNode)selNode).Stop(world);
                    });

                    TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(playButton);
                    TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(stopButton);
                    // Parameter rows start 10 below the buttons.
                    ny += playButton.Height + 10;
                }

                if (selNode.Parameters != null)
                {
                    // pi counts every parameter, including types with no editor, so it stays
                    // aligned with Parameters on the other selected nodes from the same producer.
                    // Each handler takes its own copy (tmpPi), because pi keeps changing as the
                    // loop runs.
                    int pi = 0;
                    foreach (IScriptNodeParameter par in selNode.Parameters)
                    {
                        int yinc = 0;

                        // A multi-choice parameter gets a read-only drop-down of its values plus a
                        // "..." button that opens a list picker.
                        if (par is MultiChoiceScriptNodeParameter)
                        {
                            Label label = new Label();
                            label.Name = par.Name;
                            label.Text = par.Name + ":";
                            label.Width = 65;
                            label.Location = new System.Drawing.Point(0, ny + 2);

                            ComboBox dropDown = new ComboBox();
                            dropDown.DropDownStyle = ComboBoxStyle.DropDownList;
                            dropDown.Name = par.Name;
                            dropDown.Items.AddRange(((MultiChoiceScriptNodeParameter)par).Values);
                            dropDown.SelectedItem = par.Value;
                            dropDown.Width = 200;
                            dropDown.Location = new System.Drawing.Point(65, ny);
                            int tmpPi = pi;
                            IScriptNodeParameter tmpP = par;
                            dropDown.SelectedIndexChanged += new EventHandler((object sender, EventArgs e) =>
                            {
                                // Selecting a value writes it to the same parameter index on every
                                // selected node and records history.
                                foreach (WorldObject item in selectedItems)
                                {
                                    ((BaseScriptNode)item).Parameters[tmpPi].Value = dropDown.SelectedItem;
                                }
                                TiltedEditorForm.Instance.AddHistory("Changed \"" + tmpP.Name + "\"");
                            });

                            Button button = new Button();
                            button.Name = "pick";
                            button.Text = "...";
                            button.Width = 25;
                            button.Location = new System.Drawing.Point(265, ny - 1);
                            button.Click += new EventHandler((object sender, EventArgs e) =>
                            {
                                ListPicker picker = new ListPicker(tmpP.Name, ((MultiChoiceScriptNodeParameter)tmpP).Values);
                                if (picker.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                                {
                                    // Setting SelectedItem raises SelectedIndexChanged when the
                                    // choice differs, which applies the value through the handler
                                    // above.
                                    dropDown.SelectedItem = picker.PickedEntry;
                                }
                            });

                            // The row height is the drop-down's height.
                            yinc = dropDown.Height;

                            TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(label);
                            TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(dropDown);
                            TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(button);
                        }
                        else if (par is WorldObjectScriptNodeParameter)
                        {
                            Label label = new Label();
                            label.Name = par.Name;
                            label.Text = par.Name + ":";
                            label.Width = 65;
                            label.Location = new System.Drawing.Point(0, ny + 2);

                            Button button = new Button();
                            button.Name = par.Name;
                            // The button's text comes from the parameter's ToString at panel build
                            // time.
                            button.Text = par.ToString();
                            button.Width = 100;
                            button.Location = new System.Drawing.Point(65, ny);
                            yinc = button.Height;

                            int tmpPi = pi;
                            button.Click += new EventHandler((object sender, EventArgs e) =>
                            {
                                // The click gathers the same-index parameter from every selected
                                // node; the next Update then runs in picking mode.
                                settingWorldObjectParam = new List<WorldObjectScriptNodeParameter>();
                                foreach (WorldObject item in selectedItems)
                                {
                                    settingWorldObjectParam.Add((WorldObjectScriptNodeParameter)((BaseScriptNode)item).Parameters[tmpPi]);
                                }
                            });

                            TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(label);
                            TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(button);
                        }
                        else if (par is BooleanScriptNodeParameter)
                        {
                            Label label = new Label();
                            label.Name = par.Name;
                            label.Text = par.Name + ":";
                            label.Width = 65;
                            label.Location = new System.Drawing.Point(0, ny + 2);

                            CheckBox checkBox = new CheckBox();
                            checkBox.Name = par.Name;
                            checkBox.Checked = (bool)par.Value;
                            checkBox.Location = new System.Drawing.Point(65, ny);
                            // The row height is the label's height.
                            yinc = label.Height;
                            int tmpPi = pi;
                            IScriptNodeParameter tmpP = par;
                            // Toggling writes the checked state to every selected node's parameter
                            // and records history.
                            checkBox.CheckedChanged += new EventHandler((object sender, EventArgs e) =>
                            {
                                foreach (WorldObject item in selectedItems)
                                {
                                    ((BaseScriptNode)item).Parameters[tmpPi].Value = checkBox.Checked;
                                }
                                TiltedEditorForm.Instance.AddHistory("Changed \"" + tmpP.Name + "\"");
                            });

                            TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(label);
                            TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(checkBox);
                        }
                        else if (par is FloatScriptNodeParameter)
                        {
                            FloatScriptNodeParameter fpar = (FloatScriptNodeParameter)par;

                            Label label = new Label();
                            label.Name = par.Name;
                            label.Text = par.Name + ":";
                            label.Width = 65;
                            label.Location = new System.Drawing.Point(0, ny + 2);

                            NumericUpDown num = new NumericUpDown();
                            num.Name = par.Name;
                            // The range comes from the parameter's limits. NumericUpDown rejects a
                            // Value outside Minimum and Maximum, so the stored float must lie in
                            // that range.
                            num.Minimum = Convert.ToDecimal(fpar.MinValue);
                            num.Maximum = Convert.ToDecimal(fpar.MaxValue);
                            num.Value = Convert.ToDecimal((float)par.Value);
                            // Two decimal places with a step of 1.
                            num.Increment = 1;
                            num.DecimalPlaces = 2;
                            num.Width = 75;
                            num.Location = new System.Drawing.Point(65, ny);
                            yinc = num.Height;
                            int tmpPi = pi;
                            num.ValueChanged += new EventHandler((object sender, EventArgs e) =>
                            {
                                foreach (WorldObject item in selectedItems)
                                {
                                    ((BaseScriptNode)item).Parameters[tmpPi].Value = (float)num.Value;
                                }
                                TiltedEditorForm.Instance.AddHistory("Changed \"" + fpar.Name + "\"");
                            });

                            TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(label);
                            TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(num);
                        }
                        else if (par is IntegerScriptNodeParameter)
                        {
                            IntegerScriptNodeParameter ipar = (IntegerScriptNodeParameter)par;

                            Label label = new Label();
                            label.Name = par.Name;
                            label.Text = par.Name + ":";
                            label.Width = 65;
                            label.Location = new System.Drawing.Point(0, ny + 2);

                            NumericUpDown num = new NumericUpDown();
                            num.Name = par.Name;
                            num.Minimum = Convert.ToDecimal(ipar.MinValue);
                            num.Maximum = Convert.ToDecimal(ipar.MaxValue);
                            num.Value = Convert.ToDecimal((int)par.Value);
                            // Integer parameters step by 25 and show no decimals.
                            num.Increment = 25;
                            num.DecimalPlaces = 0;
                            num.Width = 75;
                            num.Location = new System.Drawing.Point(65, ny);
                            yinc = num.Height;
                            int tmpPi = pi;
                            num.ValueChanged += new EventHandler((object sender, EventArgs e) =>
                            {
                                foreach (WorldObject item in selectedItems)
                                {
                                    ((BaseScriptNode)item).Parameters[tmpPi].Value = (int)num.Value;
                                }
                                TiltedEditorForm.Instance.AddHistory("Changed \"" + ipar.Name + "\"");
                            });

                            TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(label);
                            TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(num);
                        }
                        else if (par is BitfieldScriptNodeParameter)
                        {
                            BitfieldScriptNodeParameter bfpar = (BitfieldScriptNodeParameter)par;

                            Label label = new Label();
                            label.Name = par.Name;
                            label.Text = par.Name + ":";
                            label.Width = 65;
                            label.Location = new System.Drawing.Point(0, ny + 2);
                            TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(label);

                            int tmpPi = pi;
                            // One checkbox per named bit, stacked under the label; yinc
                            // accumulates their heights. Example: three checkboxes 24 high give
                            // yinc 72, and the next row starts 75 below.
                            for (int i = 0; i < bfpar.Bits.Length; i++)
                            {
                                string bit = bfpar.Bits[i];
                                CheckBox checkbox = new CheckBox();
                                checkbox.Name = bit;
                                checkbox.Text = bit;
                                checkbox.Checked = bfpar.IsSet(i);
                                checkbox.Location = new System.Drawing.Point(65, ny + yinc);
                                yinc += checkbox.Height;

                                // bitIndex is copied per iteration so each handler sets its own
                                // bit.
                                int bitIndex = i;
                                checkbox.CheckedChanged += new EventHandler((object sender, EventArgs e) =>
                                {
                                    foreach (WorldObject item in selectedItems)
                                    {
                                        ((BitfieldScriptNodeParameter)((BaseScriptNode)item).Parameters[tmpPi]).SetBit(bitIndex, checkbox.Checked);
                                    }
                                    // The history text names the parameter and the bit, as in
                                    // "Changed "Name/bit"".
                                    TiltedEditorForm.Instance.AddHistory("Changed \"" + bfpar.Name + "/" + bit + "\"");
                                });

                                TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(checkbox);
                            }
                        }
                        else if (par is StringScriptNodeParameter)
                        {
                            Label label = new Label();
                            label.Name = par.Name;
                            label.Text = par.Name + ":";
                            label.Width = 65;
                            label.Location = new System.Drawing.Point(0, ny + 2);

                            TextBox str = new TextBox();
                            str.Name = par.Name;
                            str.Text = (string)par.Value;
                            str.Width = 200;
                            str.Location = new System.Drawing.Point(65, ny);
                            yinc = str.Height;
                            int tmpPi = pi;
                            IScriptNodeParameter sp = par;
                            // TextChanged fires on every edit, so every keystroke writes to all
                            // selected nodes and calls AddHistory.
                            str.TextChanged += new EventHandler((object sender, EventArgs e) =>
                            {
                                foreach (WorldObject item in selectedItems)
                                {
                                    ((BaseScriptNode)item).Parameters[tmpPi].Value = str.Text;
                                }
                                TiltedEditorForm.Instance.AddHistory("Changed \"" + sp.Name + "\"");
                            });

                            TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(label);
                            TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(str);
                        }

                        // Types with no editor still advance pi, and they move ny by only the
                        // 3-pixel gap.
                        pi++;
                        ny += yinc + 3;
                    }
                }

                // Resuming with true applies the pending layout for all added controls at once.
                TiltedEditorForm.Instance.scriptPropertiesPanel.ResumeLayout(true);
            }
        }

        /// <summary>
        /// Produces a node at the origin from the chosen list entry. Returns null when nothing is
        /// selected or the entry is not a BaseScriptProducer.
        /// </summary>
        public override WorldObject SpawnItem()
        {
            BaseScriptProducer producer = TiltedEditorForm.Instance.scriptingListBox.SelectedItem as BaseScriptProducer;
            if (producer != null)
                return producer.Produce(Vector2.Zero);
            return null;
        }

        /// <summary>
        /// When the producer is not among the visible list items, the filter text is cleared before
        /// selecting it.
        /// </summary>
        public override void SelectItemType(IWorldItemProducer obj)
        {
            if (!TiltedEditorForm.Instance.scriptingListBox.Items.Contains(obj))
            {
                TiltedEditorForm.Instance.filterScripts.Text = "";
            }

            TiltedEditorForm.Instance.scriptingListBox.SelectedItem = obj;
        }

        /// <summary>
        /// Only BaseScriptNode objects belong to this layer.
        /// </summary>
        public override bool CheckIsValidItem(WorldObject obj)
        {
            return obj is BaseScriptNode;
        }

        /// <summary>
        /// Linear search of the list box items by name. The first match wins, and null is returned
        /// when no item matches.
        /// </summary>
        public override IWorldItemProducer GetItemProducer(string name)
        {
            foreach (IWorldItemProducer type in TiltedEditorForm.Instance.scriptingListBox.Items)
            {
                if (type.Name == name)
                {
                    return type;
                }
            }

            return null;
        }

        /// <summary>
        /// Stores nodeTypes for Load and appends every producer to the given list box. Must run
        /// before Load.
        /// </summary>
        public void FillListbox(ListBox listBox, ScriptNodeTypeCollection nodeTypes)
        {
            this.nodeTypes = nodeTypes;

            foreach (BaseScriptProducer producer in nodeTypes.GetTypes())
            {
                listBox.Items.Add(producer);
            }
        }

        /// <summary>
        /// Replaces the selection with the targets of the selected nodes' connections, or adds them
        /// when ctrl is true. Example: with A→B and A→C and A selected, the selection becomes [B,
        /// C], or [A, B, C] with ctrl.
        /// </summary>
        public void StepNext(bool ctrl)
        {
            List<WorldObject> newSel = new List<WorldObject>();
            foreach (WorldObject item in selectedItems)
            {
                BaseScriptNode scrNode = item as BaseScriptNode;
                if (scrNode != null && scrNode.Connections != null)
                {
                    foreach (ScriptNodeConnection conn in scrNode.Connections)
                    {
                        // Targets already selected or already collected are skipped, so no node is
                        // added twice.
                        if (!selectedItems.Contains(conn.ScriptNode) && !newSel.Contains(conn.ScriptNode))
                        {
                            newSel.Add(conn.ScriptNode);
                        }
                    }
                }
            }

            if (!ctrl)
                selectedItems.Clear();
            selectedItems.AddRange(newSel);
        }

        public void StepPrev(bool ctrl)
        {
            // slow, but we need the order

            List<WorldObject> newSel = new List<WorldObject>();
            // Connections are stored only on source nodes, so finding predecessors means scanning
            // every node in the game view's world.
            TiltedEditorForm.Instance.gameView.world.ExecuteOnAllChildLeafs(delegate(WorldNodeLeaf leaf)
            {
                foreach (WorldObject item in leaf.Items)
                {
                    BaseScriptNode scrNode = item as BaseScriptNode;
                    if (scrNode != null && scrNode.Connections != null)
                    {
                        foreach (ScriptNodeConnection conn in scrNode.Connections)
                        {
                            // A node is added when one of its connections points into the current
                            // selection and it is neither selected nor already collected.
                            if (selectedItems.Contains(conn.ScriptNode) && !selectedItems.Contains(scrNode) && !newSel.Contains(scrNode))
                            {
                                newSel.Add(scrNode);
                            }
                        }
                    }
                }
            });

            if (!ctrl)
                selectedItems.Clear();
            selectedItems.AddRange(newSel);
        }

        /// <summary>
        /// Script nodes are saved under the "scripting" key, filtered by the given save filter.
        /// </summary>
        protected override void DoSave(SObject save, WorldNode world, WorldSaver.SaveFilter filter)
        {
            WorldSaver worldSaver = new WorldSaver(false);
            save["scripting"] = worldSaver.SaveScriptNodes(world, filter, EnemyHiveMind.Instance.Camera);
        }

        public override void Load(WorldLoader loader, SObject save, WorldNode world)
        {
            // Nodes are built through the producer types stored by FillListbox.
            loader.LoadScriptNodes(save, world, nodeTypes, EnemyHiveMind.Instance.Camera);
            // refresh node connections
            TiltedEditorForm.Instance.RefreshWorld();

            // Climbs to the root so that nodes in every part of the tree are registered, not just
            // those under the passed node.
            while (world.Parent != null)
            {
                world = world.Parent;
            }
            // Each loaded script node is registered with this layer through WorldManagement.
            world.ExecuteOnAllChildLeafs(delegate(WorldNodeLeaf leaf)
            {
                foreach (WorldObject item in leaf.Items)
                {
                    BaseScriptNode node = item as BaseScriptNode;
                    if (node != null)
                        WorldManagement.Instance.RegisterItem(this, node);
                }
            });
        }
    }
}
