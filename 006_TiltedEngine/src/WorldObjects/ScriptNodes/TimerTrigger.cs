/*
 * Script node that executes itself on a fixed millisecond period. Update counts the time down, and
 * the remaining count is saved so a loaded timer resumes mid-period.
 */
using System.Drawing;
using TiltedEngine.WorldObjects.ScriptNodes;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class TimerTrigger : BaseScriptNode
    {
        /// <summary>
        /// Period in ms, copied from freq at construction.
        /// </summary>
        private int frequency;
        /// <summary>
        /// Milliseconds left until the next firing; it starts at one full period.
        /// </summary>
        private int time;

        public TimerTrigger(Sprite icon, Color color, int freq)
            : base(icon, color, true)
        {
            this.Parameters = new IScriptNodeParameter[]
                {
                    new IntegerScriptNodeParameter("Frequency", freq, 1, 100000)
                };
            this.frequency = freq;
            this.time = freq;
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            time -= ms;
            // Fires once per elapsed period, so a long step catches up. With frequency 1000, time
            // 200 and ms 2500, time goes −2300 → −1300 → −300 → 700, and Execute runs three times.
            // A time of exactly 0 waits for the next step.
            while (time < 0)
            {
                time += frequency;
                Execute();
            }
            return base.Update(ms, worldNode);
        }

        public override bool SyncExecution { get { return false; } }

        /// <summary>
        /// This node has no action of its own to run when executed.
        /// </summary>
        public override void OnExecute()
        {
        }

        public override SValue SerializeParameters()
        {
            return SValue.FromInteger(((int) this.Parameters[0].Value));
        }

        public override void DoSave(SObject save)
        {
            // Stores the remaining count, so DoLoad restores the phase as well as the period.
            save["time"] = time;
        }

        public override void DoLoad(SObject save)
        {
            this.time = save["time"].GetInteger();
        }
    }

    public class TimerTriggerProducer : BaseScriptProducer
    {
        public override string Name { get { return "TimerTrigger"; } }

        public TimerTriggerProducer(Sprite sprite, Color color)
            : base(sprite, color)
        {
        }

        public override WorldObject DoProduce()
        {
            return new TimerTrigger(this.icon, this.color, 1000);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            return new TimerTrigger(this.icon, this.color, param.GetInteger());
        }
    }
}
