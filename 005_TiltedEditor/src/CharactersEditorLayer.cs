/*
 * Editor layer for placing and editing actors. New actors come from the ActorType selected in the
 * form's actor list, and the layer accepts only WorldActor objects. Producer lookup and selection
 * also go through that list box, while GetSelectableObjects uses the form's unfiltered actor
 * collection when one exists. Saving writes the actors under the "actors" key. Loading reads them
 * back, refreshes the view and registers every actor in the whole tree with this layer. When
 * drawing, selected actors that have a positive range marker get a circle of that radius.
 */
using System;
using System.Drawing;
using TiltedEditor.Layers;
using TiltedEngine;
using TiltedEngine.Drawing;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace TiltedEditor
{
    public class CharactersEditorLayer : ObjectLayer
    {
        protected override String ActionObjectName
        {
            get { return "character"; }
        }

		public CharactersEditorLayer(System.Windows.Forms.ToolStripMenuItem renderedMenuItem,       System.Windows.Forms.ToolStripMenuItem activateMenuItem,       System.Windows.Forms.TabPage tabPage) : base(renderedMenuItem, activateMenuItem, tabPage)
        {
		}

        public override WorldObject SpawnItem()
        {
            // SelectedItem may be null or of another type when nothing usable is chosen; both
            // cases make this method return null, so callers must handle a null spawn.
            ActorType itemType = TiltedEditorForm.Instance.actorListBox.SelectedItem as ActorType;
            if (itemType != null)
            {
                // The actor is produced at position zero; this method does not place it.
                return itemType.Produce(OpenTK.Vector2.Zero);
            }

            return null;
        }

        public override void SelectItemType(IWorldItemProducer obj)
        {
            // When the producer is not among the listed entries, the actor filter text is cleared
            // before the selection is set.
            if (!TiltedEditorForm.Instance.actorListBox.Items.Contains(obj))
            {
                TiltedEditorForm.Instance.filterCharacters.Text = "";
            }

            TiltedEditorForm.Instance.actorListBox.SelectedItem = obj;
        }

        public override bool CheckIsValidItem(WorldObject obj)
        {
            return obj is WorldActor;
        }

        public override IWorldItemProducer GetItemProducer(string name)
        {
            // Only the list box's current entries are searched, in order, and the first one with
            // an equal Name is returned; null means no listed producer has that name.
            foreach (IWorldItemProducer type in TiltedEditorForm.Instance.actorListBox.Items)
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
            // The list box entries are used only when unfilteredActors is null.
            return TiltedEditorForm.Instance.unfilteredActors ?? (System.Collections.IEnumerable)TiltedEditorForm.Instance.actorListBox.Items;
        }

        public override void OnDraw(Camera cam, WorldNode world, MouseEditorState mouseState, DrawState drawState)
        {
            // The base layer draws first, so the range circles go on top, and they are drawn only
            // in the Standard draw state.
            base.OnDraw(cam, world, mouseState, drawState);

            if (drawState != DrawState.Standard)
            {
                return;
            }

            drawer.Begin((Shader)null, BlendMode.AlphaBlend);

            // The loop skips non-actors, actors without an EditorActorBehaviour, and range markers
            // of zero or less.
            foreach (WorldObject obj in selectedItems)
            {
                WorldActor actor = obj as WorldActor;
                if (actor == null)
                {
                    continue;
                }

                EditorActorBehaviour behaviour = actor.Behaviour as EditorActorBehaviour;
                if (behaviour == null)
                {
                    continue;
                }

                float range = behaviour.RangeMarker;
                if (range <= 0)
                {
                    continue;
                }

                // Larger on-screen circles get more segments, with at least 5. Range 10 at
                // ScaleFact 2 gives 15 segments, while range 2 at ScaleFact 1 gives 1.5, which is
                // raised to 5. The line width stays 3 up to ScaleFact 20 and grows beyond that, so
                // ScaleFact 40 gives 6.
                int segments = (int)Math.Max(5, range * cam.ScaleFact * 0.75f);
                drawer.DrawCircle(obj.Position, range, 3 * Math.Max(1, 0.05f * cam.ScaleFact), segments, Color.AliceBlue);
            }

            drawer.End();
        }

        protected override void DoSave(SObject save, WorldNode world, WorldSaver.SaveFilter filter)
        {
            WorldSaver saver = new WorldSaver(false);
            // Actors are stored under the "actors" key of the given save object.
            save["actors"] = saver.SaveActors(world, filter);
        }

        public override void Load(TiltedEngine.WorldLoader loader, SObject save, TiltedEngine.WorldNode world)
        {
            // Load the actor data
            loader.LoadActors(save, world);

            // Refresh the level view stuff
            TiltedEditorForm.Instance.RefreshWorld();

            // Find the root node
            while (world.Parent != null)
            {
                // Climbing to the root lets the pass below reach every leaf in the tree, not only
                // the leaves under the node that was passed in.
                world = world.Parent;
            }

            // Execute over all loaded leaf nodes to reregister the object data
            world.ExecuteOnAllChildLeafs(leaf =>
                {
                    foreach (WorldObject item in leaf.Items)
                    {
                        if (item is WorldActor)
                        {
                            // Each actor is registered with this layer; other objects in the leaf
                            // are skipped.
                            WorldManagement.Instance.RegisterItem(this, item);
                        }
                    }
                }
            );
        }
    }
}
