/*
 * Names four announcement text kinds, from Title down to SystemText.
 */
namespace ARPGGame.Menus
{
    using TiltedEngine.BitmapText;

    public enum AnnounceTextType
    {
        Title,
        SubTitle,
        Text,
        SystemText
    }
}
