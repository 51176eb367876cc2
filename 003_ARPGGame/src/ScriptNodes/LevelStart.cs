/*
 * Marks where players start a level, as a script node holding a start id and one of eight facing
 * names. When the world initializes the node, it publishes its position and facing vector to the
 * level list, but only if its id matches the start point being used. The producer builds the node
 * either from defaults or from saved parameters, which may be a bare integer id or an object
 * holding an id and a direction.
 */
using System;
using System.Drawing;
using OpenTK;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
	/// <summary>
	/// ScriptNode for a level's start, placed for the server to know where to start the level
	/// </summary>
	public class LevelStart : BaseScriptNode
	{
		/// <summary>
		/// Direction names in steps of 45 degrees; the index times π/4 gives the facing angle.
		/// </summary>
		private static string[] dirs = new[] { "East", "SouthEast", "South", "SouthWest", "West", "NorthWest", "North", "NorthEast" };

		public LevelStart(Sprite icon, Color color, int startId, int dir)
			: base(icon, color, false)
		{
			this.Parameters = new IScriptNodeParameter[]
				{
					new IntegerScriptNodeParameter("Start id", startId, 0, 255),
					new MultiChoiceScriptNodeParameter("Spawn direction", dirs[dir], dirs)
				};
		}

		public override void Initialize(TiltedEngine.WorldNode world)
		{
			// just have the game know of this position
			if ((GameBase.Instance != null) && (GameBase.Instance.lvlList.StartPointId == (int)Parameters[0].Value))
			{
				// For "South", index 2 gives π/2, so the facing vector is (0, 1).
				float angle = (StateFromString((string)Parameters[1].Value, dirs) * (float)Math.PI / 4);
				var dir = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));

				GameBase.Instance.lvlList.StartPoint = Tuple.Create(this.Position, dir);
			}
		}

		public static int StateFromString(string str, string[] states)
		{
			// we search for the given state, return its id or just the default state if we can't find it
			for (int i = 0; i < states.Length; i++)
			{
				if (str == states[i])
					return i;
			}

			// Unknown names map to index 0, which is "East".
			return 0;
		}

		public override SValue SerializeParameters()
		{
			var dict = new SObject();
			dict.Set("id", (int)Parameters[0].Value);
			dict.Set("dir", ToggleElement.StateFromString((string)Parameters[1].Value, dirs));
			return dict;
		}

		public override bool SyncExecution
		{
			get
			{
				return false;
			}
		}

		public override void OnExecute()
		{
		}
	}

	public class LevelStartProducer : BaseScriptProducer
	{
		public override string Name
		{
			get
			{
				return "LevelStart";
			}
		}

		public LevelStartProducer(Sprite sprite, Color color)
			: base(sprite, color)
		{

		}

		public override WorldObject DoProduce()
		{
			// A new node defaults to start id 0 and direction index 2, which is "South".
			return new LevelStart(icon, color, 0, 2);
		}

		public override WorldObject DoProduceWithParams(SValue param, TiltedEngine.WorldLoader loader)
		{
			int id = 0;
			int dir = 2;
			
			// A bare integer holds only the id, so the direction stays at South.
			if (param.Type == SValueType.Integer) // compatibility reasons
				id = param.GetInteger();
			else
			{
				var obj = param.GetObject();
				id = obj.Get("id").GetInteger();
				dir = obj.Get("dir").GetInteger();
			}

			return new LevelStart(icon, color, id, dir);
		}
	}
}
