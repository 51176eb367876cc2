/*
 * Points the camera and the sound listener at the average position of the local players' actors.
 * When no local player has an actor, it follows one player that does have an actor. Which player
 * it follows is chosen by a counter that advances on Attack1 presses by local players.
 */
using System.Collections.Generic;
using OpenTK;
using TiltedEngine;
using ARPGGame.WorldItemBehaviors;
using TiltedEngine.Audio;

namespace ARPGGame
{
    public class GameCameraBehaviour : ICameraBehaviour
    {
        int spectating;

        public void Update(int ms, Camera camera)
        {
            int cnt = 0;
            Vector2 center = new Vector2();
            foreach (var p in GameBase.Instance.Players)
            {
                if (p.IsLocalPlayer)
                {
                    if (p.Controls.Attack1Press)
                    {
                        // The counter grows on every press, even while local actors exist; it is
                        // only reduced modulo the candidate count in the fallback branch.
                        spectating++;
                    }
                    if (p.Actor != null)
                    {
                        center += p.Actor.Position;
                        cnt++;
                    }
                }
            }

            if (cnt == 0)
            {
                var localPlayers = new List<PlayerInfo>();
                foreach (var p in GameBase.Instance.Players)
                {
                    if (p.Actor != null)
                        localPlayers.Add(p);
                }

                // No player has an actor, so the camera and the listener are left where they were.
                if (localPlayers.Count == 0)
                    return;

                // With the counter at 5 and 3 candidates, this picks index 2.
                spectating %= localPlayers.Count;
                center = localPlayers[spectating].Actor.Position;
            }
            else
                center /= cnt;
            camera.LookAt(center.X, center.Y);

            SoundEngine.SetListener(center);
        }
    }
}
