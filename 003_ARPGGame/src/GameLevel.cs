/*
 * Keeps the game's list of levels, read from XML grouped into acts, and tracks the current level
 * and the start point where the player enters it. Leaving a level through SetLevel stores a
 * snapshot of its world. LoadLevel can then rebuild that level from its default file plus the
 * snapshot. Save and Load move all snapshots into and out of a single save object. Level files are
 * read from a binary .bin resource when one exists, and otherwise from XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using ARPGGame.ScriptNodes;
using OpenTK;
using TiltedEngine;
using TiltedEngine.Drawing;
using TiltedEngine.WorldObjects;

namespace ARPGGame
{
    public class LevelEntry
    {
        /// <summary>
        /// File is a resource name; SetStart matches against it and GetLevelFile loads it.
        /// </summary>
        public readonly string Id, Name, File;

        /// <summary>
        /// Act is the zero-based index of the grouping element the level was listed under, and
        /// ActName is that element's name attribute.
        /// </summary>
        public readonly int Act;
        public readonly string ActName;

        public LevelEntry(string id, string name, string file, int act, string actName)
        {
            Id = id;
            Name = name;
            File = file;
            Act = act;
            ActName = actName;
        }
    }

    public class LevelList
    {
        public int StartPointId { get; private set; }

        public Tuple<Vector2, Vector2> StartPoint { get; set; }
        public LevelEntry CurrentLevel { get; private set; }
        public string LevelID { get { return CurrentLevel == null ? null : CurrentLevel.Id; } }

        public Dictionary<string, LevelEntry> Levels { get; private set; }

        /// <summary>
        /// Per-level snapshots keyed by level id, in the form SaveLevel builds. SetLevel, Save and
        /// Load fill it, and ClearSaves empties it.
        /// </summary>
        private Dictionary<string, SObject> savedLevels;

        private ResourceContext resContext;
        public readonly string StartLevel;
        public LevelList(ResourceContext resContext, string xml = null)
        {
            this.resContext = resContext;

            if (xml != null)
            {
                XElement list = resContext.LoadXML(xml, new ErrorLogger()).Root;
                Levels = new Dictionary<string, LevelEntry>();
                savedLevels = new Dictionary<string, SObject>();

                StartLevel = list.Attribute("start").Value;

                int world = 0;
                // Each child of the root is one act, numbered from 0 in document order. Each
                // grandchild is a level and needs res, name and id; a missing one throws, and a
                // repeated id makes Levels.Add throw.
                foreach (XElement worldEle in list.Elements())
                {
                    string worldName = worldEle.Attribute("name").Value;

                    foreach (XElement lvlEle in worldEle.Elements())
                    {
                        string res = lvlEle.Attribute("res").Value;
                        string name = lvlEle.Attribute("name").Value;
                        string id = lvlEle.Attribute("id").Value;

                        Levels.Add(id, new LevelEntry(id, name, res, world, worldName));
                    }

                    world++;
                }
            }
        }

        public void SetStart(string file)
        {
            file = resContext.ResourceNameFromPath(file);

            LevelEntry level = null;
            // Linear search by file: the first entry whose resource name matches wins.
            foreach (var lvl in Levels)
            {
                if (lvl.Value.File != file) continue;

                level = lvl.Value;
                break;
            }

            // If we couldn't find the level, make a temp one; a file that can't be loaded throws
            // first, and the current level stays.
            if (level == null)
            {
                GetLevelFile(file);
                level = new LevelEntry("", "", file, 0, "");
            }
            CurrentLevel = level;
         
            // Starting from a file always enters the level at start point 0.
            StartPointId = 0;
        }

        public SValue Save(WorldNode world, MinimapObscurer mapObs)
        {
            SObject data = new SObject();

            // The current level is snapshotted first, so the result holds its latest state next to
            // every earlier snapshot; CurrentLevel must be set.
            savedLevels[CurrentLevel.Id] = SaveLevel(CurrentLevel.File, world, mapObs);

            foreach (var lData in savedLevels)
                data.Set(lData.Key, lData.Value);

            return data;
        }

        public void Load(string lvlId, SValue data)
        {
            SObject objData = data.GetObject();

            // Entries are added rather than overwritten, so an id already in savedLevels throws,
            // as it would if ClearSaves had not run first.
            foreach (var kv in objData)
                savedLevels.Add(kv.Key, kv.Value.GetObject());
        }

        public void SetLevel(string id, int startPointId, WorldNode world, MinimapObscurer mapObs)
        {
            // An unknown id throws from the dictionary lookup. The outgoing level is snapshotted
            // only when the level actually changes; entering the same level again just moves the
            // start point.
            if (CurrentLevel != Levels[id])
            {
                if (CurrentLevel != null)
                    savedLevels[CurrentLevel.Id] = SaveLevel(CurrentLevel.File, world, mapObs);

                CurrentLevel = Levels[id];
            }

            StartPointId = startPointId;
        }

        public void ClearSaves()
        {
            savedLevels.Clear();
        }

        public SObject GetLevelSave(string levelId)
        {
            SObject levelSave;

            // A null or unknown id gives null, the value LoadLevel takes as no save.
            if (levelId == null || !savedLevels.TryGetValue(levelId, out levelSave))
                levelSave = null;

            return levelSave;
        }

        private SObject GetLevelFile(string level)
        {
            SObject standard;
            ErrorLogger error = new ErrorLogger();
            // A binary .bin version of the level takes priority over the XML one; the using block
            // disposes the stream when reading ends.
            Stream customStream = resContext.LoadCustom(level + ".bin", error);
            if (customStream != null)
                using (BinaryReader read = new BinaryReader(customStream))
                    standard = SValue.LoadStream(read).GetObject();
            else
            {
                XElement lvl = resContext.LoadXML(level, error).Root;
                standard = SValue.FromXMLDocument(lvl).GetObject();
            }
            return standard;
        }

        /// <summary>
        /// Loads the given level, or the current one, into the world
        /// </summary>
        /// <param name="world"></param>
        /// <param name="worldDrawer"></param>
        /// <param name="level"></param>
        /// <param name="save"></param>
        public MinimapObscurer LoadLevel(WorldNode world, WorldDrawer worldDrawer, string level = null, SObject save = null)
        {
            // Without a level name the current level's file is used, so CurrentLevel must be set.
            if (level == null)
                level = CurrentLevel.File;

            SObject standard = GetLevelFile(level);

            WorldLoader loader = new WorldLoader(GameBase.Instance.resources);
            loader.BeginLoad();
            // Load lighting
            worldDrawer.SetLighting(loader.LoadLighting(standard, world));
            // Load the static objects
            loader.LoadTilemap(standard, world);

            var scriptCollection = new ARPGScriptNodeTypeCollection(null, GameBase.Instance.resources);
            // If we have a save provided, load the saved data over the default level
            if (save != null)
            {
                // Lighting and the tilemap always come from the default file. With a save, doodads
                // load twice, first from the default file with the flag set and then from the
                // save. Items, actors, script nodes, lighting and attached effects come only from
                // the save.
                loader.LoadDoodads(standard, world, true);
                loader.LoadDoodads(save, world, false);
                loader.LoadItems(save, world);
                loader.LoadActors(save, world);
                loader.LoadScriptNodes(save, world, scriptCollection, EnemyHiveMind.Instance.Camera);
                loader.LoadLighting(save, world);
                // Attached effects load after the objects, because each one looks up its target by
                // node id and is skipped when the target is not found.
                LoadAttachedEffects(loader, save, world);

                // Saved minimap state is restored when it is an object; otherwise a new obscurer
                // is built from the loaded world.
                SValue minimap = save["minimap"];
                if (minimap.Type == SValueType.Object)
                    return new MinimapObscurer(minimap.GetObject());

                return new MinimapObscurer(world);
            }

            // Load the default level
            loader.LoadDoodads(standard, world, false);
            loader.LoadItems(standard, world);
            loader.LoadActors(standard, world);
            loader.LoadScriptNodes(standard, world, scriptCollection, EnemyHiveMind.Instance.Camera);
            LoadAttachedEffects(loader, standard, world);

            return new MinimapObscurer(world);
        }

        /// <summary>
        /// Saves the current active world so it can be recalled when the player backtracks
        /// </summary>
        /// <param name="levelFile"></param>
        /// <param name="world"></param>
        /// <param name="mapObs"></param>
        public SObject SaveLevel(string levelFile, WorldNode world, MinimapObscurer mapObs)
        {
            WorldSaver saver = new WorldSaver(true);
            SObject data = new SObject();

            // No filtering is done
            WorldSaver.SaveFilter filter = new WorldSaver.SaveFilter(a => true);

            // We need default level's objects for comparison
            SObject standard = GetLevelFile(levelFile);

            // The default level is read again so that SaveDoodads can compare the world's doodads
            // against it.
            data["actors"] = saver.SaveActors(world, filter);
            data["doodads"] = saver.SaveDoodads(world, filter, true, standard);
            data["items"] = saver.SaveItems(world, filter);
            data["scripting"] = saver.SaveScriptNodes(world, filter, EnemyHiveMind.Instance.Camera);
            data["lighting"] = saver.SaveLighting(world, filter);
            data["minimap"] = mapObs.SaveData();
            data["attached-effects"] = SaveAttachedEffects(world, filter);

            return data;
        }

        private static SObject SaveAttachedEffects(WorldNode world, WorldSaver.SaveFilter filter)
        {
            List<SValue> nodesData = new List<SValue>();
            // Every leaf of the world tree is scanned, so an attached effect is found wherever it
            // sits.
            world.ExecuteOnAllChildLeafs(leaf =>
            {
                foreach (WorldObject obj in leaf.Items)
                {
                    var oae = obj as ObjectAttachedEffect;
                    if (oae == null) continue;

                    if (!filter(obj)) continue;

                    SObject data = new SObject();

                    data["sprite"] = oae.SpriteName;
                    data["layer"] = oae.Layer;
                    data["looping"] = oae.Looping;
                    data["ox"] = oae.Offset.X;
                    data["oy"] = oae.Offset.Y;

                    // The target is stored by node id and the sprite by its current time, so that
                    // loading can re-link the effect and resume its animation.
                    data["attached-to"] = oae.AttachedTo.NodeId;

                    data["start-time"] = oae.Sprite.Time;

                    nodesData.Add(data);
                }
            });

            SObject save = new SObject();
            // The list is wrapped in an object under the same key, so a level save holds it at
            // attached-effects inside attached-effects; LoadAttachedEffects reads that same path.
            save["attached-effects"] = nodesData.ToArray();
            return save;
        }

        public void LoadAttachedEffects(WorldLoader loader, SObject save, WorldNode world)
        {
            SObject effectsData = save.Get("attached-effects").GetObject();
            // A null result means no effects are loaded.
            if (effectsData == null) return;

            SValue[] effectsList = effectsData.Get("attached-effects").GetArray();

            foreach (SValue effectVal in effectsList)
            {
                SObject eData = effectVal.GetObject();

                WorldObject attachedTo = loader.GetObject(eData.Get("attached-to").GetInteger(), world);

                if (attachedTo == null) continue;

                Sprite spr = loader.ResourceBank.GetSprite(eData.Get("sprite").GetString());

                if (spr == null) continue;

                // A new sprite is advanced by the saved time so its animation carries on from
                // where it was saved.
                spr.Update(eData.Get("start-time").GetInteger());

                Vector2 offset = new Vector2(eData.Get("ox").GetFloat(), eData.Get("oy").GetFloat());
                var oae = new ObjectAttachedEffect(attachedTo, offset, eData.Get("sprite").GetString(), spr, eData.Get("looping").GetBoolean(), eData.Get("layer").GetInteger());

                // The effect is placed at its target's current position, and the saved offset is
                // passed to the effect itself.
                world.Place(attachedTo.Position.X, attachedTo.Position.Y, oae);
            }
        }
    }
}
