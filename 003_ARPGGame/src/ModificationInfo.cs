/*
 * Holds read-only descriptive data for a modification: identifier, path, size, name, description,
 * icon and starting lives. The constructor copies each argument into its field. It then sets
 * Official by comparing the identifier against three fixed strings. Any other identifier,
 * including null, yields false.
 */
using TiltedEngine.Drawing;
using TiltedEngine;

namespace ARPGGame
{
    public class ModificationInfo
    {
        public readonly string ID;
        public readonly string Path;
        public readonly int Size;
        public readonly string Name;
        public readonly string Description;
        public readonly Texture2D Icon;
        public readonly int StartLives;
        public readonly bool Official;

        public ModificationInfo(string id, string path, int size, string name, string desc, Texture2D icon, int startLives)
        {
            this.ID = id;
            this.Path = path;
            this.Size = size;
            this.Name = name;
            this.Description = desc;
            this.Icon = icon;
            this.StartLives = startLives;

            //Check if official (determined by 3 base HW episodes)
            if (id == "sUZ7/4C+exSKtPCmr/OpTg==" || id == "EPA9mAYjd1Hp+O2pliUdDg==" || id == "Ji4PCTaLZvsIg+9kyx5DqQ==")
            {
                // The comparison is exact and case-sensitive, and the readonly field cannot change
                // after construction.
                this.Official = true;
            }
            else
            {
                this.Official = false;
            }
        }
    }
}
