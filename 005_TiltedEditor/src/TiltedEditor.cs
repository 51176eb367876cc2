/*
 * Shared editor data types: a selectable item paired with its owning layer, startup settings, and
 * the mouse state passed to layer Update and OnDraw.
 */
using System;
using System.Windows.Forms;
using TiltedEngine;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System.Drawing;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using TiltedEditor.Layers;

namespace TiltedEditor
{
    public class SelectableObject
    {
        public readonly EditorLayer Layer;
        public readonly object Object;
        public SelectableObject(EditorLayer layer, object obj)
        {
            Layer = layer;
            Object = obj;
        }

        /// <summary>
        /// The text is the wrapped object's own ToString; the layer is not part of it.
        /// </summary>
        public override string ToString()
        {
            return Object.ToString();
        }
    }

    public class TiltedEditorSettings
    {
        public string[] GameEvents;
        public string GameExe;
        public Type ScriptNodeTypeCollection;
        public InfoTextFunc InfoTextFunc;
        public string AssetPath;
    }

    public class MouseEditorState
    {
        public System.Drawing.Point Pos;
        /// <summary>
        /// World-space cursor position that layers compare with a press position, as LightingLayer
        /// does for its drag box.
        /// </summary>
        public Vector2 WorldPos;
        public bool LeftDown, RightDown;
        public bool LeftPress, RightPress;
        public bool LeftRelease, RightRelease;
        public float WheelDelta;
    }

}
