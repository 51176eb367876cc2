/*
 * Internal enum naming the options menu's states: Main, sub-pages such as Graphics, Sound and
 * Controls, and the Rebind, Bind and PostProcess steps.
 */
using System.Drawing;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Input;
using TiltedEngine;
using TiltedEngine.BitmapText;

namespace ARPGGame.Menus
{
    enum OptionsState
    {
        Main,
        Game,
        Graphics,
        Sound,
        Controls,
        Resolution,
        Rebind,
        Bind,
        PostProcess
    }
}
