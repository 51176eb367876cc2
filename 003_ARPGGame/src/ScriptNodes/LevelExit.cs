/*
 * A script node that holds a target level name and a start id, and asks GameBase to change to that
 * level when it runs. Parameters[0] must stay the string and Parameters[1] the integer, because
 * serialization and OnExecute cast them by index. The "level" and "start id" keys written by
 * SerializeParameters are the ones LevelExitProducer reads back when it rebuilds the node from
 * saved data.
 */
using System.Drawing;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
    public class LevelExit : BaseScriptNode
    {
        public override SValue SerializeParameters()
        {
            SObject totalObj = new SObject();
            totalObj.Set("level", SValue.FromString((string) Parameters[0].Value));
            totalObj.Set("start id", SValue.FromInteger((int) Parameters[1].Value));
            return SValue.FromObject(totalObj);
        }
        
        public override bool SyncExecution { get { return false; } }
        
        public LevelExit(Sprite icon, Color color, string newLevel, int lvlStartId) : base(icon, color, true)
        {
            Parameters = new IScriptNodeParameter[]
                            {
                                new StringScriptNodeParameter("New level", newLevel),
                                new IntegerScriptNodeParameter("Level start id", lvlStartId, 0, 255)
                            };
        }

        public override void OnExecute()
        {
            GameBase.Instance.ChangeLevel((string)Parameters[0].Value, (int)Parameters[1].Value, null);
        }
    }

    public class LevelExitProducer : BaseScriptProducer
    {
        public override string Name { get { return "LevelExit"; } }


        public LevelExitProducer(Sprite sprite, Color color)
            : base(sprite, color)
        {
        }

        public override WorldObject DoProduce()
        {
            // New nodes start with an empty level name and start id 0.
            return new LevelExit(icon, color, "", 0);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject obj = param.GetObject();
            return new LevelExit(icon, color, obj.Get("level").GetString(), obj.Get("start id").GetInteger());
        }
    }
}
