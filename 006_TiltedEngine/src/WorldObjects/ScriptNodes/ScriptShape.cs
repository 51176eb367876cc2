/*
 * Base for script areas that track which actors are inside them and pass enter, leave and
 * per-frame update calls to registered subscribers. OnEnter and OnLeave keep collidingActors
 * current and pass each actor through an optional category filter. Subclasses call UpdateActors
 * each frame to drop dead actors and then notify subscribers. These shapes take no connections and
 * do nothing when executed.
 */
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics.Contacts;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public abstract class ScriptShape : BaseScriptNode
    {
        public HashSet<WorldActor> collidingActors;
        private List<IScriptShapeEventSubscriber> subscribers;
        private HashSet<WorldActor> deadActors;
        protected BitfieldScriptNodeParameter ActorFilter;

        public ScriptShape(Sprite icon, System.Drawing.Color color)
            : base(icon, color, false)
        {
            collidingActors = new HashSet<WorldActor>();
            subscribers = new List<IScriptShapeEventSubscriber>();
            deadActors = new HashSet<WorldActor>();
        }

        public void Subscribe(IScriptShapeEventSubscriber sub)
        {
            // Subscriptions are ignored in the editor, so no subscriber runs while editing.
            if (!EnemyHiveMind.InEditor)
            {
                subscribers.Add(sub);
            }
        }

        public void Unsubscribe(IScriptShapeEventSubscriber sub)
        {
            subscribers.Remove(sub);
        }

        private bool Filter(WorldActor actor)
        {
            // True means reject. With no filter every actor is accepted; otherwise the actor's
            // category number must be a set bit.
            return ActorFilter != null && !ActorFilter.IsSet((int)actor.Category);
        }

        public void OnEnter(WorldActor actor)
        {
            if (Filter(actor))
            {
                return;
            }

            // HashSet.Add returns false for an actor that is already inside, so subscribers hear
            // OnEnter once per stay.
            if (collidingActors.Add(actor))
            {
                foreach (var sub in subscribers)
                {
                    sub.OnEnter(actor);
                }
            }
        }

        public void OnLeave(WorldActor actor)
        {
            if (Filter(actor))
            {
                return;
            }

            DoLeave(actor);
            deadActors.Remove(actor);
        }

        private void DoLeave(WorldActor actor)
        {
            if (collidingActors.Remove(actor))
            {
                foreach (var sub in subscribers)
                {
                    sub.OnLeave(actor);
                }
            }
        }

        protected void UpdateActors(int ms)
        {
            // Dead actors are gathered first because removing them from collidingActors while
            // enumerating it would throw. DoLeave then removes them and notifies subscribers.
            foreach (var actor in collidingActors)
            {
                if (actor.Dead)
                {
                    deadActors.Add(actor);
                }
            }

            if (deadActors.Count > 0)
            {
                foreach (var actor in deadActors)
                {
                    DoLeave(actor);
                }
                deadActors.Clear();
            }

            foreach (var sub in subscribers)
            {
                foreach (var actor in collidingActors)
                {
                    sub.OnUpdate(ms, actor);
                }
            }
        }

        public override bool SyncExecution { get { return false; } }

        public override void OnExecute() {}
    }
}
