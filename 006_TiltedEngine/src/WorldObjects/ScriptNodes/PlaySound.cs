/*
 * Script node that plays a sound from the resource bank, either flat or positioned at the node
 * with a range. Execution stops this node's previous instance before starting a new one, so a
 * repeated trigger restarts the sound rather than layering it. Play and Stop(WorldNode) use a
 * separate instance field and always play in 2D with the looping flag they are given.
 */
using System;
using System.Drawing;
using TiltedEngine.Audio;
using TiltedEngine.Networking;
namespace TiltedEngine.WorldObjects.ScriptNodes {
	public class PlaySound : BaseScriptNode, IPlayableScriptNode {
		private ResourceBank res;
		private Sound snd;
		private SoundInstance sndInstance;

		private SoundInstance playing;

		public PlaySound(Sprite icon, Color color, ResourceBank res, string sound, bool loop, bool play3d, float range3d)
			: base(icon, color, true) {

			this.res = res;
			// Parameter order matters, since OnExecute and SerializeParameters read by index: 0 is
			// the sound name, 1 loop, 2 the 3D flag and 3 the range, created with 0 and 100 as its
			// limits.
			this.Parameters = new IScriptNodeParameter[] {
				new MultiChoiceScriptNodeParameter("Sound", sound, res.GetAllSoundNames()),
				new BooleanScriptNodeParameter("Loop", loop),
				new BooleanScriptNodeParameter("Play as 3D", play3d),
				new FloatScriptNodeParameter("3D Range", range3d, 0, 100),
			};
		}

		public override void Initialize(WorldNode world) {
			this.snd = this.res.GetSound((string)Parameters[0].Value);
		}

		public override bool SyncExecution { get { return true; } }

		public override void OnExecute() {
			Stop();

			if ((bool)this.Parameters[2].Value) {
				this.sndInstance = this.snd.Play3D(this.Position, (bool)this.Parameters[1].Value, (float)this.Parameters[3].Value);
			}
			else {
				this.sndInstance = this.snd.Play2D((bool)this.Parameters[1].Value);
			}
		}

		public override void OnClientExecute() {
			OnExecute();
		}

		public void Stop() {
			if (this.sndInstance != null) {
				this.sndInstance.Stop();
				this.sndInstance = null;
			}
		}

		/// <summary>
		/// These field names must match the ones PlaySoundProducer reads.
		/// </summary>
		public override SValue SerializeParameters() {
			SObject o = new SObject();
			o.Set("sound", (string)Parameters[0].Value);
			o.Set("loop", (bool)Parameters[1].Value);
			o.Set("play3d", (bool)Parameters[2].Value);
			o.Set("range3d", (float)Parameters[3].Value);
			return o;
		}

		public void Play(WorldNode node, bool looping) {
			var snd = this.res.GetSound((string)Parameters[0].Value);
			if (snd != null) {
				playing = snd.Play2D(looping);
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
