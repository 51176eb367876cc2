/*
 * Registry of every script node producer, keyed by each producer's Name, with each given an icon
 * cut from a shared atlas and a category colour. The constructor registers all built-in types.
 * GetType and GetTypes then serve lookups by name and enumeration.
 */
using System;
using System.Collections.Generic;
using TiltedEngine.Drawing;
using System.Drawing;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class ScriptNodeTypeCollection
    {

        private Dictionary<string, BaseScriptProducer> types;
        private Texture2D icons;

        public ScriptNodeTypeCollection(Texture2D icons, ResourceBank res)
        {
            this.types = new Dictionary<string, BaseScriptProducer>();
            this.icons = icons;
            // One colour per category of node, shared by several producers.
            Color trigger = Color.Chocolate; 
            Color flagColor = Color.LightSteelBlue;
            Color flagColorEntity = Color.PaleGoldenrod;
            Color path = Color.DarkSeaGreen;
            Color danger = Color.Red;
            Color sound = Color.MediumOrchid;

            AddType(new GlobalEventTriggerProducer(GetScriptNodeIcon(12, 1), trigger));
            AddType(new ObjectEventTriggerProducer(GetScriptNodeIcon(1, 2), trigger));
            AddType(new AreaTriggerProducer(GetScriptNodeIcon(12, 5), trigger));
            AddType(new TimerTriggerProducer(GetScriptNodeIcon(3, 0), trigger));

            AddType(new ScriptLinkProducer(GetScriptNodeIcon(13, 4), flagColor));
            AddType(new CounterProducer(GetScriptNodeIcon(10, 6), flagColor));
            AddType(new IncrementCounterProducer(GetScriptNodeIcon(0, 7), flagColor));

            AddType(new ToggleElementProducer(GetScriptNodeIcon(11, 11), flagColorEntity));
            AddType(new TogglePhysicsProducer(GetScriptNodeIcon(8, 0), flagColorEntity));
            AddType(new HideObjectProducer(GetScriptNodeIcon(7, 9), flagColorEntity));

            AddType(new PathNodeProducer(GetScriptNodeIcon(7, 2), path));
            AddType(new RectangleShapeProducer(GetScriptNodeIcon(12, 3), path));
            AddType(new CircleShapeProducer(GetScriptNodeIcon(13, 7), path));

            AddType(new DangerAreaProducer(GetScriptNodeIcon(0, 3), danger));

            AddType(new SpawnObjectProducer(GetScriptNodeIcon(13, 0), flagColorEntity, res));
            AddType(new DestroyObjectProducer(GetScriptNodeIcon(8, 3), danger));
            AddType(new ChangeDoodadStateProducer(GetScriptNodeIcon(9, 11), flagColorEntity));

            AddType(new PlaySoundProducer(GetScriptNodeIcon(0, 4), flagColorEntity, res));
            AddType(new StopSoundProducer(GetScriptNodeIcon(2, 4), flagColorEntity));

            AddType(new PlayMusicProducer(GetScriptNodeIcon(0, 4), sound, res));
            AddType(new PlayEffectProducer(GetScriptNodeIcon(11, 1), sound, res));

            AddType(new RandomProducer(GetScriptNodeIcon(7, 9), danger));

            AddType(new SetGlobalFlagProducer(GetScriptNodeIcon(4, 1), path));
            AddType(new CheckGlobalFlagProducer(GetScriptNodeIcon(4, 1), flagColor));

            AddType(new VariableProducer(GetScriptNodeIcon(0, 12), path));
            AddType(new ChangeVariableProducer(GetScriptNodeIcon(1, 12), flagColor));
            AddType(new CheckVariableProducer(GetScriptNodeIcon(2, 12), flagColor));

            AddType(new AddParallaxLayerProducer(GetScriptNodeIcon(2, 9), sound, res));
            AddType(new RemoveParallaxLayerProducer(GetScriptNodeIcon(2, 9), danger));
        }

        /// <summary>
        /// Dictionary.Add throws if two producers report the same Name, so names must be unique.
        /// </summary>
        protected void AddType(BaseScriptProducer type)
        {
            types.Add(type.Name, type);
        }

        /// <summary>
        /// Cuts a 43x43 cell from the icon atlas at grid position (x, y), for example (12, 1) gives
        /// the rectangle (516, 43, 43, 43). Its origin is (21, 21) and its scale 0.03125, which is
        /// 1/32.
        /// </summary>
        protected Sprite GetScriptNodeIcon(int x, int y)
        {
            return new Sprite(icons, new SpriteFrames(
                new Tuple<int, Point, Rectangle>(100, new Point(21, 21), new Rectangle(x * 43, y * 43, 43, 43))),
                    0.03125f, false);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unregistered name.
        /// </summary>
        public BaseScriptProducer GetType(string name)
        {
            return types[name];
        }

        /// <summary>
        /// A live view of the dictionary's values, not a copy.
        /// </summary>
        public Dictionary<string, BaseScriptProducer>.ValueCollection GetTypes()
        {
            return types.Values;
        }

    }
}
