/*
 * Turns the contents of a world tree into SObject records, with one Save method per kind of
 * object. Each method walks every leaf and keeps only objects of its kind that pass the caller's
 * filter. The ingameSave flag chosen at construction adds runtime state such as hidden flags,
 * doodad state and physics, script node save data, parallax layers and pending delayed executions.
 * SaveDoodads can also write a reduced save that leaves out doodads already present in a base
 * save. The static helpers convert colours between 0 to 1 float vectors and byte-valued Color
 * records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TiltedEngine.WorldObjects.ScriptNodes;
using System.Drawing;
using OpenTK;

namespace TiltedEngine
{
    public class WorldSaver
    {
        /// <summary>
        /// Returns true for objects that should be written.
        /// </summary>
        public delegate bool SaveFilter(WorldObjects.WorldObject obj);

        /// <summary>
        /// Fixed per saver: true adds runtime state to records, and it also makes SaveLighting
        /// write only hidden lights.
        /// </summary>
        private bool ingameSave;

        public WorldSaver(bool ingameSave)
        {
            this.ingameSave = ingameSave;
        }

        /// <summary>
        /// Objects that are not WorldItem are skipped before the filter is called, so the filter
        /// only sees items here.
        /// </summary>
        public SObject SaveItems(WorldNode world, SaveFilter filter)
        {
            var itemsData = new List<SValue>();

            // Records hold id, producer name and position. hidden is written only when true and
            // only in in-game saves, so a missing key means not hidden.
            world.ExecuteOnAllChildLeafs(leaf =>
            {
                foreach (var item in leaf.Items)
                {
                    var obj = item as WorldObjects.WorldItem;

                    if (obj != null)
                    {
                        if (filter(item))
                        {
                            SObject o = new SObject();
                            o["id"] = obj.NodeId;
                            o["type"] = obj.Producer.Name;
                            o["x"] = obj.Position.X;
                            o["y"] = obj.Position.Y;

                            if (ingameSave)
                            {
                                if (obj.Hidden)
                                {
                                    o["hidden"] = true;
                                }
                            }

                            itemsData.Add(o);
                        }
                    }
                }
            });

            SObject root = new SObject();
            // Wrapped under a category key, as every Save method does with its array.
            root["items"] = itemsData.ToArray();
            return root;
        }

        /// <summary>
        /// baseSave is read only when minimalSave is true.
        /// </summary>
        public SObject SaveDoodads(WorldNode world, SaveFilter filter, bool minimalSave, SObject baseSave)
        {
            // Ids of every object referenced by any script node parameter; doodads among them are
            // written even in a minimal save.
            var needsSync = new HashSet<int>();

            world.ExecuteOnAllChildLeafs(leaf =>
            {
                foreach (var item in leaf.Items)
                {
                    var node = item as WorldObjects.ScriptNodes.BaseScriptNode;

                    if (node != null && node.Parameters != null)
                    {
                        foreach (var item2 in node.Parameters)
                        {
                            var param = item2 as WorldObjects.ScriptNodes.WorldObjectScriptNodeParameter;

                            if (param != null)
                            {
                                foreach (var item3 in param.EnumerateStatic())
                                {
                                    needsSync.Add(item3.NodeId);
                                }
                            }
                        }
                    }
                }
            });

            HashSet<int> isInBase = null;

            // In a minimal save, baseSave must hold a doodads entry shaped like this method's
            // return value, that is a doodads array of records with id keys, and those ids fill
            // isInBase.
            if (minimalSave)
            {
                isInBase = new HashSet<int>();
                SObject rootBase = baseSave.Get("doodads").GetObject();
                if (rootBase != null)
                {
                    var doodadsBase = rootBase.Get("doodads").GetArray();
                    foreach (var item in doodadsBase)
                    {
                        SValue id = item.GetObject().Get("id");
                        // Records without an id are ignored.
                        if (!id.IsNull())
                        {
                            isInBase.Add(id.GetInteger());
                        }
                    }
                }
            }

            var doodadsData = new List<SValue>();

            world.ExecuteOnAllChildLeafs(leaf =>
            {
                foreach (var item in leaf.Items)
                {
                    var obj = item as WorldObjects.WorldDoodad;

                    if (obj != null)
                    {
                        if (filter(item))
                        {
                            var producer = (WorldObjects.WorldObjectProducers.DoodadType)obj.Producer;

                            //only doodads that are custom or synced or not in the base save file
                            if (!minimalSave || producer.NeedsSync || needsSync.Contains(obj.NodeId) || !isInBase.Contains(obj.NodeId) || obj.Hidden)
                            {
                                // The condition short-circuits on !minimalSave, so isInBase is
                                // consulted only when it was built. A visible doodad of a type
                                // with no dynamic collision, unreferenced by scripts and with its
                                // id in the base, is skipped. The same doodad is written once it
                                // is hidden.
                                SObject o = new SObject();
                                o["id"] = obj.NodeId;
                                o["type"] = producer.Name;
                                o["x"] = obj.Position.X;
                                o["y"] = obj.Position.Y;

                                // Written only when it differs from the type's default, so an
                                // absent key means the default layer.
                                if (obj.Layer != producer.DefaultLayer)
                                {
                                    o["layer"] = obj.Layer;
                                }

                                if (ingameSave)
                                {
                                    o["state"] = obj.CurrentState;
                                    o["physics"] = obj.PhysicsEnabled;

                                    if (obj.Hidden)
                                    {
                                        o["hidden"] = true;
                                    }
                                }

                                if (!minimalSave)
                                {
                                    // Only full saves record whether scripts reference the doodad.
                                    o["need-sync"] = needsSync.Contains(obj.NodeId);
                                }

                                doodadsData.Add(o);
                            }
                        }
                    }
                }
            });

            SObject root = new SObject();
            root["doodads"] = doodadsData.ToArray();
            return root;
        }

        public SObject SaveActors(WorldNode world, SaveFilter filter)
        {
            var actorsData = new List<SValue>();

            world.ExecuteOnAllChildLeafs(leaf =>
            {
                foreach (var item in leaf.Items)
                {
                    var obj = item as WorldObjects.WorldActor;

                    if (obj != null)
                    {
                        if (filter(item))
                        {
                            // Actors need a producer and a category other than None to be written,
                            // and all others are dropped.
                            if (obj.Producer != null)
                            {
                                if (obj.Category != WorldObjects.ActorCategory.None)
                                {
                                    SObject o = new SObject();
                                    o["id"] = obj.NodeId;
                                    o["type"] = obj.Producer.Name;
                                    o["x"] = obj.Position.X;
                                    o["y"] = obj.Position.Y;

                                    if (ingameSave)
                                    {
                                        if (obj.Hidden)
                                        {
                                            o["hidden"] = true;
                                        }
                                    }

                                    actorsData.Add(o);
                                }
                            }
                        }
                    }
                }
            });

            SObject root = new SObject();
            root["actors"] = actorsData.ToArray();
            return root;
        }

        public SObject SaveScriptNodes(WorldNode world, SaveFilter filter, Camera cam)
        {
            var layerData = new List<SValue>();

            // Layers are collected over the camera's whole int range, but they are written only
            // for in-game saves.
            var layers = cam.GetParallaxLayers(int.MinValue, int.MaxValue);

            if (layers != null)
            {
                foreach (var layer in layers)
                {
                    layerData.Add(WorldObjects.ScriptNodes.ParallaxLayer.Serialize(layer));
                }
            }

            var nodesData = new List<SValue>();

            world.ExecuteOnAllChildLeafs(leaf =>
            {
                foreach (var item in leaf.Items)
                {
                    var obj = item as WorldObjects.ScriptNodes.BaseScriptNode;

                    if (obj != null)
                    {
                        if (filter(item))
                        {
                            SObject o = new SObject();
                            o["id"] = obj.NodeId;
                            o["type"] = obj.Producer.Name;
                            // enabled and trigger-times are written in both modes.
                            o["enabled"] = obj.Enabled;
                            o["trigger-times"] = obj.TriggerTimes;
                            o["x"] = obj.Position.X;
                            o["y"] = obj.Position.Y;

                            // A null result leaves the parameters key out.
                            var param = obj.SerializeParameters();
                            if (param != null)
                            {
                                o["parameters"] = param;
                            }

                            if (ingameSave)
                            {
                                o["game-save"] = obj.GetGameSave();
                            }

                            // Connections become two parallel arrays in which index i of each
                            // describes one link. For example, links to node 12 with delay 0 and
                            // node 40 with delay 500 give connections [12, 40] and
                            // connection-delays [0, 500]. With no links, both keys are omitted.
                            if (obj.Connections != null)
                            {
                                if (obj.Connections.Count > 0)
                                {
                                    var ids = new List<int>();
                                    var delays = new List<int>();
                                    foreach (var item2 in obj.Connections)
                                    {
                                        ids.Add(item2.ScriptNode.NodeId);
                                        delays.Add(item2.Delay);
                                    }
                                    o["connections"] = ids.ToArray();
                                    o["connection-delays"] = delays.ToArray();
                                }
                            }

                            nodesData.Add(o);
                        }
                    }
                }
            });

            SObject root = new SObject();
            root["nodes"] = nodesData.ToArray();
            if (ingameSave)
            {
                root["parallax-layers"] = layerData.ToArray();
                // Pending delayed script runs come from the shared EventSystem instance.
                root["delayed-execution"] = EventSystem.Instance.SaveDelayedScriptExecution();
            }
            return root;
        }

        public SObject SaveLighting(WorldNode world, SaveFilter filter)
        {
            var itemsData = new List<SValue>();

            world.ExecuteOnAllChildLeafs(leaf =>
            {
                foreach (var item in leaf.Items)
                {
                    var obj = item as WorldObjects.WorldLight;

                    if (obj != null)
                    {
                        if (filter(item))
                        {
                            // In-game saves keep only hidden lights, each as just an id and the
                            // hidden flag, and other lights produce no record. Otherwise every
                            // light is written in full with position, three multiply colours,
                            // three add colours and both ranges.
                            if (ingameSave)
                            {
                                if (obj.Hidden)
                                {
                                    SObject o = new SObject();
                                    o["id"] = obj.NodeId;
                                    o["hidden"] = true;
                                    itemsData.Add(o);
                                }
                            }
                            else
                            {
                                SObject o = new SObject();
                                o["id"] = obj.NodeId;
                                o["x"] = obj.Position.X;
                                o["y"] = obj.Position.Y;
                                o["mulColor1"] = SerializeColor(obj.Light.MulColor1);
                                o["mulColor2"] = SerializeColor(obj.Light.MulColor2);
                                o["mulColor3"] = SerializeColor(obj.Light.MulColor3);
                                o["mulRange"] = obj.Light.MulRange;
                                o["addColor1"] = SerializeColor(obj.Light.AddColor1);
                                o["addColor2"] = SerializeColor(obj.Light.AddColor2);
                                o["addColor3"] = SerializeColor(obj.Light.AddColor3);
                                o["addRange"] = obj.Light.AddRange;

                                itemsData.Add(o);
                            }
                        }
                    }
                }
            });

            SObject root = new SObject();
            root["lights"] = itemsData.ToArray();
            return root;
        }

        /// <summary>
        /// Goes through a Color, so components are quantised to bytes and alpha becomes 255.
        /// </summary>
        public static SValue SerializeColor(Vector3 c)
        {
            return SerializeColor(ColorFromVector3(c));
        }

        /// <summary>
        /// Writes each channel as an int from 0 to 255.
        /// </summary>
        public static SValue SerializeColor(Color c)
        {
            SObject o = new SObject();
            o.Set("r", (int)c.R);
            o.Set("g", (int)c.G);
            o.Set("b", (int)c.B);
            o.Set("a", (int)c.A);
            return o;
        }

        public static Vector3 Vector3FromColor(Color color)
        {
            // Maps 0 to 255 channels onto 0 to 1 and drops alpha.
            return new Vector3((float)color.R / 255f, (float)color.G / 255f, (float)color.B / 255f);
        }

        public static Color ColorFromVector3(Vector3 color)
        {
            // Each component is scaled by 255 and truncated, so 0.5 gives 127, which reads back as
            // about 0.498; a round trip is therefore not exact.
            return Color.FromArgb((byte)(color.X * 255), (byte)(color.Y * 255), (byte)(color.Z * 255));
        }
    }
}
