/*
 * A script node that fetches a path from a target path node and makes each chosen actor with an
 * enemy behavior walk it. An enemy behavior that does not move is wrapped in MovingEnemyBehavior.
 * The wrapper puts the wrapped behavior's AI to sleep and passes its stats, sprite and damage
 * handling through to it. It steers the body from waypoint to waypoint by pathfinding, and once
 * the queue is empty it wakes the wrapped AI and restores it as the actor's behavior. The producer
 * builds nodes either empty or from the "actors" and "target" keys that SerializeParameters
 * writes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using OpenTK;
using ARPGGame.ActorBehaviors;
using ARPGGame.ActorBehaviors.HitEffects;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
  /// <summary>
  /// Script node that moves AI actors along a path
  /// </summary>
  public class MoveAI : BaseScriptNode
  {
    ResourceBank resBank;

    public MoveAI(Sprite icon, Color color, ResourceBank resBank)
      : base(icon, color, true)
    {
      // Parameter 0 takes any number of WorldActor objects and parameter 1 takes one PathNode.
      // OnExecute and serialization read them by index, so their order matters.
      Parameters = new IScriptNodeParameter[] { new WorldObjectScriptNodeParameter("Actors", ValidActor, int.MaxValue),
        new WorldObjectScriptNodeParameter("Target", ValidTarget, 1) };
      this.resBank = resBank;
    }

    private bool ValidActor(WorldObject obj)
    {
      return obj is WorldActor;
    }

    private bool ValidTarget(WorldObject obj)
    {
      return obj is PathNode;
    }

    public override bool SyncExecution
    {
      get { return true; }
    }

    public override void OnExecute()
    {
      Vector2[] path = PathNode.FetchPath(Parameters[1]);
      // Objects that are not actors, or whose behavior is not a BaseEnemyBehavior, are skipped
      // without notice.
      foreach (WorldObject worldObject in (Parameters[0] as WorldObjectScriptNodeParameter).Enumerate())
      {
        WorldActor actor = worldObject as WorldActor;
        if (actor != null)
        {
          /// Unfortunately, this has to be done hackishly
          BaseEnemyBehavior enemy = actor.Behaviour as BaseEnemyBehavior;
          if (enemy != null)
          {
            MovingEnemyBehavior mover;
            // An actor that is already wrapped keeps its wrapper, so running the node again only
            // replaces the path instead of wrapping the wrapper.
            if (enemy is MovingEnemyBehavior)
              mover = (MovingEnemyBehavior)enemy;
            else
            {
              mover = new MovingEnemyBehavior(enemy.ProducerData, resBank, enemy);
              // Initialize must attach the actor before SetMovePath, which reads actor.Position.
              mover.Initialize(actor, null);
              actor.Behaviour = mover;
            }
            mover.SetMovePath(path);
          }
        }
      }
    }

    /// <summary>
    /// SyncExecution is true, so clients run the same movement setup locally.
    /// </summary>
    public override void OnClientExecute()
    {
      OnExecute();
    }

    public override SValue SerializeParameters()
    {
      SObject result = new SObject();
      result.Set("actors", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[0]));
      result.Set("target", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[1]));
      return result;
    }
  }

  public class MoveAIProducer : BaseScriptProducer
  {
    private ResourceBank resBank;

    public override string Name
    {
      get { return "MoveAI"; }
    }

    public MoveAIProducer(Sprite sprite, Color color, ResourceBank resBank)
      : base(sprite, color)
    {
      this.resBank = resBank;
    }

    public override WorldObject DoProduce()
    {
      return new MoveAI(icon, color, resBank);
    }

    public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
    {
      SObject paramObj = param.GetObject();
      MoveAI result = new MoveAI(icon, color, resBank);
      // The keys and parameter indices mirror SerializeParameters.
      WorldObjectScriptNodeParameter.Deserialize(paramObj.Get("actors"), loader, (WorldObjectScriptNodeParameter)result.Parameters[0]);
      WorldObjectScriptNodeParameter.Deserialize(paramObj.Get("target"), loader, (WorldObjectScriptNodeParameter)result.Parameters[1]);
      return result;
    }
  }

  /// <summary>
  /// Wraps another enemy behavior. The overrides forward to orig, so health, sprite, hit effects
  /// and collisions stay the wrapped behavior's own, while this class only drives movement.
  /// </summary>
  class MovingEnemyBehavior : BaseEnemyBehavior
  {
    private BaseEnemyBehavior orig;
    private Queue<Vector2> movePath;
    private Vector2 currMovePos;

    public override bool Blockable
    {
      get { return orig.Blockable; }
    }

    public override Color SpriteColor
    {
      get { return orig.SpriteColor; }
    }

    public override float Speed
    {
      get { return orig.Speed; }
    }

    public override bool IgnoreHitEffects
    {
      get { return orig.IgnoreHitEffects; }
    }

    public override ActorCategory Category
    {
      get { return orig.Category; }
    }

    public override bool IsWalkable
    {
      get { return orig.IsWalkable; }
    }

    public override int Layer
    {
      get { return orig.Layer; }
    }

    public override bool IsDead
    {
      get { return orig.IsDead; }
    }

    public override bool FullHealth
    {
      get { return orig.FullHealth; }
    }

    public override Sprite Sprite
    {
      get { return orig.Sprite; }
    }

    public override bool AddHitEffect(IHitEffect effect)
    {
      return orig.AddHitEffect(effect);
    }

    public override bool HasHitEffect(IHitEffect effect)
    {
      return orig.HasHitEffect(effect);
    }

    public override bool HasHitEffect(int effectId)
    {
      return orig.HasHitEffect(effectId);
    }

    public override bool Damaged(WorldObject attacker, int dmg, object hitEffect)
    {
      return orig.Damaged(attacker, dmg, hitEffect);
    }

    public override void Heal(int amnt)
    {
      orig.Heal(amnt);
    }

    public override void DamagedFromNet(int dmg, Vector2 dir, object hitEffect)
    {
      orig.DamagedFromNet(dmg, dir, hitEffect);
    }

    public override void DiedFromNet()
    {
      orig.DiedFromNet();
    }

    public override void OnDestroy(WorldNodeLeaf worldNode)
    {
      orig.OnDestroy(worldNode);
    }

    public override void Attack(WorldActor actor)
    {
      orig.Attack(actor);
    }

    public override bool Kill()
    {
      return orig.Kill();
    }

    public override bool OnCollision(WorldObject worldObject, Vector2 normal)
    {
      return orig.OnCollision(worldObject, normal);
    }

    public MovingEnemyBehavior(TiltedEngine.WorldObjects.WorldObjectProducers.BehaviorData obj, ResourceBank resBank, BaseEnemyBehavior origBehavior)
      : base(obj, resBank)
    {
      this.orig = origBehavior;
      // Stops the wrapped AI from steering while the wrapper walks the path. DoUpdate clears this
      // flag when it hands control back.
      orig.HibernateAI = true;
      movePath = new Queue<Vector2>();
    }

    public void SetMovePath(Vector2[] path)
    {
      movePath.Clear();
      // The final approach target starts at the actor's current position until a waypoint is
      // dequeued.
      currMovePos = actor.Position;
      if (path != null)
      {
        foreach (Vector2 node in path)
        {
          movePath.Enqueue(node);
        }
      }
    }

    public override bool Update(int ms, WorldActor worldActor, Body body)
    {
      // The wrapped behavior updates first. If it returns true, the movement step is skipped and
      // true is passed on.
      if (orig.Update(ms, worldActor, body))
        return true;
      return DoUpdate(ms);
    }

    protected override bool DoUpdate(int ms)
    {
      bool moved = false;
      // While a pathfinding request is pending, no steering happens and the velocity is zeroed
      // further down.
      if (!pathfinding)
      {
        pathfindCooldown -= ms;

        if (this.path == null)
        {
          if (movePath.Count > 0)
          {
            // Each queued waypoint becomes the target of its own pathfinding request, whose result
            // later fills path.
            currMovePos = movePath.Dequeue();
            Pathfind(currMovePos);
          }
          else
          {
            orig.HibernateAI = false;
            // With no waypoints left, the original behavior replaces this wrapper on the actor.
            actor.Behaviour = orig;
          }
        }
        else
        {
          if (path.Length > this.currPathNode + 1)
          {
            // Projects the actor onto the segment from node a to next node b. For a=(0,0), b=(4,0)
            // and position (3,1): (a−b)=(−4,0), (pos−b)=(−1,1), dot=4. Since 0<4<16, the actor is
            // between the two nodes, so it advances to b.
            float dot = Vector2.Dot(path[currPathNode] - path[currPathNode + 1], actor.Position - path[currPathNode + 1]);
            if (dot > 0)
            {
              if (dot < (path[currPathNode] - path[currPathNode + 1]).LengthSquared)
              {
                currPathNode++;
              }
            }
          }
          else if (path.Length > this.currPathNode)
          {
            // The last node counts as reached within 0.5 units (squared distance 0.25), which
            // pushes currPathNode past the end.
            if ((actor.Position - path[currPathNode]).LengthSquared < 0.25f)
              currPathNode = path.Length;
          }
          Vector2 dirToGo;
          if (path.Length > this.currPathNode)
            dirToGo = path[currPathNode] - actor.Position;
          else
          {
            // After the last node, head straight for the waypoint itself. Clearing path makes the
            // next update dequeue the next waypoint.
            dirToGo = currMovePos - actor.Position;
            path = null;
          }
          dirToGo.Normalize();
          // Normalizing a zero vector gives NaN, so the velocity becomes zero and the node index
          // moves on.
          if (float.IsNaN(dirToGo.X) || float.IsNaN(dirToGo.Y))
          {
            dirToGo.X = dirToGo.Y = 0f;
            currPathNode++;
          }
          else
          {
            dirToGo *= PhysicsSystem.SpeedMultiplier * Speed;
          }

          PhysicsSystem.ApplyLinearVelocity(this.actor.PhysicsBody, dirToGo.X, dirToGo.Y);
          moved = true;
          // Facing is set on the wrapped behavior only when not idle.
          if (!idle)
          {
            orig.SetDirection(dirToGo);
          }
          else
          {
            RefreshSize();
          }
        }
      }

      // Holds the body still whenever no steering happened, for example while pathfinding.
      if (!moved)
      {
        PhysicsSystem.ApplyLinearVelocity(this.actor.PhysicsBody, 0f, 0f);
      }
      // Sprite is the wrapped behavior's sprite, and its size is refreshed when the update reports
      // a change.
      if (Sprite.Update(ms))
        RefreshSize();

      return false;
    }
  }
}
