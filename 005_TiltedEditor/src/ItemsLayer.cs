/*
 * Editor layer for world items. New items come from the ItemType selected in the form's item list
 * box, lookups and selection use that same list, and only WorldItem objects are accepted. Items
 * are saved under the "items" key. Loading reads them back, refreshes the view and registers every
 * item in the whole tree with this layer.
 */
using TiltedEditor.Layers;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace TiltedEditor
{
    public class ItemsLayer : ObjectLayer
    {
        protected override string ActionObjectName
        {
            get
            {
                return "item";
            }
        }

		public ItemsLayer(System.Windows.Forms.ToolStripMenuItem renderedMenuItem,       System.Windows.Forms.ToolStripMenuItem activateMenuItem,       System.Windows.Forms.TabPage tabPage) : base(renderedMenuItem, activateMenuItem, tabPage)
        {
		}

        public override WorldObject SpawnItem()
        {
            ItemType type = TiltedEditorForm.Instance.itemListBox.SelectedItem as ItemType;
            if (type != null)
            {
                // The item is produced at position zero; a missing selection, or one that is not
                // an ItemType, gives null.
                return type.Produce(OpenTK.Vector2.Zero);
            }

            return null;
        }

        public override void SelectItemType(IWorldItemProducer obj)
        {
            // When the producer is not among the listed entries, the item filter text is cleared
            // first and the selection is set afterwards.
            if (!TiltedEditorForm.Instance.itemListBox.Items.Contains(obj))
            {
                TiltedEditorForm.Instance.filterItems.Text = "";
            }

            TiltedEditorForm.Instance.itemListBox.SelectedItem = obj;
        }

        public override bool CheckIsValidItem(WorldObject obj)
        {
            return obj is WorldItem;
        }

        public override IWorldItemProducer GetItemProducer(string name)
        {
            // Only the entries currently in the list box are searched; the first with an equal
            // Name is returned, or null if none matches.
            foreach (IWorldItemProducer type in TiltedEditorForm.Instance.itemListBox.Items)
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
            // The unfiltered item collection is returned when present, and the list box entries
            // are used when it is null.
            return TiltedEditorForm.Instance.unfilteredItems ?? (System.Collections.IEnumerable)TiltedEditorForm.Instance.itemListBox.Items;
        }

        protected override void DoSave(SObject save, WorldNode world, WorldSaver.SaveFilter filter)
        {
            WorldSaver saver = new WorldSaver(false);
            // Items go under the "items" key of the save object.
            save["items"] = saver.SaveItems(world, filter);
        }

        public override void Load(TiltedEngine.WorldLoader loader, SObject save, TiltedEngine.WorldNode world)
        {
            // Load the item data
            loader.LoadItems(save, world);

            // Refresh the level view stuff
            TiltedEditorForm.Instance.RefreshWorld();

            // Find the root node
            while (world.Parent != null)
            {
                // Starting from the root makes the pass below reach every leaf in the tree.
                world = world.Parent;
            }

            // Execute over all loaded leaf nodes to reregister the object data
            world.ExecuteOnAllChildLeafs(leaf =>
                {
                    foreach (WorldObject item in leaf.Items)
                    {
                        WorldItem doodad = item as WorldItem;
                        if (doodad != null)
                        {
                            // Each WorldItem is registered with this layer, and other objects in
                            // the leaf are skipped.
                            WorldManagement.Instance.RegisterItem(this, doodad);
                        }
                    }
                }
            );
        }
    }
}
