/*
 * Loads the XML resource definitions listed by the ResourceContext into named registries of
 * textures, doodads, tilesets, actors, items, projectiles, fonts, sounds, music and sprites, and
 * serves lookups by name. LoadResources empties every registry and passes each listed .xml file to
 * LoadXML, which picks a loader from the root element's name. Each loader reads its element tree,
 * reports content problems such as missing elements or bad counts to a shared ErrorLogger, and
 * then returns null or carries on. Entity loaders share helpers for sprites, lights, polygons,
 * collision and behavior, and they load whole sprite or sound banks on demand when a minimap or
 * hit-sound refers to them, so the registries also act as caches that return entries already
 * built. Sprite, sound and music ids take the form "file" or "file:name", and pixel lengths are
 * multiplied by a sprite's scale to get world units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using TiltedEngine.Audio;
using System.Drawing;
using OpenTK;
using System.Globalization;
using System.IO;
using TiltedEngine.BitmapText;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using TiltedEngine.Drawing;

namespace TiltedEngine
{
    /// <summary>
    /// Owns every loaded resource for one load pass. Nothing is loaded until LoadResources runs,
    /// and a second call throws away everything built before it.
    /// </summary>
    public class ResourceBank
    {
        /// <summary>
        /// Passed unchanged into each ActorType, ItemType and ProjectileType so that they can build
        /// their behaviors later.
        /// </summary>
        IWorldObjectBehaviorFactory objBehaviorFactory;
        /// <summary>
        /// Keyed by the texture name given to Context, so sprites, lights and font pages that name
        /// the same image share one Texture2D.
        /// </summary>
        Dictionary<string, Texture2D> textures;
        /// <summary>
        /// Doodads, tilesets, actors, items, projectiles and fonts are keyed by the name of the XML
        /// file that defined them.
        /// </summary>
        Dictionary<string, DoodadType> doodads;
        Dictionary<string, Tileset> tilesets;
        Dictionary<string, ActorType> actors;
        Dictionary<string, ItemType> items;
        Dictionary<string, ProjectileType> projectiles;
        Dictionary<string, BitmapFont> fonts;
        Dictionary<string, Sound> sounds;
        Dictionary<string, Music> music;
        /// <summary>
        /// Holds sprites keyed by "file" for an unnamed sprite or "file:name" for a named one.
        /// Tileset tile sprites and glow sprites are never added here.
        /// </summary>
        Dictionary<string, Sprite> sprites;
        /// <summary>
        /// Supplies the resource list, XML documents, textures and raw streams. Every load below
        /// goes through it.
        /// </summary>
        public ResourceContext Context { get; private set; }
        /// <summary>
        /// A single logger for the whole pass. LoadXML sets its context to the current file, and
        /// the helpers add messages to it without taking a file name.
        /// </summary>
        ErrorLogger loadErrors;

        /// <summary>
        /// Only stores the collaborators and creates empty registries. Call LoadResources before
        /// any lookup returns something.
        /// </summary>
        public ResourceBank(IWorldObjectBehaviorFactory objBehaviorFactory, ResourceContext context)
        {
            this.Context = context;
            loadErrors = new ErrorLogger();
            this.objBehaviorFactory = objBehaviorFactory;
            textures = new Dictionary<string, Texture2D>();
            doodads = new Dictionary<string, DoodadType>();
            tilesets = new Dictionary<string, Tileset>();
            actors = new Dictionary<string, ActorType>();
            items = new Dictionary<string, ItemType>();
            projectiles = new Dictionary<string, ProjectileType>();
            fonts = new Dictionary<string, BitmapFont>();
            sounds = new Dictionary<string, Sound>();
            music = new Dictionary<string, Music>();
            sprites = new Dictionary<string, Sprite>();
        }

        /// <summary>
        /// Clearing first means a reload starts from nothing, and the caches cannot hand back
        /// objects from an earlier pass.
        /// </summary>
        public void LoadResources()
        {
            // Errors from the previous pass are dropped, so GetAllErrors reports only the latest
            // load.
            loadErrors.Clear();
            textures.Clear();
            doodads.Clear();
            tilesets.Clear();
            actors.Clear();
            items.Clear();
            projectiles.Clear();
            fonts.Clear();
            sounds.Clear();
            music.Clear();
            sprites.Clear();
            // Resources come in the order Context lists them. Because cross-references are loaded
            // on demand, a doodad can name a minimap sprite bank that is listed after it.
            List<string> xmlFiles = Context.LoadResources();
            foreach (string file in xmlFiles)
            {
                // Only the last three characters are checked. For example, "props/crate.xml" gives
                // "xml" and is loaded, while "music/theme.ogg" is skipped here and loaded only
                // when a sound bank refers to it.
                string str3 = file.Substring(file.Length - 3);
                string str = str3;
                if (str != null)
                {

                    if (str == "xml")
                    {
                        // Other listed files, such as images and audio, are not loaded on their
                        // own. They load only through the XML that names them.
                        LoadXML(file);
                    }
                }
            }

        }

        /// <summary>
        /// Returns whatever the shared logger has collected since the last LoadResources, including
        /// errors from banks that were loaded on demand.
        /// </summary>
        public string[] GetAllErrors()
        {
            return loadErrors.GetAllErrors();
        }

        /// <summary>
        /// These GetAll methods return the dictionaries' live value views, not copies. A later
        /// LoadResources empties what a caller is holding, and changing the registry while a caller
        /// enumerates the view makes that enumeration throw.
        /// </summary>
        public Dictionary<string, DoodadType>.ValueCollection GetAllDoodads()
        {
            return doodads.Values;
        }

        public Dictionary<string, Tileset>.ValueCollection GetAllTilesets()
        {
            return tilesets.Values;
        }

        public Dictionary<string, ItemType>.ValueCollection GetAllItems()
        {
            return items.Values;
        }

        public Dictionary<string, ActorType>.ValueCollection GetAllActors()
        {
            return actors.Values;
        }

        public Dictionary<string, Sound>.ValueCollection GetAllSounds()
        {
            return sounds.Values;
        }

        public Dictionary<string, Music>.ValueCollection GetAllMusic()
        {
            return music.Values;
        }

        /// <summary>
        /// The GetAll*Names methods copy the current keys into a new array, so the result does not
        /// change if the registry is reloaded later. Order follows the dictionary's enumeration.
        /// </summary>
        public string[] GetAllSoundNames()
        {
            List<string> l = new List<string>();
            foreach(string s in sounds.Keys)
                l.Add(s);
            return l.ToArray();
        }

        public string[] GetAllMusicNames()
        {
            List<string> l = new List<string>();
            foreach(string s in music.Keys)
                l.Add(s);
            return l.ToArray();
        }

        public string[] GetAllDoodadNames()
        {
            List<string> l = new List<string>();
            foreach(string s in doodads.Keys)
                l.Add(s);
            return l.ToArray();
        }

        public string[] GetAllItemNames()
        {
            List<string> l = new List<string>();
            foreach(string s in items.Keys)
                l.Add(s);
            return l.ToArray();
        }

        public string[] GetAllActorNames()
        {
            List<string> l = new List<string>();
            foreach(string s in actors.Keys)
                l.Add(s);
            return l.ToArray();
        }

        public string[] GetAllSpriteNames()
        {
            List<string> l = new List<string>();
            foreach(string s in sprites.Keys)
                l.Add(s);
            return l.ToArray();
        }

        public string[] GetAllProjectileNames()
        {
            List<string> l = new List<string>();
            foreach(string s in projectiles.Keys)
                l.Add(s);
            return l.ToArray();
        }

        /// <summary>
        /// The Get methods return null for an unknown name instead of throwing. A null name still
        /// throws ArgumentNullException from Dictionary.TryGetValue.
        /// </summary>
        public Tileset GetTileset(string name)
        {
            Tileset t;
            if(!tilesets.TryGetValue(name, out t))
                return null;
            return t;
        }

        public DoodadType GetDoodad(string name)
        {
            DoodadType t;
            if(!doodads.TryGetValue(name, out t))
                return null;
            return t;
        }

        public ActorType GetActor(string name)
        {
            ActorType t;
            if(!actors.TryGetValue(name, out t))
                return null;
            return t;
        }

        public ItemType GetItem(string name)
        {
            ItemType t;
            if(!items.TryGetValue(name, out t))
                return null;
            return t;
        }

        public ProjectileType GetProjectile(string name)
        {
            ProjectileType t;
            if(!projectiles.TryGetValue(name, out t))
                return null;
            return t;
        }

        public BitmapFont GetFont(string name)
        {
            BitmapFont f;
            if(!fonts.TryGetValue(name, out f))
                return null;
            return f;
        }

        public Sound GetSound(string name)
        {
            Sound s;
            if(!sounds.TryGetValue(name, out s))
                return null;
            return s;
        }

        public Music GetMusic(string name)
        {
            Music m;
            if(!music.TryGetValue(name, out m))
                return null;
            return m;
        }

        /// <summary>
        /// Expects the full id. For example, the sprite named "arrow" in "ui/icons.xml" is found as
        /// "ui/icons.xml:arrow".
        /// </summary>
        public Sprite GetSprite(string name)
        {
            Sprite s;
            if(!sprites.TryGetValue(name, out s))
                return null;
            return s;
        }

        /// <summary>
        /// Sends one definition file to its loader, using the file name as the registry key. A root
        /// element name that matches no case is silently ignored.
        /// </summary>
        void LoadXML(string name)
        {
            // Every error logged until the next SetContext, including errors from banks loaded on
            // demand during this file, is reported under this file's name.
            loadErrors.SetContext(name);
            XDocument doc = Context.LoadXML(name, loadErrors);
            // A null document means Context could not supply one and has already had the logger
            // passed to it. The file is then skipped.
            if(doc == null) return;
            switch (doc.Root.Name.LocalName)
            {
                case "doodad":
                    LoadDoodad(doc.Root, name);
                    break;
                case "tileset":
                    LoadTileset(doc.Root, name);
                    break;
                case "actor":
                    LoadActor(doc.Root, name);
                    break;
                case "item":
                    LoadItem(doc.Root, name);
                    break;
                case "projectile":
                    LoadProjectile(doc.Root, name);
                    break;
                case "font":
                    LoadFont(doc.Root, name);
                    break;
                case "spritebank":
                    LoadSpritebank(doc.Root, name);
                    break;
                case "soundbank":
                    LoadSoundbank(doc.Root, name);
                    break;
            }
        }

        /// <summary>
        /// Resolves a reference such as "ui/icons.xml:arrow". It returns the cached sprite if there
        /// is one; otherwise it loads the whole bank named before the colon, which registers every
        /// sprite in it, and then looks the full id up again. Null means the bank or the sprite
        /// inside it was not found.
        /// </summary>
        Sprite LoadSpriteFromSpritebank(string name)
        {
            Sprite sprite = GetSprite(name);
            if(sprite != null)
                return sprite;
            // With no colon in the reference, parts[0] is the whole reference, so it loads the
            // bank and looks up that bank's unnamed sprite, whose id is the bare file name.
            string[] parts = name.Split(':');
            XDocument doc = Context.LoadXML(parts[0], loadErrors);
            if(doc == null) return null;
            LoadSpritebank(doc.Root, parts[0]);
            return GetSprite(name);
        }

        /// <summary>
        /// Works like LoadSpriteFromSpritebank but for sounds. "sfx/hits.xml:thud" loads the bank
        /// "sfx/hits.xml" and then returns the sound registered as "sfx/hits.xml:thud", or null.
        /// </summary>
        Sound LoadSoundFromSoundbank(string name)
        {
            Sound sound = GetSound(name);
            if(sound != null)
                return sound;
            string[] parts = name.Split(':');
            XDocument doc = Context.LoadXML(parts[0], loadErrors);
            if(doc == null) return null;
            LoadSoundbank(doc.Root, parts[0]);
            return GetSound(name);
        }

        /// <summary>
        /// Builds one Sprite from a sprite element and reports the element's optional name
        /// attribute through the out parameter. When file is non-null, the sprite is also
        /// registered under "file" or "file:name". Callers pass null for sprites that must stay
        /// private, such as tileset tiles and glow layers. It returns null after logging if the
        /// texture or frames are missing.
        /// </summary>
        Sprite LoadSprite(string file, XElement sprite, out string name)
        {
            name = sprite.Attribute("name")?.Value;
            // A scale attribute is read as an integer divisor. With no attribute, 8 pixels make
            // one world unit; scale="4" gives 0.25, so a 32-pixel frame is 8 units wide.
            float scale = 1.0f / 8.0f;
            {
                XAttribute scaleAttribute = sprite.Attribute("scale");
                if(scaleAttribute != null)
                    scale = 1.0f / int.Parse(scaleAttribute.Value, CultureInfo.InvariantCulture);
            }
            // Only the exact text "true" turns this on. "True" or "1" leave it false.
            bool randomStart = sprite.Attribute("random-start")?.Value == "true";

            XElement ttextureAttribute = sprite.Element("texture");
            if(ttextureAttribute == null)
            {
                loadErrors.Add("No texture specified in sprite");
                return null;
            }
            // Sprite textures may be combined by the texture loader (preventCombining is false),
            // unlike light and font textures.
            Texture2D texture = LoadTexture(ttextureAttribute.Value, false);
            if(texture == null)
            {
                loadErrors.Add("Couldn't load texture specified in sprite");
                return null;
            }
            List<Tuple<int /*msec*/, Point, Rectangle>> frames = new List<Tuple<int, Point, Rectangle>>();
            // Pixel offsets stay in pixels. Unlike polygon and light coordinates, they are not
            // multiplied by scale.
            Point origin = new Point(0, 0);
            var o = sprite.Element("origin");
            if(o != null)
            {
                var parts = o.Value.Split(' ');
                origin = new Point(int.Parse(parts[0], CultureInfo.InvariantCulture),
                                   int.Parse(parts[1], CultureInfo.InvariantCulture));
            }

            foreach(var frameElement in sprite.Elements())
            {
                if(frameElement.Name != "frame") continue;
                var time = frameElement.Attribute("time");
                // A frame with no time attribute lasts 100 milliseconds.
                int msec = time != null ? int.Parse(time.Value, CultureInfo.InvariantCulture) : 100;
                // The frame text is "x y width height" in texture pixels, for example "0 32 16
                // 16".
                var rectComponents = frameElement.Value.Split(' ');
                Rectangle frame =
                    new Rectangle(int.Parse(rectComponents[0], CultureInfo.InvariantCulture),
                                  int.Parse(rectComponents[1], CultureInfo.InvariantCulture),
                                  int.Parse(rectComponents[2], CultureInfo.InvariantCulture),
                                  int.Parse(rectComponents[3], CultureInfo.InvariantCulture));
                // With no origin element, each frame uses its own centre. A 32x48 frame gets
                // origin (16, 24), so frames of different sizes each get their own centre, whereas
                // an explicit origin is shared by every frame.
                if(o == null)
                    // center
                    origin = new Point(frame.Width / 2, frame.Height / 2);

                // This is logged only. The frame is still added, and the sprite is still returned.
                if(frame.Width <= 0 || frame.Height <= 0)
                {
                    loadErrors.Add("Frames in sprites need to be at least 1x1");
                }
                frames.Add(Tuple.Create(msec, origin, frame));
            }
            if(frames.Count <= 0)
            {
                loadErrors.Add("No frames specified in sprite");
                return null;
            }

            // A glow child is parsed as a complete sprite with its own texture and frames, but
            // with a null file, so it is not added to the sprite registry.
            var glowElement = sprite.Element("glow");
            Sprite glow = null;
            string glowName;
            if(glowElement != null)
                glow = LoadSprite(null, glowElement, out glowName);
            Sprite s = new Sprite(texture, new SpriteFrames(frames.ToArray()), scale, randomStart, glow);
            if(file != null)
            {
                // For example, file "fx/torch.xml" with name "flame" gives "fx/torch.xml:flame",
                // and an unnamed sprite in the same file gets "fx/torch.xml".
                string id = name == null ? file : file + ":" + name;
                // The first sprite registered under an id is kept. A later duplicate is still
                // built and returned to its caller but is not stored, so the caller may hold a
                // different object from the one GetSprite returns.
                if(!sprites.ContainsKey(id))
                    sprites.Add(id, s);
            }
            return s;
        }

        /// <summary>
        /// Builds a Light from an optional origin, required mul and add blocks that each hold a
        /// range and three colors, and an optional texture. The origin and both ranges are
        /// converted from pixels by the given scale.
        /// </summary>
        Light LoadLight(XElement light, float scale)
        {
            var originAttr = light.Element("origin");
            Vector2 origin = new Vector2(0, 0);
            if(originAttr != null)
            {
                // The origin text is "x y" in integer pixels. For example, "16 -8" at scale 0.125
                // becomes (2, -1).
                var originParts = originAttr.Value.Split(' ');
                origin = new Vector2(int.Parse(originParts[0], CultureInfo.InvariantCulture) * scale,
                                     int.Parse(originParts[1], CultureInfo.InvariantCulture) * scale);
            }

            var mul = light.Element("mul");
            var add = light.Element("add");
            // Ranges may be fractional. Range 80 at scale 0.125 gives 10 world units.
            float addr = scale * float.Parse(add.Element("range").Value, CultureInfo.InvariantCulture);
            Color addc1 = ParseColor(add.Element("color1").Value);
            Color addc2 = ParseColor(add.Element("color2").Value);
            Color addc3 = ParseColor(add.Element("color3").Value);
            float mulr = scale *float.Parse(mul.Element("range").Value, CultureInfo.InvariantCulture);
            Color mulc1 = ParseColor(mul.Element("color1").Value);
            Color mulc2 = ParseColor(mul.Element("color2").Value);
            Color mulc3 = ParseColor(mul.Element("color3").Value);
            Light l = new Light(origin, mulr, mulc1, mulc2, mulc3, addr, addc1, addc2, addc3);
            var texAttr = light.Element("texture");
            // Light textures are loaded with preventCombining set to true, and they share the
            // texture cache with sprites.
            if(texAttr != null)
                l.Texture = LoadTexture(texAttr.Value, true);

            return l;
        }

        /// <summary>
        /// Turns "r g b" text, such as "255 128 0", into an opaque color. Color.FromArgb throws for
        /// a component outside 0 to 255, and a missing component makes the index throw.
        /// </summary>
        Color ParseColor(string color)
        {
            var parts = color.Split(' ');
            int r = int.Parse(parts[0], CultureInfo.InvariantCulture);
            int g = int.Parse(parts[1], CultureInfo.InvariantCulture);
            int b = int.Parse(parts[2], CultureInfo.InvariantCulture);
            return Color.FromArgb(r, g, b);
        }

        /// <summary>
        /// Reads point children of the form "x y" in pixels into scaled world coordinates, and
        /// reports the element's shadow and collision flags through the out parameters. Child
        /// elements with any other name are skipped.
        /// </summary>
        Vector2[] LoadPolygon(XElement node, float scale,
                              out bool shadow, out bool collision)
        {
            // Both flags need the exact text "true". The caller decides what each flag means.
            shadow = node.Attribute("shadow")?.Value == "true";
            collision = node.Attribute("collision")?.Value == "true";
            List<Vector2> points = new List<Vector2>();
            foreach(var n in node.Elements())
            {
                if(n.Name != "point") continue;
                var parts = n.Value.Split(' ');
                points.Add(new Vector2(int.Parse(parts[0], CultureInfo.InvariantCulture) * scale,
                                       int.Parse(parts[1], CultureInfo.InvariantCulture) * scale));
            }
            // Fewer than three points cannot make an area, so null is returned after logging.
            // Callers skip that polygon and keep loading.
            if(points.Count < 3)
            {
                loadErrors.Add("Less than three points specified in polygon");
                return null;
            }

            return points.ToArray();
        }

        /// <summary>
        /// Builds a doodad type from the file's root element. Children are read in document order,
        /// so sprites must come before any states, polygon or light that depend on them; a
        /// violation is logged and the whole doodad is abandoned. Collision comes from inline
        /// polygons marked collision="true", or otherwise from a collision element. An oversized
        /// sprite is reported but still accepted.
        /// </summary>
        DoodadType LoadDoodad(XElement root, string name)
        {
            {
                DoodadType ty;
                // A file already loaded returns its existing type, so a doodad is built at most
                // once per pass.
                if(doodads.TryGetValue(name, out ty))
                    return ty;
            }

            // Defaults used when the attributes are absent: layer 20, ambient occlusion on, and an
            // aobias of 0.
            int defaultLayer = 20;
            {
                var l = root.Attribute("defaultlayer");
                if(l != null) defaultLayer = int.Parse(l.Value, CultureInfo.InvariantCulture);
            }

            bool ao = true;
            {
                var a = root.Attribute("ao");
                // Unlike the sprite flags, ao is on by default. Only an attribute with text other
                // than "true" turns it off.
                if(a != null) ao = a.Value == "true";
            }

            float aoBias = 0.0f;
            {
                var a = root.Attribute("aobias");
                if(a != null) aoBias = float.Parse(a.Value, CultureInfo.InvariantCulture);
            }

            Sprite minimapSprite = null;
            {
                var o = root.Attribute("minimap");
                if(o != null)
                {
                    // The minimap attribute is a "bank:sprite" reference, and it can pull in a
                    // whole sprite bank before this doodad finishes loading.
                    minimapSprite = LoadSpriteFromSpritebank(o.Value);
                }
            }

            // Starts at 0 and only ever moves lower. It ends as the smallest Y of any collision
            // point, so it is never positive.
            float aoOrigin = 0;
            Sprite defaultSprite = null;
            CollisionModel collision = null;
            List<ShadowShape> shadowShapes = new List<ShadowShape>();
            // Named state sprites live in a local map separate from the registry field of the same
            // name. Dictionary.Add throws if two sprites in one doodad share a name.
            Dictionary<string, Sprite> sprites = null;
            List<Tuple<string, string>> transitions = null;
            string defaultState = null;
            Light light = null;
            foreach(var node in root.Elements())
            {
                if(node.Name == "sprite")
                {
                    string spritename;
                    Sprite sprite = LoadSprite(name, node, out spritename);
                    if(sprite != null)
                    {
                        // An unnamed sprite becomes the default. A later states element replaces
                        // it with the sprite that states names as default.
                        if(spritename != null)
                        {
                            if(sprites == null)
                                sprites = new Dictionary<string, Sprite>();
                            sprites.Add(spritename, sprite);
                        }
                        else
                        {
                            defaultSprite = sprite;
                        }
                    }
                }
                else if(node.Name == "states")
                {
                    // States refer to sprites by name, so at least one named sprite must come
                    // earlier in the file.
                    if(sprites == null)
                    {
                        loadErrors.Add("A doodad must have its sprites defined (with names) before its state transitions");
                        return null;
                    }
                    var def = node.Attribute("default");
                    string defname = def == null ? null : def.Value;
                    // For example, default="closed" needs an earlier sprite with name="closed".
                    // Both the default sprite and the default state name come from it.
                    if(defname == null || !sprites.ContainsKey(defname))
                    {
                        loadErrors.Add("A doodad with states must have an existing default state");
                        return null;
                    }
                    defaultState = defname;
                    defaultSprite = sprites[defname];
                    transitions = new List<Tuple<string, string>>();
                    // Each child gives a from-to pair. Pairs with a missing or unknown end are
                    // logged and dropped, and the remaining pairs are kept.
                    foreach(var trans in node.Elements())
                    {
                        var from = trans.Attribute("from");
                        var to = trans.Attribute("to");
                        if(from == null || to == null || !sprites.ContainsKey(from.Value) || !sprites.ContainsKey(to.Value))
                        {
                            loadErrors.Add("All doodad transitions must have existing from and to states");
                            continue;
                        }
                        transitions.Add(new Tuple<string, string>(from.Value, to.Value));
                    }
                }
                else if(node.Name == "polygon")
                {
                    // Polygon coordinates are scaled by the default sprite's scale, so that sprite
                    // must already exist.
                    if(defaultSprite == null)
                    {
                        loadErrors.Add("A doodad must have its sprites (and default state) defined before its polygons");
                        return null;
                    }
                    bool shadow, coll;
                    var pts = LoadPolygon(node, defaultSprite.Scale, out shadow, out coll);
                    if(pts == null) continue;
                    // One polygon can be a shadow caster, a collision shape, both, or neither.
                    if(shadow)
                        shadowShapes.Add(new ShadowShape(pts));
                    if(coll)
                    {
                        // The first collision polygon creates the model. Later ones add to the
                        // same model.
                        if(collision == null)
                            collision = new CollisionModel(true, true, false, 0.0f, 1.0f);
                        collision.AddPolygon(pts);
                        // For example, with points at Y = -3, 0.5 and 2 the running minimum
                        // becomes -3, provided no earlier polygon went lower.
                        foreach(var x in pts)
                        {
                            if (x.Y < aoOrigin)
                                aoOrigin = x.Y;
                        }
                    }
                }
                else if(node.Name == "light")
                {
                    if(defaultSprite == null)
                    {
                        loadErrors.Add("A doodad must have its sprites (and default state) defined before its light");
                        return null;
                    }
                    light = LoadLight(node, defaultSprite.Scale);
                }
            }
            // Checked after all children, because a file may have no sprite at all and no states
            // element to supply one.
            if(defaultSprite == null)
            {
                loadErrors.Add("No sprite specified in doodad");
                return null;
            }
            // With the default scale of 1/8, a frame wider or taller than 160 pixels exceeds 20
            // units. A frame of exactly 160 pixels gives 20 and is not reported.
            if(defaultSprite.Frame.Width * defaultSprite.Scale > 20.0f ||
               defaultSprite.Frame.Height * defaultSprite.Scale > 20.0f)
            {
                loadErrors.Add("Doodad too large to be properly frustum culled");
            }
            // Used only when no inline polygon had collision="true". In that case aoOrigin is
            // recalculated from the collision element's shapes, and it is 0 if there is no such
            // element, which leaves collision null.
            if(collision == null)
                collision = GetCollision(root, defaultSprite.Scale, out aoOrigin);


            var doodad = new DoodadType(name, defaultSprite, defaultLayer,
                                        shadowShapes.ToArray(), collision,
                                        defaultState, sprites, transitions,
                                        light, ao, aoOrigin, aoBias, minimapSprite);
            // The type is stored under the file name. The early TryGetValue at the top stops a
            // duplicate Add for the same file.
            doodads.Add(name, doodad);
            return doodad;
        }

        /// <summary>
        /// Builds a tileset from the file's root. It needs a level attribute that no tileset loaded
        /// earlier uses, at least one tile sprite, and tiles that share one texture and one world
        /// size. Named border sprites are optional.
        /// </summary>
        Tileset LoadTileset(XElement root, string name)
        {
            Tileset t;
            if(tilesets.TryGetValue(name, out t))
                return t;

            bool isometric = false;
            {
                var i = root.Attribute("iso");
                if(i != null) isometric = i.Value == "true";
            }

            // The level attribute is required. Without it no tileset is made.
            var l = root.Attribute("level");
            if(l == null)
            {
                loadErrors.Add("Tileset missing level attribute");
                return null;
            }
            int level = int.Parse(l.Value, CultureInfo.InvariantCulture);
            // Each tileset must have a unique level. The file that comes second in load order is
            // the one rejected, and the message names both files.
            foreach(var tileset in tilesets)
            {
                if(tileset.Value.Level == level)
                {
                    loadErrors.Add("Multiple tilesets using the same level value (" +
                                   name + " and " + tileset.Key + ")");
                    return null;
                }
            }

            List<Sprite> sprites = new List<Sprite>();
            foreach(var node in root.Elements())
            {
                if(node.Name == "sprite")
                {
                    string spritename;
                    // Tile sprites are loaded with a null file, so they are kept only in the
                    // tileset and never appear in the sprite registry.
                    Sprite sprite = LoadSprite(null, node, out spritename);
                    if(sprite != null)
                    {
                        // The first accepted tile sets the rule. Texture objects are compared by
                        // reference, and the texture cache makes the same texture name yield the
                        // same object.
                        if(sprites.Count > 0 && sprites[0].Texture != sprite.Texture)
                        {
                            loadErrors.Add("All sprites in a tileset must use the same texture");
                            continue;
                        }
                        // Sizes are compared in world units, so different pixel sizes can match. A
                        // 32-pixel frame at scale 1/8 and a 16-pixel frame at scale 1/4 are both 4
                        // units wide and pass.
                        if(sprites.Count > 0 &&
                           (sprites[0].Frame.Width * sprites[0].Scale != sprite.Frame.Width * sprite.Scale ||
                            sprites[0].Frame.Height * sprites[0].Scale != sprite.Frame.Height * sprite.Scale))
                        {
                            loadErrors.Add("All sprites in a tileset must have the same size");
                            continue;
                        }

                        sprites.Add(sprite);
                    }
                }
            }

            Sprite[] borders = null;
            var bordersXmlPart = root.Element("borders");
            if(bordersXmlPart != null)
            {
                // Border sprites are placed at fixed slots of a 12-slot array according to their
                // name attribute. Unknown names and slots that are never filled are left null.
                borders = new Sprite[12];
                foreach(var node in bordersXmlPart.Elements())
                {
                    if(node.Name != "sprite") continue;
                    string spriteName;
                    // Unlike tile sprites, border sprites are loaded with the file name, so they
                    // are also registered as ids like "file:north".
                    Sprite sprite = LoadSprite(name, node, out spriteName);
                    switch(spriteName)
                    {
                        case "north": borders[0] = sprite; break;
                        case "south": borders[1] = sprite; break;
                        case "west": borders[2] = sprite; break;
                        case "east": borders[3] = sprite; break;
                        case "northeast": borders[4] = sprite; break;
                        case "northwest": borders[5] = sprite; break;
                        case "southwest": borders[7] = sprite; break;
                        case "southeast": borders[6] = sprite; break;
                        case "northpit": borders[8] = sprite; break;
                        case "southpit": borders[9] = sprite; break;
                        case "westpit": borders[10] = sprite; break;
                        case "eastpit":
                        case "northeastpit": borders[11] = sprite; break;
                        case "northwestpit": borders[8] = sprite; break;
                        case "southeastpit": borders[9] = sprite; break;
                        case "southwestpit": borders[10] = sprite; break;
                    }
                }
            }

            // Checked after the borders, so a file with borders but no usable tiles still fails
            // here.
            if(sprites.Count <= 0)
            {
                loadErrors.Add("No sprites specified in tileset");
                return null;
            }
            t = new Tileset(level, name, isometric, sprites.ToArray(), borders);
            tilesets.Add(name, t);
            return t;
        }

        /// <summary>
        /// Builds a CollisionModel from the root's collision element, or returns null if there is
        /// none. Polygons and circles are scaled to world units. The out value is the lowest point
        /// over all shapes, found from each polygon point's Y and each circle's offset Y plus
        /// radius, and it stays 0 when there is no collision element or no lower shape.
        /// </summary>
        CollisionModel GetCollision(XElement root, float scale, out float aoOrigin)
        {
            aoOrigin = 0;
            {
                var collisionDefinition = root.Element("collision");
                if(collisionDefinition != null)
                {
                    var staticAttr = collisionDefinition.Attribute("static");
                    // The flag checks ignore case. The static flag and collision-response are on
                    // unless set to something other than "true", while shoot-through is off unless
                    // it is "true".
                    bool isStatic = staticAttr == null || staticAttr.Value.ToLower() == "true";
                    var shootthroughAttr = collisionDefinition.Attribute("shoot-through");
                    bool shootthrough = shootthroughAttr != null && shootthroughAttr.Value.ToLower() == "true";
                    var collidableAttr = collisionDefinition.Attribute("collision-response");
                    bool collidable = collidableAttr == null || collidableAttr.Value.ToLower() == "true";
                    CollisionModel collision = new CollisionModel(collidable, isStatic, shootthrough, 0.0f, 1.0f);
                    // Only children named polygon or circle add shapes. Other children are
                    // ignored.
                    foreach(var collisionPart in collisionDefinition.Elements())
                    {
                        if(collisionPart.Name == "polygon")
                        {
                            bool shadow, coll;
                            var c = LoadPolygon(collisionPart, scale, out shadow, out coll);
                            // A polygon with too few points is skipped, and its flags are not used
                            // here.
                            if(c == null) continue;
                            collision.AddPolygon(c);
                            foreach(var x in c) {
                                if (x.Y < aoOrigin)
                                    aoOrigin = x.Y;
                            }
                        }
                        else if(collisionPart.Name == "circle")
                        {
                            // Both the offset and radius attributes are read without a null check,
                            // so a circle must have both.
                            var offsetAttr = collisionPart.Attribute("offset");
                            var radiusAttr = collisionPart.Attribute("radius");
                            var offsetParts = offsetAttr.Value.Split(' ');
                            var offset = new Vector2(int.Parse(offsetParts[0], CultureInfo.InvariantCulture) * scale,
                                                     int.Parse(offsetParts[1], CultureInfo.InvariantCulture) * scale);
                            float radius = float.Parse(radiusAttr.Value, CultureInfo.InvariantCulture) * scale;
                            collision.AddCircle(offset, radius);
                            // For example, offset "0 -16" and radius 4 at scale 1/8 give an offset
                            // Y of -2 and a radius of 0.5, so -1.5 is compared with the current
                            // minimum.
                            if (offset.Y + radius < aoOrigin)
                                aoOrigin = offset.Y + radius;
                        }
                    }
                    return collision;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads a root behavior attribute, which names the behavior, and the child elements of a
        /// behavior element, which hold its settings. Each settings element is re-serialized to XML
        /// text and parsed into an SObject. A child without a name attribute is the default
        /// settings, and the last such child wins. Named children are keyed by their name, and a
        /// repeated name makes Dictionary.Add throw.
        /// </summary>
        BehaviorData LoadBehavior(XElement root)
        {
            var behavAttr = root.Attribute("behavior");
            var behavior = root.Element("behavior");
            SObject defBehavSettings = null;
            var behavSettings = new Dictionary<string, SObject>();
            if(behavior != null)
            {
                foreach(var behaviorPart in behavior.Elements())
                {
                    var idAttr = behaviorPart.Attribute("name");
                    if(idAttr == null)
                        defBehavSettings = SValue.FromXMLString(behaviorPart.ToString()).GetObject();
                    else
                        behavSettings.Add(idAttr.Value,
                                          SValue.FromXMLString(behaviorPart.ToString()).GetObject());
                }
            }
            // All three parts may be empty: a null behavior name, null default settings and an
            // empty map when the XML gives none.
            return new BehaviorData(behavAttr != null ? behavAttr.Value : null, defBehavSettings, behavSettings);
        }

        /// <summary>
        /// Builds an actor type from named sprites, shadow polygons, an optional light and a
        /// collision model. Sprites must come before polygons and lights in the file. A file
        /// already loaded returns its cached type.
        /// </summary>
        ActorType LoadActor(XElement root, string name)
        {
            {
                ActorType ty;
                if(actors.TryGetValue(name, out ty))
                    return ty;
            }

            var behavior = LoadBehavior(root);
            Sprite minimapSprite = null;
            {
                var o = root.Attribute("minimap");
                if(o != null)
                {
                    minimapSprite = LoadSpriteFromSpritebank(o.Value);
                }
            }

            var sprites = new Dictionary<string, Sprite>();
            // The scale for polygons, lights and collision comes from the most recently loaded
            // sprite, whether or not that sprite had a name. It is 0 until a sprite loads.
            float scale = 0.0f;
            var shadowParts = new List<ShadowShape>();
            Light light = null;
            foreach(var node in root.Elements())
            {
                if(node.Name == "sprite")
                {
                    string spritename;
                    Sprite sprite = LoadSprite(name, node, out spritename);
                    if(sprite != null)
                    {
                        // Unnamed sprites still set the scale even though they are discarded.
                        scale = sprite.Scale;
                        if(spritename == null)
                            loadErrors.Add("Sprite in actor missing name, ignoring.");
                        else
                            sprites.Add(spritename, sprite);
                    }
                }
                else if(node.Name == "polygon")
                {
                    if(sprites.Count == 0)
                    {
                        loadErrors.Add("An actor must have its sprites define before its polygons");
                        return null;
                    }
                    bool shadow, collisionPart;
                    // For actors only the shadow flag is used. A polygon's collision flag is read
                    // but adds no collision shape.
                    var pts = LoadPolygon(node, scale, out shadow, out collisionPart);
                    if(pts == null) continue;
                    if(shadow)
                        shadowParts.Add(new ShadowShape(pts));
                }
                else if(node.Name == "light")
                {
                    if(sprites.Count == 0)
                    {
                        loadErrors.Add("An actor must have its sprite defined before its light");
                        return null;
                    }
                    light = LoadLight(node, scale);
                }
            }

            // Every named sprite is checked against the 20-unit limit. Oversized sprites are
            // reported but kept.
            foreach(var sprite in sprites.Values)
            {
                if(sprite.Frame.Width * sprite.Scale > 20.0f ||
                   sprite.Frame.Height * sprite.Scale > 20.0f)
                {
                    loadErrors.Add("Actor too large to be properly frustum culled");
                }
            }
            float aoOriginForCollision = 0.0f;
            // A collision element takes priority over the simple collision attribute below.
            var coll = GetCollision(root, scale, out aoOriginForCollision);
            if(coll == null)
            {
                // The fallback model is built with a different second argument from the doodad and
                // item models. With a collision attribute it gets a single circle at the origin;
                // for example, collision="4" at scale 1/8 gives radius 0.5. Without the attribute
                // the model has no shapes.
                coll = new CollisionModel(true, false, false, 0.0f, 1.0f);
                var collAttr = root.Attribute("collision");
                if(collAttr != null)
                    coll.AddCircle(Vector2.Zero, float.Parse(collAttr.Value, CultureInfo.InvariantCulture) * scale);
            }
            var ac = new ActorType(name, sprites, minimapSprite, shadowParts.ToArray(), coll, objBehaviorFactory, behavior, light);
            actors.Add(name, ac);
            return ac;
        }

        /// <summary>
        /// Builds an item type. One sprite becomes the default and an optional sprite named
        /// "destroyed" fills the other slot. Shadow and collision come from polygons or a collision
        /// element, plus an optional light. Unlike doodads, an item without any collision model is
        /// rejected.
        /// </summary>
        ItemType LoadItem(XElement root, string name)
        {
            {
                ItemType tt;
                if(items.TryGetValue(name, out tt))
                    return tt;
            }

            var behavior = LoadBehavior(root);
            Sprite minimapSprite = null;
            {
                var o = root.Attribute("minimap");
                if(o != null)
                {
                    minimapSprite = LoadSpriteFromSpritebank(o.Value);
                }
            }
            Sprite defaultSprite = null;
            Sprite intactSprite = null;
            CollisionModel collision = null;
            List<ShadowShape> shadowShapes = new List<ShadowShape>();
            Light light = null;
            foreach(var node in root.Elements())
            {
                if(node.Name == "sprite")
                {
                    string spritename;
                    Sprite sprite = LoadSprite(name, node, out spritename);
                    if(sprite != null)
                    {
                        // The sprite named "destroyed" goes into intactSprite. Any other sprite,
                        // named or not, replaces defaultSprite, so the last one in the file wins.
                        if(spritename == "destroyed")
                            intactSprite = sprite;
                        else
                            defaultSprite = sprite;
                    }
                }
                else if(node.Name == "polygon")
                {
                    if(defaultSprite == null)
                    {
                        loadErrors.Add("An item must have its sprite define before its polygons");
                        return null;
                    }
                    bool shadow, coll;
                    // Polygons use the scale of the default sprite loaded so far, so a later
                    // sprite with a different scale does not change polygons already read.
                    var pts = LoadPolygon(node, defaultSprite.Scale, out shadow, out coll);
                    if(pts == null) continue;
                    if(shadow)
                        shadowShapes.Add(new ShadowShape(pts));
                    if(coll)
                    {
                        if(collision == null)
                            collision = new CollisionModel(true, true, false, 0.0f, 1.0f);
                        collision.AddPolygon(pts);
                    }
                }
                else if(node.Name == "light")
                {
                    if(defaultSprite == null)
                    {
                        loadErrors.Add("An item must have its sprite defined before its light");
                        return null;
                    }
                    light = LoadLight(node, defaultSprite.Scale);
                }
            }
            if(defaultSprite == null)
            {
                loadErrors.Add("No sprite specified in item");
                return null;
            }
            // The collision element is consulted only if no inline polygon had collision="true".
            // Its aoOrigin output is not used for items.
            if(collision == null)
            {
                float aoOrigin;
                collision = GetCollision(root, defaultSprite.Scale, out aoOrigin);
            }
            if(collision == null)
            {
                loadErrors.Add("Item missing collision model");
                return null;
            }
            if(defaultSprite.Frame.Width * defaultSprite.Scale > 20.0f ||
               defaultSprite.Frame.Height * defaultSprite.Scale > 20.0f)
            {
                loadErrors.Add("Item too large to be properly frustum culled");
            }

            var item = new ItemType(name, defaultSprite, intactSprite,
                                    shadowShapes.ToArray(), collision, objBehaviorFactory,
                                    behavior, light, minimapSprite);
            items.Add(name, item);
            return item;
        }

        /// <summary>
        /// Builds a projectile type. Its directions, damage and speed attributes are required.
        /// Sprites are named by direction index, with a "d" prefix for the dead variants. The
        /// collision radius is given in pixels and scaled by the last sprite's scale. Every
        /// direction from 0 to directions-1 needs a normal sprite, and dead sprites are optional.
        /// </summary>
        ProjectileType LoadProjectile(XElement root, string name)
        {
            {
                ProjectileType tt;
                if(projectiles.TryGetValue(name, out tt))
                    return tt;
            }
            // The collision attribute is optional here, but a missing or zero value fails the
            // positive-radius check further down.
            float collision = 0.0f;
            var c = root.Attribute("collision");
            if(c != null) collision = float.Parse(c.Value, CultureInfo.InvariantCulture);

            Sound hitsound = null;
            var h = root.Attribute("hit-sound");
            // hit-sound is a "bank:sound" reference and can load a whole sound bank on demand. An
            // unresolved reference leaves hitsound null without rejecting the projectile.
            if(h != null) hitsound = LoadSoundFromSoundbank(h.Value);

            int directions = 0;
            var d = root.Attribute("directions");
            if(d != null)
                directions = int.Parse(d.Value, CultureInfo.InvariantCulture);
            else
            {
                loadErrors.Add("Projectiles must specify a number of directions");
                return null;
            }
            int damage = 0;
            var da = root.Attribute("damage");
            if(da != null)
                damage = int.Parse(da.Value, CultureInfo.InvariantCulture);
            else
            {
                loadErrors.Add("Projectiles must specify a damage");
                return null;
            }

            float speed = 0.0f;
            var s = root.Attribute("speed");
            if(s != null)
                speed = float.Parse(s.Value, CultureInfo.InvariantCulture);
            else
            {
                loadErrors.Add("Projectiles must specify a speed");
                return null;
            }

            var bh = LoadBehavior(root);
            Light l = null;
            // Both arrays have one slot per direction. For example, directions="8" allows sprite
            // names "0" to "7" and "d0" to "d7".
            Sprite[] sprs = new Sprite[directions];
            Sprite[] deadsprs = new Sprite[directions];
            float scale = 0.0f;
            foreach(var n in root.Elements())
            {
                if(n.Name == "light")
                {
                    // The light is scaled by whatever scale the sprites before it in document
                    // order have set, and 0 if none have.
                    l = LoadLight(n, scale);
                }
                else if(n.Name == "sprite")
                {
                    string name0;
                    var s0 = LoadSprite(name, n, out name0);
                    if(s0 != null)
                    {
                        scale = s0.Scale;

                        // The scale has already been taken from this unnamed sprite before it is
                        // discarded.
                        if(name0 == null)
                        {
                            loadErrors.Add("Sprite in projectile missing name, ignoring.");
                        }
                        else if(name0.Substring(0, 1) == "d")
                        {
                            // The "d" prefix is removed and the rest is parsed as the slot index,
                            // so "d3" fills deadsprs[3] and "3" fills sprs[3].
                            name0 = name0.Substring(1);
                            deadsprs[int.Parse(name0, CultureInfo.InvariantCulture)] = s0;
                        } else {
                            sprs[int.Parse(name0, CultureInfo.InvariantCulture)] = s0;
                        }
                    }
                }
            }

            // Only normal sprites are required. The first missing direction rejects the
            // projectile, and larger sprites are reported but allowed.
            for(int i = 0; i < directions; i++)
            {
                Sprite s0 = sprs[i];
                if(s0 == null)
                {
                    loadErrors.Add("Projectile missing sprite for direction " + i);
                    return null;
                }

                if(s0.Frame.Width * s0.Scale > 20.0f ||
                   s0.Frame.Height * s0.Scale > 20.0f)
                {
                    loadErrors.Add("Projectile too large to be properly frustum culled");
                }
            }

            // Converted to world units with the last sprite's scale. For example, collision="4" at
            // scale 1/8 gives a radius of 0.5.
            collision *= scale;
            if(collision <= 0.0f)
            {
                loadErrors.Add("Actor must have a larger collision circle than 0");
                return null;
            }
            var pType = new ProjectileType(name, sprs, deadsprs,
                                           damage, speed,
                                           collision, hitsound, objBehaviorFactory,
                                           bh, l);
            projectiles.Add(name, pType);
            return pType;
        }

        /// <summary>
        /// Registers each sprite child of a bank under "bank" or "bank:name" as a side effect of
        /// LoadSprite. The built sprites are not kept here, and ids already present keep their
        /// first sprite.
        /// </summary>
        void LoadSpritebank(XElement root, string name)
        {
            foreach(var node in root.Elements())
            {
                if(node.Name != "sprite") continue;
                string s;
                var spr = LoadSprite(name, node, out s);
            }
        }

        /// <summary>
        /// Registers sound elements in the sound registry and music elements in the music registry,
        /// under "bank:name" ids. An id already present is skipped, so loading a bank both directly
        /// and through LoadSoundFromSoundbank adds nothing twice. Every sound and music element
        /// needs a name attribute, and every source needs a res attribute.
        /// </summary>
        void LoadSoundbank(XElement root, string name)
        {
            foreach(var node in root.Elements())
            {
                if(node.Name == "sound")
                {
                    string soundname = node.Attribute("name").Value;
                    // For example, bank "sfx/hits.xml" with name "thud" gives the id
                    // "sfx/hits.xml:thud", which is the form a hit-sound attribute uses.
                    string id = name + ":" + soundname;
                    if(!sounds.ContainsKey(id))
                    {
                        List<SoundSource> sources = new List<SoundSource>();
                        // pitch-var is optional and defaults to 0. It is passed to Sound as given.
                        float pitchvar = 0.0f;
                        {
                            var p = node.Attribute("pitch-var");
                            if(p != null)
                            {
                                pitchvar = float.Parse(p.Value, CultureInfo.InvariantCulture);
                            }
                        }
                        // A sound may have several sources, and all of them go into one Sound.
                        // Sources whose res ends in neither "wav" nor "ogg" are skipped.
                        foreach(var srcNode in node.Elements("source"))
                        {
                            string res = srcNode.Attribute("res").Value;
                            string ext = res.Substring(res.Length - 3);
                            if(ext == "wav")
                            {
                                // The whole source is decoded by FromWave or FromOgg before the
                                // stream is closed, so the closed stream is not read again.
                                Stream w = Context.LoadCustom(res, loadErrors);
                                sources.Add(SoundSource.FromWave(w));
                                w.Close();
                            }
                            else if(ext == "ogg")
                            {
                                Stream w = Context.LoadCustom(res, loadErrors);
                                sources.Add(SoundSource.FromOgg(w));
                                w.Close();
                            }
                        }
                        sounds.Add(id, new Sound(sources.ToArray(), pitchvar));
                    }
                } else if(node.Name == "music")
                {
                    string soundname = node.Attribute("name").Value;
                    string id = name + ":" + soundname;
                    if(!music.ContainsKey(id))
                    {
                        // Music accepts only ogg sources. Sources with other endings are skipped,
                        // and a music entry can end up with no sources.
                        List<StreamingSoundSource> sources = new List<StreamingSoundSource>();
                        foreach(var srcNode in node.Elements("source"))
                        {
                            string res = srcNode.Attribute("res").Value;
                            string ext = res.Substring(res.Length - 3);
                            if(ext == "ogg")
                            {
                                Stream w = Context.LoadCustom(res, loadErrors);
                                // The file is copied into memory, and the position is reset to the
                                // start before decoding, so the streaming source can keep reading
                                // after the original stream is closed.
                                MemoryStream m = new MemoryStream();
                                w.CopyTo(m);
                                m.Position = 0;
                                w.Close();
                                sources.Add(StreamingSoundSource.FromOgg(m));
                            }
                        }
                        music.Add(id, new Music(sources.ToArray()));
                    }
                }
            }
        }

        /// <summary>
        /// Builds a bitmap font from common, pages, chars and an optional kernings element. Page
        /// textures are loaded with preventCombining set to true. Unlike the other loaders, these
        /// attributes are parsed with the current culture and without null checks, so every listed
        /// attribute must be present.
        /// </summary>
        BitmapFont LoadFont(XElement root, string name)
        {
            BitmapFont f;
            if(fonts.TryGetValue(name, out f))
                return f;

            var common = root.Element("common");
            // The pages count sets the size of the texture array, and each page's id must fall
            // inside it.
            int pages = int.Parse(common.Attribute("pages").Value);
            int.Parse(common.Attribute("scaleW").Value);
            int.Parse(common.Attribute("scaleH").Value);
            int lineHeight = int.Parse(common.Attribute("lineHeight").Value);

            Dictionary<char, Glyph> glyphs = new Dictionary<char, Glyph>();
            Texture2D[] textures = new Texture2D[pages];

            var texturesNode = root.Element("pages");
            foreach(var page in texturesNode.Elements())
            {
                int id = int.Parse(page.Attribute("id").Value);
                string file = page.Attribute("file").Value;
                // Page ids index the array directly. For example, pages="2" needs ids 0 and 1, and
                // any unlisted slot stays null.
                textures[id] = LoadTexture(file, true);
            }
            var charsNode = root.Element("chars");
            foreach(var ch in charsNode.Elements())
            {
                // Character codes are stored as char. A duplicate id makes glyphs.Add throw.
                char id = (char)int.Parse(ch.Attribute("id").Value);
                int x = int.Parse(ch.Attribute("x").Value);
                int y = int.Parse(ch.Attribute("y").Value);
                int width = int.Parse(ch.Attribute("width").Value);
                int height = int.Parse(ch.Attribute("height").Value);
                int xoffset = int.Parse(ch.Attribute("xoffset").Value);
                int yoffset = int.Parse(ch.Attribute("yoffset").Value);
                int xadvance = int.Parse(ch.Attribute("xadvance").Value);
                int page = int.Parse(ch.Attribute("page").Value);
                // Right and bottom edges are worked out here. For example, x=10, width=8 gives a
                // right edge of 18.
                glyphs.Add(id, new Glyph(id, x, y, x + width, y + height, width, height, xoffset, yoffset, xadvance, page));
            }
            var kerningsNode = root.Element("kernings");
            if(kerningsNode != null)
            {
                foreach(var ker in kerningsNode.Elements())
                {
                    char first = (char)int.Parse(ker.Attribute("first").Value);
                    char second = (char)int.Parse(ker.Attribute("second").Value);
                    int amount = int.Parse(ker.Attribute("amount").Value);
                    // The kerning amount is stored on the first character's glyph, keyed by the
                    // second character. The first character must already be among the chars.
                    glyphs[first].Kerning.Add(second, amount);
                }
            }

            f = new BitmapFont(lineHeight, glyphs, textures);
            fonts.Add(name, f);
            return f;
        }

        /// <summary>
        /// Public texture loader shared by sprites, lights and fonts. Whatever Context returns is
        /// cached under the name, and later calls get it back without asking Context again until
        /// LoadResources clears the cache.
        /// </summary>
        public Texture2D LoadTexture(string name, bool preventCombining)
        {
            Texture2D tex;
            // A cached texture is returned whatever preventCombining is now, so the flag from the
            // first request for a name is the one that applies.
            if(textures.TryGetValue(name, out tex))
               return tex;
            tex = Context.LoadTexture(name, preventCombining, loadErrors);
            textures.Add(name, tex);
            return tex;
        }
    }
}
