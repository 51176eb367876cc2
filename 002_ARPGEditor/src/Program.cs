/*
 * Starts the level editor with this game's event names, executable, asset folder and script node
 * types, and supplies a callback that summarizes a world. The callback walks every leaf of the
 * world, totals food, mana and money pickups by their integer parameters, and tallies keys per
 * type. Doors of one type whose inflated rectangles overlap, directly or through a chain, are
 * merged by a recursive flood so each group counts as one door. Key and door counts are then
 * printed side by side per type.
 */
using System;
using System.Windows.Forms;
using ARPGGame.ScriptNodes;
using TiltedEditor;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using TiltedEngine.WorldObjects.WorldItemBehaviors;
using System.Text;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Drawing;

namespace ARPGEditor
{
    static class Program
    {

		[STAThread]
		static void Main()
		{
			// Makes relative paths resolve from the executable's folder, so the asset path below
			// becomes the "assets" folder next to that folder.
			Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
			string assetPath = new DirectoryInfo(Path.Combine(Directory.GetCurrentDirectory(), "..", "assets")).FullName;

			var settings = new TiltedEditorSettings {
				GameEvents = new string[] { "LevelLoaded", "Activate Boss", "Boss 75%", "Boss 50%", "Boss 25%" },
				GameExe = "ARPGGame.exe",
				AssetPath = assetPath,
				ScriptNodeTypeCollection = typeof (ARPGScriptNodeTypeCollection),
				InfoTextFunc = CreateInfoText
			};
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new TiltedEditorForm(settings));
		}

		private static void CreateInfoText(WorldNode world, StringBuilder infoText)
		{
			int food = 0, foodAmnt = 0;
			int mana = 0, manaAmnt = 0;
			int money = 0, moneyAmnt = 0;
            // Both arrays are indexed by the "type" parameter, so key and door types must lie in 0
            // to 9.
            int[] keys = new int[10];
			int[] doors = new int[10];

			List<DoorPair> doorList = new List<DoorPair>();

			world.ExecuteOnAllChildLeafs(delegate(WorldNodeLeaf leaf)
			{
				foreach (WorldObject obj in leaf.Items)
				{
					WorldItem item = obj as WorldItem;
					if (item == null)
						continue;
					WorldItemNeutralBehavior behavior = item.Behavior as WorldItemNeutralBehavior;
					if (behavior == null)
						continue;

					switch (behavior.Id)
					{
						case "food":
							food++;
							foodAmnt += GetParam(behavior.Param, "hp");
							break;

						case "mana":
							mana++;
							manaAmnt += GetParam(behavior.Param, "mana");
							break;

						case "money":
							money++;
							moneyAmnt += GetParam(behavior.Param, "amount");
							break;

						case "key":
							keys[GetParam(behavior.Param, "type")]++;
							break;

						case "door":
							DoorPair dp = new DoorPair{Touched = false, Door = item, Type = GetParam(behavior.Param, "type")};
                            doorList.Add(dp);
							break;
					}
				}
			});

            // Each door not yet reached from an earlier one starts a new group; for example, three
            // touching type-2 door tiles add just 1 to doors[2].
            foreach (DoorPair dp in doorList)
            {
                if (!dp.Touched)
                {
                    doors[dp.Type]++;
                    TouchDoors(doorList, dp);
                }
            }

			// Columns run up to the highest type present in either array, so when both arrays are
			// all zero no numbers are printed.
			int keyMax = Math.Max(Highest(keys), Highest(doors));

			infoText.AppendLine("Food: " + foodAmnt + " (" + food + ")");
			infoText.AppendLine("Mana: " + manaAmnt + " (" + mana + ")");
			infoText.AppendLine("Money: " + moneyAmnt + " (" + money + ")");

			infoText.AppendLine();
			infoText.Append("Keys: ");
			for(int i = 0; i < keyMax; i++)
			{
				infoText.Append(keys[i] + "  ");
			}
			infoText.AppendLine();
			infoText.Append("Doors: ");
			for (int i = 0; i < keyMax; i++)
			{
				infoText.Append(doors[i] + "  ");
			}
		}

        /// <summary>
        /// Returns one past the last nonzero index, e.g. {0,2,0,1,0,...} gives 4, and 0 when all
        /// entries are zero.
        /// </summary>
        private static int Highest(int[] data)
        {
            for (int i = data.Length-1; i >= 0; i--)
            {
                if (data[i] > 0)
                    return (i + 1);
            }

            return 0;
        }

		/// <summary>
		/// A non-integer value counts as 0, so a pickup with a badly typed parameter still raises
		/// its count but adds nothing to the amount.
		/// </summary>
		private static int GetParam(BehaviorData param, string name)
		{
			SValue value = param.Get(name);
			if (value.Type != SValueType.Integer)
				return 0;

			return value.GetInteger();
		}

        /// <summary>
        /// Marks the entry before scanning so the recursion cannot revisit it. The 0.125 inflation
        /// on every side lets doors that only touch or nearly touch join one group.
        /// </summary>
        private static void TouchDoors(List<DoorPair> doorList, DoorPair doorEntry)
        {
            doorEntry.Touched = true;
            float widen = 0.125f;
            RectangleF oldRect = new RectangleF(doorEntry.Door.Position.X - doorEntry.Door.Size.X,
                doorEntry.Door.Position.Y - doorEntry.Door.Size.Y,
                doorEntry.Door.Size.Width,
                doorEntry.Door.Size.Height);
            oldRect.Inflate(widen, widen);

            foreach (DoorPair dp in doorList)
            {
                if (dp.Touched)
                    continue;
                if (dp.Type != doorEntry.Type)
                    continue;

                RectangleF newRect = new RectangleF(dp.Door.Position.X - dp.Door.Size.X,
                    dp.Door.Position.Y - dp.Door.Size.Y,
                    dp.Door.Size.Width,
                    dp.Door.Size.Height);
                if (oldRect.IntersectsWith(newRect))
                {
                    TouchDoors(doorList, dp);
                }
            }
        }
    }

	/// <summary>
	/// Touched records whether a door has already been assigned to a group during counting.
	/// </summary>
	class DoorPair
	{
		public bool Touched;
		public WorldItem Door;
		public int Type;
    }
}
