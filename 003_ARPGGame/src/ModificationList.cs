using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using TiltedEngine;
using TiltedEngine.Drawing;
using TiltedEngine.Networking;

namespace ARPGGame
{
    /// <summary>
    /// The campaigns the game can play: every folder holding a levels.xml and every .hbm pack the
    /// level packer made, in one folder. A campaign's ID is a hash of its data, so the host and
    /// the players find the same campaign by it, and a downloaded pack keeps its ID.
    /// </summary>
    public class ModificationList
    {
        /// <summary>
        /// Size of one download part; the lobby's progress display counts in these.
        /// </summary>
        public const int PartSize = 102400;

        private string folder;
        private List<ModificationInfo> mods = new List<ModificationInfo>();
        private Dictionary<string, PartialModification> downloads = new Dictionary<string, PartialModification>();

        /// <summary>
        /// The first official campaign, else the first one found.
        /// </summary>
        public ModificationInfo DefaultMod { get { return mods.Find(m => m.Official) ?? (mods.Count > 0 ? mods[0] : null); } }
        public ModificationInfo CurrentMod;

        public ModificationList(string folder)
        {
            this.folder = folder;
            if (!Directory.Exists(folder))
                return;
            foreach (string dir in Directory.GetDirectories(folder))
                if (File.Exists(Path.Combine(dir, "levels.xml")))
                    mods.Add(Read(dir));
            foreach (string file in Directory.GetFiles(folder, "*.hbm"))
                mods.Add(Read(file));
        }

        /// <summary>
        /// Reads info.xml (name, description, lives) and the icon, from the folder or from the
        /// header of the pack, as ResourceContext skips it.
        /// </summary>
        public static ModificationInfo Read(string path)
        {
            byte[] info, icon, hashed;
            int size = -1;
            if (Directory.Exists(path))
            {
                info = File.ReadAllBytes(Path.Combine(path, "info.xml"));
                string iconFile = Path.Combine(path, "icon.png");
                icon = File.Exists(iconFile) ? File.ReadAllBytes(iconFile) : new byte[0];
                hashed = info.Concat(File.ReadAllBytes(Path.Combine(path, "levels.xml"))).ToArray();
            }
            else
            {
                hashed = File.ReadAllBytes(path);
                size = hashed.Length;
                using (BinaryReader reader = new BinaryReader(new MemoryStream(hashed)))
                {
                    // Magic and ModificationVersion, then info.xml and the icon, each after its
                    // length.
                    reader.ReadBytes(8);
                    info = reader.ReadBytes(reader.ReadInt32());
                    icon = reader.ReadBytes(reader.ReadInt32());
                }
            }

            SObject data = SValue.FromXMLDocument(XDocument.Load(new MemoryStream(info)).Root).GetObject();
            Texture2D iconTex = icon.Length == 0 ? null : new Texture2D(new Bitmap(new MemoryStream(icon)), path, true);
            string id = Convert.ToBase64String(MD5.Create().ComputeHash(hashed));
            return new ModificationInfo(id, path, size, data.Get("name").GetString(), data.Get("description").GetString(),
                iconTex, data.Get("lives").GetInteger());
        }

        /// <summary>
        /// Adds a campaign that is not in the folder, such as one the editor names; one already
        /// known is returned as it is.
        /// </summary>
        public ModificationInfo Add(string path)
        {
            ModificationInfo mod = Read(path);
            ModificationInfo known = GetModification(mod.ID);
            if (known != null)
                return known;
            mods.Add(mod);
            return mod;
        }

        public ModificationInfo GetModification(string id)
        {
            return mods.Find(m => m.ID == id);
        }

        public IList<ModificationInfo> GetModifications()
        {
            return mods;
        }

        /// <summary>
        /// The size in bytes, or -1 when it is not known yet.
        /// </summary>
        public int GetModSize(string id)
        {
            PartialModification download;
            if (downloads.TryGetValue(id, out download))
                return download.TotalSize > 0 ? download.TotalSize : -1;
            ModificationInfo mod = GetModification(id);
            return mod == null ? -1 : mod.Size;
        }

        /// <summary>
        /// Returns the part to ask the host for first.
        /// </summary>
        public int StartDownload(string id, string fileName)
        {
            downloads[id] = new PartialModification(id, fileName);
            return 0;
        }

        /// <summary>
        /// Takes the next part of a download: 0 when more are to come, 1 when the campaign is
        /// complete and saved, -1 for a part that was not asked for.
        /// </summary>
        public int SetModificationData(string id, int part, int totalSize, byte[] data)
        {
            PartialModification download;
            if (!downloads.TryGetValue(id, out download) || download.Part != part)
                return -1;

            download.TotalSize = totalSize;
            download.Data.Write(data, 0, data.Length);
            download.Part++;
            if (download.Data.Length < totalSize)
                return 0;

            downloads.Remove(id);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, Path.GetFileName(download.FileName));
            File.WriteAllBytes(path, download.Data.ToArray());
            mods.Add(Read(path));
            return 1;
        }

        /// <summary>
        /// Sends one part of a pack to a player downloading it. Folders are not sent.
        /// </summary>
        public void SendModPart(int peerId, string id, int part)
        {
            ModificationInfo mod = GetModification(id);
            if (mod == null || !File.Exists(mod.Path))
                return;

            byte[] all = File.ReadAllBytes(mod.Path);
            int offset = part * PartSize;
            if (offset >= all.Length)
                return;
            byte[] data = new byte[Math.Min(PartSize, all.Length - offset)];
            Array.Copy(all, offset, data, 0, data.Length);
            Network.SendToPeer(peerId, "SupplyCampaignData", id, part, all.Length, data);
        }
    }
}
