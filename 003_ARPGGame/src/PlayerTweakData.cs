/*
 * Holds one player class's tunable stats and its purchasable upgrades, and merges the active
 * upgrades into the stats read through Get. The constructor loads the class-specific tweak XML and
 * then shared.xml, both into the same base dictionary and upgrade table. Activating, removing,
 * clearing or loading upgrades rebuilds the merged values by copying the base values and then
 * overlaying each active upgrade's values in activation order. Game modifiers change the outcome:
 * OneHealth forces max-health to 1 and strips health upgrades, while the life-count modifiers
 * remove the "life" upgrade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TiltedEngine;

namespace ARPGGame
{

	public class PlayerTweakData
	{
		/// <summary>
		/// An unknown name returns a default SValue instead of throwing.
		/// </summary>
		public SValue Get(string name)
		{
			if (GameBase.Instance.GameModifiers.OneHealth && name == "max-health")
				return 1;

			SValue data;
			if (activeData.TryGetValue(name, out data))
				return data;
			return new SValue();
		}

		/// <summary>
		/// Every upgrade loaded from XML, keyed by its id attribute.
		/// </summary>
		System.Collections.Generic.Dictionary<string, Upgrade> upgrades;
		private System.Collections.Generic.Dictionary<string, SValue> baseData;

		/// <summary>
		/// Active upgrades in activation order; that order decides which upgrade wins when two set
		/// the same key.
		/// </summary>
		System.Collections.Generic.List<Upgrade> activeUpgrades;
		private System.Collections.Generic.Dictionary<string, SValue> activeData;

		
		public System.Collections.Generic.List<Upgrade> GetUpgrades(string category)
		{
			var retVal = new List<Upgrade>();
			foreach (var cur in upgrades)
			{
				if (cur.Value.Category == category)
					retVal.Add(cur.Value);
			}

			return retVal;
		}

		public System.Collections.Generic.List<Upgrade> GetActiveUpgrades()
		{
			return new List<Upgrade>(activeUpgrades);
		}


		/// <summary>
		/// Returns upgrades that are not yet active, whose category is in cats (a null cats allows
		/// every category), and whose requirements are all active. Each requirement id must name a
		/// loaded upgrade, because the lookup uses the indexer.
		/// </summary>
		public System.Collections.Generic.List<Upgrade> GetAvailableUpgrades(string[] cats)
		{
			var retVal = new List<Upgrade>();

			List<string> filter = null;
			if (cats != null) // we're filtering cats
			{
				filter = new List<string>();
				filter.AddRange(cats);
			}

			foreach (var cur in upgrades)
			{
				// Contains compares Upgrade structs by their field values.
				if (!activeUpgrades.Contains(cur.Value))
				{
					if (filter == null || filter.Contains(cur.Value.Category))
					{
						bool isOk = true;
						foreach (var curReq in cur.Value.Requrements)
						{
							if (!activeUpgrades.Contains(upgrades[curReq]))
							{
								isOk = false;
								break;
							}
						}

						if(isOk)
							retVal.Add(cur.Value);
					}
				}
			}


			return retVal;
		}

		public SValue SaveActiveUpgrades()
		{
			List<SValue> upgrades = new List<SValue>();
			foreach (var cur in activeUpgrades)
				upgrades.Add(cur.ID);
			return upgrades.ToArray();
		}

		public void LoadActiveUpgrades(SValue data)
		{
			activeUpgrades.Clear();
			foreach (var cur in data.GetArray())
			{
				Upgrade up;
				if (!upgrades.TryGetValue(cur.GetString(), out up))
					return;

				if (activeUpgrades.Contains(up))
					return;
				activeUpgrades.Add(up);
			}
			RefreshData();
		}


		public PlayerTweakData(PlayerClass plrClass)
		{
			baseData = new Dictionary<string, SValue>();

			activeUpgrades = new List<Upgrade>();
			upgrades = new Dictionary<string, Upgrade>();

			var errLog = new ErrorLogger();
			// Only the four listed classes load a class file; any other value loads shared.xml
			// alone.
			switch (plrClass)
			{
				case PlayerClass.KNIGHT:
					AddData(GameBase.Instance.resources.Context.LoadXML("tweak/knight.xml", errLog));
					break;
				case PlayerClass.RANGER:
					AddData(GameBase.Instance.resources.Context.LoadXML("tweak/ranger.xml", errLog));
					break;
				case PlayerClass.WARLOCK:
					AddData(GameBase.Instance.resources.Context.LoadXML("tweak/warlock.xml", errLog));
					break;
				case PlayerClass.WIZARD:
					AddData(GameBase.Instance.resources.Context.LoadXML("tweak/wizard.xml", errLog));
					break;
			}
			AddData(GameBase.Instance.resources.Context.LoadXML("tweak/shared.xml", errLog));

			activeData = new Dictionary<string, SValue>();
			RefreshData();
		}

		private void AddData(System.Xml.Linq.XDocument loadXml)
		{
			var root = loadXml.Root;
			// Dictionary.Add throws if shared.xml repeats a key from the class file.
			var data = SValue.FromXMLString(root.Element("params").Element("dictionary").ToString()).GetObject();
			
			foreach (var cur in data)
			{
				baseData.Add(cur.Key, cur.Value);
			}

			// load the upgrades list, convert to a list of upgrade data
			foreach (var cur in root.Element("upgrades").Elements("dictionary"))
			{
				var id = cur.Attribute("id").Value;
				var cost = int.Parse(cur.Attribute("cost").Value);
				var name = cur.Attribute("name").Value;
				var desc = cur.Attribute("desc").Value;
				var cat = cur.Attribute("cat").Value;
				var reqs = cur.Attribute("req");
				string[] actualReq;
				if (reqs != null)
					actualReq = reqs.Value.Split(' ');
				else
					actualReq = new string[0];

				// The whole element, including its attributes, is converted to an SValue object,
				// so those attributes may also appear among the upgrade's data keys.
				var curData = SValue.FromXMLString(cur.ToString()).GetObject();
				var up = new Dictionary<string, SValue>();

				foreach (var curValue in curData)
				{
					if (GameBase.Instance.GameModifiers.OneHealth && (curValue.Key == "max-health" || curValue.Key == "dmg-reduction"))
						continue;
					up.Add(curValue.Key, curValue.Value);
				}


				// we don't let you buy more than one life in boss rush, because we're nice like that.
				if (GameBase.Instance.GameModifiers.InfiniteLives || GameBase.Instance.GameModifiers.NoLives)
				{
					if (id == "life")
						continue;
				}

				upgrades.Add(id, new Upgrade(name, desc, id, actualReq, cat, cost, up));
			}
		}


		public void ClearUpgrades()
		{
			activeUpgrades.Clear();
			RefreshData();
		}

		public void ActivateUpgrade(string id)
		{
			Upgrade up;
			if (!upgrades.TryGetValue(id, out up))
				return;

			if (activeUpgrades.Contains(up))
				return;
			activeUpgrades.Add(up);
			RefreshData();
		}

		public void RemoveUpgrade(string id)
		{
			Upgrade up;
			if (!upgrades.TryGetValue(id, out up))
				return;

			if (!activeUpgrades.Contains(up))
				return;
			activeUpgrades.Remove(up);
			RefreshData();
		}


		private void RefreshData()
		{
			activeData.Clear();



			foreach (var cur in baseData)
			{
				activeData.Add(cur.Key, cur.Value);
			}
			foreach (var cur in activeUpgrades)
			{
				foreach (var curData in cur.Data)
				{
					// Later upgrades overwrite earlier ones: with base max-health 100, upgrade A
					// setting 120 and then B setting 150, Get returns 150.
					activeData[curData.Key] = curData.Value;
				}
			}

		}
	}

	/// <summary>
	/// Upgrade descriptor; Data holds the stat values it overrides while active.
	/// </summary>
	public struct Upgrade
	{
		public string Name;
		public string Description;
		public string ID;
		public string[] Requrements;
		public string Category;
		public int Cost;
		public Dictionary<string, SValue> Data;

		public Upgrade(string name, string desc, string id, string[] req, string cat, int cost, Dictionary<string, SValue> data)
		{
			this.Name = name;
			this.Description = desc;
			this.ID = id;
			this.Requrements = req;
			this.Category = cat;
			this.Cost = cost;
			this.Data = data;
		}
	}
}
