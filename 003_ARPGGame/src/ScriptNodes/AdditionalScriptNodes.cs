/*
 * A script node, when executed, runs one of three linked groups of script nodes, chosen by the
 * current game difficulty. Its producer creates the node either empty or from serialized
 * parameters. Parameter slots 0, 1 and 2 stand for easy, medium and hard. They are written under
 * the keys easy, medium and hard and read back from them. Keep the slot order the same in the
 * constructor, OnExecute, SerializeParameters and DoProduceWithParams, or the groups get swapped
 * when a saved world is loaded.
 */
using System.Collections.Generic;
using System.Drawing;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
    public class DifficultyFilter : BaseScriptNode
    {
        public int CounterNum = 0;

		public DifficultyFilter(Sprite icon, Color color)
			: base(icon, color, true)
		{
			// Each slot accepts only other script nodes, through ValidParam, and a slot may be
			// left empty.
			Parameters = new IScriptNodeParameter[] {
				new WorldObjectScriptNodeParameter("Easy", ValidParam),
                new WorldObjectScriptNodeParameter("Medium", ValidParam),
                new WorldObjectScriptNodeParameter("Hard", ValidParam)
			};
		}

		public override bool SyncExecution { get { return false; } }

		public override void OnExecute()
		{
            IEnumerable<WorldObject> nodes;

            // A difficulty outside the three handled values makes the node return without running
            // anything.
            switch (GameBase.Instance.tweakData.Difficulty)
            {
                case Difficulty.EASY: nodes = ((WorldObjectScriptNodeParameter)Parameters[0]).Enumerate(); break;
                case Difficulty.MEDIUM: nodes = ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate(); break;
                case Difficulty.HARD: nodes = ((WorldObjectScriptNodeParameter)Parameters[2]).Enumerate(); break;
                default: return;
            }
            
            // Every node linked to the chosen slot is executed in the order the parameter
            // enumerates them. The cast relies on ValidParam allowing only BaseScriptNode objects
            // to be linked.
            foreach (var worldObj in nodes)
            {
                ((BaseScriptNode)worldObj).Execute();
            }
		}

		private bool ValidParam(WorldObject obj)
		{
			return obj is BaseScriptNode;
		}

		public override SValue SerializeParameters()
		{
			SObject val = new SObject();
			// Each slot is serialized with the shared WorldObjectScriptNodeParameter format, so
			// the loader can resolve the linked objects again.
			val.Set("easy", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[0]));
            val.Set("medium", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[1]));
            val.Set("hard", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[2]));
			return val;
		}
    }

    public class DifficultyFilterProducer : BaseScriptProducer
    {
        public override string Name { get { return "DifficultyFilter"; } }
        public DifficultyFilterProducer(Sprite sprite, Color color)
            : base(sprite, color)
        {
        }
        public override WorldObject DoProduce()
        {
            return new DifficultyFilter(icon, color);
        }

        /// <summary>
        /// The producer builds a fresh node first and then fills its three slots. This way the
        /// parameter objects made by the constructor receive the deserialized links.
        /// </summary>
        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject val = param.GetObject();
            DifficultyFilter dfilter = new DifficultyFilter(icon, color);
            WorldObjectScriptNodeParameter.Deserialize(val.Get("easy"), loader, (WorldObjectScriptNodeParameter)dfilter.Parameters[0]);
            WorldObjectScriptNodeParameter.Deserialize(val.Get("medium"), loader, (WorldObjectScriptNodeParameter)dfilter.Parameters[1]);
            WorldObjectScriptNodeParameter.Deserialize(val.Get("hard"), loader, (WorldObjectScriptNodeParameter)dfilter.Parameters[2]);

            return dfilter;
        }
    }
}
