/*
 * Builds a small world in memory, saves it with WorldSaver, and sends the result through XML text
 * and the binary stream format. It then loads it into a fresh world with WorldLoader and checks
 * lighting, a tile, each object kind and a delayed script. Resource types are added straight to
 * the bank's private tables, so nothing is loaded from files. The physics and event systems are
 * constructed before anything is built. A second EventSystem is constructed before loading, and
 * the final checks fire and update events through EventSystem.Instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using OpenTK;
using TiltedEngine;
using TiltedEngine.Drawing;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.ScriptNodes;
using TiltedEngine.WorldObjects.WorldItemBehaviors;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using Xunit;

namespace Tests.Engine
{
    public class WorldSaveLoadTests
    {
        /// <summary>
        /// Every item gets the neutral behavior and every actor a passive one with argument 10.
        /// This test produces no projectiles.
        /// </summary>
        class Factory : IWorldObjectBehaviorFactory
        {
            public IWorldItemBehavior ProduceItemBehavior(string id, BehaviorData data) { return new WorldItemNeutralBehavior(id, data); }
            public IActorBehaviour ProduceActorBehavior(string id, BehaviorData data) { return new PassiveActorBehaviour(10); }
            public IProjectileBehavior ProduceProjectileBehavior(string id, BehaviorData data) { return null; }
        }

        /// <summary>
        /// Each call builds a separate one-frame sprite, so no two types share a sprite instance.
        /// </summary>
        static Sprite Spr()
        {
            return new Sprite(null, new SpriteFrames(Tuple.Create(100, new Point(4, 4), new Rectangle(0, 0, 8, 8))), 0.125f);
        }

        // Loading types from XML would upload textures, which needs a GL context; the bank's own
        // tables are filled instead.
        static void Register<T>(ResourceBank bank, string table, string name, T type)
        {
            // The table name must match a private instance field holding a Dictionary<string, T>.
            // Otherwise GetField returns null and the cast or Add throws. Registering the same
            // name twice also makes Add throw.
            var field = typeof(ResourceBank).GetField(table, BindingFlags.NonPublic | BindingFlags.Instance);
            ((Dictionary<string, T>)field.GetValue(bank)).Add(name, type);
        }

        static ResourceBank Bank()
        {
            var factory = new Factory();
            var bank = new ResourceBank(factory, new ResourceContext(Path.GetTempPath()));
            var behavior = new BehaviorData(null, new SObject(), new Dictionary<string, SObject>());
            // A circle of radius 0.5 at the center, shared as the collision shape of the coin and
            // the dummy actor.
            var circle = new CollisionModel(true, false, false, 0, 1);
            circle.AddCircle(Vector2.Zero, 0.5f);
            // The actor sprites cover each of the eight directions for standing, "-walk" and
            // "-attack", plus "death": 8 × 3 + 1 = 25 entries.
            var dirs = new[] { "west", "northwest", "north", "northeast", "east", "southeast", "south", "southwest" };
            var actorSprites = dirs.Concat(dirs.Select(d => d + "-walk")).Concat(dirs.Select(d => d + "-attack"))
                .Concat(new[] { "death" }).ToDictionary(k => k, k => Spr());
            Register(bank, "doodads", "crate", new DoodadType("crate", Spr(), 20, new ShadowShape[0], null, null, null, null, null, true, 0, 0, null));
            Register(bank, "items", "coin", new ItemType("coin", Spr(), null, new ShadowShape[0], circle, factory, behavior, null, null));
            Register(bank, "actors", "dummy", new ActorType("dummy", actorSprites, null, new ShadowShape[0], circle, factory, behavior, null));
            Register(bank, "tilesets", "floor", new Tileset(1, "floor", false, new[] { Spr() }, null));
            return bank;
        }

        [Fact]
        public void SavedWorldLoadsBackWithItsDelayedScript()
        {
            // The flag is static, so it is reset here no matter which tests ran before.
            EnemyHiveMind.InEditor = false; // the editor tests set it
            // Neither instance is kept; the test relies on the constructors alone.
            new PhysicsSystem(null);
            new EventSystem(new[] { "start" });
            var cam = new Camera(320, 240, 16, null);
            var bank = Bank();
            var types = new ScriptNodeTypeCollection(null, bank);

            var world = new WorldNodeLeaf(null, new Point(0, 0));
            var crate = bank.GetDoodad("crate").Produce(new Vector2(1, 2));
            // The trigger listens for "start", one of the event names the EventSystem was built
            // with.
            var trigger = (BaseScriptNode)types.GetType("GlobalEventTrigger").ProduceWithParams(new Vector2(5, 5), "start", null);
            var hide = (BaseScriptNode)types.GetType("HideObject").Produce(new Vector2(6, 5));
            ((WorldObjectScriptNodeParameter)hide.Parameters[1]).AddNode(crate);
            // The 500 here is the delay that the last checks probe: the crate must not be hidden
            // at 499 but must be at 500.
            trigger.Connections.Add(new ScriptNodeConnection(hide, 500));
            var light = new WorldLight(new Light(Vector2.Zero, 3, Color.Red, Color.Green, Color.Blue, 2, Color.White, Color.Gray, Color.Black));
            light.Position = new Vector2(0, 5);
            // Place uses each object's own Position, so the light's position is set before this
            // loop.
            foreach (var obj in new[] { crate, bank.GetItem("coin").Produce(new Vector2(-3, 1)),
                bank.GetActor("dummy").Produce(new Vector2(4, -4)), light, trigger, hide })
            {
                world.Place(obj.Position.X, obj.Position.Y, obj);
            }
            world.UpdateFinalize();

            var saver = new WorldSaver(false);
            // A filter that accepts every object, so nothing is left out of any section.
            WorldSaver.SaveFilter all = o => true;
            var level = new SObject();
            level["doodads"] = saver.SaveDoodads(world, all, false, null);
            level["items"] = saver.SaveItems(world, all);
            level["actors"] = saver.SaveActors(world, all);
            level["scripting"] = saver.SaveScriptNodes(world, all, cam);
            var lighting = saver.SaveLighting(world, all);
            lighting["ambient-color"] = WorldSaver.SerializeColor(Color.FromArgb(255, 10, 20, 30));
            level["lighting"] = lighting;
            // A 20 × 20 grid of tile indexes. Index 21 = 1 × 20 + 1 is the cell that Tilemap(1,
            // false)[1][1] reads back as 3.
            var tiles = new int[400];
            tiles[21] = 3;
            // Every color channel is 255 for all 400 cells.
            var opaque = Enumerable.Repeat(255, 400).ToArray();
            var dataset = new SObject { ["tileset"] = "floor", ["data-t"] = tiles, ["data-r"] = opaque, ["data-g"] = opaque, ["data-b"] = opaque, ["data-a"] = opaque };
            // One chunk at (0, 0) holding the single dataset.
            level["tilemap"] = new SObject { ["tiledata"] = new SValue[] { new SObject { ["x"] = 0, ["y"] = 0, ["datasets"] = new SValue[] { dataset } } } };

            // Editor file (XML), then the packer's binary, then the game's load.
            var xml = new StringWriter();
            SValue.SaveXML(level, xml, "");
            var mem = new MemoryStream();
            // The XML is parsed back into SValues before the binary write, so every value the
            // saver produced must survive both formats.
            SValue.SaveStream(SValue.FromXMLDocument(XElement.Parse(xml.ToString())), new BinaryWriter(mem));
            mem.Position = 0;
            var save = SValue.LoadStream(new BinaryReader(mem)).GetObject();

            new EventSystem(new[] { "start" });
            var loaded = new WorldNodeLeaf(null, new Point(0, 0));
            var loader = new WorldLoader(bank);
            // BeginLoad runs before any Load call. Lighting comes first, and the settings it
            // returns are checked below.
            loader.BeginLoad();
            var lit = loader.LoadLighting(save, loaded);
            loader.LoadTilemap(save, loaded);
            loader.LoadDoodads(save, loaded, false);
            loader.LoadItems(save, loaded);
            loader.LoadActors(save, loaded);
            // Script nodes are loaded after the doodads; the Hidden checks below show the hide
            // node targets the loaded crate.
            loader.LoadScriptNodes(save, loaded, types, cam);
            loaded.UpdateFinalize();

            Assert.Equal(Color.FromArgb(255, 10, 20, 30), lit.AmbientColor);
            Assert.Equal(3, loaded.Tilemap(1, false)[1][1].Tile);
            var box = loaded.Items.OfType<WorldDoodad>().Single();
            Assert.Equal(new Vector2(1, 2), box.Position);
            Assert.Equal("coin", loaded.Items.OfType<WorldItem>().Single().Producer.Name);
            Assert.Equal(new Vector2(4, -4), loaded.Items.OfType<WorldActor>().Single().Position);
            // 3 is the second argument the saved Light was built with.
            Assert.Equal(3f, loaded.Items.OfType<WorldLight>().Single().Light.MulRange);

            // Firing "start" begins the 500 delay: 499 units pass with the crate still shown, and
            // one more unit reaches the delay.
            EventSystem.Instance.FireEvent("start");
            EventSystem.Instance.Update(499);
            Assert.False(box.Hidden);
            EventSystem.Instance.Update(1);
            Assert.True(box.Hidden);
        }
    }
}
