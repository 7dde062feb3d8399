// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (Xbox LIVE sign-in, guide and
// marketplace). That service is not rebuilt: this gives plain local offline profiles.
// The gamertag comes from the environment variable MOOXNA_GAMERTAG (default: the user name).
// Offline profiles have no privileges, and Guide.IsTrialMode always answers true (unpaid):
// only a test's own call may set it.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        internal static string LocalGamertag
        {
            get
            {
                string tag = Environment.GetEnvironmentVariable("MOOXNA_GAMERTAG");
                return string.IsNullOrEmpty(tag) ? Environment.UserName : tag;
            }
        }

        public string Gamertag { get; protected set; }

        public GamerProfile GetProfile()
        {
            return new GamerProfile();
        }
    }

    public class SignedInGamer : Gamer
    {
        public SignedInGamer(string gamertag, PlayerIndex playerIndex)
        {
            Gamertag = gamertag;
            PlayerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex { get; private set; }
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        private readonly List<SignedInGamer> gamers = new List<SignedInGamer>();

        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                lock (gamers)
                {
                    return gamers.Find(g => g.PlayerIndex == index);
                }
            }
        }

        public int Count
        {
            get { lock (gamers) { return gamers.Count; } }
        }

        internal void SignIn(SignedInGamer gamer)
        {
            lock (gamers)
            {
                if (gamers.Find(g => g.PlayerIndex == gamer.PlayerIndex) == null)
                {
                    gamers.Add(gamer);
                }
            }
        }

        public IEnumerator<SignedInGamer> GetEnumerator()
        {
            lock (gamers)
            {
                return new List<SignedInGamer>(gamers).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>Offline profiles: no LIVE sessions, no purchases.</summary>
    public class GamerPrivileges
    {
        public bool AllowOnlineSessions { get { return false; } }
        public bool AllowPurchaseContent { get { return false; } }
    }

    public class GamerProfile
    {
        private static Texture2D picture;

        /// <summary>A 1×1 texture: the game reads that as "no picture".</summary>
        public Texture2D GamerPicture
        {
            get
            {
                // Until a GamerServicesComponent has been created this gives null, and afterwards
                // every profile shares the one texture. XNA returns each gamer's own picture.
                if (picture == null && GamerServicesComponent.Device != null)
                {
                    picture = new Texture2D(GamerServicesComponent.Device, 1, 1);
                }
                return picture;
            }
        }
    }

    public static class Guide
    {
        private static bool signInPending;
        private static AsyncCallback storageCallback;
        private static object storageState;

        /// <summary>Always true (unpaid); only a test's own call may set it.</summary>
        public static bool IsTrialMode { get; set; } = true;

        public static bool IsVisible { get; private set; }

        /// <summary>
        /// Both arguments are ignored and no guide appears. The next Dispatch signs in the local
        /// profile on PlayerIndex.One and one profile for each other connected pad. XNA instead
        /// shows the sign-in guide and lets the players choose.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            IsVisible = true;
            signInPending = true;
        }

        public static void ShowFriends(PlayerIndex player)
        {
            throw new NotSupportedException("Xbox LIVE is not available.");
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            throw new NotSupportedException("Xbox LIVE is not available.");
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            IsVisible = true;
            storageCallback = callback;
            storageState = state;
            return new StorageResult(state);
        }

        /// <summary>
        /// The result is ignored, and a new device comes back on every call as if the player always
        /// chose one. XNA returns the device the player picked in the selector.
        /// </summary>
        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return new StorageDevice();
        }

        internal static void Dispatch()
        {
            if (signInPending)
            {
                signInPending = false;
                Gamer.SignedInGamers.SignIn(new SignedInGamer(Gamer.LocalGamertag, PlayerIndex.One));
                for (int i = 1; i < 4; i++)
                {
                    if (GamePad.GetState((PlayerIndex)i).IsConnected)
                    {
                        Gamer.SignedInGamers.SignIn(new SignedInGamer(string.Format("{0} ({1})", Gamer.LocalGamertag, i + 1), (PlayerIndex)i));
                    }
                }
            }
            AsyncCallback callback = storageCallback;
            storageCallback = null;
            IsVisible = false;
            if (callback != null)
            {
                callback(new StorageResult(storageState));
            }
        }

        private class StorageResult : IAsyncResult
        {
            public StorageResult(object state) { AsyncState = state; }
            public object AsyncState { get; private set; }
            /// <summary>
            /// There is no handle to wait on, and IsCompleted is already true before the callback
            /// has run on the next Dispatch.
            /// </summary>
            public System.Threading.WaitHandle AsyncWaitHandle { get { return null; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    public class GamerServicesComponent : GameComponent
    {
        internal static GraphicsDevice Device
        {
            get { return game != null ? game.GraphicsDevice : null; }
        }

        private static Game game;

        public GamerServicesComponent(Game theGame) : base(theGame)
        {
            game = theGame;
        }

        /// <summary>Pumps the dispatcher every frame, as the game's input is locked while the guide shows.</summary>
        public override void Update(GameTime gameTime)
        {
            GamerServicesDispatcher.Update();
        }
    }

    public static class GamerServicesDispatcher
    {
        public static void Update()
        {
            Guide.Dispatch();
        }
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; set; }
    }
}
