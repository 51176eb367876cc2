/*
 * Shows a load-game menu with seven slot widgets, filled from the file names in the "saves"
 * directory and offset by the scroll widget's position. GetFunction maps GUI action names to
 * delegates: load actions pass the slot's name to game.LoadGame, focus actions track focusedSlot,
 * and scroll refills the slots while keeping focus. LoadGUI must run before any delegate fires,
 * since RefreshSlots needs the widgets and fills saves.
 */
using System;
using System.IO;
using TiltedEngine;
using ARPGGame.GUI;

namespace ARPGGame.Menus
{
	public class LoadMenu : GameMenu
	{
		private ScrollWidget scrollWidget;
		private TextWidget descWidget;
		private int focusedSlot;
		private string[] saves;

		public LoadMenu(GameBase gameBase, ResourceBank resBank)
			: base(gameBase, resBank)
		{
		}

		public override void LoadGUI(GUILoader loader, ResourceBank resBank)
		{
			Document = loader.LoadGUI(resBank.Context.LoadXML("menus/gui/load.xml", new ErrorLogger()), game.Width / MenuScale, game.Height / MenuScale);
			
			descWidget = (TextWidget)Document.GetWidget("desc");
			scrollWidget = (ScrollWidget)Document.GetWidget("scroll");
			
			RefreshSlots();
		}

		public override void Back()
		{
			game.CloseMenu(MenuType.LOAD);
		}

		private void RefreshSlots()
		{
			int i = 0;
			
			if (Directory.Exists("saves"))
			{
				string[] allSaveFiles = Directory.GetFiles("saves");
				// At most seven names fit, but NumItems gets the full file count so scrolling
				// covers every file; with 10 files and ScrollPosition 3, slots 0 to 6 show files 3
				// to 9.
				saves = new string[Math.Min(7, allSaveFiles.Length)];
				
				scrollWidget.NumItems = allSaveFiles.Length;
				
				for (; i < saves.Length; i++)
				{
					saves[i] = Path.GetFileNameWithoutExtension(allSaveFiles[i + scrollWidget.ScrollPosition]);
					
					Widget slot = Document.GetWidget("slot" + i);
					slot.Visible = true;
					
					TextWidget title = (TextWidget)slot.GetWidget("name");
					title.SetText(saves[i]);
				}
			}
			
			// i carries on from the number of filled slots, so only empty slots are hidden;
			// without the directory all seven are hidden.
			for (; i < 7; i++)
			{
				Document.GetWidget("slot" + i).Visible = false;
			}
			
			// Slot contents may have shifted, so the recorded focus is cleared.
			focusedSlot = -1;
			descWidget.SetText("");
		}

		private void Load(int slot)
		{
			if (saves.Length <= slot)
				return;
			
			game.LoadGame(saves[slot]);
			RefreshSlots();
			
			Focus(slot, true);
		}

		private void Focus(int slot, bool focus)
		{
			// Focus is cleared only when the slot losing focus is the recorded one, so a later
			// focus on another slot is not wiped.
			if (focus && slot < saves.Length)
			{
				focusedSlot = slot;
				descWidget.SetText("");
			}
			else if (focusedSlot == slot)
			{
				focusedSlot = -1;
				descWidget.SetText("");
			}
		}

		public override Action<Widget> GetFunction(string name)
		{
			switch (name)
			{
				case "close":
					return delegate(Widget a) { Back(); };
				case "load0":
					return delegate(Widget a) { Load(0); };
				case "load1":
					return delegate(Widget a) { Load(1); };
				case "load2":
					return delegate(Widget a) { Load(2); };
				case "load3":
					return delegate(Widget a) { Load(3); };
				case "load4":
					return delegate(Widget a) { Load(4); };
				case "load5":
					return delegate(Widget a) { Load(5); };
				case "load6":
					return delegate(Widget a) { Load(6); };
				case "focus0":
					return delegate(Widget w) { Focus(0, w.HasFocus); };
				case "focus1":
					return delegate(Widget w) { Focus(1, w.HasFocus); };
				case "focus2":
					return delegate(Widget w) { Focus(2, w.HasFocus); };
				case "focus3":
					return delegate(Widget w) { Focus(3, w.HasFocus); };
				case "focus4":
					return delegate(Widget w) { Focus(4, w.HasFocus); };
				case "focus5":
					return delegate(Widget w) { Focus(5, w.HasFocus); };
				case "focus6":
					return delegate(Widget w) { Focus(6, w.HasFocus); };
				case "scroll":
					return delegate(Widget a) {
						// RefreshSlots sets focusedSlot to -1, so it is saved first and re-applied
						// afterwards.
						int focused = focusedSlot;
						RefreshSlots();
						
						if (focused != -1)
							Focus(focused, true);
					};
				
				default:
					// Unknown names give no action.
					return null;
			}
		}
	}
}
