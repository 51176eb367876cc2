/*
 * Loads per-difficulty tuning from XML and, when a difficulty is chosen, pushes its values into
 * the enemy controller, scaling several of them by the number of players. The constructor must run
 * before SetDifficulty, which reads the "easy", "hard" or "medium" child object.
 */
using TiltedEngine;
using System.Xml.Linq;

namespace ARPGGame {
	public class DifficultyTweakData {

		private SObject data;

		public Difficulty Difficulty { get; private set; }

		public DifficultyTweakData(XDocument loadXml) {
			this.data = SValue.FromXMLDocument(loadXml.Root).GetObject();
		}

		public void SetDifficulty(Difficulty diff) {
			this.Difficulty = diff;
			SObject diffData;

			switch (this.Difficulty) {
			case Difficulty.EASY:
				diffData = this.data.Get("easy").GetObject();
				break;
			case Difficulty.HARD:
				diffData = this.data.Get("hard").GetObject();
				break;
			case Difficulty.MEDIUM:
			default:
				diffData = this.data.Get("medium").GetObject();
				break;
			}

			// Zero for one player. With three players it is 2, so EnemyHealthBase 1.0 and
			// EnemyHealthIncr 0.5 give a health multiplier of 2.0, while spawn frequency drops by
			// twice SpawnFreqDecr.
			int maxPlayersModifier = GameBase.Instance.Players.Count - 1;

			EnemyHiveMind.Instance.EnemyHealthAll = diffData.Get("EnemyHealthAll").GetFloat();
			EnemyHiveMind.Instance.EnemyHealthMultiplier = diffData.Get("EnemyHealthBase").GetFloat() + maxPlayersModifier * diffData.Get("EnemyHealthIncr").GetFloat();
			EnemyHiveMind.Instance.EnemyDamageMultiplier = diffData.Get("EnemyDamageBase").GetFloat() + maxPlayersModifier * diffData.Get("EnemyDamageIncr").GetFloat();
			EnemyHiveMind.Instance.EnemySpeedMultiplier = diffData.Get("EnemySpeedMultiplier").GetFloat();
			EnemyHiveMind.Instance.SpawnFrequencyMultiplier = diffData.Get("SpawnFreqBase").GetFloat() - maxPlayersModifier * diffData.Get("SpawnFreqDecr").GetFloat();
			EnemyHiveMind.Instance.MoneyMultiplier = diffData.Get("MoneyBase").GetFloat() + maxPlayersModifier * diffData.Get("MoneyIncr").GetFloat();
		}

	}
}
