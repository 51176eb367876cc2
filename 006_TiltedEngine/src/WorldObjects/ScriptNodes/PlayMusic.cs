/*
 * Script node that plays a music track picked by name from the resource bank. Execution, on both
 * server and client, plays the track resolved at Initialize. Play and Stop instead look the track
 * up again, keep the returned instance and stop it later.
 */
using System.Drawing;
using TiltedEngine.Audio;
using TiltedEngine.Networking;
namespace TiltedEngine.WorldObjects.ScriptNodes {
	public class PlayMusic: BaseScriptNode, IPlayableScriptNode {
		private ResourceBank res;
		private Music snd;

		private MusicInstance playing;

		public PlayMusic(Sprite icon, Color color, ResourceBank res, string sound)
			: base(icon, color, true) {

			this.res = res;
			this.Parameters = new IScriptNodeParameter[] {
				new MultiChoiceScriptNodeParameter("Music", sound, res.GetAllMusicNames()),
			};
		}

		public override void Initialize(WorldNode world) {
			this.snd = this.res.GetMusic((string)this.Parameters[0].Value);
		}

		public override bool SyncExecution { get { return true; } }

		public override void OnExecute() {
			this.snd.Play();
		}

		public override void OnClientExecute() {
			OnExecute();
		}

		/// <summary>
		/// Saves only the chosen name as a plain string, which PlayMusicProducer reads back with
		/// GetString.
		/// </summary>
		public override SValue SerializeParameters() {
			return (string)Parameters[0].Value;
		}

		public void Play(WorldNode node, bool looping) {
			var snd = this.res.GetMusic((string)Parameters[0].Value);
			if (snd != null) {
				playing = snd.Play();
			}
		}

		public void Stop(WorldNode node) {
			if (playing != null) {
				playing.Stop();
			}
			playing = null;
		}
	}
}
