/*
 * Pairs two textures as one unordered key, so swapping the constructor arguments gives the same
 * fields and hash.
 */
namespace TiltedEngine.Drawing
{
	/// <summary>
	/// Represents an entry in the texture switch graph.
	/// </summary>
	internal struct TextureSwitchEntry
	{
		public readonly Texture2D Texture1, Texture2;

		public TextureSwitchEntry(Texture2D a, Texture2D b)
		{
			// Ordering by GL id makes (a, b) and (b, a) identical.
			if (a.GLId < b.GLId)
			{
				Texture1 = a; Texture2 = b;
			}
			else
			{
				Texture1 = b; Texture2 = a;
			}
		}

		public override int GetHashCode()
		{
			return (int)Texture1.GLId * 378551 + (int)Texture2.GLId * 63689;
		}

		public override string ToString()
		{
			return Texture1.Name + " <-> " + Texture2.Name;
		}
	}
}
