/*
 * A script node that runs its target script nodes once it has been executed a configured number of
 * times, plus a producer that builds it either empty or from serialized parameters. The configured
 * count lives in parameter 0 and Initialize copies it into CounterNum, which is the live value
 * that save and load persist.
 */
using System;
using System.Drawing;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class Counter : BaseScriptNode
    {
        /// <summary>
        /// Executions left before the targets fire; further executions push it below zero, and it
        /// is never reset.
        /// </summary>
        public int CounterNum;

        public Counter(Sprite icon, Color color, int count)
            : base(icon, color, true)
        {
            Parameters = new IScriptNodeParameter[]
            {
                new IntegerScriptNodeParameter("Count", count, 0, Int32.MaxValue),
                new WorldObjectScriptNodeParameter("To execute", ValidParam, Int32.MaxValue),
            };
        }

        public override void Initialize(WorldNode world)
        {
            CounterNum = (int)Parameters[0].Value;
        }

        public override bool SyncExecution
        {
            get { return false; }
        }

        /// <summary>
        /// With Count 3, the first two executions only decrement; the third reaches 0 and runs
        /// every target, and each later execution runs them again. Count 0 fires on the first
        /// execution.
        /// </summary>
        public override void OnExecute()
        {
            CounterNum--;
            if (CounterNum <= 0)
            {
                foreach (var child in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate())
                {
                    ((BaseScriptNode)child).Execute();
                }
            }
        }

        /// <summary>
        /// Limits parameter 1 to script nodes, which the cast in OnExecute depends on.
        /// </summary>
        bool ValidParam(WorldObject obj)
        {
            return obj is BaseScriptNode;
        }

        /// <summary>
        /// Stores the configured Count, not the live CounterNum, under the keys that
        /// DoProduceWithParams reads back.
        /// </summary>
        public override SValue SerializeParameters()
        {
            var sObj = new SObject();
            sObj.Set("count", (int)Parameters[0].Value);
            sObj.Set("execute", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[1]));
            return sObj;
        }

        public override void DoSave(SObject save)
        {
            save["count"] = CounterNum;
        }

        public override void DoLoad(SObject save)
        {
            CounterNum = save["count"].GetInteger();
        }
    }

    public class CounterProducer : BaseScriptProducer
    {
        public override string Name
        {
            get { return "Counter"; }
        }

        public CounterProducer(Sprite sprite, Color color)
            : base(sprite, color)
        {

        }

        public override WorldObject DoProduce()
        {
            return new Counter(icon, color, 0);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            var sObj = param.GetObject();

            var param1 = new Counter(icon, color, sObj.Get("count").GetInteger());
            WorldObjectScriptNodeParameter.Deserialize(sObj.Get("execute"), loader, (WorldObjectScriptNodeParameter)param1.Parameters[1]);
            
            return param1;
        }
    }
}
