/*
 * Keyboard filter for the editor: it sees each key message before the form does, records which
 * keys are up or down in a shared table, and turns key presses made in the game view into editor
 * commands. Outside Clear, PreFilterMessage is the only writer of KeyTable, and the IsXPressed
 * queries read it, so modifier checks reflect the last key-down or key-up seen. A key press is
 * acted on only while the game view has focus, and returning true stops the message from reaching
 * the form.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace TiltedEditor
{    
    public class KeyMessageFilter : IMessageFilter
    {
        /// <summary>
        /// Win32 message ids; the SYS variants arrive while Alt is held, so both pairs are handled
        /// alike.
        /// </summary>
        const int WM_KEYDOWN = 0x0100;
        const int WM_KEYUP = 0x0101;
        const int WM_SYSKEYDOWN = 0x0104;
        const int WM_SYSKEYUP = 0x0105;

        /// <summary>
        /// Last known up/down state per key; a key never seen reads as not pressed through
        /// IsKeyPressed, and entries stay until Clear.
        /// </summary>
        public Dictionary<Keys, bool> KeyTable { get; private set; }

        public KeyMessageFilter()
        {
            KeyTable = new Dictionary<Keys, bool>();
        }

        public bool IsAltPressed()
        {
            return IsKeyPressed(Keys.Menu);
        }

        public bool IsCtrlPressed()
        {
            // Caps Lock counts as Ctrl here, so either key enables the Ctrl bindings below.
            return IsKeyPressed(Keys.ControlKey) || IsKeyPressed(Keys.Capital);
        }

        public bool IsKeyPressed(Keys k)
        {
            bool value;
            if (KeyTable.TryGetValue(k, out value))
                return value;
            return false;
        }

        public void Clear()
        {
            KeyTable.Clear();
        }

        public bool PreFilterMessage(ref Message m)
        {
            // WParam carries the virtual-key code; going through Int64 and an unchecked cast keeps
            // this working when the pointer is 64 bits wide.
            Keys key = (Keys)unchecked((int)m.WParam.ToInt64());
            // Key-ups are recorded before the focus check, so a key released while another control
            // has focus does not stay marked as down.
            if (m.Msg == WM_KEYUP ||
                m.Msg == WM_SYSKEYUP)
            {
                KeyTable[key] = false;
            }

            // Without game-view focus nothing is captured and key-downs are not recorded, so
            // normal form input is left alone.
            if (!TiltedEditorForm.Instance.gameView.Focused)
                return false;

            if (m.Msg == WM_KEYDOWN ||
                m.Msg == WM_SYSKEYDOWN)
            {
                KeyTable[key] = true;

                // Becomes the return value: true swallows the key, false lets the form handle it.
                bool capture = true;
                TiltedEditorForm editor = TiltedEditorForm.Instance;

                // Modifiers are read after the current key is stored, so pressing Shift itself is
                // already in the table here.
                bool ctrl = IsCtrlPressed();
                bool alt = IsAltPressed();
                bool shift = IsKeyPressed(Keys.ShiftKey);

                // Step size: Shift+Alt gives 100, Alt 25, Shift 5, none 1; for example Alt+Left
                // calls Nudge(-25, 0).
                int nudge = shift && alt ? 100 : alt ? 25 : shift ? 5 : 1;
                
                // Arrows, H, End, Home and Z are checked before the modifier branches, so they
                // also work with Alt held; Ctrl+Z skips the camera case and reaches the Ctrl
                // branch, where it is not captured.
                if (key == Keys.Up)
                {
                    editor.Nudge(0, -nudge);
                }
                else if (key == Keys.Down)
                {
                    editor.Nudge(0, nudge);
                }
                else if (key == Keys.Left)
                {
                    editor.Nudge(-nudge, 0);
                }
                else if (key == Keys.Right)
                {
                    editor.Nudge(nudge, 0);
                }
                else if (key == Keys.H)
                {
                    // Shift+H shows all objects and plain H hides; the menu handlers are called
                    // directly with a null sender and args.
                    if (shift)
                        editor.showAllObjectsToolStripMenuItem_Click(null, null);
                    else
                    {
                        editor.hideObjectToolStripMenuItem_Click(null, null);
                    }
                }
                else if (key == Keys.End)
                {
                    editor.StepNext(ctrl);
                }
                else if (key == Keys.Home)
                {
                    editor.StepPrev(ctrl);
                }
                else if (key == Keys.Z && !ctrl)
                {
                    editor.CenterCameraOnSelection();
                }
                else if (ctrl)
                {
                    // Ctrl+digit picks layer 5 × digit − 10: Ctrl+0 gives −10, Ctrl+2 gives 0,
                    // Ctrl+9 gives 35.
                    if (key == Keys.NumPad0 || key == Keys.D0)
                    {
                        editor.gameView.SetLayer(-10);
                    }
                    else if (key == Keys.NumPad1 || key == Keys.D1)
                    {
                        editor.gameView.SetLayer(-5);
                    }
                    else if (key == Keys.NumPad2 || key == Keys.D2)
                    {
                        editor.gameView.SetLayer(0);
                    }
                    else if (key == Keys.NumPad3 || key == Keys.D3)
                    {
                        editor.gameView.SetLayer(5);
                    }
                    else if (key == Keys.NumPad4 || key == Keys.D4)
                    {
                        editor.gameView.SetLayer(10);
                    }
                    else if (key == Keys.NumPad5 || key == Keys.D5)
                    {
                        editor.gameView.SetLayer(15);
                    }
                    else if (key == Keys.NumPad6 || key == Keys.D6)
                    {
                        editor.gameView.SetLayer(20);
                    }
                    else if (key == Keys.NumPad7 || key == Keys.D7)
                    {
                        editor.gameView.SetLayer(25);
                    }
                    else if (key == Keys.NumPad8 || key == Keys.D8)
                    {
                        editor.gameView.SetLayer(30);
                    }
                    else if (key == Keys.NumPad9 || key == Keys.D9)
                    {
                        editor.gameView.SetLayer(35);
                    }
                    else
                    {
                        capture = false;
                    }
                }
                else if (!alt)
                {
                    // Without modifiers, 0 toggles the grid and 1 to 8 set a grid size that
                    // doubles per digit from 0.125 to 16; 9 has no binding here and falls to the
                    // final else.
                    if (key == Keys.Delete)
                    {
                        editor.gameView.Delete();
                    }
                    else if (key == Keys.NumPad0 || key == Keys.D0)
                    {
                        editor.showGridToolStripMenuItem.Checked = !editor.showGridToolStripMenuItem.Checked;
                    }
                    else if (key == Keys.NumPad1 || key == Keys.D1)
                    {
                        editor.SetGridSize(0.125f);
                    }
                    else if (key == Keys.NumPad2 || key == Keys.D2)
                    {
                        editor.SetGridSize(0.25f);
                    }
                    else if (key == Keys.NumPad3 || key == Keys.D3)
                    {
                        editor.SetGridSize(0.5f);
                    }
                    else if (key == Keys.NumPad4 || key == Keys.D4)
                    {
                        editor.SetGridSize(1f);
                    }
                    else if (key == Keys.NumPad5 || key == Keys.D5)
                    {
                        editor.SetGridSize(2f);
                    }
                    else if (key == Keys.NumPad6 || key == Keys.D6)
                    {
                        editor.SetGridSize(4f);
                    }
                    else if (key == Keys.NumPad7 || key == Keys.D7)
                    {
                        editor.SetGridSize(8f);
                    }
                    else if (key == Keys.NumPad8 || key == Keys.D8)
                    {
                        editor.SetGridSize(16f);
                    }
                    else if (key == Keys.Add)
                    {
                        editor.gameView.ZoomIn();
                    }
                    else if (key == Keys.Subtract)
                    {
                        editor.gameView.ZoomOut();
                    }
                    else
                    {
                        // The camera polls W, A, S and D itself; they are kept from the form, where
                        // Mono takes a plain letter as a menu mnemonic (S would open Show).
                        capture = key == Keys.W || key == Keys.A || key == Keys.S || key == Keys.D;
                    }
                }
                else
                {
                    // Alt with any key not handled above passes through to the form.
                    capture = false;
                }

                return capture;
            }

            return false;
        }

    }
}
