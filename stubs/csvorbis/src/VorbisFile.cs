// Stands in for csvorbis's VorbisFile and Info (the Ogg Vorbis decoder the engine's Audio classes
// call). Only the members those classes use; NVorbis does the decoding.
using System;
using System.IO;
using NVorbis;

namespace csvorbis {
	/// <summary>
	/// The format of a logical bitstream.
	/// </summary>
	public class Info {
		public int channels;
		public int rate;
	}

	/// <summary>
	/// An Ogg Vorbis file held in memory, so that every instance made from it decodes on its own.
	/// </summary>
	public class VorbisFile : IDisposable {
		private byte[] data;
		private Info info;
		private float totalTime;

		public VorbisFile(Stream stream) {
			var copy = new MemoryStream();
			stream.CopyTo(copy);
			data = copy.ToArray();
			using (var reader = new VorbisReader(new MemoryStream(data), true)) {
				info = new Info { channels = reader.Channels, rate = reader.SampleRate };
				totalTime = reader.TotalSamples / (float)reader.SampleRate;
			}
		}

		public Info[] getInfo() {
			return new[] { info };
		}

		/// <summary>
		/// The length in seconds of logical stream i, or of all of them for -1. Only the first
		/// logical stream is decoded, so both give its length.
		/// </summary>
		public float time_total(int i) {
			return totalTime;
		}

		public VorbisFileInstance makeInstance() {
			return new VorbisFileInstance(new VorbisReader(new MemoryStream(data), true));
		}

		public void Dispose() {
			data = null;
		}
	}
}
