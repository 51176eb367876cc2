/*
 * Branches a script according to how many players are in the game. The node holds a flag for
 * counting disconnected players, plus one list of linked script nodes for each count from one to
 * four. OnExecute counts the players, picks the list for that count and executes each node in it.
 * SerializeParameters and the producer save and restore the flag and the four lists under the keys
 * "inc-disc" and "plrs-1" through "plrs-4".
 */
using System.Drawing;
using TiltedEngine;
using TiltedEngine.WorldObjects.ScriptNodes;
using TiltedEngine.WorldObjects;

namespace ARPGGame.ScriptNodes
{
	/// <summary>
	/// Will execute the link's outputs based on player count
	/// </summary>
	public class PlayerCount : BaseScriptNode
	{
		public PlayerCount(Sprite icon, Color color, bool incDisc) : base(icon, color, true)
		{
			// The parameter index equals the player count it serves, which OnExecute uses to pick
			// the list directly.
			this.Parameters = new IScriptNodeParameter[]
				{
					new BooleanScriptNodeParameter("Disconnected", incDisc),
					new WorldObjectScriptNodeParameter("1 Player", ValidParam),
					new WorldObjectScriptNodeParameter("2 Players", ValidParam),
					new WorldObjectScriptNodeParameter("3 Players", ValidParam),
					new WorldObjectScriptNodeParameter("4 Players", ValidParam)
				};
		}

		private bool ValidParam(WorldObject obj)
		{
			// Restricts the linked objects to script nodes.
			return obj is BaseScriptNode;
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
			bool incDisc = (bool)Parameters[0].Value;

			// do we have enough players?
			int pc = 0;
			foreach (var cur in GameBase.Instance.Players)
			{
				// Disconnected players count only when the "Disconnected" flag is set.
				if (incDisc || !cur.Disconnected)
					pc++;
			}

			// Counts of zero or above four execute nothing, because only four output lists exist.
			if (pc < 1 || pc > 4)
				return;

			// execute the outputs in our script node
			foreach (WorldObject cur in ((WorldObjectScriptNodeParameter)Parameters[pc]).Enumerate())
			{
				var obj = cur as BaseScriptNode;
				if (obj != null)
					obj.Execute();
			}
		}


		public override SValue SerializeParameters()
		{
			var obj = new SObject();
			obj.Set("inc-disc", (bool)this.Parameters[0].Value);
			obj.Set("plrs-1", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)this.Parameters[1]));
			obj.Set("plrs-2", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)this.Parameters[2]));
			obj.Set("plrs-3", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)this.Parameters[3]));
			obj.Set("plrs-4", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)this.Parameters[4]));
			return obj;
		}

	}

	public class PlayerCountProducer : BaseScriptProducer
	{
		public override string Name
		{
			get
			{
				return "PlayerCount";
			}
		}

		public PlayerCountProducer(Sprite sprite, Color color)
			: base(sprite, color)
		{

		}

		public override WorldObject DoProduce()
		{
			return new PlayerCount(icon, color, false);
		}

		/// <summary>
		/// The node is built with its flag first, and then each output list is filled from its
		/// saved key through the world loader.
		/// </summary>
		public override WorldObject DoProduceWithParams(SValue param, TiltedEngine.WorldLoader loader)
		{
			SObject obj = param.GetObject();

			var toRet = new PlayerCount(icon, color, obj.Get("inc-disc").GetBoolean());

			WorldObjectScriptNodeParameter.Deserialize(obj.Get("plrs-1"), loader, (WorldObjectScriptNodeParameter)toRet.Parameters[1]);
			WorldObjectScriptNodeParameter.Deserialize(obj.Get("plrs-2"), loader, (WorldObjectScriptNodeParameter)toRet.Parameters[2]);
			WorldObjectScriptNodeParameter.Deserialize(obj.Get("plrs-3"), loader, (WorldObjectScriptNodeParameter)toRet.Parameters[3]);
			WorldObjectScriptNodeParameter.Deserialize(obj.Get("plrs-4"), loader, (WorldObjectScriptNodeParameter)toRet.Parameters[4]);
				

			return toRet;
		}

	}
}
