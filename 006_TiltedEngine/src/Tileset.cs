using OpenTK.Graphics.OpenGL;
using OpenTK;

namespace TiltedEngine
{
    /// <summary>
    /// A named set of tile and border sprites.
    /// </summary>
    public class Tileset
    {
        /// <summary>
        /// The name of this tileset.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The tile sprites of this tileset.
        /// </summary>
        public Sprite[] Tiles { get; private set; }

        /// <summary>
        /// The level of this tileset - layer 0 is reserved to "default".
        /// </summary>
        public int Level { get; private set; }

        /// <summary>
        /// Is this an isometric tileset.
        /// </summary>
        public bool Isometric { get; private set; }

        /// <summary>
        /// All border edges, indexed by direction.
        /// </summary>
        public Sprite[] Borders { get; private set; }

        /// <summary>
        /// Initializes a new instance of the Tileset class.
        /// </summary>
        public Tileset(int level, string name, bool isometric, Sprite[] tiles, Sprite[] borders)
        {
            // The arrays are stored as given, not copied, so later changes by the caller show
            // through Tiles and Borders.
            this.Level = level;
            this.Name = name;
            this.Tiles = tiles;
            this.Isometric = isometric;
            this.Borders = borders;
        }

        public override string ToString()
        {
            // A global DoodadType switch decides whether tilesets are shown by their file name
            // without folder or extension, or by the full name.
            if (WorldObjects.WorldObjectProducers.DoodadType.ShortNames)
                return System.IO.Path.GetFileNameWithoutExtension(this.Name);
            return this.Name;
        }
    }
}
