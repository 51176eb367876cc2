/*
 * Default actor behaviour that picks a sprite from 25 slots by facing and activity, tracks health
 * as a fraction and reports death through Update and Damaged. Initialize fills the slots from a
 * name-keyed dictionary. It must run before Sprite, Update or RefreshSize, which all index the
 * slot array. Update derives facing and idleness from the actor's MoveDirection, counts down the
 * attack timer, advances the current sprite and refreshes the size when the sprite reports a
 * change. Most members are virtual defaults that subclasses can override.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FarseerPhysics.Dynamics;
using OpenTK;

namespace TiltedEngine.WorldObjects
{
    public class PassiveActorBehaviour : IActorBehaviour
    {
        /// <summary>
        /// Drawing rectangle in scaled sprite units; it stays zero until Initialize calls
        /// RefreshSize.
        /// </summary>
        protected RectangleF size;
        protected Sprite[] sprites;
        /// <summary>
        /// Attack time left in ms; a positive value means attacking, and Update lowers it by each
        /// step.
        /// </summary>
        protected int attacking;
        /// <summary>
        /// Octant index 0–7 in slot order: west, northwest, north, northeast, east, southeast,
        /// south, southwest. It keeps its last value while idle.
        /// </summary>
        protected int direction;
        protected bool idle;
        protected int maxHp;
        /// <summary>
        /// Remaining health as a fraction of maxHp, starting at 1.
        /// </summary>
        protected float health;

        public RectangleF Size { get { return this.size; } }

        public bool Attacking { get { return this.attacking > 0; } }
        public virtual ActorCategory Category { get { return ActorCategory.Enemy; } }
        public virtual int Layer { get { return 20; } }

        public virtual bool IsWalkable { get { return true; } }

        public virtual Color SpriteColor { get { return Color.White; } }

        public WorldObjectProducers.BehaviorData ProducerData { get; set; }

        public virtual Sprite Sprite
        {
            get
            {
                // Slot = direction + 16 when attacking, otherwise + 0 when idle or + 8 when
                // walking. For example, walking east gives 4 + 8 = 12 (east-walk). Slot 24 is
                // never chosen here.
                return this.sprites[this.direction + (this.Attacking ? 16 : (this.idle ? 0 : 8))];
            }
        }

        public PassiveActorBehaviour(int hp)
        {
            this.size = new RectangleF(0, 0, 0, 0);
            this.maxHp = hp;
            this.health = 1;
        }

        public virtual void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            if (sprites == null)
                return;
            // With a null dictionary the method returns before this line, leaving the array null.
            this.sprites = new Sprite[25];
            if (EnemyHiveMind.InEditor)
            {
                // In the editor every slot gets one preview sprite, tried as "default", "0",
                // "south", then the first dictionary value.
                Sprite previewSprite = null;
                if (sprites.ContainsKey("default"))
                    previewSprite = sprites["default"];
                else if (sprites.ContainsKey("0"))
                    previewSprite = sprites["0"];
                else if (sprites.ContainsKey("south"))
                    previewSprite = sprites["south"];
                else
                {
                    foreach (var sprite in sprites.Values)
                    {
                        previewSprite = sprite;
                        break;
                    }
                }
                for (int i = 0; i < this.sprites.Length; ++i)
                    this.sprites[i] = previewSprite;
            }
            else
            {
                // Outside the editor all 25 names must be present; a missing one throws
                // KeyNotFoundException from the indexer.
                this.sprites[0] = sprites["west"];
                this.sprites[1] = sprites["northwest"];
                this.sprites[2] = sprites["north"];
                this.sprites[3] = sprites["northeast"];
                this.sprites[4] = sprites["east"];
                this.sprites[5] = sprites["southeast"];
                this.sprites[6] = sprites["south"];
                this.sprites[7] = sprites["southwest"];

                this.sprites[8] = sprites["west-walk"];
                this.sprites[9] = sprites["northwest-walk"];
                this.sprites[10] = sprites["north-walk"];
                this.sprites[11] = sprites["northeast-walk"];
                this.sprites[12] = sprites["east-walk"];
                this.sprites[13] = sprites["southeast-walk"];
                this.sprites[14] = sprites["south-walk"];
                this.sprites[15] = sprites["southwest-walk"];

                this.sprites[16] = sprites["west-attack"];
                this.sprites[17] = sprites["northwest-attack"];
                this.sprites[18] = sprites["north-attack"];
                this.sprites[19] = sprites["northeast-attack"];
                this.sprites[20] = sprites["east-attack"];
                this.sprites[21] = sprites["southeast-attack"];
                this.sprites[22] = sprites["south-attack"];
                this.sprites[23] = sprites["southwest-attack"];

                this.sprites[24] = sprites["death"];
            }

            this.RefreshSize();
        }

        public virtual bool Update(int ms, WorldActor worldActor, Body body)
        {
            // Idle means a zero-length move vector; the squared length avoids a square root.
            this.idle = !(worldActor.MoveDirection.X * worldActor.MoveDirection.X + worldActor.MoveDirection.Y * worldActor.MoveDirection.Y > 0);

            if (!this.idle)
            {
                // Adding π to atan2 maps the angle into [0, 2π], so west lands at 0 and east at π.
                var angle = (float) System.Math.Atan2(worldActor.MoveDirection.Y, worldActor.MoveDirection.X) + (float) Math.PI;
                // Divides the angle into eighths and rounds to nearest (−0.5 + 1 adds 0.5); mod 8
                // folds 2π back to 0. Examples: (1,0) gives π → 4.5 → 4, east; (0,1) gives 3π/2 →
                // 6.5 → 6, south; (−1,0) gives 2π → 8.5 → 8 % 8 = 0, west.
                this.direction = (int) (angle/(float) (Math.PI/4.0) - 0.5f + 1) % 8;
            }

            if (this.Attacking)
                this.attacking -= ms;

            // Sprite is read after direction and idleness change, so the newly selected slot's
            // sprite is the one advanced.
            if (this.Sprite.Update(ms))
                this.RefreshSize();

            // WorldActor.Update passes this result on as its dead flag.
            return health <= 0;
        }

        public virtual bool Kill()
        {
            return true;
        }

        public virtual void Attack(WorldActor actor)
        {
        }

        public virtual bool Damaged(WorldObject attacker, int dmg, object hitEffect)
        {
            // Damage is scaled by maxHp. With maxHp 50, three hits of 20 take health 1 → 0.6 → 0.2
            // → −0.2, and only the third hit returns true. A maxHp of 0 gives an infinite quotient
            // for positive damage.
            this.health -= (float)dmg / this.maxHp;
            return health <= 0;
        }

        public virtual void OnDestroy(WorldNodeLeaf worldNode)
        {
        }

        public virtual bool OnCollision(WorldObject worldObject, Vector2 normal)
        {
            return true;
        }

        /// <summary>
        /// Size follows the currently selected sprite, scaling its origin offset and frame
        /// dimensions.
        /// </summary>
        protected void RefreshSize()
        {
            this.size.X = this.Sprite.Origin.X * this.Sprite.Scale;
            this.size.Y = this.Sprite.Origin.Y * this.Sprite.Scale;
            this.size.Width = this.Sprite.Frame.Width * this.Sprite.Scale;
            this.size.Height = this.Sprite.Frame.Height * this.Sprite.Scale;
        }
    }
}
