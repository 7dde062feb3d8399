/*
 * Implements the platform hooks on XNA gamer services: MediaPlayer music, the title-safe area,
 * gamepad vibration, guide overlays for friends, the marketplace and sign-in, storage device
 * selection, and network invites. InitializeBeforeMenu registers the GamerServicesComponent and
 * the invite handler that the Gamer and Guide calls depend on, and UpdateGuide pumps
 * GamerServicesDispatcher. popStorage opens the storage selector asynchronously. Its callback,
 * GetDevice, stores the device and loads settings, then either asks for sign-in or assigns the
 * requesting controller to a profile. Session gamers are matched to local players by gamertag,
 * ignoring " (2)" to " (4)" suffixes, to fill voice, host, ping and picture data.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using System.IO;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using System.Xml;
namespace MooXna.MooPlatforms
{
    public class MooConsolePrefs : MooBaseConsolePrefs
    {
        /// <summary>
        /// Assigned only in GetDevice, so it stays null until a storage selector completes.
        /// </summary>
        private StorageDevice device;
        private StorageContainer myContainer;
        /// <summary>
        /// True only while a device has been selected and is still connected. It turns false again
        /// if the device is removed.
        /// </summary>
        public bool boolStorageConnected
        {
            get
            {
                if (device != null && device.IsConnected)
                {
                    return true;
                }

                return false;
            }
        }
        public NetworkSession session;
        public string gamerTag
        {
            get
            {
                // Assumes a gamer is signed in on MooSettings.MainController.
                return Gamer.SignedInGamers[MooSettings.MainController].Gamertag;
            }
        }
        public bool storageOpen()
        {
            // Any failure, including having no device yet, returns false and leaves myContainer as
            // it was. storagePath and storageClose depend on an earlier successful open.
            try
            {
                myContainer = device.OpenContainer("AMMO");
                return true;
            }
            catch
            {
                return false;
            }
        }
        public void storageClose()
        {
            myContainer.Dispose();
        }
        public string storagePath
        {
            get
            {
                return myContainer.Path;
            }
        }
        public override bool isGold()
        {
            // Returns false as soon as any signed-in gamer lacks the online-session privilege.
            // With nobody signed in, the loop does not run and the result is true.
            foreach (SignedInGamer sig in Gamer.SignedInGamers)
            {
                if (sig.Privileges.AllowOnlineSessions == false)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// There are eight slots, but LoadContent fills only slots 0 to 6, so slot 7 and every slot
        /// skipped while music is disabled stay null.
        /// </summary>
        private Song[] songs = new Song[8];
        /// <summary>
        /// popStorage sets this when it opens the storage selector.
        /// </summary>
        object storageSelectorTag;
        public MooConsolePrefs()
        {
            MooConsolePrefs.boolTrueXNA = true;
            new LocalConsoleType();
        }
        public override void LoadContent()
        {
            // Songs load only when music is enabled. The version manifest is read in either case.
            if (MooSettings.boolEnableMusic)
            {
                songs[0] = Main.graphicsContentManager.Load<Song>("Sound/HappySong");
                songs[1] = Main.graphicsContentManager.Load<Song>("Sound/Idea-02");
                songs[2] = Main.graphicsContentManager.Load<Song>("Sound/Ammo-Menu");
                songs[3] = Main.graphicsContentManager.Load<Song>("Sound/Ammo-01");
                songs[4] = Main.graphicsContentManager.Load<Song>("Sound/ammo-mexico");
                songs[5] = Main.graphicsContentManager.Load<Song>("Sound/Ammo-Intro");
                songs[6] = Main.graphicsContentManager.Load<Song>("Sound/Ammo-03");
            }
            XmlDocument manifestDocument = new XmlDocument();
            // version.xml is opened relative to the working directory. A missing
            // application/version/major or minor node makes SelectSingleNode return null and the
            // chain throw, and non-numeric text makes int.Parse throw.
            using (FileStream reader = new FileInfo("version.xml").OpenRead())
            {
                manifestDocument.Load(reader);
            }

            MooSettings.buildMajor = int.Parse(manifestDocument.SelectSingleNode("application").SelectSingleNode("version").SelectSingleNode("major").InnerText);
            MooSettings.buildMinor = int.Parse(manifestDocument.SelectSingleNode("application").SelectSingleNode("version").SelectSingleNode("minor").InnerText);

        }
        public override Rectangle getTitleSafe(SpriteBatch graphicsSpriteBatch)
        {
            // On PC the title-safe size is scaled to 80% and offset by 10% of that size. For
            // example, a 1280x720 safe area gives (128,72,1024,576). The offset ignores the safe
            // area's own X and Y.
            if (MooConsolePrefs.boolPC)
            {
                return new Rectangle((int)(graphicsSpriteBatch.GraphicsDevice.Viewport.TitleSafeArea.Width * 0.1), (int)(graphicsSpriteBatch.GraphicsDevice.Viewport.TitleSafeArea.Height * 0.1), (int)(graphicsSpriteBatch.GraphicsDevice.Viewport.TitleSafeArea.Width * 0.8), (int)(graphicsSpriteBatch.GraphicsDevice.Viewport.TitleSafeArea.Height * 0.8));
            }
            else
            {
                return graphicsSpriteBatch.GraphicsDevice.Viewport.TitleSafeArea;
            }
        }
        public override void playSong(int whichsong, float volume)
        {
            // Nothing happens until content is loaded and music is enabled. A null slot stops the
            // current song instead of playing.
            if (Main.boolContentLoaded && MooSettings.boolEnableMusic)
            {
                if (songs[whichsong] != null)
                {
                    MediaPlayer.Play(songs[whichsong]);
                    // Volume comes from MooSettings.volumeMusic on a 0 to 10 scale, so 7 gives
                    // 0.7, and the song repeats until it is replaced or stopped.
                    MediaPlayer.Volume = (float)MooSettings.volumeMusic / 10f;
                    MediaPlayer.IsRepeating = true;
                }
                else
                {
                    MediaPlayer.Stop();
                }
            }
        }
        public override void setMusicVolume(double tempMusic)
        {
            // Uses the same tenths scale as playSong, so 5 sets a volume of 0.5.
            MediaPlayer.Volume = (float)tempMusic / 10f;
        }
        public override void InitializeBeforeMenu(Main theApp)
        {
            this.application = theApp;
            // Gamer services must be registered before the Guide and SignedInGamers calls
            // elsewhere in this class. Each call adds another invite subscription.
            theApp.Components.Add(new GamerServicesComponent(theApp));

            NetworkSession.InviteAccepted += InviteAcceptedEventHandler;
        }

        public override void popFriends(PlayerIndex controllerID)
        {
            // The friends overlay needs the online privilege for that controller, and it is
            // skipped while the guide is already showing. Without the privilege, trial mode and
            // full mode give different error popups.
            if (Gamer.SignedInGamers[controllerID].Privileges.AllowOnlineSessions)
            {

                if (!Guide.IsVisible)
                {
                    {
                        try
                        {
                            Guide.ShowFriends(controllerID);
                        }
                        catch (Exception e)
                        {
                            Program.debugMessage = "Error showing friend invites " + e.ToString();
                        }
                    }
                }

            }
            else
            {
                if (Guide.IsTrialMode == true)
                {
                    Main.MooMenu.popError("Player invites disabled in trial version.", true, false);
                }
                else
                {
                    Main.MooMenu.popError(String.Format("Player {0} cannot invite players.\nAn XBOX Live Gold account is required for this action.", controllerID), false, false);

                }
            }
        }
        public override void popMarketplace(PlayerIndex controllerID)
        {
            // doBuy runs only when ShowMarketplace does not throw. Any exception goes into
            // Program.debugMessage instead.
            if (Gamer.SignedInGamers[controllerID].Privileges.AllowPurchaseContent)
            {

                if (!Guide.IsVisible)
                {
                    {
                        try
                        {
                            Guide.ShowMarketplace(controllerID);
                            Main.MooMenu.doBuy();
                        }
                        catch (Exception e)
                        {
                            Program.debugMessage = "Error showing friend invites " + e.ToString();
                        }
                    }
                }

            }
            else
            {
                // This assumes a gamer is signed in on controllerID, because the message reads
                // that gamer's tag.
                Main.MooMenu.popError(String.Format("You must use a logged-in \nXBOX Live account\n to buy the game.\n{0} cannot purchase content.", Gamer.SignedInGamers[controllerID].Gamertag), true, false);
            }
        }
        public override string getGamertag(MooSettings.ControllerOptions tempOption)
        {
            // Only the four gamepad options map to a PlayerIndex. Keyboard modes and None return
            // an empty string, as does a pad with no signed-in gamer.
            PlayerIndex targetPlayerIndex = PlayerIndex.One;

            if (tempOption == MooSettings.ControllerOptions.Gamepad1)
            {
                targetPlayerIndex = PlayerIndex.One;
            }
            else if (tempOption == MooSettings.ControllerOptions.Gamepad2)
            {
                targetPlayerIndex = PlayerIndex.Two;
            }
            else if (tempOption == MooSettings.ControllerOptions.Gamepad3)
            {
                targetPlayerIndex = PlayerIndex.Three;
            }
            else if (tempOption == MooSettings.ControllerOptions.Gamepad4)
            {
                targetPlayerIndex = PlayerIndex.Four;
            }
            else
            {
                return "";
            }

            foreach (SignedInGamer sig in Gamer.SignedInGamers)
            {
                if (sig.PlayerIndex == targetPlayerIndex)
                {
                    return sig.Gamertag;
                }
            }
            return "";
        }
        /// <summary>
        /// When an invite is accepted, this flags the invite and aborts any running game. It then
        /// starts a client at once if a controller is assigned, or else stores the gamertag in
        /// QueuedServer for later.
        /// </summary>
        private void InviteAcceptedEventHandler(object sender, InviteAcceptedEventArgs e)
        {

            MooSettings.boolInvite = true;
            if (Main.theGame != null)
            {
                Main.theGame.killThread("Aborting");
            }
            if (Main.MooConsoleSettings.numControllers() > 0)
            {
                Main.initializeClient(e.Gamer.Gamertag);
            }
            else
            {
                MooSettings.QueuedServer = e.Gamer.Gamertag;
            }
        }
        public override void vibrate(MooSettings.ControllerOptions controllerIndex, float left, float right)
        {
            // Keyboard options and None are ignored. The left and right motor strengths pass
            // through unchanged.
            if (controllerIndex == MooSettings.ControllerOptions.Gamepad1)
            {
                GamePad.SetVibration(PlayerIndex.One, left, right);
            }
            else if (controllerIndex == MooSettings.ControllerOptions.Gamepad2)
            {
                GamePad.SetVibration(PlayerIndex.Two, left, right);
            }
            else if (controllerIndex == MooSettings.ControllerOptions.Gamepad3)
            {
                GamePad.SetVibration(PlayerIndex.Three, left, right);
            }
            else if (controllerIndex == MooSettings.ControllerOptions.Gamepad4)
            {
                GamePad.SetVibration(PlayerIndex.Four, left, right);
            }
        }

        /// <summary>
        /// This is the completion callback for BeginShowStorageDeviceSelector. If
        /// EndShowStorageDeviceSelector throws, device keeps its previous value and the connection
        /// check below decides what happens next.
        /// </summary>
        private void GetDevice(IAsyncResult result)
        {
            try
            {
                device = Guide.EndShowStorageDeviceSelector(result);
            }
            catch(Exception e)
            {
                Program.debugMessage = "Error getting device " + e.ToString();
            }
            if (device != null && device.IsConnected)
            {
                Program.debugMessage = "SUCCESS@!!!";
                MooSettings.load();

                bool requesterSignedIn = false;

                // The requester counts as signed in when their pad has a signed-in gamer. On PC
                // any signed-in gamer counts, but if nobody is signed in the loop never runs and
                // sign-in is shown.
                foreach (SignedInGamer sig in Gamer.SignedInGamers)
                {
                    if (sig.PlayerIndex == MooGamePad.requestedController || MooConsolePrefs.boolPC)
                    {
                        requesterSignedIn = true;
                    }
                }
                if (requesterSignedIn == false)
                {
                    Main.elapsedKeystrokeMS = 0;
                    if (!Guide.IsVisible)
                    {
                        {
                            try
                            {
                                // Opens sign-in with up to four panes and without requiring online
                                // accounts.
                                Guide.ShowSignIn(4, false);
                            }
                            catch (Exception e)
                            {
                                Program.debugMessage = "Error showing friend invites " + e.ToString();
                            }
                        }
                    }
                }
                else
                {
                    Main.elapsedKeystrokeMS = -50;

                    // On console, the first controller to be assigned becomes MainController
                    // before its type is added to a profile.
                    if (Main.MooConsoleSettings.numControllers() == 0 && !MooConsolePrefs.boolPC)
                    {
                        MooSettings.MainController = MooGamePad.requestedController;
                    }
                    Main.MooConsoleSettings.addControllerOption(MooGamePad.requestedControllerType);
                }
            }
        }
        public override bool InputLockedBySystem()
        {
            // While any guide overlay is up, game input is treated as locked.
            if (Guide.IsVisible)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public override void updateShadowConsolePrefs()
        {
            try
            {
                if (session != null && Gamer.SignedInGamers.Count >= 0)
                {
                    // Shadow players are matched by name with one suffix removed. For example,
                    // "Sam (2)" matches the session gamer "Sam". Each match copies talking state,
                    // host flag and round-trip time in milliseconds. Exceptions are caught and
                    // written to debugMessage.
                    foreach (KeyValuePair<int, Player> pair in MooGame.playerShadowDictionary)
                    {
                        {
                            foreach (NetworkGamer tempGamer in session.AllGamers)
                            {
                                if (tempGamer.Gamertag == pair.Value.name || tempGamer.Gamertag == pair.Value.name.Replace(" (2)", "") || tempGamer.Gamertag == pair.Value.name.Replace(" (3)", "") || tempGamer.Gamertag == pair.Value.name.Replace(" (4)", ""))
                                {
                                    pair.Value.requestTalk = tempGamer.IsTalking;
                                    pair.Value.isHost = tempGamer.IsHost;
                                    pair.Value.ping = (float)tempGamer.RoundtripTime.TotalMilliseconds;
                                }
                            }

                        }
                    }
                }

            }
            catch (Exception e)
            {
                Program.debugMessage = "Error updating shadow: " + e.ToString();
            }

        }
        public Texture2D gamerImage(string gamerTagLookup)
        {
            bool boolGuestIcon = false;
            // A signed-in gamer whose tag matches returns their own picture directly. Otherwise,
            // any signed-in gamer with online privilege allows a search of the session gamers.
            foreach (SignedInGamer sig in Gamer.SignedInGamers)
            {
                if (sig.Gamertag == gamerTagLookup || sig.Gamertag == gamerTagLookup.Replace(" (2)", "") || sig.Gamertag == gamerTagLookup.Replace(" (3)", "") || sig.Gamertag == gamerTagLookup.Replace(" (4)", ""))
                {
                    return sig.GetProfile().GamerPicture;
                }
                if (sig.Privileges.AllowOnlineSessions == true)
                {
                    boolGuestIcon = true;
                }
            }

            if (session != null && Gamer.SignedInGamers.Count >= 0)
            {
                if (boolGuestIcon)
                {
                    foreach (NetworkGamer tempGamer in session.AllGamers)
                    {
                        if (tempGamer.Gamertag == gamerTagLookup || tempGamer.Gamertag == gamerTagLookup.Replace(" (2)", "") || tempGamer.Gamertag == gamerTagLookup.Replace(" (3)", "") || tempGamer.Gamertag == gamerTagLookup.Replace(" (4)", ""))
                        {
                            return tempGamer.GetProfile().GamerPicture;
                        }
                    }

                    // When no session gamer matches, the guest icon is returned. Without a
                    // session, or with no privileged local gamer, the fallback is
                    // Main.texturePixel.
                    return Main.textureGuestIcon;
                }
            }
            return Main.texturePixel;
        }
        public override void popStorage()
        {
            // The selector opens only while the guide is hidden and no connected device exists.
            // GetDevice receives the result.
            if (!Guide.IsVisible)
            {
                {
                    if (boolStorageConnected == false && storageSelectorTag != (object)"GetDevice for Player")
                    {
                        Program.debugMessage = "Popping storage device.";
                        storageSelectorTag = "GetDevice for Player One";
                        if (!Guide.IsVisible)
                        {
                            try
                            {
                                Guide.BeginShowStorageDeviceSelector(
                                    new AsyncCallback(GetDevice), "GetDevice for Player");
                            }
                            catch (Exception e)
                            {
                                Program.debugMessage = "Error showing device selector" + e.ToString();
                            }
                        }
                    }
                }
            }
        }
        public override void UpdateGuide()
        {
            if (Guide.IsVisible == true)
            {
                // This holds the keystroke timer at -50 on every call while the guide is visible.
                Main.elapsedKeystrokeMS = -50;
            }
            GamerServicesDispatcher.Update();
            // Controller detection runs everywhere except the press-start state. On that state it
            // still runs when currentslide is 2.
            if (Main.currentGameState != Main.MooGameState.pressStart || Main.currentslide == 2)
            {
                MooGamePad.detectControllers();
            }
        }
    }
}
