/*
 * Editor layer for doodads, built like the other object layers. Spawning, selection and lookup by
 * name use the form's doodad list box, and only WorldDoodad objects count as valid. Save and load
 * go through WorldSaver and WorldLoader under the "doodads" key, and loading ends by registering
 * every doodad in the tree with this layer. SetLayer also assigns one layer number to all selected
 * doodads and records the change in the editor history.
 */
using System;
using TiltedEditor.Layers;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace TiltedEditor
{
    public class DoodadsEditorLayer : ObjectLayer
    {
        protected override String ActionObjectName
        {
            get { return "doodad"; }
        }

		public DoodadsEditorLayer(System.Windows.Forms.ToolStripMenuItem renderedMenuItem,       System.Windows.Forms.ToolStripMenuItem activateMenuItem,       System.Windows.Forms.TabPage tabPage) : base(renderedMenuItem, activateMenuItem, tabPage)
        {
		}

        public override WorldObject SpawnItem()
        {
            DoodadType doodadType = TiltedEditorForm.Instance.doodadListBox.SelectedItem as DoodadType;
            if (doodadType != null)
            {
                // The doodad is produced at position zero. Null is returned when nothing is
                // selected or the selection is not a DoodadType.
                return doodadType.Produce(OpenTK.Vector2.Zero);
            }

            return null;
        }

        public override void SelectItemType(IWorldItemProducer obj)
        {
            // When the producer is absent from the listed entries, the doodad filter text is
            // cleared before the producer is selected.
            if (!TiltedEditorForm.Instance.doodadListBox.Items.Contains(obj))
            {
                TiltedEditorForm.Instance.filterDoodads.Text = "";
            }

            TiltedEditorForm.Instance.doodadListBox.SelectedItem = obj;
        }

        public override bool CheckIsValidItem(WorldObject obj)
        {
            return obj is WorldDoodad;
        }

        public override IWorldItemProducer GetItemProducer(string name)
        {
            // The first listed producer whose Name matches is returned. Producers not currently in
            // the list box are not searched, and no match returns null.
            foreach (IWorldItemProducer type in TiltedEditorForm.Instance.doodadListBox.Items)
            {
                if (type.Name == name)
                {
                    return type;
                }
            }

            return null;
        }

        public override System.Collections.IEnumerable GetSelectableObjects()
        {
            // This prefers unfilteredDoodads and uses the list box entries only when it is null.
            return TiltedEditorForm.Instance.unfilteredDoodads ?? (System.Collections.IEnumerable)TiltedEditorForm.Instance.doodadListBox.Items;
        }

        protected override void DoSave(SObject save, WorldNode world, WorldSaver.SaveFilter filter)
        {
            WorldSaver saver = new WorldSaver(false);
            // Doodads are stored under "doodads"; the saver gets false and null as its last two
            // arguments.
            save["doodads"] = saver.SaveDoodads(world, filter, false, null);
        }

        public override void Load(TiltedEngine.WorldLoader loader, SObject save, TiltedEngine.WorldNode world)
        {
            // Load the doodad data
            loader.LoadDoodads(save, world, false);

            // Refresh the level view stuff
            TiltedEditorForm.Instance.RefreshWorld();

            // Find the root node
            while (world.Parent != null)
            {
                // Walking up to the root lets the registration pass reach every leaf, not just
                // those below the passed node.
                world = world.Parent;
            }

            // Execute over all loaded leaf nodes to reregister the object data
            world.ExecuteOnAllChildLeafs(leaf =>
                {
                    foreach (WorldObject item in leaf.Items)
                    {
                        WorldDoodad doodad = item as WorldDoodad;
                        if (doodad != null)
                        {
                            // Only doodads are registered with this layer; anything else in the
                            // leaf is skipped.
                            WorldManagement.Instance.RegisterItem(this, doodad);
                        }
                    }
                }
            );

        }

        public void SetLayer(int l)
        {
            // Nothing happens when the layer is inactive or the selection is empty, so no history
            // entry is added for a change that did not occur.
            if (!Active || selectedItems.Count<=0)return;

            // Every selected object is cast to WorldDoodad and given the same layer number l.
            foreach (WorldObject v in selectedItems)
            {
                ((WorldDoodad)v).layer = l;
            }

            // The history entry is added after the change, like every other action's snapshot, so
            // redo brings the new layers back.
            TiltedEditorForm.Instance.AddHistory("Changed layer of doodad");
        }
    }
}
