/*
 * Creates a projectile at the script node's position and sends it in one of four fixed axis
 * directions when the node executes, on the client as well. The direction and projectile name are
 * kept as editable parameters. Initialize turns them into a unit vector and a loaded projectile
 * type, which OnExecute relies on. SerializeParameters writes the direction back as its index in
 * directions.
 */
using System.Drawing;
using TiltedEngine;
using TiltedEngine.Networking;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.ScriptNodes;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using OpenTK;

namespace ARPGGame.ScriptNodes
{
    /// <summary>
    /// Script node that shoots a projectile in a fixed direction.
    /// </summary>
    public class ProjectileShooter : BaseScriptNode
    {
        /// <summary>
        /// Order matters: a direction is saved as its index here and read back the same way, so
        /// Left is stored as 2.
        /// </summary>
        public static readonly string[] directions = { "Up", "Down", "Left", "Right"};
        private Vector2 direction;
        private ProjectileType proj;

        /// <summary>
        /// The proj argument is the projectile name and only seeds the second parameter; the field
        /// of the same name is filled later in Initialize.
        /// </summary>
        public ProjectileShooter(Sprite icon, Color color, ResourceBank res, int dir, string proj)
            : base(icon, color, true)
        {
            Parameters = new IScriptNodeParameter[]
                { new MultiChoiceScriptNodeParameter("Direction", directions[dir], directions),
                    new MultiChoiceScriptNodeParameter("Projectile", proj, res.GetAllProjectileNames())
                };
        }

        public override void Initialize(WorldNode world)
        {
            // A value outside the four choices leaves direction unchanged, which is the zero
            // vector on a fresh node.
            switch((string)Parameters[0].Value)
            {
                case "Up":
                    direction = new Vector2(0, -1);
                    break;
                case "Down":
                    direction = new Vector2(0, 1);
                    break;
                case "Left":
                    direction = new Vector2(-1, 0);
                    break;
                case "Right":
                    direction = new Vector2(1, 0);
                    break;
            }

            // The projectile type is loaded only when GameBase.Instance exists, so OnExecute needs
            // Initialize to have run with a game instance present.
            if(GameBase.Instance != null)
                proj = GameBase.Instance.resources.GetProjectile((string)Parameters[1].Value);
        }

        public override bool SyncExecution { get { return true; } }

        public override void OnExecute()
        {
            WorldProjectile obj = proj.Produce(this, new Vector2(Position.X, Position.Y), 1f, false, -1);
            obj.SetDirection(direction.X, direction.Y);
            EnemyHiveMind hm = EnemyHiveMind.Instance;
            hm.BaseWorld.Place(Position.X, Position.Y, obj, false);
        }

        public override void OnClientExecute()
        {
            // The client runs the same code, so each side creates and places its own projectile.
            OnExecute();
        }

        public override SValue SerializeParameters()
        {
            SObject obj = new SObject();
            obj.Set("direction", ArrEntry(directions, (string)Parameters[0].Value));
            obj.Set("projectile", (string)Parameters[1].Value);
            return SValue.FromObject(obj);
        }

        /// <summary>
        /// Returns the index of str in array, or 0 (Up in directions) when str is not found.
        /// </summary>
        public static int ArrEntry(string[] array, string str)
        {
            for (int i = 0; i < array.Length; i++)
                if (str == array[i])
                    return i;
            return 0;
        }
    }
}
