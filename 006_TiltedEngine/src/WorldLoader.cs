/*
 * Rebuilds a world section by section from a serialized save. Each Load method reads one key of
 * the SObject, produces objects through the ResourceBank or the script node types, applies the
 * saved flags and places the objects in a WorldNode. BeginLoad must run first, since it clears the
 * id map and records lowId. Every loaded object with a saved id is recorded in allObjects under
 * that id, and the id also becomes its NodeId when it exceeds lowId. LoadScriptNodes uses this
 * map, through GetObject, to wire connections and object parameters once all of its nodes exist.
 */
using System;
using System.Collections.Generic;
using System.Text;
using OpenTK;
using System.Drawing;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using TiltedEngine.WorldObjects.ScriptNodes;

namespace TiltedEngine
{
	public class WorldLoader
	{
		public readonly ResourceBank ResourceBank;

		/// <summary>
		/// Maps each saved id to the object loaded under it since the last BeginLoad; a repeated id
		/// replaces the earlier entry.
		/// </summary>
		private Dictionary<int, WorldObject> allObjects;
		/// <summary>
		/// Node count taken at BeginLoad; saved ids above it are applied as NodeId, lower ones are
		/// only recorded in the map.
		/// </summary>
		private int lowId;

		/// <summary>
		/// Object and collection references requested by script node parameters, with -1 as the
		/// collection id meaning the object itself; the list exists only while LoadScriptNodes
		/// runs.
		/// </summary>
		private List<Tuple<WorldObjectScriptNodeParameter, int /*obj id*/, int /*coll id*/>> scriptNodeObjectParams;

		public WorldLoader(ResourceBank resources)
		{
			ResourceBank = resources;
			allObjects = new Dictionary<int, WorldObject>();
		}

		/// <summary>
		/// Starts a load pass. For example, with NodeCount 500 a saved id of 650 becomes the
		/// object's NodeId, while id 120 is only recorded in allObjects.
		/// </summary>
		public void BeginLoad()
		{
			allObjects.Clear();
			lowId = WorldObject.NodeCount;
		}

		/// <summary>
		/// Returns a new list, so callers can change it without touching the map.
		/// </summary>
		public List<WorldObject> GetLoadedObjects()
		{
			var l = new List<WorldObject>();
			foreach (var a in allObjects.Values)
			{
				l.Add(a);
			}
			return l;
		}


		/// <summary>
		/// Returns null when the save has no lighting object, and returns only the colours when
		/// there is no lights array. Lights are placed at the root of world rather than in world
		/// itself.
		/// </summary>
		public Lighting LoadLighting(SObject save, WorldNode world)
		{
			var sLighting = save.Get("lighting").GetObject();
			if (sLighting == null)
			{
				return null;
			}

			var lighting = new Lighting()
			{
				ShadowColor = DeserializeColor(sLighting.Get("shadow-color")),
				AmbientColor = DeserializeColor(sLighting.Get("ambient-color")),
				DiffuseColor = DeserializeColor(sLighting.Get("diffuse-color"))
			};

			var lights = sLighting.Get("lights").GetArray();
			if (lights == null)
			{
				return lighting;
			}

			//we're in the process of loading, so we're not in the right parent.
			while (world.Parent != null)
			{
				world = world.Parent;
			}

			foreach (var sLightObj in lights)
			{
				var sLight = sLightObj.GetObject();

				// A hidden entry creates no light; it only hides an existing object with that id,
				// found by searching from the root.
				var hidden = sLight.Get("hidden");
				var id = sLight.Get("id");
				if (!hidden.IsNull() && hidden.GetBoolean())
				{
					//special case, when unloading lighting
					if (!id.IsNull())
					{
						var idVal = id.GetInteger();
						var obj = world.FindObject(idVal);
						if (obj != null)
						{
							obj.Hidden = true;
						}
					}

					continue;
				}

				// The light is built at the origin and then moved to its saved x,y, and that
				// position is used to place it.
				var light = new WorldLight(new Light(Vector2.Zero,
					sLight.Get("mulRange").GetFloat(), DeserializeColor(sLight.Get("mulColor1")),
					DeserializeColor(sLight.Get("mulColor2")), DeserializeColor(sLight.Get("mulColor3")),
					sLight.Get("addRange").GetFloat(), DeserializeColor(sLight.Get("addColor1")),
					DeserializeColor(sLight.Get("addColor2")), DeserializeColor(sLight.Get("addColor3"))));

				light.Position = new Vector2(sLight.Get("x").GetFloat(), sLight.Get("y").GetFloat());



				if (!id.IsNull())
				{
					var idVal = id.GetInteger();
					allObjects[idVal] = light;
					if (idVal > lowId)
					{
						light.NodeId = idVal;
					}
				}

				world.Place(light.Position.X, light.Position.Y, light, false);
			}

			return lighting;
		}

		/// <summary>
		/// Any value that is not an object, including a missing one, gives opaque black; otherwise
		/// the channels come from the a, r, g and b keys.
		/// </summary>
		private static Color DeserializeColor(SValue c)
		{
			if (c.Type != SValueType.Object)
			{
				return Color.Black;
			}

			var o = c.GetObject();
			return Color.FromArgb(o.Get("a").GetInteger(), o.Get("r").GetInteger(), o.Get("g").GetInteger(), o.Get("b").GetInteger());
		}


		/// <summary>
		/// With skipNeedSyncDoodads set, a doodad is skipped if its entry is flagged need-sync or
		/// its doodad type NeedsSync. Doodads of unknown types are skipped silently.
		/// </summary>
		public void LoadDoodads(SObject save, WorldNode world, bool skipNeedSyncDoodads)
		{
			var sDoodads = save.Get("doodads").GetObject();
			if (sDoodads == null)
			{
				return;
			}

			var doodads = sDoodads.Get("doodads").GetArray();
			foreach (var dAttr in doodads)
			{
				var d = dAttr.GetObject();
				if (skipNeedSyncDoodads)
				{
					var needSync = d.Get("need-sync");
					if (needSync.Type == SValueType.Boolean && needSync.GetBoolean())
					{
						continue;
					}
				}

				var type = d.Get("type").GetString();

				var doodad = ResourceBank.GetDoodad(type);
				if (doodad != null)
				{
					if (skipNeedSyncDoodads && doodad.NeedsSync)
					{
						continue;
					}
					var obj = (WorldDoodad)doodad.Produce(new Vector2(d.Get("x").GetFloat(), d.Get("y").GetFloat()));

					// Layer, state, physics and hidden are applied only when present; otherwise
					// the produced doodad keeps its own values.
					var layer = d.Get("layer");
					if (!layer.IsNull())
					{
						obj.layer = layer.GetInteger();
					}

					var state = d.Get("state");
					if (!state.IsNull())
					{
						obj.ChangeState(state.GetString(), true);
					}

					var physics = d.Get("physics");
					if (!physics.IsNull())
					{
						obj.PhysicsEnabled = physics.GetBoolean();
					}

					var hidden = d.Get("hidden");
					if (!hidden.IsNull() && hidden.GetBoolean())
					{
						obj.Hidden = true;
					}

					var id = d.Get("id");
					if (!id.IsNull())
					{
						var idVal = id.GetInteger();
						allObjects[idVal] = obj;
						if (idVal > lowId)
						{
							obj.NodeId = idVal;
						}
					}

					world.Place(obj.Position.X, obj.Position.Y, obj, false);
				}
			}
		}

		/// <summary>
		/// Items of unknown types are skipped; the others are produced at x,y, registered by id,
		/// hidden if flagged, and placed.
		/// </summary>
		public void LoadItems(SObject save, WorldNode world)
		{
			var sItems = save.Get("items").GetObject();
			if (sItems == null)
			{
				return;
			}

			var items = sItems.Get("items").GetArray();
			foreach (var iAttr in items)
			{
				var i = iAttr.GetObject();
				var type = i.Get("type").GetString();

				var item = ResourceBank.GetItem(type);
				if (item != null)
				{
					var pos = new Vector2(i.Get("x").GetFloat(), i.Get("y").GetFloat());
					var obj = item.Produce(pos);

					var id = i.Get("id");
					if (!id.IsNull())
					{
						var idVal = id.GetInteger();
						allObjects[idVal] = obj;
						if (idVal > lowId)
						{
							obj.NodeId = idVal;
						}
					}

					var hidden = i.Get("hidden");
					if (!hidden.IsNull() && hidden.GetBoolean())
					{
						obj.Hidden = true;
					}

					world.Place(obj.Position.X, obj.Position.Y, obj, false);
				}
			}
		}

		/// <summary>
		/// Loads the actors list, then the optional actorspawners list in the same way, with both
		/// going through ResourceBank.GetActor. If the spawner list is missing, the method ends
		/// after the actors.
		/// </summary>
		public void LoadActors(SObject save, WorldNode world)
		{
			var sActors = save.Get("actors").GetObject();
			if (sActors == null)
			{
				return;
			}

			var actors = sActors.Get("actors").GetArray();
			foreach (var aAttr in actors)
			{
				var a = aAttr.GetObject();
				var type = a.Get("type").GetString();

				var actor = ResourceBank.GetActor(type);
				if (actor != null)
				{
					var pos = new Vector2(a.Get("x").GetFloat(), a.Get("y").GetFloat());
					var obj = (WorldActor)actor.Produce(pos);

					var id = a.Get("id");
					if (!id.IsNull())
					{
						var idVal = id.GetInteger();
						allObjects[idVal] = obj;
						if (idVal > lowId)
						{
							obj.NodeId = idVal;
						}
					}

					var hidden = a.Get("hidden");
					if (!hidden.IsNull() && hidden.GetBoolean())
					{
						obj.Hidden = true;
					}

					world.Place(obj.Position.X, obj.Position.Y, obj, false);
				}
			}

			SValue[] actorSpawners = sActors.Get("actorspawners").GetArray();
			if (actorSpawners == null)
			{
				return;
			}

			foreach (var aAttr in actorSpawners)
			{
				var a = aAttr.GetObject();
				var type = a.Get("type").GetString();

				var actor = ResourceBank.GetActor(type);
				if (actor != null)
				{
					var pos = new Vector2(a.Get("x").GetFloat(), a.Get("y").GetFloat());
					var obj = (WorldActor)actor.Produce(pos);

					var id = a.Get("id");
					if (!id.IsNull())
					{
						var idVal = id.GetInteger();
						allObjects[idVal] = obj;
						if (idVal > lowId)
						{
							obj.NodeId = idVal;
						}
					}

					var hidden = a.Get("hidden");
					if (!hidden.IsNull() && hidden.GetBoolean())
					{
						obj.Hidden = true;
					}

					world.Place(obj.Position.X, obj.Position.Y, obj, false);
				}
			}
		}

		public void LoadTilemap(SObject save, WorldNode world)
		{
			var sTilemap = save.Get("tilemap").GetObject();
			if (sTilemap == null)
			{
				return;
			}

			var containers = sTilemap.Get("tiledata").GetArray();
			foreach (var cAttr in containers)
			{
				var c = cAttr.GetObject();
				// The cast to WorldNodeLeaf means each saved x,y must resolve to a leaf container.
				var container = (WorldNodeLeaf)world.GetContainer(c.Get("x").GetInteger(), c.Get("y").GetInteger());

				var datasets = c.Get("datasets").GetArray();
				foreach (var ds in datasets)
				{
					var dataset = ds.GetObject();

					var tilesetName = dataset.Get("tileset").GetString();
					var tileset = ResourceBank.GetTileset(tilesetName);
					if (tileset != null)
					{
						// The tilemap is chosen by the tileset's level and isometric flag;
						// datasets with an unknown tileset or no tilemap are skipped.
						var tilemap = container.Tilemap(tileset.Level, tileset.Isometric, true);
						if (tilemap != null)
						{
							var size = tileset.Isometric ? 2 : 1;
							int[] dataT = dataset.Get("data-t").GetIntegerArray();
							int[] dataR = dataset.Get("data-r").GetIntegerArray();
							int[] dataG = dataset.Get("data-g").GetIntegerArray();
							int[] dataB = dataset.Get("data-b").GetIntegerArray();
							int[] dataA = dataset.Get("data-a").GetIntegerArray();

							// Each of the five arrays holds 400 entries, in rows 20/size wide. So
							// i = 25 gives (5,1) for a flat tileset and (5,2) for an isometric
							// one, where y runs up to 39.
							for (int i = 0; i < 20 * 20; i++)
							{
								var x = i % (20 / size);
								var y = i / (20 / size);
								tilemap[x][y].Tile = (short)dataT[i];
								// The tint is rebuilt from the separate A, R, G and B arrays at
								// the same index.
								tilemap[x][y].Tint = Color.FromArgb(dataA[i], dataR[i], dataG[i], dataB[i]);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Works in passes. It first produces and places every node while collecting connections,
		/// object parameters and game-save data. It then wires connections, resolves object
		/// parameters, and initializes each node before loading its game-save state. Finally it
		/// adds parallax layers and hands delayed executions to the EventSystem. Wiring waits until
		/// all nodes exist, so a connection can point at a node that appears later in the list.
		/// </summary>
		public void LoadScriptNodes(SObject save, WorldNode world, ScriptNodeTypeCollection types, Camera cam)
		{
			var sScripting = save.Get("scripting").GetObject();
			if (sScripting == null)
			{
				return;
			}

			var connectionList = new List<Tuple<BaseScriptNode, int[], int[]>>();
			// Created before any node is produced, so AddScriptNodeObjectParam has a list to fill
			// while ProduceWithParams runs with this loader.
			scriptNodeObjectParams = new List<Tuple<WorldObjectScriptNodeParameter, int, int>>();
			var gameSaveList = new List<Tuple<BaseScriptNode, SValue>>();


			var nodes = sScripting.Get("nodes").GetArray();
			foreach (var nAttr in nodes)
			{
				var n = nAttr.GetObject();
				var type = n.Get("type").GetString();

				var scriptNodeProducer = types.GetType(type);
				if (scriptNodeProducer != null)
				{
					var pos = new Vector2(n.Get("x").GetFloat(), n.Get("y").GetFloat());
					var node = (BaseScriptNode)scriptNodeProducer.ProduceWithParams(pos, n.Get("parameters"), this);

					var id = n.Get("id").GetInteger(); //ids should always be set for a node
					allObjects[id] = node;
					if (id > lowId)
					{
						node.NodeId = id;
					}

					var enabled = n.Get("enabled");
					// A missing enabled value means the node is enabled.
					node.Enabled = enabled.IsNull() || enabled.GetBoolean();

					var triggerTimes = n.Get("trigger-times");
					if (!triggerTimes.IsNull())
					{
						node.TriggerTimes = triggerTimes.GetInteger();
					}

					var gameSave = n.Get("game-save");
					gameSaveList.Add(Tuple.Create(node, gameSave));

					var connections = n.Get("connections");
					var connectionDelays = n.Get("connection-delays");
					if (!connections.IsNull()) //leaves aren't required to have connections
					{
						// Connection ids and the optional delays are kept as arrays and resolved
						// after the loop.
						connectionList.Add(new Tuple<BaseScriptNode, int[], int[]>(node, connections.GetIntegerArray(), connectionDelays == null ? null : connectionDelays.GetIntegerArray()));
					}

					world.Place(node.Position.X, node.Position.Y, node, false);
				}
			}

			foreach (var uh in connectionList) //connect event nodes with targets
			{
				for (int i = 0; i < uh.Item2.Length; i++)
				{
					var target = GetObject(uh.Item2[i], world);
					if (target != null)
					{
						// Targets are looked up in this load first, then in the world, and
						// unresolved ids are dropped. When there is no delay array, each
						// connection gets delay 0.
						uh.Item1.Connections.Add(new ScriptNodeConnection((BaseScriptNode)target, uh.Item3 == null ? 0 : uh.Item3[i]));
					}
				}
			}

			foreach (var indn in scriptNodeObjectParams)
			{
				var wobj = GetObject(indn.Item2, world);
				if (wobj != null)
				{
					// Collection id -1 adds the object itself. Otherwise the object is treated as
					// a script node and its collection with the matching ID is added, or nothing
					// if none matches.
					if (indn.Item3 == -1)
					{
						indn.Item1.AddNode(wobj);
					}
					else
					{
						var collections = ((BaseScriptNode)wobj).WorldObjectCollections;
						WorldObjectCollection coll = null;
						foreach (var collection in collections)
						{
							if (collection.ID == indn.Item3)
							{
								coll = collection;
								break;
							}
						}
						if (coll != null)
						{
							indn.Item1.AddNode(coll);
						}
					}
				}
			}

			foreach (var gsn in gameSaveList)
			{
				// Initialize runs before LoadGameSave, and only after every connection and
				// parameter is in place; a null game-save value skips the load.
				gsn.Item1.Initialize(world);
				if (!gsn.Item2.IsNull())
				{
					gsn.Item1.LoadGameSave(gsn.Item2);
				}
			}
			// From here, AddScriptNodeObjectParam has no list until the next LoadScriptNodes.
			scriptNodeObjectParams = null;


			var sLayers = sScripting.Get("parallax-layers");
			// Parallax layers are optional, and entries that deserialize to null are skipped.
			if (sLayers.Type == SValueType.Array)
			{
				var layers = sLayers.GetArray();
				foreach (var layer in layers)
				{
					var parallaxLayer = ParallaxLayer.Deserialize(ResourceBank, layer);
					if (parallaxLayer != null)
					{
						cam.AddParallaxLayer(parallaxLayer);
					}
				}
			}
			// Receives the whole id map of this load pass.
			EventSystem.Instance.LoadDelayedScriptExecution(sScripting.Get("delayed-execution"), allObjects);
		}

		/// <summary>
		/// Prefers objects from the current load and falls back to searching world for ids not
		/// loaded in this pass.
		/// </summary>
		public WorldObject GetObject(int id, WorldNode world)
		{
			WorldObject wobj;
			if (allObjects.TryGetValue(id, out wobj))
			{
				return wobj;
			}
			return world.FindObject(id);
		}

		public void AddScriptNodeObjectParam(WorldObjectScriptNodeParameter scriptNodeParameter, int objectId, int collId = -1)
		{
			scriptNodeObjectParams.Add(new Tuple<WorldObjectScriptNodeParameter, int, int>(scriptNodeParameter, objectId, collId));
		}
	}

	/// <summary>
	/// Scene-wide colours read from the save's lighting object.
	/// </summary>
	public class Lighting
	{
		public Color ShadowColor;
		public Color AmbientColor;
		public Color DiffuseColor;
	}
}
