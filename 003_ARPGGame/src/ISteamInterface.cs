/*
 * Internal disposable interface exposing a username string and an Update method.
 */
using System;
using OpenTK;
using OpenTK.Input;

namespace ARPGGame
{
    interface ISteamInterface : IDisposable
    {
        String Username { get; }
        void Update();
    }
}
