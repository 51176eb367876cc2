/*
 * Describes one kind of doodad and stamps out world instances of it. Produce builds a WorldDoodad
 * from the shared settings and gives each instance its own state dictionary and Copy results of
 * the sprites. It also links the instance back to this type as its producer. NeedsSync and
 * ToString derive further data from the stored settings.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using System.IO;

namespace TiltedEngine.WorldObjects.WorldObjectProducers
{
    public class DoodadType : IWorldItemProducer
    {
        /// <summary>
        /// Shared by all types, so switching it changes how every type prints.
        /// </summary>
        public static bool ShortNames = false;
        private string name;

        public string Name { get { return name; } }
        public Sprite Sprite { get; private set; }
        public int DefaultLayer { get; private set; }
        public ShadowShape[] Shadows { get; private set; }
        public CollisionModel CollisionModel { get; private set; }
        public string DefaultState { get; private set; }
        public Dictionary<string, Sprite> States { get; private set; }
        public List<Tuple<string, string>> Transitions { get; private set; }
        public Light Light { get; private set; }
        public bool AO { get; private set; }
        public float AOOrigin { get; private set; }
        public float AOBias { get; private set; }
        public Sprite MinimapSprite { get; private set; }

        public bool NeedsSync
        {
            get
            {
                // Only a non-static collision model makes a type need syncing, and a type without
                // collision never does.
                if (CollisionModel == null)
                {
                    return false;
                }
                else
                {
                    return !CollisionModel.IsStatic;
                }
            }
        }

        public DoodadType(string name, Sprite sprite, int defaultLayer, ShadowShape[] shadows, CollisionModel collision, string defaultState, Dictionary<string, Sprite> states, List<Tuple<string, string>> transitions, Light light, bool ao, float aoOrigin, float aoBias, Sprite minimapSprite)
        {
            this.name = name;
            this.Sprite = sprite;
            this.DefaultLayer = defaultLayer;
            this.Shadows = shadows;
            this.CollisionModel = collision;
            this.DefaultState = defaultState;
            this.States = states;
            this.Transitions = transitions;
            this.Light = light;
            this.AO = ao;
            this.AOOrigin = aoOrigin;
            this.AOBias = aoBias;
            this.MinimapSprite = minimapSprite;
        }

        public override string ToString()
        {
            if (ShortNames)
            {
                // Strips directory and extension, so a name such as doodads/tree.png prints as
                // tree.
                return Path.GetFileNameWithoutExtension(Name);
            }
            else
            {
                return Name;
            }
        }

        public WorldObject Produce(Vector2 pos)
        {
            Dictionary<string, Sprite> _states = new Dictionary<string, Sprite>();

            // A null States gives the instance an empty dictionary rather than null.
            if (States != null)
            {
                foreach (var item in States)
                {
                    _states.Add(item.Key, item.Value.Copy());
                }
            }

            // CollisionModel, Shadows, Transitions and Light are passed on without calling Copy.
            return new WorldDoodad(Sprite.Copy(), DefaultLayer, CollisionModel, Shadows, DefaultState, _states, Transitions, Light) { Position = pos, Producer = this };
        }
    }
}
