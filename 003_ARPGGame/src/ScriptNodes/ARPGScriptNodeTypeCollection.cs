/*
 * Registers the game's own script node producers on top of the engine's base collection. Each
 * producer gets an icon taken from the shared icon texture by two coordinates, plus a tint color.
 */
using TiltedEngine;
using TiltedEngine.Drawing;
using TiltedEngine.WorldObjects.ScriptNodes;
using System.Drawing;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using ARPGGame.Menus;

namespace ARPGGame.ScriptNodes
{
    public class ARPGScriptNodeTypeCollection : ScriptNodeTypeCollection
    {
        public ARPGScriptNodeTypeCollection(Texture2D icons, ResourceBank res) : base(icons, res)
        {
            Color gold = Color.DarkKhaki;
            AddType(new LevelStartProducer(GetScriptNodeIcon(3, 1), gold));
            AddType(new LevelExitProducer(GetScriptNodeIcon(6, 9), gold));
            // Level exit and exit area share one icon and one color, so only their names tell them
            // apart in the list.
            AddType(new LevelExitAreaProducer(GetScriptNodeIcon(6, 9), gold));

            Color bossFightNode = Color.Red;
            AddType(new ProjectileShooterProducer(GetScriptNodeIcon(13, 6), bossFightNode, res));
            // Shooter and spewer share an icon and differ only in tint.
            AddType(new ProjectileSpewerProducer(GetScriptNodeIcon(13, 6), Color.OrangeRed, res));

            Color purple = Color.PaleGoldenrod;
            AddType(new AnnounceTextProducer(GetScriptNodeIcon(6, 10), purple));
            AddType(new ShopAreaProducer(GetScriptNodeIcon(12, 10), purple));
            AddType(new PlayAttachedEffectProducer(GetScriptNodeIcon(11, 1), Color.MediumOrchid, res));
            AddType(new ChangeDoodadLayerProducer(GetScriptNodeIcon(0, 11), purple));
            AddType(new DifficultyFilterProducer(GetScriptNodeIcon(2, 9), Color.LightSteelBlue));
            AddType(new PlayerCountProducer(GetScriptNodeIcon(13, 12), Color.LightSteelBlue));
            // Player count, all-players trigger and respawn share an icon but each has its own
            // color.
            AddType(new AllPlayersAreaTriggerProducer(GetScriptNodeIcon(13, 12), Color.Chocolate));
            AddType(new MoveAIProducer(GetScriptNodeIcon(1, 6), purple, res));
            AddType(new ChangeMoneyProducer(GetScriptNodeIcon(7, 4), purple));
            AddType(new ChangeUpgradesProducer(GetScriptNodeIcon(6, 1), purple));
            AddType(new RespawnPlayersProducer(GetScriptNodeIcon(13, 12), purple));
            AddType(new InspectProducer(GetScriptNodeIcon(1, 2), Color.White));
        }
    }
}
