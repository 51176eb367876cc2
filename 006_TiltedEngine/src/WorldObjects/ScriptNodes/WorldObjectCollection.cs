using System;
using System.Collections.Generic;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    /// <summary>
    /// A named set of objects a script node offers to the parameters of other nodes, such as the
    /// objects it spawned. It is saved as its owner's id and its ID.
    /// </summary>
    public class WorldObjectCollection
    {
        private Func<IEnumerable<WorldObject>> source;

        public int ID { get; private set; }
        public BaseScriptNode Owner { get; private set; }
        public string Name { get; private set; }

        /// <summary>
        /// Asks the owner again on every read; entries may be null.
        /// </summary>
        public IEnumerable<WorldObject> Collection { get { return source(); } }

        public WorldObjectCollection(int id, BaseScriptNode owner, string name, Func<IEnumerable<WorldObject>> source)
        {
            ID = id;
            Owner = owner;
            Name = name;
            this.source = source;
        }
    }
}
