/*
 * Holds one player slot's name, class, class variation, ready flag and download progress.
 */
namespace ARPGGame.Menus
{
    public class PlayerSlot
    {
        public string Name;
        public PlayerClass PlayerClass;
        public int PlayerClassVariation;
        public bool Ready;
        public int DownloadProgress;

        public PlayerSlot()
        {
            this.DownloadProgress = -1;
        }
    }
}
