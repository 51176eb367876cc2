// Stands in for csvorbis's VorbisFileInstance: one decoding position in a VorbisFile, decoded by
// NVorbis.
using System;
using NVorbis;

namespace csvorbis {
	public class VorbisFileInstance {
		private VorbisReader reader;
		private float[] samples = new float[0];

		internal VorbisFileInstance(VorbisReader reader) {
			this.reader = reader;
		}

		/// <summary>
		/// Decodes up to length bytes of interleaved PCM into buffer as 16-bit little-endian signed
		/// samples (the callers always ask for bigendianp 0, word 2, sgned 1), whole sample frames
		/// only. Returns the bytes written, 0 at the end of the stream.
		/// </summary>
		public int read(byte[] buffer, int length, int bigendianp, int word, int sgned, int[] bitstream) {
			int count = length / 2 / reader.Channels * reader.Channels;
			if (count <= 0) return 0;
			if (samples.Length < count) samples = new float[count];

			int read = reader.ReadSamples(samples, 0, count);
			for (int i = 0; i < read; i++) {
				short value = (short)Math.Round(Math.Max(-1f, Math.Min(1f, samples[i])) * short.MaxValue);
				buffer[i * 2] = (byte)value;
				buffer[i * 2 + 1] = (byte)(value >> 8);
			}
			return read * 2;
		}
	}
}
