using System;
using System.IO;
using OpenTK.Audio.OpenAL;

namespace TiltedEngine.Audio {
	/// <summary>
	/// A sound source from which sound instances can be created.
	/// </summary>
	internal class SoundSource : IDisposable {
		/// <summary>
		/// Gets the raw PCM data of this sound source.
		/// </summary>
		private byte[] SoundData;

		/// <summary>
		/// Gets the sample rate of this sound source.
		/// </summary>
		private int SampleRate;

		/// <summary>
		/// Gets the play length of this sound source.
		/// </summary>
		public float PlayLength;

		/// <summary>
		/// Gets the OpenAL buffer ID that holds the raw data for this sound source.
		/// </summary>
		public int ALBuffer;

		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		/// <param name="data">The raw PCM data of the sound source.</param>
		/// <param name="channels">The amount of sound channels in the sound source.</param>
		/// <param name="bitsPerSample">The amount of bits per each mono sample.</param>
		/// <param name="sampleRate">The sample rate.</param>
		private SoundSource(byte[] data, int channels, int bitsPerSample, int sampleRate) {
			// Without an audio context the object has no buffer: ALBuffer is 0 and PlayLength is
			// 0.
			if (SoundEngine.context == null) return;

			// Determine the sound format
			ALFormat format = GetSoundFormat(channels, bitsPerSample);

			// Create an OpenAL buffer and fill it
			SoundData = data;
			SampleRate = sampleRate;
			// Bytes divided by frame size and rate, in milliseconds. Example: 88200 bytes of
			// 16-bit stereo at 22050 Hz is 22050 frames, which gives 1000 ms.
			PlayLength = ((SoundData.Length / (float)(channels * (bitsPerSample / 8))) / sampleRate) * 1000;
			ALBuffer = AL.GenBuffer();
			AL.BufferData(ALBuffer, format, SoundData, SoundData.Length, SampleRate);
			ALError error = AL.GetError();
			// OpenAL errors are logged, not thrown, so the source is still returned.
			if (error != ALError.NoError) {
				string errorMessage = AL.GetErrorString(error);
				Console.WriteLine("OpenAL Error: " + errorMessage);
			}
		}

		public void Dispose() {
			// Zeroing the id keeps a second Dispose from deleting the buffer again.
			if (ALBuffer != 0) {
				AL.DeleteBuffer(ALBuffer);
				ALBuffer = 0;
			}
		}

		/// <summary>
		/// Determines the sound format based on the amount of sound channels and bits per sample.
		/// </summary>
		/// <param name="channels">The amount of sound channels.</param>
		/// <param name="bits">The amount of bits per sample.</param>
		/// <returns>The sound format matching the specified parameters.</returns>
		public static ALFormat GetSoundFormat(int channels, int bits) {
			// Any bit depth other than 8 maps to a 16-bit format.
			switch (channels) {
				case 1: return bits == 8 ? ALFormat.Mono8 : ALFormat.Mono16;
				case 2: return bits == 8 ? ALFormat.Stereo8 : ALFormat.Stereo16;
				default: throw new NotSupportedException("The specified sound format is not supported.");
			}
		}

		/// <summary>
		/// Creates a sounds source from a Microsoft wave sound stream.
		/// </summary>
		/// <param name="stream">The stream that holds the wave sound data.</param>
		/// <returns>The sound source.</returns>
		public static SoundSource FromWave(Stream stream) {
			// Disposing the reader also closes the stream.
			using (BinaryReader reader = new BinaryReader(stream)) {
				// RIFF header
				string signature = new string(reader.ReadChars(4));
				if (signature != "RIFF") throw new NotSupportedException("Specified stream is not a wave file.");
				// RIFF chunk size, not used.
				reader.ReadInt32();

				string format = new string(reader.ReadChars(4));
				if (format != "WAVE") throw new NotSupportedException("Specified stream is not a wave file.");

				// WAVE header
				string formatSignature = new string(reader.ReadChars(4));
				if (formatSignature != "fmt ") throw new NotSupportedException("Specified wave file is not supported.");

				// The fmt chunk size is skipped, so this assumes a 16-byte fmt chunk followed
				// directly by the data chunk.
				reader.ReadInt32();
				// Audio format code, not checked.
				reader.ReadInt16();
				int channels = reader.ReadInt16();
				int sampleRate = reader.ReadInt32();
				// Byte rate and block align, not used.
				reader.ReadInt32();
				reader.ReadInt16();
				int bitsPerSample = reader.ReadInt16();

				// The data chunk id and size are skipped. ReadBytes with the whole stream length
				// reads up to the end of the stream.
				reader.ReadChars(4);
				
				reader.ReadInt32();
				return new SoundSource(reader.ReadBytes((int)reader.BaseStream.Length), channels, bitsPerSample, sampleRate);
			}
		}

		/// <summary>
		/// Creates a sounds source from an Ogg Vorbis sound stream.
		/// </summary>
		/// <param name="stream">The stream that holds the Ogg Vorbis sound data.</param>
		/// <returns>The sound source.</returns>
		public static SoundSource FromOgg(Stream stream) {
			using (var ogg = new csvorbis.VorbisFile(stream)) {
				var info = ogg.getInfo()[0];
				int sampleSize = 2;
				var totalTime = ogg.time_total(0);
				// The buffer is sized from the duration in whole sample frames. Example: 2 s of
				// stereo at 44100 Hz is 352800 bytes.
				int totalSize = (int)Math.Round(totalTime * info.rate) * info.channels * sampleSize;

				var data = new byte[totalSize];

				var readBuffer = new byte[1024 * 1024];
				var inst = ogg.makeInstance();
				int pos = 0;
				while (true) {
					// Decodes 16-bit little-endian signed samples. Each read is capped at the
					// remaining space, so decoding stops once the buffer is full.
					int read = inst.read(readBuffer, Math.Min(data.Length - pos, readBuffer.Length),
						0, sampleSize, 1, null);

					if (read <= 0) break;

					Array.Copy(readBuffer, 0, data, pos, read);
					pos += read;
				}

				return new SoundSource(data, info.channels, sampleSize*8, info.rate);
			}
		}
	}
}
