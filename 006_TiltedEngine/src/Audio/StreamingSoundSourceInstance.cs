/*
 * Holds one csvorbis decoding instance plus the OpenAL format and sample rate taken from its
 * streaming source, and decodes PCM into buffers the caller supplies.
 */
using System;
using OpenTK.Audio.OpenAL;
namespace TiltedEngine.Audio {
	internal class StreamingSoundSourceInstance {
		public readonly ALFormat ALFormat;
		public readonly int SampleRate;
		private csvorbis.VorbisFileInstance instance;

		internal StreamingSoundSourceInstance(
				csvorbis.VorbisFileInstance instance, ALFormat format, int sampleRate) {
			this.ALFormat = format;
			this.SampleRate = sampleRate;
			this.instance = instance;

			this.SampleRate = sampleRate;
		}

		public int FetchData(byte[] segmentBuffer, int length) {
			var buffer = new byte[1024];
			int pos = 0;

			while (true) {
				// Each chunk is capped at 1024 bytes and at the room left below length; the loop
				// ends when read returns zero or less, and pos is the byte count returned.
				int read = instance.read(buffer, Math.Min(length - pos, buffer.Length),
						0, 2, 1, null);

				if (read <= 0) break;

				Array.Copy(buffer, 0, segmentBuffer, pos, read);
				pos += read;
			}

			return pos;
		}
	}
}
