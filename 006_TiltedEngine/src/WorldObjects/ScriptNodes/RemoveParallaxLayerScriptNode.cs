/*
 * Defines a script node that stops a camera parallax layer, chosen by number, with a fade-out
 * time, together with the producer that creates the node with defaults or from saved parameters.
 * The saved keys match the parameters: layer is Parameters[0] and fade-out is Parameters[1].
 */
namespace TiltedEngine.WorldObjects.ScriptNodes
{
	public class RemoveParallaxLayer : BaseScriptNode
	{
		public RemoveParallaxLayer(Sprite icon, System.Drawing.Color color, int layer, int fadeOut) : base(icon, color, true)
		{
			// Layer is limited to -1000..10000 and fade-out to 0..1000000.
			Parameters = new IScriptNodeParameter[]
			{
				new IntegerScriptNodeParameter("Layer", layer, -1000, 10000),
				new IntegerScriptNodeParameter("Fade-out time", fadeOut, 0, 1000000)
			};
		}

		public override bool SyncExecution => true;

		public override void OnExecute()
		{
			var layer = EnemyHiveMind.Instance.Camera.GetParallaxLayer((int)Parameters[0].Value);
			// If no layer has that number, nothing happens.
			layer?.Stop((int)Parameters[1].Value);
		}

		public override void OnClientExecute()
		{
			// Clients perform the same lookup and stop.
			OnExecute();
		}

		public override SValue SerializeParameters()
		{
			var so = new SObject();
			so.Set("layer", (int)Parameters[0].Value);
			so.Set("fade-out", (int)Parameters[1].Value);
			return so;
		}
	}

	public class RemoveParallaxLayerProducer : BaseScriptProducer
	{
		public override string Name => "RemoveParallaxLayer";

		public RemoveParallaxLayerProducer(Sprite sprite, System.Drawing.Color color) : base(sprite, color)
		{
		}

		public override WorldObject DoProduce()
		{
			// Defaults to layer 100 with a fade-out of 1000.
			return new RemoveParallaxLayer(icon, color, 100, 1000);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			var so = param.GetObject();
			return new RemoveParallaxLayer(icon, color, so.Get("layer").GetInteger(), so.Get("fade-out").GetInteger());
		}
	}
}
