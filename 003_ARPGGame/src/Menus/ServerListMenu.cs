/*
 * Lists game servers fetched from the master server in thirteen fixed slot widgets, scrolled
 * through by a ScrollWidget. allServers holds the full fetched list and slots holds the part
 * currently on screen; RefreshSlots rebuilds that window from the scroll position and clears
 * focus. Focusing a slot shows its map's name and icon, and joining copies its address to
 * LobbyMenu and opens the lobby. The menu's XML binds buttons to the names resolved in
 * GetFunction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using TiltedEngine;
using ARPGGame.GUI;

namespace ARPGGame.Menus
{
    public class ServerListMenu : GameMenu
    {
        #region members

        /// <summary>
        /// Must match the slot0..slot12 widgets in the XML and the join and focus cases in
        /// GetFunction.
        /// </summary>
        const int SERVER_COUNT = 13;

        private ScrollWidget scrollWidget;
        private Widget[] slotWidgets;
        private ServerSlot[] slots;
        private List<ServerSlot> allServers;
        /// <summary>
        /// Index of the focused on-screen slot, or -1 when none is focused.
        /// </summary>
        private int focusedSlot;
        #endregion

        #region constructor and loading

        public ServerListMenu(GameBase gameBase, ResourceBank resBank)
            : base(gameBase)
        {
            allServers = new List<ServerSlot>();
            LoadRealData();
            LoadGUI(new GUILoader(resBank, this), resBank);
        }

        public override void LoadGUI(GUILoader loader, ResourceBank resBank)
        {
            this.Document = loader.LoadGUI(resBank.Context.LoadXML("menus/gui/server-list.xml", new ErrorLogger()), this.game.Width / GameMenu.MenuScale, this.game.Height / GameMenu.MenuScale);
            this.scrollWidget = (ScrollWidget)this.Document.GetWidget("scroll");

            this.slotWidgets = new Widget[SERVER_COUNT];
            for (int i = 0; i < slotWidgets.Length; i++)
            {
                this.slotWidgets[i] = Document.GetWidget("slot" + i);
            }
            // Fills the slots from whatever allServers holds now and hides the rest.
            RefreshSlots();
        }

        public override void Back()
        {
            game.CloseMenu(MenuType.SERVER_LIST);
        }

        /// <summary>
        /// An empty id hides the level panel. Any other id not in the mod list shows the panel with
        /// the err.missing text. A known id shows its name and, if it has one, its icon.
        /// </summary>
        public void SetLevel(string id)
        {
            ModificationInfo info = game.modList.GetModification(id);
            if (info == null)
            {
                Document.GetWidget("level-info").Visible = (id != "");
                ((TextWidget)Document.GetWidget("level")).SetText(LanguageManager.Get("err.missing"));
                Document.GetWidget("image").Visible = false;
                return;
            }

            Document.GetWidget("level-info").Visible = true;
            ((TextWidget)Document.GetWidget("level")).SetText(info.Name);

            if (info.Icon != null)
            {
                SpriteWidget widget = (SpriteWidget)Document.GetWidget("image");
                widget.Visible = true;

                // The icon is wrapped in a one-frame sprite covering the 80x60 rectangle at its
                // origin.
                Sprite icon = new Sprite(info.Icon, new SpriteFrames(
                    new Tuple<int, Point, Rectangle>(100, Point.Empty, new Rectangle(0, 0, 80, 60))
                ));

                widget.SetSprite(icon);
            }
            else
                Document.GetWidget("image").Visible = false;
        }

        #endregion

        #region online logic

        public void RefreshSlots()
        {
            // The window holds at most one entry per slot widget.
            slots = new ServerSlot[Math.Min(slotWidgets.Length, allServers.Count)];

            // Updating NumItems lets the scroll widget clamp against the current list length.
            scrollWidget.NumItems = allServers.Count;

            int slotCtr = 0;
            for (; slotCtr < slots.Length; slotCtr++)
            {
                // Slots map to list entries offset by the scroll position: with 20 servers
                // scrolled to 7, slot 0 shows server 7 and slot 12 shows server 19.
                ServerSlot newSlot = allServers[slotCtr + scrollWidget.ScrollPosition];
                this.slots[slotCtr] = newSlot;
                Widget widget = Document.GetWidget("slot" + slotCtr);
                widget.Visible = true;
                ((TextWidget)widget.GetWidget("name")).SetText(newSlot.Name);
                ((TextWidget)widget.GetWidget("players")).SetText(newSlot.NumPlayers.ToString());
                ((TextWidget)widget.GetWidget("ping")).SetText(newSlot.Ping == -1 ? "?" : newSlot.Ping.ToString());
            }

            for (; slotCtr < slotWidgets.Length; slotCtr++)
            {
                Document.GetWidget("slot" + slotCtr).Visible = false;
            }

            // Focus is cleared because the slot contents have changed; the scroll handler restores
            // it.
            focusedSlot = -1;
            SetLevel("");
        }

        private void Join(int slot)
        {
            // The address is set through a static field on LobbyMenu before the lobby menu opens.
            LobbyMenu.iHost = slots[slot].IP;
            game.SetMenu(MenuType.LOBBY, false, false, 4);
        }

        private void Focus(int slot, bool focus)
        {
            // Focus is taken only for filled slots. Losing focus clears the panel only if that
            // slot was the focused one, so an unfocus that arrives after another slot gained focus
            // leaves the new focus alone.
            if (focus && slot < slots.Length)
            {
                focusedSlot = slot;
                SetLevel(slots[slot].Map);
            }
            else if (focusedSlot == slot)
            {
                focusedSlot = -1;
                SetLevel("");
            }
        }

        public override System.Action<Widget> GetFunction(string name)
        {
            switch (name)
            {
                case "back": return new System.Action<Widget>(a => this.Back());
                // Refetches the list; the display updates when the fetch callback runs.
                case "refresh": return new System.Action<Widget>((a) => LoadRealData());
                case "join0": return new System.Action<Widget>((a) => Join(0));
                case "join1": return new System.Action<Widget>((a) => Join(1));
                case "join2": return new System.Action<Widget>((a) => Join(2));
                case "join3": return new System.Action<Widget>((a) => Join(3));
                case "join4": return new System.Action<Widget>((a) => Join(4));
                case "join5": return new System.Action<Widget>((a) => Join(5));
                case "join6": return new System.Action<Widget>((a) => Join(6));
                case "join7": return new System.Action<Widget>((a) => Join(7));
                case "join8": return new System.Action<Widget>((a) => Join(8));
                case "join9": return new System.Action<Widget>((a) => Join(9));
                case "join10": return new System.Action<Widget>((a) => Join(10));
                case "join11": return new System.Action<Widget>((a) => Join(11));
                case "join12": return new System.Action<Widget>((a) => Join(12));
                case "focus0": return new Action<Widget>((w) => Focus(0, w.HasFocus));
                case "focus1": return new Action<Widget>((w) => Focus(1, w.HasFocus));
                case "focus2": return new Action<Widget>((w) => Focus(2, w.HasFocus));
                case "focus3": return new Action<Widget>((w) => Focus(3, w.HasFocus));
                case "focus4": return new Action<Widget>((w) => Focus(4, w.HasFocus));
                case "focus5": return new Action<Widget>((w) => Focus(5, w.HasFocus));
                case "focus6": return new Action<Widget>((w) => Focus(6, w.HasFocus));
                case "focus7": return new Action<Widget>((w) => Focus(7, w.HasFocus));
                case "focus8": return new Action<Widget>((w) => Focus(8, w.HasFocus));
                case "focus9": return new Action<Widget>((w) => Focus(9, w.HasFocus));
                case "focus10": return new Action<Widget>((w) => Focus(10, w.HasFocus));
                case "focus11": return new Action<Widget>((w) => Focus(11, w.HasFocus));
                case "focus12": return new Action<Widget>((w) => Focus(12, w.HasFocus));
                case "scroll":
                    return new System.Action<Widget>((a) =>
                    {
                        // RefreshSlots resets focusedSlot, so the index is kept and reapplied to
                        // the same on-screen slot, which now shows a different server.
                        int fs = this.focusedSlot;
                        RefreshSlots();
                        if (fs != -1)
                            Focus(fs, true);
                    });
            }

            return null;
        }

        private void LoadRealData()
        {
            // Replaces the whole list with the fetched servers and redraws the slots.
            Action<IEnumerable<ServerSlot>> callback = (servers) =>
                {
                    allServers.Clear();
                    allServers.AddRange(servers);
                    RefreshSlots();
                };

            MasterServerCommunicator.FetchGames(callback);
        }
        #endregion
    }

    /// <summary>
    /// One server entry as shown in the list. Ping is volatile, so its reads and writes are not
    /// cached or reordered across threads.
    /// </summary>
    class ServerSlot
    {
        public string IP;
        public string Name;
        public string Host;
        public string Map;
        public int NumPlayers;
        public volatile int Ping;
    }
}
