using System;
using System.IO;
using OpenTK.Audio.OpenAL;
namespace TiltedEngine.Audio {
	/// <summary>
	/// A sound source from which sound instances can be created.
	/// </summary>
	internal class StreamingSoundSource: IDisposable {
		/// <summary>
		/// Gets the Ogg Vorbis data of this sound source.
		/// </summary>
		private csvorbis.VorbisFile SoundData;

		/// <summary>
		/// Gets the sample rate of this sound source.
		/// </summary>
		private int SampleRate;

		/// <summary>
		/// Gets the play length of this sound source.
		/// </summary>
		public float PlayLength;
		private ALFormat format;

		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		/// <param name="data">The Ogg Vorbis data of the sound source.</param>
		/// <param name="channels">The amount of sound channels in the sound source.</param>
		/// <param name="bitsPerSample">The amount of bits per each mono sample.</param>
		/// <param name="sampleRate">The sample rate.</param>
		private StreamingSoundSource(csvorbis.VorbisFile data, int channels, int bitsPerSample, int sampleRate) {
			// Without an audio context the fields stay unset.
			if (SoundEngine.context == null) return;

			// Determine the sound format
			this.format = SoundSource.GetSoundFormat(channels, bitsPerSample);

			SoundData = data;
			SampleRate = sampleRate;
			// -1 totals all logical streams; seconds are converted to milliseconds.
			PlayLength = data.time_total(-1) * 1000;
		}

		/// <summary>
		/// The source owns the VorbisFile and disposes it here.
		/// </summary>
		public void Dispose() {
			if (SoundData != null) {
				SoundData.Dispose();
				SoundData = null;
			}
		}

		/// <summary>
		/// Each instance decodes independently from the shared file.
		/// </summary>
		internal StreamingSoundSourceInstance Instantiate() {
			return new StreamingSoundSourceInstance(
				SoundData.makeInstance(), this.format, this.SampleRate);
		}

		/// <summary>
		/// Creates a sounds source from an Ogg Vorbis sound stream.
		/// </summary>
		/// <param name="stream">The stream that holds the Ogg Vorbis sound data.</param>
		/// <returns>The sound source.</returns>
		public static StreamingSoundSource FromOgg(Stream stream) {
			// Not disposed here; ownership passes to the returned source.
			var ogg = new csvorbis.VorbisFile(stream);
			var info = ogg.getInfo()[0];
			int sampleSize = 2;

			return new StreamingSoundSource(ogg, info.channels, sampleSize*8, info.rate);
		}
	}
}
