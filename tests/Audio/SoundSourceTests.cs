using System;
using System.IO;
using System.Reflection;
using OpenTK.Audio.OpenAL;
using TiltedEngine.Audio;
using Xunit;

namespace Tests.Audio
{
	// SoundSource and StreamingSoundSource are internal to the engine, so they are reached by
	// reflection. tone.ogg: 0.3 s of 16-bit stereo at 22050 Hz (6615 sample frames).
	public class SoundSourceTests
	{
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
		static readonly string ogg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Audio", "data", "tone.ogg");

		static SoundSourceTests()
		{
			// Without a context the sources keep no data; the "No Output" device needs no sound card.
			Environment.SetEnvironmentVariable("ALSOFT_DRIVERS", "null");
			Assert.True(SoundEngine.Initialize(1, 1, 1));
		}

		static object FromOgg(string type)
		{
			using (var stream = File.OpenRead(ogg))
				return typeof(SoundEngine).Assembly.GetType("TiltedEngine.Audio." + type).GetMethod("FromOgg").Invoke(null, new object[] { stream });
		}

		static object Get(object obj, string field)
		{
			return obj.GetType().GetField(field, Any).GetValue(obj);
		}

		[Fact]
		public void OggDecodesToTheLengthItsHeaderGivesAndOpenALTakesIt()
		{
			// The granule position of the last Ogg page is the stream's length in sample frames.
			byte[] file = File.ReadAllBytes(ogg);
			int last = file.Length - 4;
			while (!(file[last] == 'O' && file[last + 1] == 'g' && file[last + 2] == 'g' && file[last + 3] == 'S'))
				last--;
			long frames = BitConverter.ToInt64(file, last + 6);

			object source = FromOgg("SoundSource");
			byte[] data = (byte[])Get(source, "SoundData");
			Assert.Equal(frames * 2 * 2, data.Length);

			int size;
			AL.GetBuffer((int)Get(source, "ALBuffer"), ALGetBufferi.Size, out size);
			Assert.Equal(data.Length, size);
		}

		[Fact]
		public void StreamedCopyGivesTheSameSamples()
		{
			byte[] data = (byte[])Get(FromOgg("SoundSource"), "SoundData");

			object streaming = FromOgg("StreamingSoundSource");
			object instance = streaming.GetType().GetMethod("Instantiate", Any).Invoke(streaming, null);
			MethodInfo fetch = instance.GetType().GetMethod("FetchData");
			var streamed = new MemoryStream();
			var segment = new byte[4096];
			int read;
			while ((read = (int)fetch.Invoke(instance, new object[] { segment, segment.Length })) > 0)
				streamed.Write(segment, 0, read);

			Assert.Equal(data, streamed.ToArray());
		}
	}
}
