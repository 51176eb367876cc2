/*
 * Bundles level, modification, optional spawn position and player class for startup.
 */
using OpenTK;

namespace ARPGGame
{
  public class StartParameters
  {
    public string Level;
    public string Modficiation;
    public Vector2? SpawnPos;
    public PlayerClass PlayerClass;
  }
}
