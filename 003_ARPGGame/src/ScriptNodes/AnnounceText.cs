/*
 * Script node that shows a timed announcement on the game HUD, plus a producer that builds one
 * with defaults or from saved parameters. Execution localises the text and maps the type name back
 * to its index. SerializeParameters writes that index, which DoProduceWithParams reads back.
 */
namespace ARPGGame.ScriptNodes
{
	using global::ARPGGame.Menus;
	using System;
	using System.Text;
	using TiltedEngine;
	using TiltedEngine.WorldObjects;
	using TiltedEngine.WorldObjects.ScriptNodes;

	public class AnnounceText : BaseScriptNode
	{
		/// <summary>
		/// The order sets the index: 0 Title, 1 Subtitle, 2 Text. The constructor indexes this
		/// array, so a type outside 0 to 2 throws.
		/// </summary>
		private static string[] txtTypes = { "Title", "Subtitle", "Text" };

		public AnnounceText(Sprite icon, System.Drawing.Color color, string text, int time, int type)
			: base(icon, color, true)
		{
			// The Time parameter is bounded from 500 to 60000.
			Parameters = new IScriptNodeParameter[]
			{
				new StringScriptNodeParameter("Text", text),
				new IntegerScriptNodeParameter("Time", time, 500, 60000),
				new MultiChoiceScriptNodeParameter("Type", txtTypes[type], txtTypes),
			};
		}

		public override bool SyncExecution { get { return true; } }

		public override void OnExecute()
		{
			GameHUD hud = GameBase.Instance.GetMenu<GameHUD>();
			// With no GameHUD menu, the node does nothing.
			if (null != hud)
			{
				// The stored text is used as a key for LanguageManager.Get.
				string txt = LanguageManager.Get((string)Parameters[0].Value);
				int time = (int)Parameters[1].Value;
				AnnounceTextType txtType = (AnnounceTextType)ToggleElement.StateFromString((string)Parameters[2].Value, txtTypes);

				hud.SetAnnounceText(txt, time, txtType);
			}
		}

		public override void OnClientExecute()
		{
			OnExecute();
		}

		public override TiltedEngine.SValue SerializeParameters()
		{
			SObject result = new SObject();
			result.Set("text", (string)Parameters[0].Value);
			result.Set("time", (int)Parameters[1].Value);
			result.Set("type", ToggleElement.StateFromString((string)Parameters[2].Value, txtTypes));
			return result;
		}
	}

	public class AnnounceTextProducer : BaseScriptProducer
	{
		public override string Name { get { return "AnnounceText"; } }

		public AnnounceTextProducer(Sprite sprite, System.Drawing.Color color) : base(sprite, color) { }

		public override WorldObject DoProduce()
		{
			return new AnnounceText(icon, color, "", 2500, 2);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			SObject paramObj = param.GetObject();
			SValue typeValue = paramObj.Get("type");
			// An integer "type" wins; otherwise a boolean "title" gives 0 when true and 2 when
			// false; with neither, the type stays 2.
			int type = 2;
			if (typeValue.Type == SValueType.Integer)
			{
				type = typeValue.GetInteger();
			}
			else if (paramObj.Get("title").Type == SValueType.Boolean)
			{
				type = (paramObj.Get("title").GetBoolean() ? 0 : type);
			}
			return new AnnounceText(icon, color, paramObj.Get("text").GetString(), paramObj.Get("time").GetInteger(), type);
		}
	}
}
