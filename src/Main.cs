/*
 * Runs the game's top-level loop. Main is an XNA Game subclass: it picks a display mode, loads
 * fonts and textures, and on each Update runs MooUpdateLogic. That runs every frame, or only after
 * MooSettings.logicDelay when async logic is on, in which case a background thread also runs it.
 * MooUpdateLogic advances the shared keystroke timer, polls pads and keyboard, routes input to the
 * error, pause, score and menu handlers, and steps the active game; Draw then renders the splash
 * slides, the connecting text, the game or the menu, and the error and achievement overlays. Most
 * state is static and shared, notably currentGameState, whose setter starts music and switches
 * menus, and elapsedKeystrokeMS, the debounce timer every input handler reads and resets. Display
 * changes, logic steps and drawing all take Program.lockDisplay, so none of them overlaps another,
 * and the nested MooMenu keeps a flat dictionary of options keyed by menu prefix that it
 * navigates, edits and draws.
 */
namespace MooXna
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Threading;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Audio;
    using System.Net.NetworkInformation;
    using Microsoft.Xna.Framework.GamerServices;
    using System.Xml.Serialization;
    
    public class Main : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Top-level screen state stored in pCurrentGameState. Draw, doKeyboardUpdate and
        /// MooUpdateLogic branch on it: inGame, inGamePaused and inGameDecided are the three states
        /// in which the active game is stepped and drawn, and exiting ends the background logic
        /// loop and blocks further transition side effects.
        /// </summary>
        public enum MooGameState { initializing, pressStart, gameMenu, inGame, inGamePaused, inGameDecided, inGameConnecting, inLobby, exiting };
        public enum TerrainClassType { ClassWall = 1, ClassSpawn = 2 };
        public enum VibrationPattern { Low, Medium, High };
        /// <summary>
        /// Wall-clock timer that builds XNA GameTime values from DateTime.Now, so a logic step can
        /// run on a thread that receives no GameTime from XNA. All fields are static, so every
        /// caller shares one clock, and each getGametime call moves it forward for everyone.
        /// </summary>
        public class MooTime
        {
            /// <summary>
            /// Assigned the same spans as the game-time pair below on every getGametime call.
            /// </summary>
            static TimeSpan threadTimeChange = new TimeSpan(0);
            static TimeSpan threadTotalTimeChange = new TimeSpan(0);      
            static TimeSpan gameTimeTotal = new TimeSpan(0);
            static TimeSpan gameTimeChange = new TimeSpan(0);
            /// <summary>
            /// CurrentTime is the moment of the latest getGametime call and PreviousTime the one
            /// before it; both start at the time the type is initialised.
            /// </summary>
            static DateTime PreviousTime = System.DateTime.Now;
            static DateTime CurrentTime = System.DateTime.Now;      
            /// <summary>
            /// Origin of the total time reported in each GameTime; it is set once at type
            /// initialisation, not when a match begins.
            /// </summary>
            static DateTime StartTime = System.DateTime.Now;
            static DateTime lastUpdatedControls = System.DateTime.Now;
            public MooTime() { }
            /// <summary>
            /// Milliseconds since the last getGametime call, read without moving the clock, so the
            /// length of the current step can be checked without ending it.
            /// </summary>
            public static int peekMilliSeconds()
            {
                return (int)System.DateTime.Now.Subtract(CurrentTime).TotalMilliseconds;
            }
            /// <summary>
            /// Ends one step and returns its elapsed and total spans. Because each call moves
            /// PreviousTime forward, two calls in the same frame split that frame's time between
            /// them rather than each seeing all of it.
            /// </summary>
            public static GameTime getGametime()
            {
                PreviousTime = CurrentTime;
                CurrentTime = DateTime.Now;

                // Caps a step at 50 ms. After a 200 ms stall, PreviousTime is pulled to 50 ms
                // before CurrentTime, so the step reports 50 ms and the other 150 ms never reach
                // the elapsed time.
                if (CurrentTime.Subtract(PreviousTime).TotalMilliseconds > 50)
                {
                    PreviousTime = CurrentTime.Subtract(new TimeSpan(0, 0, 0, 0, 50));
                }

                threadTimeChange = CurrentTime.Subtract(PreviousTime);
                // Totals are measured from StartTime rather than summed from steps, so they still
                // include the time that the 50 ms cap leaves out of elapsed time.
                threadTotalTimeChange = CurrentTime.Subtract(StartTime);

                gameTimeChange = CurrentTime.Subtract(PreviousTime);
                gameTimeTotal = CurrentTime.Subtract(StartTime);                
                // The clamped span is passed as the elapsed game time.
                return new GameTime(gameTimeTotal, gameTimeChange);
            }
        }
        /// <summary>
        /// Refreshed at the start of every Draw from MooConsoleSettings.getTitleSafe; the menu
        /// rows, error box, tip box, profile text and control glyphs are all placed relative to it.
        /// </summary>
        public static Rectangle viewTitleSafeArea = new Rectangle();
        public static Rectangle viewTitleSafeAreaLocal = new Rectangle();
        public static MooSettings.CheevoType cheevoPromptType;
        /// <summary>
        /// World-space top-left of the view for the player last passed to CalcCameraPos, paired
        /// with the viewport's pixel size; CameraRender subtracts its X and Y from world
        /// rectangles.
        /// </summary>
        public static Rectangle CameraPos = new Rectangle();
        /// <summary>
        /// Zoom of that same player, copied from its zoomIndex; world distances are multiplied by
        /// it to get screen pixels.
        /// </summary>
        public static float cameraZoom;
        public static GraphicsDeviceManager graphicsDeviceManager;
        public static ContentManager graphicsContentManager;
        /// <summary>
        /// Slide index from the previous read of currentslide, kept so the getter can tell the read
        /// on which it first switches to slide 2.
        /// </summary>
        private static int pCurrentslide = 0;
        public static Snippy snippy;
        private SpriteBatch graphicsSpriteBatch;
        public static MooGame theGame = null;
        public static MooMenu theMenu;        
        public static SpriteFont fontLarge, fontLargeBold;
        public static SpriteFont fontMediumBold, fontMedium;        
        public static SpriteFont fontSmall, fontSmallBold;
        public static Texture2D textureskyBasic, textureskyNight, textureHealthTop, textureHealthBottom;
        public static bool boolContentLoaded = false;
        /// <summary>
        /// Milliseconds since the last accepted input. MooUpdateLogic adds each step's time until
        /// it reaches 10000, and every handler that acts on input sets it back to 0, so the 50,
        /// 150, 250 and 300 ms thresholds checked against it work as debounce and key-repeat delays
        /// shared by all profiles and menus.
        /// </summary>
        public static int elapsedKeystrokeMS = 0;
        /// <summary>
        /// Seconds since start, added on every Draw whatever the state; currentslide turns it into
        /// the splash slide schedule.
        /// </summary>
        public static float elapsedPressStart = 0;
        public static MooXna.MooPlatforms.MooConsolePrefs MooConsoleSettings = new MooXna.MooPlatforms.MooConsolePrefs();
        public static Texture2D textureTest, textureBotIcon, textureGuestIcon, texturePixel, textureCheevo, textureWeaponHeld, textureProjectiles, textureWeapons;
        public static Texture2D texturePinkCar, texturePimplePig, textureChopper, textureVeil, textureSFXExplosion, textureSnippy, textureCheevos, texturePerk, textureLevels, textureGameTypes;
        /// <summary>
        /// True while the in-game pause menu is open; doKeyboardUpdate then routes input to the
        /// menu and Draw draws the menu over the running game.
        /// </summary>
        public static bool boolPauseMenu = false;
        /// <summary>
        /// Set by checkResolutions when the windowed size from the settings could not be applied
        /// and 640x480 was used instead; the screen size row shows it.
        /// </summary>
        public static bool boolResolutionFail = false;
        /// <summary>
        /// errorBuy and errorQuit are set together by MooMenu.popError and describe the open error
        /// box: errorBuy adds a Buy choice in trial mode, and errorQuit makes confirming the box
        /// exit the game.
        /// </summary>
        public static bool errorBuy = false;
        public static bool errorQuit = false; 
        /// <summary>
        /// Vertical offset of the title slide as a fraction of viewport height: -1 is one full
        /// height above the screen, 0 is in place, and 1 is one height below it.
        /// </summary>
        double titleY = -1;
        /// <summary>
        /// Millisecond counter for the title animation; the title only moves while it is above
        /// 1000, so a negative value works as a hold time.
        /// </summary>
        private double elapsedTitleY;
        /// <summary>
        /// Splash slide index into textureSlides, worked out from elapsedPressStart on every read.
        /// With no queued server it is 0 up to 3 s, 1 up to 6 s, 5 up to 9 s and 2 from then on; a
        /// queued server goes straight to 2. For example, at 4.2 s with an empty queue the result
        /// is 1. The getter has side effects, so any read can start music.
        /// </summary>
        public static int currentslide { get
        {
            int tempSlide = 0;
            if (MooSettings.QueuedServer.Length == 0 && elapsedPressStart <= 3)
            {
                tempSlide = 0;
            }
            else if (MooSettings.QueuedServer.Length == 0 && elapsedPressStart <= 6)
            {
                tempSlide = 1;
            }
            else if (MooSettings.QueuedServer.Length == 0 && elapsedPressStart <= 9)
            {
                tempSlide = 5;
            }
            else
            {
                // The sound and song 5 start only on the read that first reaches slide 2 during
                // pressStart, because pCurrentslide still holds the earlier index then; later
                // reads already see 2 and play nothing.
                tempSlide = 2;
                if (pCurrentslide != 2 && currentGameState == MooGameState.pressStart)
                {
                    MooXna.MooSound.Play("Maximum Overdeath");
                    MooConsoleSettings.playSong(5, 0.05f);
                }                
            }
            pCurrentslide = tempSlide;
            return pCurrentslide;
        } }
        /// <summary>
        /// Centres the camera on one local player's sprite, clamps it to the map, and sets that
        /// player's skyLockX and skyLockY when a clamp applies. It needs theGame.currentLevel to be
        /// loaded and tempindex to key a LocalPlayer in MooGame.playerDictionary; any other entry
        /// type makes the cast throw.
        /// </summary>
        public static void CalcCameraPos(int tempindex)
        {
            float tempX, tempY;
            LocalPlayer tempPlayer = (LocalPlayer)MooGame.playerDictionary[tempindex];
            // The visible world size is the viewport divided by zoom. Example: viewport width
            // 1280, zoom 2, sprite X 100 and width 64 give 100 - 320 + 16 = -204, which the next
            // check clamps to 0 and marks as locked.
            tempX = tempPlayer.sprite.Position.X - graphicsDeviceManager.GraphicsDevice.Viewport.Width / (2f * tempPlayer.zoomIndex) + tempPlayer.sprite.Width / (2f * tempPlayer.zoomIndex);
            tempY = tempPlayer.sprite.Position.Y - graphicsDeviceManager.GraphicsDevice.Viewport.Height / (2f * tempPlayer.zoomIndex) + tempPlayer.sprite.Height / (2f * tempPlayer.zoomIndex);
            tempPlayer.skyLockX = false;
            tempPlayer.skyLockY = false;
            if (tempX < 0)
            {
                tempX = 0;
                tempPlayer.skyLockX = true;
            }
            if (tempY < 0)
            {
                tempY = 0;
                tempPlayer.skyLockY = true;
            }
            // The upper clamps run after the lower ones, so on a map smaller than the visible area
            // the upper bound wins and the camera coordinate can come out negative.
            if (tempY > theGame.currentLevel.map_MapHeight * Level.tileHeight - graphicsDeviceManager.GraphicsDevice.Viewport.Height / tempPlayer.zoomIndex)
            {
                tempY = theGame.currentLevel.map_MapHeight * Level.tileHeight - graphicsDeviceManager.GraphicsDevice.Viewport.Height / tempPlayer.zoomIndex;
                tempPlayer.skyLockY = true;
            }
            if (tempX > theGame.currentLevel.map_MapWidth * Level.tileWidth - graphicsDeviceManager.GraphicsDevice.Viewport.Width / tempPlayer.zoomIndex)
            {
                tempX = theGame.currentLevel.map_MapWidth * Level.tileWidth - graphicsDeviceManager.GraphicsDevice.Viewport.Width / tempPlayer.zoomIndex;
                tempPlayer.skyLockX = true;
            }
            // Only X and Y are world coordinates; width and height stay the viewport's pixel size,
            // not the visible world size.
            CameraPos = new Rectangle((int)tempX, (int)tempY, graphicsDeviceManager.GraphicsDevice.Viewport.Width, graphicsDeviceManager.GraphicsDevice.Viewport.Height);
            cameraZoom = tempPlayer.zoomIndex;
        }
        /// <summary>
        /// Converts a world rectangle to screen pixels for the current camera: offset by CameraPos,
        /// scaled by cameraZoom, with the position floored and the size rounded up so that scaling
        /// never truncates a size. Example: X 150, camera X 100 and zoom 1.5 give floor(75) = 75;
        /// width 33 gives ceil(49.5) = 50.
        /// </summary>
        public static Rectangle CameraRender(Rectangle rectToModify)
        {
            return new Rectangle(
                (int)Math.Floor((double)((rectToModify.X - CameraPos.X) * cameraZoom)),
                (int)Math.Floor((double)((rectToModify.Y - CameraPos.Y) * cameraZoom)),
                (int)Math.Ceiling((double)(rectToModify.Width * cameraZoom)),
                (int)Math.Ceiling((double)(rectToModify.Height * cameraZoom)));
        }
        /// <summary>
        /// Same position mapping as CameraRender, but the width and height keep their world values,
        /// so the drawn size stays the same at any zoom.
        /// </summary>
        public static Rectangle CameraRenderNoZoom(Rectangle rectToModify)
        {
            return new Rectangle(
                (int)Math.Floor((double)((rectToModify.X - CameraPos.X) * cameraZoom)),
                (int)Math.Floor((double)((rectToModify.Y - CameraPos.Y) * cameraZoom)),
                (int)Math.Ceiling((double)(rectToModify.Width * 1f)),
                (int)Math.Ceiling((double)(rectToModify.Height * 1f)));
        }
        /// <summary>
        /// Returns the full back-buffer viewport for any player index; the argument has no effect
        /// on the result.
        /// </summary>
        public static Rectangle viewport(PlayerIndex tempplayer)
        {
            return new Rectangle(0, 0, graphicsDeviceManager.GraphicsDevice.Viewport.Width, graphicsDeviceManager.GraphicsDevice.Viewport.Height);
        }
        /// <summary>
        /// Level names are pairs separated by a colon. When a round ends, the state setter wraps
        /// MooSettings.selectedMap against the lengths of these two arrays.
        /// </summary>
        public static string[] listMultiPlayerLevels = { "Grassy:Fort", "Mexico:Border", "Sports:Hockey_Rink", "Space:Void", "Space:Pyramid" };
        public static string[] listSinglePlayerLevels = { "Grassy:Level_1" };
        /// <summary>
        /// Unshifted characters for non-letter keys. getKeystrokes looks up keyDictionaryAlt with
        /// each key taken from this table, so both tables must hold the same set of keys.
        /// </summary>
        public static Dictionary<Keys, string> keyDictionary = new Dictionary<Keys, string>();
        public static Dictionary<Keys, string> keyDictionaryAlt = new Dictionary<Keys, string>();
        /// <summary>
        /// Seconds left to show the achievement prompt; Update counts it down and Draw shows the
        /// prompt while it is positive.
        /// </summary>
        public static double delayCheevoPrompt = 0;
        public static Texture2D[] textureSlides = null;

        /// <summary>
        /// Backing value of currentGameState. Write it only through the property so that the
        /// transition side effects run.
        /// </summary>
        protected static MooGameState pCurrentGameState = MooGameState.initializing;
        /// <summary>
        /// Assigning a new state first runs that state's side effects and then stores the value.
        /// </summary>
        public static MooGameState currentGameState
        {
            get { return pCurrentGameState; }
            set {
                // Side effects are skipped when the value is unchanged or the game is already
                // exiting; the assignment at the end of the setter still happens in both cases.
                if (pCurrentGameState != value && pCurrentGameState != MooGameState.exiting)
                {
                    switch (value)
                    {
                        // Entering the menu starts song 2 and chooses the first page. It is main
                        // on the trueXNA platform or when arriving from any state other than
                        // pressStart, and login otherwise; setting whichmenu also selects that
                        // page's first option.
                        case MooGameState.gameMenu:
                            MooConsoleSettings.playSong(2, 0.5f);
                            if (MooXna.MooPlatforms.MooBaseConsolePrefs.boolTrueXNA || pCurrentGameState != MooGameState.pressStart)
                            {
                                MooMenu.whichmenu = "main";
                            }
                            else
                            {
                                MooMenu.whichmenu = "login";
                            }
                            elapsedKeystrokeMS = 0;
                            break;
                        // Reading currentslide here can itself start the title music, if this is
                        // the first read to reach slide 2.
                        case MooGameState.pressStart:
                            if (currentslide == 2)
                            {
                                MooConsoleSettings.playSong(5, 0.05f);
                            }
                            break;
                        // Only a move out of inGameDecided, the end-of-round state, resets the
                        // current game; entering inGame from any other state leaves the game
                        // object as it is.
                        case MooGameState.inGame:
                            if (pCurrentGameState == MooGameState.inGameDecided)
                            {
                                theGame.Reset();
                            }

                            break;

                        // On the host, the menu switches to the current-game settings page and the
                        // map index moves on for the next round; host and client both set
                        // delayNewGame to 15.
                        case MooGameState.inGameDecided:
                            if (theGame.boolIsServer)
                            {
                                MooMenu.whichmenu = "currentgame";

                                // listSinglePlayerLevels has one entry, so Length - 1 is 0 and in
                                // coop any non-negative index goes back to 0.
                                if (theGame.gameType == MooSettings.GameTypes.Coop && MooSettings.selectedMap >= listSinglePlayerLevels.Length - 1)
                                {
                                    MooSettings.selectedMap = 0;
                                }

                                // Otherwise the non-coop level list applies. With five multiplayer
                                // levels, an index of 4 or more wraps to 0, and a lower index of
                                // either list advances by one.
                                else if (theGame.gameType != MooSettings.GameTypes.Coop && MooSettings.selectedMap >= listMultiPlayerLevels.Length - 1)
                                {
                                    MooSettings.selectedMap = 0;
                                }
                                else
                                {
                                    MooSettings.selectedMap++;
                                }
                            }

                            theGame.delayNewGame = 15;


                            break;
                    }
                }
                pCurrentGameState = value;
            }
        }
        /// <summary>
        /// Shared random source; noteMooTip draws its tip index from it.
        /// </summary>
        public static System.Random randomizer = new System.Random();
        /// <summary>
        /// previousKeyboardState and currentKeyboardState are shifted once per input pass in
        /// doKeyboardUpdate, so comparing them tells a new press from a key that is still held.
        /// </summary>
        public static KeyboardState previousKeyboardState;
        public static KeyboardState currentKeyboardState;
        /// <summary>
        /// One body texture and one arm texture per player model, indexed by the PlayerModels value
        /// and filled in LoadContent.
        /// </summary>
        public static Texture2D[] texturePlayer = new Texture2D[MooSettings.NumPlayerModels];
        public static Texture2D[] texturePlayerArm = new Texture2D[MooSettings.NumPlayerModels];
        /// <summary>
        /// Runs on its own thread, started by the constructor, so the firewall setup and version
        /// check do not hold up start-up. A NotSupportedException from initializeFirewall is
        /// swallowed; nothing else is caught here.
        /// </summary>
        private void runStartupChecks()
        {
            MooXna.MooNet.ServerList.initializeWindowsFirewall();
            MooXna.MooNet.ServerList.checkVersion();
            try
            {
                MooXna.MooNet.ServerList.initializeFirewall();
            }
            catch (NotSupportedException) { }
        }
        /// <summary>
        /// Order matters here. Console prefs and bonus data are prepared first, and the key tables
        /// are filled before any text input. The GraphicsDeviceManager must exist before
        /// checkResolutions applies a mode, and settings are loaded before checkResolutions reads
        /// the fullscreen flag and the screen size.
        /// </summary>
        public Main()
        {
            MooConsoleSettings.InitializeBeforeMenu(this);
            MooSettings.MooBonus.initAll();
            // With a variable time step XNA calls Update once per frame with the real elapsed
            // time; logic timing comes from MooTime instead.
            this.IsFixedTimeStep = false;
            initializeKeyDefinitions();

            Thread tempStatusThread = new Thread(new ThreadStart(runStartupChecks));
            tempStatusThread.Name = "Main Server Thread";
            tempStatusThread.Start();

            Main.graphicsDeviceManager = new GraphicsDeviceManager(this);
            Main.graphicsContentManager = new ContentManager(base.Services);

            // On the trueXNA platform nothing is loaded here, so checkResolutions runs with the
            // values MooSettings starts with.
            if (!MooXna.MooPlatforms.MooBaseConsolePrefs.boolTrueXNA)
            {
                MooSettings.load();
            }

            checkResolutions();

        }
        /// <summary>
        /// Sets the exiting state first, which ends RunGameThread's loop and blocks later state
        /// side effects, and then stops the game's thread. If there is no game or stopping it
        /// throws, the exception is swallowed and exiting goes on.
        /// </summary>
        protected override void OnExiting(object sender, EventArgs args)
        {
            Main.currentGameState = Main.MooGameState.exiting;
            try
            {
                theGame.killThread("Intentional");
            }
            catch { }
            base.OnExiting(sender, args);
        }
        /// <summary>
        /// Tries to apply one back-buffer size and returns whether it did. In windowed mode on PC,
        /// any size up to the current desktop mode is accepted. Otherwise the size must exactly
        /// match one of the adapter's supported display modes, and full screen is only requested on
        /// PC. Any exception while applying a mode is stored in Program.debugMessage and reported
        /// as failure.
        /// </summary>
        static bool InitGraphicsMode(int iWidth, int iHeight)
        {
            if (!MooSettings.boolIsFullscreen && MooXna.MooPlatforms.MooBaseConsolePrefs.boolPC)
            {
                if (
                    (iWidth <= GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width)
                    &&
                    (iHeight <= GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height)
                    )
                {
                    graphicsDeviceManager.PreferredBackBufferWidth = iWidth;
                    graphicsDeviceManager.PreferredBackBufferHeight = iHeight;
                    graphicsDeviceManager.IsFullScreen = false;
                    graphicsDeviceManager.ApplyChanges();
                    return true;
                }
            }
            else
            {
                // Stops at the first supported mode with that exact width and height; no other
                // property of the mode is compared.
                foreach (DisplayMode dm in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)
                {
                    try
                    {
                        if (dm.Width == iWidth && dm.Height == iHeight)
                        {
                            graphicsDeviceManager.PreferredBackBufferWidth = iWidth;
                            graphicsDeviceManager.PreferredBackBufferHeight = iHeight;
                            if (MooXna.MooPlatforms.MooBaseConsolePrefs.boolPC)
                            {
                                graphicsDeviceManager.IsFullScreen = true;
                            }
                            graphicsDeviceManager.ApplyChanges();
                            return true;
                        }
                    }
                    catch (Exception e)
                    {
                        Program.debugMessage = e.StackTrace;
                        return false;
                    }
                }
            }
            // Reached when a windowed size is larger than the desktop, or when no supported mode
            // matches.
            return false;

        }
        /// <summary>
        /// Picks and applies the display mode from the settings. It is called by the constructor
        /// and by menu option changes, and the lock makes it wait for any logic step or Draw in
        /// progress. Menu calls already run inside a logic step that holds this lock, and a Monitor
        /// lock can be taken again by the thread that owns it.
        /// </summary>
        public static void checkResolutions()
        {
            // this is to prevent a race-condition that was happening between this method and RunGameThread()
            lock (Program.lockDisplay)
            {
                // In full screen, or on any non-PC platform, the listed sizes are tried from
                // largest to smallest. The && chain stops at the first InitGraphicsMode that
                // succeeds, so the earliest supported size wins; 640x480 is the last resort and
                // its result is not checked.
                if (MooSettings.boolIsFullscreen || !MooXna.MooPlatforms.MooBaseConsolePrefs.boolPC)
                {
                    if (
                        !InitGraphicsMode(1920, 1200) &&
                       !InitGraphicsMode(1920, 1080) &&
                        !InitGraphicsMode(1920, 540) &&
                        !InitGraphicsMode(1600, 1200) &&
                        !InitGraphicsMode(1440, 900) &&
                        !InitGraphicsMode(1366, 768) &&
                        !InitGraphicsMode(1360, 768) &&
                        !InitGraphicsMode(1280, 1024) &&
                        !InitGraphicsMode(1280, 960) &&
                        !InitGraphicsMode(1280, 800) &&
                        !InitGraphicsMode(1280, 768) &&
                        !InitGraphicsMode(1280, 720) &&
                        !InitGraphicsMode(1024, 768) &&
                        !InitGraphicsMode(848, 480) &&
                        !InitGraphicsMode(800, 600) &&
                        !InitGraphicsMode(720, 576) &&
                        !InitGraphicsMode(720, 480) &&
                        !InitGraphicsMode(640, 576)
                        )
                    {
                        InitGraphicsMode(640, 480);
                    }
                }
                else
                {
                    // The windowed size comes from the ScreenSizes name. For x1920x1200, splitting
                    // on 'x' gives an empty string, 1920 and 1200, so index 1 is the width and
                    // index 2 the height. Every enum name must follow that pattern, or int.Parse
                    // throws.
                    int tempWidth = int.Parse(MooSettings.screenSize.ToString().Split('x')[1]);
                    if (!InitGraphicsMode(tempWidth, int.Parse(MooSettings.screenSize.ToString().Split('x')[2])))
                    {
                        // A saved size that cannot be applied falls back to 640x480 and is flagged
                        // for the options page.
                        InitGraphicsMode(640, 480);
                        boolResolutionFail = true;
                    }
                    else
                    {
                        boolResolutionFail = false;
                    }
                }
            } // end lock
        }
        /// <summary>
        /// XNA calls this once before the first Update. base.Initialize runs LoadContent, so the
        /// logic thread started after it only begins once fonts and textures exist.
        /// </summary>
        protected override void Initialize()
        {
            MooSound.Initialize();
            graphicsSpriteBatch = new SpriteBatch(Main.graphicsDeviceManager.GraphicsDevice);
            // Set before theMenu exists; the pressStart branch of the setter does not touch the
            // menu.
            currentGameState = MooGameState.pressStart;
            // MooMenu's constructor adds to the static optionsMain dictionary, so a second
            // instance would throw on its first duplicate key.
            theMenu = new MooMenu();                     
            base.Initialize();
            // With async logic a background thread also runs logic steps; Update keeps running
            // them whenever logicDelay has passed, and both take Program.lockDisplay.
            if (MooXna.MooSettings.boolAsyncLogic)
            {                
                Thread newThread = new Thread(new ThreadStart(RunGameThread));
                newThread.Name = "Main Logic Thread";
                newThread.Start();
            }
        }
        /// <summary>
        /// Sound is shut down and the sprite batch disposed before the base class releases the
        /// rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            MooSound.Shutdown();
            graphicsSpriteBatch.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// Starts a hosted game. The state is set to inGame before the new MooGameServer is
        /// created, so if the setter resets an ended round, it does so on the previous game object.
        /// </summary>
        private static void initializeServer()
        {
            currentGameState = MooGameState.inGame;
            theGame = new MooGameServer();
        }
        /// <summary>
        /// Fills the two key tables once. Dictionary.Add throws on a duplicate key, so this can
        /// only run once per process.
        /// </summary>
        private static void initializeKeyDefinitions()
        {
            keyDictionary.Add(Keys.OemTilde, "`");
            keyDictionary.Add(Keys.D1, "1");
            keyDictionary.Add(Keys.D2, "2");
            keyDictionary.Add(Keys.D3, "3");
            keyDictionary.Add(Keys.D4, "4");
            keyDictionary.Add(Keys.D5, "5");
            keyDictionary.Add(Keys.D6, "6");
            keyDictionary.Add(Keys.D7, "7");
            keyDictionary.Add(Keys.D8, "8");
            keyDictionary.Add(Keys.D9, "9");
            keyDictionary.Add(Keys.D0, "0");
            keyDictionary.Add(Keys.OemMinus, "-");
            keyDictionary.Add(Keys.OemPlus, "=");
            keyDictionary.Add(Keys.OemOpenBrackets, "[");
            keyDictionary.Add(Keys.OemCloseBrackets, "]");
            keyDictionary.Add(Keys.OemPipe, "\\");
            keyDictionary.Add(Keys.OemSemicolon, ";");
            keyDictionary.Add(Keys.OemQuotes, "'");
            keyDictionary.Add(Keys.OemComma, ",");
            keyDictionary.Add(Keys.OemPeriod, ".");
            keyDictionary.Add(Keys.OemQuestion, "/");
            keyDictionary.Add(Keys.Space, " ");


            // Characters for the same keys with Shift held; space is the same in both tables.
            keyDictionaryAlt.Add(Keys.OemTilde, "~");
            keyDictionaryAlt.Add(Keys.D1, "!");
            keyDictionaryAlt.Add(Keys.D2, "@");
            keyDictionaryAlt.Add(Keys.D3, "#");
            keyDictionaryAlt.Add(Keys.D4, "$");
            keyDictionaryAlt.Add(Keys.D5, "%");
            keyDictionaryAlt.Add(Keys.D6, "^");
            keyDictionaryAlt.Add(Keys.D7, "&");
            keyDictionaryAlt.Add(Keys.D8, "*");
            keyDictionaryAlt.Add(Keys.D9, "(");
            keyDictionaryAlt.Add(Keys.D0, ")");
            keyDictionaryAlt.Add(Keys.OemMinus, "_");
            keyDictionaryAlt.Add(Keys.OemPlus, "+");
            keyDictionaryAlt.Add(Keys.OemOpenBrackets, "{");
            keyDictionaryAlt.Add(Keys.OemCloseBrackets, "}");
            keyDictionaryAlt.Add(Keys.OemPipe, "|");
            keyDictionaryAlt.Add(Keys.OemSemicolon, ":");
            keyDictionaryAlt.Add(Keys.OemQuotes, "\"");
            keyDictionaryAlt.Add(Keys.OemComma, "<");
            keyDictionaryAlt.Add(Keys.OemPeriod, ">");
            keyDictionaryAlt.Add(Keys.OemQuestion, "?");
            keyDictionaryAlt.Add(Keys.Space, " ");
        }
        /// <summary>
        /// Joins a server by its index in the browser list; -1 is passed for the local-computer
        /// row. The state is set first so Draw shows the connecting text while the client starts.
        /// </summary>
        private static void initializeClient(int serverElement)
        {
            currentGameState = MooGameState.inGameConnecting;

            theGame = new MooGameClient(serverElement);
        }
        /// <summary>
        /// Joins by address, as used for a server queued at start-up.
        /// </summary>
        public static void initializeClient(string theAddress)
        {
            currentGameState = MooGameState.inGameConnecting;

            theGame = new MooGameClient(theAddress);
        }
        /// <summary>
        /// Appends typed characters to theBuffer, using the keyboard states from the last input
        /// pass and the shared elapsedKeystrokeMS timer. A key is taken when newly pressed after
        /// more than 50 ms, or when held past 300 ms, which gives key repeat. Each accepted key
        /// resets the timer to 0, so at most one timed key gets through per call. enterPressed is
        /// only ever set to true here, so the caller has to clear it.
        /// </summary>
        public static void getKeystrokes(ref StringBuilder theBuffer, ref bool enterPressed)
        {
            // A negative timer turns text input off completely.
            if (elapsedKeystrokeMS >= 0)
            {
                // Letters come from the Keys range A to Z; Keys.ToString gives the capital letter,
                // which is lowered unless Shift is held.
                for (Keys key = Keys.A; key <= Keys.Z; key++)
                {
                    if (currentKeyboardState.IsKeyDown(key))
                    {
                        // Example: tapping A after 60 ms appends one letter and zeroes the timer.
                        // If the key stays down, the previous state now shows it pressed, so the
                        // next copy has to wait until the timer passes 300 ms.
                        if ((!previousKeyboardState.IsKeyDown(key) && elapsedKeystrokeMS > 50) || elapsedKeystrokeMS > 300)
                        {
                            elapsedKeystrokeMS = 0;
                            if (currentKeyboardState.IsKeyDown(Keys.LeftShift) || currentKeyboardState.IsKeyDown(Keys.RightShift))
                            {
                                theBuffer.Append(key.ToString());
                            }
                            else
                            {
                                theBuffer.Append(key.ToString().ToLower());
                            }
                        }
                    }
                }
                // Digits, punctuation and space. With Shift held, the shifted character from
                // keyDictionaryAlt is used. While the buffer is empty, a pressed key is accepted
                // without any timing check.
                foreach (KeyValuePair<Keys, string> item in keyDictionary)
                {
                    if (currentKeyboardState.IsKeyDown(item.Key) && (currentKeyboardState.IsKeyDown(Keys.LeftShift) || currentKeyboardState.IsKeyDown(Keys.RightShift)))
                    {
                        if (theBuffer.Length == 0 || ((!previousKeyboardState.IsKeyDown(item.Key) && elapsedKeystrokeMS > 50) || elapsedKeystrokeMS > 300))
                        {
                            elapsedKeystrokeMS = 0;
                            theBuffer.Append(keyDictionaryAlt[item.Key]);
                        }
                    }
                    else if (currentKeyboardState.IsKeyDown(item.Key) && (theBuffer.Length == 0 || ((!previousKeyboardState.IsKeyDown(item.Key) && elapsedKeystrokeMS > 50) || elapsedKeystrokeMS > 300)))
                    {
                        elapsedKeystrokeMS = 0;
                        theBuffer.Append(item.Value);
                    }
                }

                // Backspace repeats every 150 ms while held, needs no fresh press, and does
                // nothing on an empty buffer.
                if (currentKeyboardState.IsKeyDown(Keys.Back) && theBuffer.Length > 0 && elapsedKeystrokeMS > 150)
                {
                    elapsedKeystrokeMS = 0;
                    theBuffer.Remove(theBuffer.Length - 1, 1);
                }
                // Enter follows the same new-press and repeat rules as letters.
                if (currentKeyboardState.IsKeyDown(Keys.Enter))
                {
                    if ((!previousKeyboardState.IsKeyDown(Keys.Enter) && elapsedKeystrokeMS > 50) || elapsedKeystrokeMS > 300)
                    {
                        elapsedKeystrokeMS = 0;
                        enterPressed = true;
                    }
                }
            }
        }
        /// <summary>
        /// Loads every font and texture through the shared content manager. Paths are relative to
        /// the content root, and a missing asset makes Load throw out of this method.
        /// </summary>
        protected override void LoadContent()
        {
            // boolContentLoaded becomes true only after the console content is also loaded.
            {
                fontSmall = graphicsContentManager.Load<SpriteFont>(@"Fonts/Miramonte22 Bold");
                fontSmallBold = graphicsContentManager.Load<SpriteFont>(@"Fonts/Miramonte24 Bold");
                fontMedium = graphicsContentManager.Load<SpriteFont>(@"Fonts/Miramonte30 Regular");
                fontMediumBold = graphicsContentManager.Load<SpriteFont>(@"Fonts/Miramonte28 Bold");
                fontLarge = graphicsContentManager.Load<SpriteFont>(@"Fonts/Miramonte36 Regular");
                fontLargeBold = graphicsContentManager.Load<SpriteFont>(@"Fonts/Miramonte36 Bold");
                
                textureTest = graphicsContentManager.Load<Texture2D>(@"Graphics/test");
                texturePixel = graphicsContentManager.Load<Texture2D>(@"Graphics/blankpixel");
                textureCheevo = graphicsContentManager.Load<Texture2D>(@"Graphics/moochievement");
                texturePerk = graphicsContentManager.Load<Texture2D>(@"Graphics/sprite_perks");
                textureCheevos = graphicsContentManager.Load<Texture2D>(@"Graphics/sprite_cheevos");
                textureLevels = graphicsContentManager.Load<Texture2D>(@"Graphics/sprite_levels");
                textureGameTypes = graphicsContentManager.Load<Texture2D>(@"Graphics/sprite_gametypes");
                textureBotIcon = graphicsContentManager.Load<Texture2D>(@"Graphics/icon_bot");
                textureGuestIcon = graphicsContentManager.Load<Texture2D>(@"Graphics/icon_guest");
                textureHealthTop = graphicsContentManager.Load<Texture2D>(@"Graphics/hud_health_over");
                textureHealthBottom = graphicsContentManager.Load<Texture2D>(@"Graphics/hud_health_base");
                
                // The arrays are sized by NumPlayerModels, and each PlayerModels value is an index
                // into them. A new model needs both a body and an arm texture here.
                texturePlayer[(int)MooSettings.PlayerModels.Agent_MOO] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_moo");
                texturePlayerArm[(int)MooSettings.PlayerModels.Agent_MOO] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_moo_arm");
                texturePlayer[(int)MooSettings.PlayerModels.MR_DESTRUCTOID] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_mrdtoid");
                texturePlayerArm[(int)MooSettings.PlayerModels.MR_DESTRUCTOID] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_mrdtoid_arm");
                texturePlayer[(int)MooSettings.PlayerModels.Workmeng] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_workmeng");
                texturePlayerArm[(int)MooSettings.PlayerModels.Workmeng] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_workmeng_arm");
                texturePlayer[(int)MooSettings.PlayerModels.Cheapy] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_cheapy");
                texturePlayerArm[(int)MooSettings.PlayerModels.Cheapy] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_cheapy_arm");
                texturePlayer[(int)MooSettings.PlayerModels.CTZ] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_CTZ");
                texturePlayerArm[(int)MooSettings.PlayerModels.CTZ] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_CTZ_arm");
                texturePlayer[(int)MooSettings.PlayerModels.Dyson] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_Dyson");
                texturePlayerArm[(int)MooSettings.PlayerModels.Dyson] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_Dyson_arm");
                texturePlayer[(int)MooSettings.PlayerModels.Topher] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_Topher");
                texturePlayerArm[(int)MooSettings.PlayerModels.Topher] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_Topher_arm");
                texturePlayer[(int)MooSettings.PlayerModels.Chad] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_Chad");
                texturePlayerArm[(int)MooSettings.PlayerModels.Chad] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_Chad_arm");
                texturePlayer[(int)MooSettings.PlayerModels.Colette] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_Colette");
                texturePlayerArm[(int)MooSettings.PlayerModels.Colette] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_Colette_arm");
                texturePlayer[(int)MooSettings.PlayerModels.Jimmles] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_jim");
                texturePlayerArm[(int)MooSettings.PlayerModels.Jimmles] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_jim_arm");
                texturePlayer[(int)MooSettings.PlayerModels.Reverend_Anthony] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_Anthony");
                texturePlayerArm[(int)MooSettings.PlayerModels.Reverend_Anthony] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_Anthony_arm");
                texturePlayer[(int)MooSettings.PlayerModels.Gentleman_Dinosaur] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_Dino");
                texturePlayerArm[(int)MooSettings.PlayerModels.Gentleman_Dinosaur] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_Dino_arm");
                texturePlayer[(int)MooSettings.PlayerModels.Hippie] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_hippie");
                texturePlayerArm[(int)MooSettings.PlayerModels.Hippie] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_hippie_arm");
                texturePlayer[(int)MooSettings.PlayerModels.Electro_Lemon] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_lemon");
                texturePlayerArm[(int)MooSettings.PlayerModels.Electro_Lemon] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_lemon_arm");
                texturePlayer[(int)MooSettings.PlayerModels.Wombat] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_wombat");
                texturePlayerArm[(int)MooSettings.PlayerModels.Wombat] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_wombat_arm");
                texturePlayer[(int)MooSettings.PlayerModels.Guitar_Atomik] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_marques");
                texturePlayerArm[(int)MooSettings.PlayerModels.Guitar_Atomik] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_marques_arm");
                texturePlayer[(int)MooSettings.PlayerModels.Anna] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_anna");
                texturePlayerArm[(int)MooSettings.PlayerModels.Anna] = graphicsContentManager.Load<Texture2D>(@"Graphics/player_anna_arm");

                textureWeaponHeld = graphicsContentManager.Load<Texture2D>(@"Graphics/weapons_Held");
                textureWeapons = graphicsContentManager.Load<Texture2D>(@"Graphics/weapons");
                textureProjectiles = graphicsContentManager.Load<Texture2D>(@"Graphics/projectiles");
                texturePinkCar = graphicsContentManager.Load<Texture2D>(@"Graphics/vehicle_pinkcar");
                texturePimplePig = graphicsContentManager.Load<Texture2D>(@"Graphics/vehicle_PimplePig");
                textureChopper = graphicsContentManager.Load<Texture2D>(@"Graphics/vehicle_Chopper");
                textureVeil = graphicsContentManager.Load<Texture2D>(@"Graphics/veil");
                textureSnippy = graphicsContentManager.Load<Texture2D>(@"Graphics/snippy");
                textureSFXExplosion = graphicsContentManager.Load<Texture2D>(@"Graphics/sfx_explosion");

                // Slide order is fixed by index: currentslide picks 0, 1, 5 and then 2 for the
                // start-up sequence, Draw slides index 4 over slide 2 as the moving title, and the
                // help page shows index 3.
                textureSlides = new Texture2D[6];
                textureSlides[0] = graphicsContentManager.Load<Texture2D>(@"Graphics/slide_company");
                textureSlides[1] = graphicsContentManager.Load<Texture2D>(@"Graphics/slide_music");
                textureSlides[2] = graphicsContentManager.Load<Texture2D>(@"Graphics/splash_background");
                textureSlides[3] = graphicsContentManager.Load<Texture2D>(@"Graphics/slide_controls");
                textureSlides[4] = graphicsContentManager.Load<Texture2D>(@"Graphics/slide_title");
                textureSlides[5] = graphicsContentManager.Load<Texture2D>(@"Graphics/slide_epilepsy");
                
                textureskyBasic = graphicsContentManager.Load<Texture2D>(@"Graphics/sky");
                textureskyNight = graphicsContentManager.Load<Texture2D>(@"Graphics/sky_stars");
                MooConsoleSettings.LoadContent();
                boolContentLoaded = true;
            }
        }        
        /// <summary>
        /// Both logic loops compare the time since lastLogicTime with MooSettings.logicDelay before
        /// running a step.
        /// </summary>
        public static DateTime lastLogicTime = System.DateTime.Now;
        public static DateTime lastDrawTime = System.DateTime.Now;
        /// <summary>
        /// Background logic loop, used when boolAsyncLogic is set. Each pass runs a step once
        /// logicDelay has passed, then sleeps 1 ms so the thread does not spin; it ends when the
        /// state becomes exiting.
        /// </summary>
        public void RunGameThread() // revised logic loop
        {
            Program.debugMessage = "Initialized Main Logic Thread";
            while (currentGameState != MooGameState.exiting)
            {
                if (System.DateTime.Now.Subtract(lastLogicTime).TotalMilliseconds >= MooSettings.logicDelay)
                {
                    // this is to prevent a race-condition that was happening between this method and checkResolutions()
                    lock (Program.lockDisplay)
                    {
                        // Step time comes from MooTime, since this thread gets no GameTime from
                        // XNA.
                        MooUpdateLogic(MooTime.getGametime());
                    }
                }
                System.Threading.Thread.Sleep(1);
            }
            Program.debugMessage = "Ended Logic thread";
        }
        /// <summary>
        /// XNA's per-frame update. Its gameTime is only used to count down the achievement prompt,
        /// and the logic step takes its time from MooTime. Without async logic a step runs on every
        /// frame.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // Counts down in seconds and can dip slightly below zero, which Draw treats as
            // finished.
            if (delayCheevoPrompt > 0)
            {
                delayCheevoPrompt -= gameTime.ElapsedGameTime.TotalSeconds;
            }
            if (MooSettings.boolAsyncLogic)
            {
                if (System.DateTime.Now.Subtract(lastLogicTime).TotalMilliseconds >= MooSettings.logicDelay)
                {
                    // this is to prevent a race-condition that was happening between this method and checkResolutions()
                    lock (Program.lockDisplay)
                    {
                        MooUpdateLogic(MooTime.getGametime());
                    }
                }
            }
            else
            {
                // this is to prevent a race-condition that was happening between this method and checkResolutions()
                lock (Program.lockDisplay)
                {
                    MooUpdateLogic(MooTime.getGametime());
                }
            }
           
            base.Update(gameTime);
        }
        /// <summary>
        /// Handles input for one logic step: updates sound and shifts the keyboard state, then for
        /// each profile handles the error box, exit, pause, the score toggle, and menu or
        /// start-screen input. Most checks read the one shared timer, so once one profile's action
        /// resets it, the same action from another profile in that pass fails its 250 ms test.
        /// </summary>
        protected void doKeyboardUpdate(GameTime gameTime)
        {
            MooSound.Update();
            // Shifted once per step, before any handler reads them, so the previous state always
            // comes from the step before.
            previousKeyboardState = currentKeyboardState;
            currentKeyboardState = Keyboard.GetState();

            MooConsoleSettings.UpdateGuide();                       
           

            foreach (MooProfile tempProfile in MooSettings.MooProfiles)
            {
                // While an error box is open, select closes it (or exits, when it was raised with
                // showQuit). X opens the marketplace for that profile's pad when the box offers
                // Buy in trial mode.
                if (MooMenu.keyboardWaitingState == MooMenu.KeyboardWaitingStates.error)
                {
                    if (tempProfile.MenuSelect())
                    {
                        MooMenu.clearError();
                    }
                    if (tempProfile.MenuX() && Guide.IsTrialMode && errorBuy)
                    {
                        MooConsoleSettings.popMarketplace(tempProfile.gPad.playerIndex);
                    }
                }

                // Exit is requested here, on the XNA update path, once the state has become
                // exiting.
                if (currentGameState == Main.MooGameState.exiting)
                {
                    this.Exit();
                }
                // Escape or Start opens the pause menu outside the main menu, the start screen and
                // exit. It does so only when no pause menu, text input, picker or error box is
                // active and 250 ms have passed.
                if (currentKeyboardState.IsKeyDown(Keys.Escape) || tempProfile.gPad.Buttons.Start == ButtonState.Pressed)
                {
                    if
                   (
                   currentGameState != MooGameState.gameMenu
                   && currentGameState != MooGameState.pressStart
                   && currentGameState != MooGameState.exiting
                   && !boolPauseMenu
                   && elapsedKeystrokeMS > 250
                   && MooMenu.keyboardWaitingState == MooMenu.KeyboardWaitingStates.none
                   )
                    {
                        elapsedKeystrokeMS = 0;
                        MooMenu.whichmenu = "pause";
                        boolPauseMenu = true;
                    }
                }
                // show messages and scores
                if (currentKeyboardState.IsKeyDown(Keys.Tab) || tempProfile.gPad.Buttons.Select == ButtonState.Pressed)
                {
                    // Tab or Back cycles the overlay: from scores and messages, to messages only,
                    // to neither, and back to both. Scores on with messages off matches no branch
                    // and is left as it is.
                    if (currentGameState != MooGameState.gameMenu
                   && currentGameState != MooGameState.pressStart
                   && currentGameState != MooGameState.inGameDecided
                   && currentGameState != MooGameState.exiting
                   && !boolPauseMenu
                   && elapsedKeystrokeMS > 250
                   && MooMenu.keyboardWaitingState == MooMenu.KeyboardWaitingStates.none
                   )
                    {
                        if (MooSettings.boolShowScores && MooSettings.boolShowMessages)
                        {
                            MooSettings.boolShowScores = false;
                            MooSettings.boolShowMessages = true;
                        }
                        else if (!MooSettings.boolShowScores && MooSettings.boolShowMessages)
                        {
                            MooSettings.boolShowScores = MooSettings.boolShowMessages = false;
                        }
                        else if (!MooSettings.boolShowScores && !MooSettings.boolShowMessages)
                        {
                            MooSettings.boolShowScores = MooSettings.boolShowMessages = true;
                        }
                        elapsedKeystrokeMS = 0;
                    }
                }
                // The menu takes input on the main menu, while paused, or with the pause menu
                // open. Otherwise, on the start screen, any input pass after 250 ms with at least
                // one controller connected moves on to the main menu.
                if (currentGameState == MooGameState.gameMenu || currentGameState == MooGameState.inGamePaused || boolPauseMenu)
                {
                    theMenu.Update(gameTime, tempProfile);
                }
                else if
                    (
                    elapsedKeystrokeMS > 250
                    && currentGameState == MooGameState.pressStart
                    && MooConsoleSettings.numControllers() > 0
                    )
                {
                    // Moving to gameMenu runs the setter's choice of first page; zeroing the timer
                    // holds off the 250 ms checks for the next input.
                    currentGameState = MooGameState.gameMenu;
                    elapsedKeystrokeMS = 0;
                    // A server queued at start-up is joined right away and then cleared, so it is
                    // joined only once.
                    if (MooSettings.QueuedServer.Length > 0)
                    {
                        initializeClient(MooSettings.QueuedServer);
                        MooSettings.QueuedServer = "";
                    }
                }
            }

        }
        /// <summary>
        /// Runs one logic step: advance the shared timer, read pads and keyboard unless the system
        /// holds input, step the game in the in-game states, and pulse the menu highlight. It is
        /// called from Update and, with async logic, from RunGameThread, in both cases under
        /// Program.lockDisplay.
        /// </summary>
        protected void MooUpdateLogic(GameTime gameTime) // revised logic loop
        {

            // The timer stops growing once it reaches 10000, so it stays bounded however long
            // input is idle. ElapsedGameTime.Milliseconds is only the whole-millisecond part of
            // the span, which covers the whole step here because MooTime caps a step at 50 ms.
            if (elapsedKeystrokeMS < 10000)
            {
                elapsedKeystrokeMS += gameTime.ElapsedGameTime.Milliseconds;
            }
            if (!MooConsoleSettings.InputLockedBySystem())
            {
                foreach (MooProfile tempProfile in MooSettings.MooProfiles)
                {
                    // The last pad state is copied before the new one is read, so each profile
                    // holds both for its menu checks.
                    tempProfile.gPadPrev.copyState(tempProfile.gPad);
                    tempProfile.gPad = MooGamePad.getGamepadState(tempProfile.MooControlIndex);
                }
                this.doKeyboardUpdate(gameTime);
            }

            // The game is only stepped once it has a level and the state is one of the in-game
            // states; nothing is stepped here while connecting.
            if (theGame != null)
            {
                if (theGame.currentLevel != null)
                {
                    if (currentGameState == MooGameState.inGame || currentGameState == MooGameState.inGamePaused || currentGameState == MooGameState.inGameDecided)
                    {
                        theGame.UpdateLogic(gameTime);
                    }
                }
            }

            // Runs in every state, so the highlight pulses on every screen.
            MooMenu.UpdateTextColor(gameTime.ElapsedGameTime.TotalSeconds);
        }
        /// <summary>
        /// Renders one frame inside Program.lockDisplay, so a display mode change or logic step
        /// never runs in the middle of it. It updates the UI scale factors, clears to black, draws
        /// the active screen and then the menu and overlays in one batch, and records the draw cost
        /// in the game.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            // this is to prevent a race-condition that was happening between this method and checkResolutions()
            lock(Program.lockDisplay)
            {
                // Splash timing is counted in drawn frames' time, so currentslide only moves on
                // while Draw runs.
                elapsedPressStart += (float)gameTime.ElapsedGameTime.TotalSeconds;
                viewTitleSafeArea = MooConsoleSettings.getTitleSafe(graphicsSpriteBatch);
                // DisplayMultiplier grows with resolution once width plus height passes 1120, and
                // DisplayMultiplierReverse shrinks while the sum is below 3000. At 1280x720 the
                // sum is 2000, giving about 1.79 and 0.67; at 1920x1080 it is 3000, giving about
                // 2.68 and 1; at 640x480 it is 1120, giving 1 and about 0.37.
                if (graphicsDeviceManager.PreferredBackBufferHeight + graphicsDeviceManager.PreferredBackBufferWidth > 1120)
                {
                    MooSettings.DisplayMultiplier = (float)(graphicsDeviceManager.PreferredBackBufferHeight + graphicsDeviceManager.PreferredBackBufferWidth) / 1120f;
                }
                else
                {
                    MooSettings.DisplayMultiplier = 1;
                }
                if (graphicsDeviceManager.PreferredBackBufferHeight + graphicsDeviceManager.PreferredBackBufferWidth < 3000)
                {
                    MooSettings.DisplayMultiplierReverse = (float)(graphicsDeviceManager.PreferredBackBufferHeight + graphicsDeviceManager.PreferredBackBufferWidth) / 3000f;
                }
                else
                {
                    MooSettings.DisplayMultiplierReverse = 1;
                }
                Main.graphicsDeviceManager.GraphicsDevice.Clear(Color.Black);

                DateTime tempDrawStart = System.DateTime.Now;

                graphicsSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied); // starting the batch need to be done here per XNA docs
                // With deferred sorting, sprites draw in call order: the game or splash comes
                // first, then the menu, the debug line, the achievement prompt, the work-mode veil
                // and the error box on top.
                if (theGame != null && ( currentGameState == MooGameState.inGame || currentGameState == MooGameState.inGamePaused || currentGameState == MooGameState.inGameDecided))
                {
                        theGame.Draw(gameTime, graphicsSpriteBatch, graphicsDeviceManager);
                }
                else if (currentGameState == MooGameState.inGameConnecting)
                {
                    // The session or its server may not exist yet while connecting, so any
                    // exception just skips the text for this frame. The text is drawn in black 1
                    // px down and right, then in white, which gives a shadow.
                    try
                    {
                        graphicsSpriteBatch.DrawString(fontMediumBold, "Connecting to " + MooGame.theMooSession.RemoteServer + "...", new Vector2(1, 1), Color.Black);
                        graphicsSpriteBatch.DrawString(fontMediumBold, "Connecting to " + MooGame.theMooSession.RemoteServer + "...", new Vector2(0, 0), Color.White);
                    }
                    catch { }
                }
                else if (currentGameState == MooGameState.pressStart)
                {
                    // The background is scaled to the viewport height, keeping its aspect ratio,
                    // and centred, so a wider slide is cropped on both sides. Example: a 1920x1080
                    // slide on a 1280x1024 viewport is 1820 wide, drawn at X -270.
                    int tempBackgroundWidth = (int)((double)graphicsDeviceManager.GraphicsDevice.Viewport.Height / textureSlides[currentslide].Height * textureSlides[currentslide].Width);
                    int tempBackgroundX = graphicsDeviceManager.GraphicsDevice.Viewport.Width / 2 - tempBackgroundWidth / 2;
                    graphicsSpriteBatch.Draw(textureSlides[currentslide], new Rectangle(tempBackgroundX, 0, tempBackgroundWidth, graphicsDeviceManager.GraphicsDevice.Viewport.Height), Color.White);

                
                    int screenCenterWidth = graphicsDeviceManager.GraphicsDevice.Viewport.Width / 2;
                    int screenCenterHeight = graphicsDeviceManager.GraphicsDevice.Viewport.Height / 2;
                    string tempMessage = "Press Start";
                    if (MooSettings.QueuedServer.Length > 0)
                    {
                        tempMessage = String.Format("Press Start to Join\n {0}", MooSettings.QueuedServer);
                    }
                    // On slide 2 the title drops in from above over 10 s, holds for 5 s, slides
                    // off the bottom over 10 s, waits 1 s and then repeats.
                    if (currentslide == 2)
                    {
                        // The checks look one step ahead and snap titleY to 0, or from 1 back to
                        // -1, before the increment, so it never passes a stop point. Each snap
                        // sets the hold counter: -4000 gives a 5 s hold in place, and 0 a 1 s wait
                        // above the screen.
                        if (titleY < 0 && titleY + gameTime.ElapsedGameTime.TotalSeconds / 10 >= 0)
                        {
                            titleY = 0;
                            elapsedTitleY = -4000;
                        }
                        else if (titleY < 1 && titleY + gameTime.ElapsedGameTime.TotalSeconds / 10 >= 1)
                        {
                            titleY = -1;
                            elapsedTitleY = 0;
                        }

                        // Each frame adds a tenth of its seconds; at 60 frames per second that is
                        // about 0.0017, so one full screen height takes 10 s.
                        if (elapsedTitleY > 1000)
                        {
                            titleY += gameTime.ElapsedGameTime.TotalSeconds / 10;
                        }
                        elapsedTitleY += gameTime.ElapsedGameTime.TotalMilliseconds;
                        // The title uses the background's width and X and is offset vertically by
                        // titleY times the viewport height.
                        graphicsSpriteBatch.Draw(textureSlides[4], new Rectangle(tempBackgroundX, (int)(graphicsDeviceManager.GraphicsDevice.Viewport.Height * titleY), tempBackgroundWidth, graphicsDeviceManager.GraphicsDevice.Viewport.Height), Color.White);
                        // The prompt is centred at UI scale by taking half its measured size,
                        // times DisplayMultiplierReverse, off the screen centre; the shadow copy
                        // sits 1 px down and right.
                        graphicsSpriteBatch.DrawString(fontLargeBold, tempMessage, new Vector2(screenCenterWidth - (int)(fontLargeBold.MeasureString(tempMessage).X * 0.5 * MooSettings.DisplayMultiplierReverse) + 1, screenCenterHeight - (int)(fontLargeBold.MeasureString(tempMessage).Y * 0.5 * MooSettings.DisplayMultiplierReverse) + 1), MooMenu.colorHighlightShadow, 0, new Vector2(0, 0), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
                        graphicsSpriteBatch.DrawString(fontLargeBold, tempMessage, new Vector2(screenCenterWidth - (int)(fontLargeBold.MeasureString(tempMessage).X * 0.5 * MooSettings.DisplayMultiplierReverse), screenCenterHeight - (int)(fontLargeBold.MeasureString(tempMessage).Y * 0.5 * MooSettings.DisplayMultiplierReverse)), MooMenu.colorHighlight, 0, new Vector2(0, 0), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
                    }
                }

                // The menu draws over the game while paused, as well as on the main menu.
                if (currentGameState == MooGameState.gameMenu || currentGameState == MooGameState.inGamePaused || boolPauseMenu)
                {
                    theMenu.Draw(graphicsSpriteBatch, gameTime);
                }

                //debug
                graphicsSpriteBatch.DrawString(fontSmall, Program.debugMessage, new Vector2(0, 65), Color.White);
                // The prompt is drawn for as long as Update has not counted delayCheevoPrompt down
                // to zero.
                if (delayCheevoPrompt > 0)
                {
                    MooSettings.Cheevo.draw(gameTime, graphicsSpriteBatch);
                }
                // Work mode lays a fixed 1157 by 851 rectangle of the veil texture over everything
                // so far, in VeilColor, whose alpha the opacity option sets.
                if (MooSettings.boolIsWorkMode)
                {
                    graphicsSpriteBatch.Draw(textureVeil, new Rectangle(0, 0, 1157, 851), MooSettings.VeilColor);
                }
                // The error box is drawn last, so it sits above all other UI.
                if (MooMenu.keyboardWaitingState == MooMenu.KeyboardWaitingStates.error)
                {
                    MooMenu.drawError(graphicsSpriteBatch);
                }
                // If End throws, the error text goes to Program.debugMessage and a new SpriteBatch
                // replaces this one, so the next frame's Begin uses a fresh batch.
                try
                {
                    graphicsSpriteBatch.End();  //end the batch need to be done here per XNA docs
                }
                catch (Exception ex)
                {
                    Program.debugMessage = "MAIN DRAWING ERROR: " + ex.ToString();
                    graphicsSpriteBatch = new SpriteBatch(Main.graphicsDeviceManager.GraphicsDevice);
                }

                // The cost covers the time from just before Begin to after End; the clear and the
                // scale updates are not included.
                TimeSpan tempDrawTime = System.DateTime.Now.Subtract(tempDrawStart);

                if (theGame != null)
                {
                    theGame.costDrawTime.value = tempDrawTime.TotalMilliseconds;
                }
            }
            base.Draw(gameTime);
        }

        /// <summary>
        /// Static menu model with its per-frame behaviour. Every option lives in optionsMain under
        /// a key such as menu_option, or menu_option_index for per-player rows; the current page is
        /// the prefix before the first underscore, and selectedOption holds the full key. Update
        /// edits settings and moves the selection for one profile at a time, and Draw lays out the
        /// current page's rows from the top of viewTitleSafeArea, scrolling so the selection stays
        /// visible.
        /// </summary>
        public class MooMenu
        {
            /// <summary>
            /// none is plain navigation; in textInput a text field is being typed into through
            /// textbuffer; in selectInput MooSettings.MooOption's picker owns up, down and select;
            /// error shows an error box that blocks the menu until it is dismissed.
            /// </summary>
            public enum KeyboardWaitingStates { none, textInput, selectInput, error };
            public static KeyboardWaitingStates keyboardWaitingState = KeyboardWaitingStates.none;
            /// <summary>
            /// Maps option keys to display labels. Update and Draw walk it in its enumeration
            /// order, and both lock it while doing so.
            /// </summary>
            public static Dictionary<string, string> optionsMain = new Dictionary<string, string>();
            /// <summary>
            /// Full key of the highlighted row; a third underscore part, if present, picks the
            /// player profile.
            /// </summary>
            public static string selectedOption = "login_username";
            static string pWhichmenu = "login";
            /// <summary>
            /// Buffers for the new-account form, replaced by empty ones whenever that page opens;
            /// text input edits them in place through textbuffer.
            /// </summary>
            public static StringBuilder newAccountRetypePassword = new StringBuilder();
            public static StringBuilder newAccountPassword = new StringBuilder();
            public static StringBuilder newAccountUsername = new StringBuilder();
            public static StringBuilder newEmail = new StringBuilder();
            /// <summary>
            /// Header text shown above every page, set from the build numbers whenever a page that
            /// has options is opened.
            /// </summary>
            public static string buildheader;
            /// <summary>
            /// Keys hidden and skipped for the current pass, rebuilt at the start of every Update.
            /// Draw reads it too, so Update has to run once before the first menu Draw.
            /// </summary>
            public static List<string> SkipOptions;

            /// <summary>
            /// Pulse state for the highlight: a value between 0 and 100 plus its direction,
            /// advanced by UpdateTextColor.
            /// </summary>
            static bool activeColorIncreasing = false;
            static double activeColorValue = 0;
            /// <summary>
            /// colorHighlight and colorHighlightShadow are rewritten on every logic step by
            /// UpdateTextColor.
            /// </summary>
            public static Color colorHighlight = Color.White;
            public static Color colorHighlightShadow = Color.White;
            public static Color colorDisabled = Color.LightGreen;
            public static Color colorDisabledShadow = Color.Black;
            public static string menuMessage = "";
            public static string creditsContent = "";
            static string errorMessage = "";
            /// <summary>
            /// Setting the page always stores the name, then looks for the first option with that
            /// prefix. Only when one exists does it set the header, run the page's entry actions
            /// and select that option; a name with no options only changes the stored name and
            /// leaves selectedOption as it was.
            /// </summary>
            public static String whichmenu { get { return pWhichmenu; } set { pWhichmenu = value;

                foreach (KeyValuePair<string, string> entry in optionsMain)
                {
                    // The prefix is the text before the first underscore, so newmulti_start
                    // belongs to the newmulti page.
                    if (entry.Key.Split('_').GetValue(0).ToString() == value)
                    {
                        buildheader = String.Format("AMMO v{0}.{1}", MooSettings.buildMajor, MooSettings.buildMinor);
                        if (value == "login")
                        {
                            menuMessage = "Please enter your login information or\nchoose new account to set up a new one.\nYour account will be used to keep track\nof your stats.";
                        }
                        else if (value == "main")
                        {
                            menuMessage = "";
                            // A new random tip is picked each time the main page opens.
                            stringMooTip = noteMooTip;

                            
                        }
                        else if (value == "credits")
                        {
                            // Read from the working directory on every visit. File.ReadAllText
                            // throws if the file is missing, and the exception propagates out of
                            // this setter.
                            creditsContent = File.ReadAllText("credits.txt");
                            // The scroll start is the back-buffer height divided by the UI scale,
                            // because Draw multiplies it by that scale again; the text therefore
                            // starts just below the bottom edge.
                            creditsYposition = Main.graphicsDeviceManager.PreferredBackBufferHeight / MooSettings.DisplayMultiplierReverse;
                        }
                        else if (value == "stats")
                        {
                            creditsContent = MooSettings.Stat.toString();
                            creditsYposition = Main.graphicsDeviceManager.PreferredBackBufferHeight / MooSettings.DisplayMultiplierReverse;
                        }
                        else if (value == "newaccount")
                        {
                            // Fresh builders mean the form always opens empty.
                            newAccountRetypePassword = new StringBuilder();
                            newAccountPassword = new StringBuilder();
                            newAccountUsername = new StringBuilder();
                            newEmail = new StringBuilder();
                            menuMessage = "Please fill out these details to create\nan accounts.example account. This account will\nbe used to keep track of your stats. Your\nemail address will only be used to send a\npassword reminder if you forget - I will \nnever send you junk or give it out.\n";
                        }
                        else if (value == "currentgame")
                        {
                            menuMessage = "Some settings won't take effect until you\nfinish the current round.";
                        }
                        else if (value == "newmulti")
                        {
                            // Opening the host page resets the match type to free-for-all and the
                            // map to the first entry.
                            MooSettings.gameType = MooSettings.GameTypes.Free_For_All;
                            MooSettings.selectedMap = 0;
                        }
                        else if (value == "newsingle")
                        {
                            MooSettings.gameType = MooSettings.GameTypes.Coop;
                            MooSettings.selectedMap = 0;
                        }
                        else
                        {
                            menuMessage = "";
                        }
                        // The first matching key in enumeration order becomes the selection, so
                        // the top row is active on entry.
                        selectedOption = entry.Key;                  
                        break;
                    }
                }
            } }
            /// <summary>
            /// Opens the error box. showBuy adds a Buy choice in trial mode, and showQuit turns
            /// confirming the box into exiting the game. The shared timer is reset, as with any
            /// other accepted input.
            /// </summary>
            public static void popError(string theString, bool showBuy = false, bool showQuit = false)
            {
                Main.errorBuy = showBuy;
                Main.errorQuit = showQuit;
                errorMessage = theString;
                keyboardWaitingState = KeyboardWaitingStates.error;
                Main.elapsedKeystrokeMS = 0;
            }
            /// <summary>
            /// Confirming a quit error sets the exiting state and leaves the box open while the
            /// game closes; any other error is cleared and input returns to none.
            /// </summary>
            public static void clearError()
            {
                if (Main.errorQuit)
                {
                    Main.currentGameState = Main.MooGameState.exiting;
                }
                else
                {
                    errorMessage = "";
                    keyboardWaitingState = KeyboardWaitingStates.none;
                    Main.elapsedKeystrokeMS = 0;
                }
            }
            /// <summary>
            /// Closes the box the same way as a non-quit error, whatever errorQuit holds.
            /// </summary>
            public static void doBuy()
            {
                errorMessage = "";
                keyboardWaitingState = KeyboardWaitingStates.none;
                Main.elapsedKeystrokeMS = 0;
            }
            /// <summary>
            /// Y position of the scrolling credits or stats text in unscaled units; Draw multiplies
            /// it by DisplayMultiplierReverse.
            /// </summary>
            private static float creditsYposition;
            /// <summary>
            /// Refers to the StringBuilder being edited in text input. For the login and account
            /// fields it is the field's own builder, so typed characters change the stored value
            /// directly; for the port field it is a new copy.
            /// </summary>
            StringBuilder textbuffer = new StringBuilder();
            /// <summary>
            /// Fills optionsMain once, grouped by page, and the rows of a page appear in the order
            /// the dictionary enumerates them. Platform checks decide which rows exist at all,
            /// while SkipOptions only hides rows for one pass.
            /// </summary>
            public MooMenu()
            {

                optionsMain.Add("login_username", "Username or email:");
                optionsMain.Add("login_password", "Password:");
                optionsMain.Add("login_dologin", "Login");
                optionsMain.Add("login_newaccount", "New Account");
                optionsMain.Add("login_forgot", "Forgotten Password");
                optionsMain.Add("login_exit", "Exit");

                optionsMain.Add("newaccount_username", "Desired Username:");
                optionsMain.Add("newaccount_email", "Email:");
                optionsMain.Add("newaccount_password", "Password:");
                optionsMain.Add("newaccount_retypepassword", "Re-Type Password:");
                optionsMain.Add("newaccount_donewaccount", "Create");
                optionsMain.Add("newaccount_cancel", "Cancel");

                optionsMain.Add("main_newmultipm", "Host a Match");
                optionsMain.Add("main_search", "Join a Match");

                optionsMain.Add("main_options", "Player Settings");
                optionsMain.Add("main_info", "Stats and Info");
                // Exactly one of Buy and Logout is added, depending on the platform.
                if (MooPlatforms.MooBaseConsolePrefs.boolTrueXNA)
                {
                    optionsMain.Add("main_buy", "Buy Full Version");
                }
                if (!MooPlatforms.MooBaseConsolePrefs.boolTrueXNA)
                {
                    optionsMain.Add("main_logout", "Logout");
                }
                optionsMain.Add("main_exit", "Exit");

                optionsMain.Add("info_back", "Back to Main Menu");
                optionsMain.Add("info_help", "Help");
                optionsMain.Add("info_stats", "Stats");
                optionsMain.Add("info_cheevo", "Moochievements");
                optionsMain.Add("info_credits", "Credits");
                optionsMain.Add("credits_back", "Back to Info menu");
                optionsMain.Add("stats_back", "Back to Info menu");
                optionsMain.Add("help_back", "Back to Info menu");

                optionsMain.Add("search_systemlink", "Game Type:");
                optionsMain.Add("search_browse", "Search");

                optionsMain.Add("newmulti_start", "Start Game");
                optionsMain.Add("newmulti_systemlink", "Game Type:");
                optionsMain.Add("newmulti_announce", "Public game:");
                optionsMain.Add("newmulti_gametype", "Match Type:");
                optionsMain.Add("newmulti_map", "Choose Map:");
                optionsMain.Add("newmulti_friendlyfire", "Friendly Fire:");
                optionsMain.Add("newmulti_maximumplayers", "Maximum Live Players:");
                optionsMain.Add("newmulti_minimumplayers", "Minimum Players:");
                optionsMain.Add("newmulti_botskill", "Bot Skill:");
                optionsMain.Add("newmulti_fraglimit", "Frag Limit:");
                optionsMain.Add("newmulti_teamlimit", "Team Frag Limit:");

                optionsMain.Add("options_volumesound", "Sound Volume:");
                optionsMain.Add("options_volumemusic", "Music Volume:");
                optionsMain.Add("options_pews", "'Pew' sounds:");
                // The display rows exist only on PC.
                if (MooPlatforms.MooBaseConsolePrefs.boolPC)
                {
                    optionsMain.Add("options_screensize", "Windowed Size:");
                    optionsMain.Add("options_fullscreen", "Fullscreen:");
                    optionsMain.Add("options_workmode", "Work Mode:");
                    optionsMain.Add("options_workcolor", "  Opacity:");
                    optionsMain.Add("options_hitboxes", "Show Hitboxes:");
                }
                // The trailing digit is the profile index that Update and Draw parse from the key.
                optionsMain.Add("options_playermodel_0", "Player 1 Character:");
                optionsMain.Add("options_playerperk_0", "Player 1 Perk:");
                optionsMain.Add("options_playermodel_1", "Player 2 Character:");
                optionsMain.Add("options_playerperk_1", "Player 2 Perk:");
                optionsMain.Add("options_playermodel_2", "Player 3 Character:");
                optionsMain.Add("options_playerperk_2", "Player 3 Perk:");
                optionsMain.Add("options_playermodel_3", "Player 4 Character:");
                optionsMain.Add("options_playerperk_3", "Player 4 Perk:");

                optionsMain.Add("pause_resume", "Resume");
                optionsMain.Add("pause_currentgame", "Game Session Options");
                optionsMain.Add("pause_options", "Player Settings");
                optionsMain.Add("pause_buy", "Buy Full Version");
                optionsMain.Add("pause_invite", "Invite Friends");
                optionsMain.Add("pause_info", "Stats and Info");
                optionsMain.Add("pause_exit", "Exit Game");
                optionsMain.Add("browser_back", "Back to main menu");
                // In the browser page, a selected key whose second part is a number is handled by
                // Update's default branch as a server index.
                if (!MooPlatforms.MooBaseConsolePrefs.boolTrueXNA)
                {
                    optionsMain.Add("browser_local", "Local Computer");
                }
                optionsMain.Add("currentgame_map", "Choose Map:");
                optionsMain.Add("currentgame_gametype", "Game Type:");
                optionsMain.Add("currentgame_announce", "Public game:");   

                optionsMain.Add("currentgame_friendlyfire", "Friendly Fire:");
                optionsMain.Add("currentgame_minimumplayers", "Minimum Players:");
                optionsMain.Add("currentgame_botskill", "Bot Skill:");
                optionsMain.Add("currentgame_fraglimit", "Frag Limit:");
                optionsMain.Add("currentgame_teamlimit", "Team Frag Limit:");
                optionsMain.Add("currentgame_endround", "Finish Game");

                // Opens on the main page on trueXNA and on the login page elsewhere.
                if (MooPlatforms.MooBaseConsolePrefs.boolTrueXNA)
                {
                    whichmenu = "main";                    
                }
                else
                {
                    whichmenu = "login";                    
                }
            }
            /// <summary>
            /// Returns one of six fixed tips; Random.Next(6) yields 0 to 5, so one of the six cases
            /// always returns.
            /// </summary>
            public static string noteMooTip
            {
                get
                {
                    switch (Main.randomizer.Next(6))
                    {
                        case 0: return "MOOTIP: Press the Back\nbutton to switch scores\nand messages on or off.";
                        case 1: return "MOOTIP: to defeat the \nenemy, shoot at it until\nit dies.";
                        case 2: return "MOOTIP: Press the Right\nStick to toggle the\nminimap on or off.";
                        case 3: return "MOOTIP: The PEW PEW PEW\nsounds can be turned off\nin player settings.";
                        case 4: return "MOOTIP: View Moochievements,\nstats, or check out the\ncontrol layout in the 'stats\nand info' section.";
                        case 5: return "MOOTIP: In 'Ghost Ride the\nWhip' mode, getting hit by a\ncar gives YOU points! Eject\nwhile at low speed to ghost ride";

                    }
                    return "SHIT";
                }
            }
            /// <summary>
            /// Tip shown on the main page, set whenever that page opens.
            /// </summary>
            public static string stringMooTip;
            /// <summary>
            /// Handles one profile's input for the current menu. It is called once per profile per
            /// logic step; it handles the selectInput and none modes and does nothing in the
            /// textInput and error modes.
            /// </summary>
            public void Update(GameTime gameTime, MooProfile tempProfile)
            {
                // Buy rows are hidden once the full version is owned, and the host-only session
                // row is hidden on clients.
                SkipOptions = new List<string>();
                if (!Guide.IsTrialMode)
                {
                    SkipOptions.Add("main_buy");
                    SkipOptions.Add("pause_buy");
                }
                if (Main.theGame != null)
                {
                    if (Main.theGame.boolIsServer == false)
                    {
                        SkipOptions.Add("pause_currentgame");
                    }
                }
                
                // Profile index for per-player rows: options_playermodel_2 gives 2, and keys with
                // only two parts give 0.
                int tempindex = 0;
                if (selectedOption.Split('_').Length > 2)
                {
                    tempindex = int.Parse(selectedOption.Split('_')[2]);
                }
                // With the picker open, up and down move it. Confirm assigns the choice to the
                // profile or setting and saves it, and B or Escape after 250 ms closes the picker
                // without assigning anything.
                if (keyboardWaitingState == KeyboardWaitingStates.selectInput)
                {
                    if (tempProfile.MenuUp())
                    {
                        // The timer is only reset when the picker reports that it moved.
                        if(MooSettings.MooOption.Previous())
                        {
                            Main.elapsedKeystrokeMS = 0;
                        }
                    }
                    else if (tempProfile.MenuDown())
                    {
                        if (MooSettings.MooOption.Next())
                        {
                            Main.elapsedKeystrokeMS = 0;
                        }
                    }
                    else if (tempProfile.MenuSelect() && tempProfile.MooControlIndex != MooSettings.ControllerOptions.None)
                    {
                        // Only a profile with a controller can confirm; the mode is cleared before
                        // Assign, which receives the profile index parsed above.
                        keyboardWaitingState = KeyboardWaitingStates.none;
                        MooSettings.MooOption.Assign(tempindex);
                        Main.elapsedKeystrokeMS = 0;
                        MooSettings.save();
                    }
                    else if ((tempProfile.gPad.Buttons.B == ButtonState.Pressed || Main.currentKeyboardState.IsKeyDown(Keys.Escape)) && Main.elapsedKeystrokeMS > 250)
                    {
                        
                        keyboardWaitingState = KeyboardWaitingStates.none;
                        Main.elapsedKeystrokeMS = 0;
                    }
                }
                else if (keyboardWaitingState == KeyboardWaitingStates.none)
                {
                    // Left and right adjust the highlighted row's value; none of these checks
                    // tests the timer.
                    switch (selectedOption)
                    {
                        case "options_workcolor":
                            if (tempProfile.MenuLeft())
                            {
                                // Opacity moves in steps of 5 within 0..255, clamped so that it
                                // cannot wrap.
                                int alpha = MooSettings.VeilColor.A - 5;
                                if (alpha < 0) alpha = 0;
                                MooSettings.VeilColor = new Color(255, 255, 255, alpha);
                                MooSettings.save();
                                Main.elapsedKeystrokeMS = 0;
                            }
                            else if (tempProfile.MenuRight())
                            {
                                int alpha = MooSettings.VeilColor.A + 5;
                                if (alpha > 255) alpha = 255;
                                MooSettings.VeilColor = new Color(255, 255, 255, alpha);
                                MooSettings.save();
                                Main.elapsedKeystrokeMS = 0;
                            }
                        break;
                        case "options_volumesound":
                            // Volumes step by 1 between 0 and 10 and are saved at once; music
                            // volume is also sent to the console layer straight away.
                            double soundVolume = MooSettings.volumeSound;
                            if (tempProfile.MenuLeft())
                            {
                                soundVolume -= 1.0;
                                if (soundVolume < 0) soundVolume = 0;
                                MooSettings.volumeSound = soundVolume;
                                MooSettings.save();
                                Main.elapsedKeystrokeMS = 0;
                            }
                            else if (tempProfile.MenuRight())
                            {
                                soundVolume += 1.0;
                                if (soundVolume > 10) soundVolume = 10;
                                MooSettings.volumeSound = soundVolume;
                                MooSettings.save();
                                Main.elapsedKeystrokeMS = 0;
                            }
                            break;
                        case "options_volumemusic":
                            double musicVolume = MooSettings.volumeMusic;
                            if (tempProfile.MenuLeft())
                            {
                                musicVolume -= 1.0;
                                if (musicVolume < 0) musicVolume = 0;
                                MooSettings.volumeMusic = musicVolume;
                                Main.MooConsoleSettings.setMusicVolume(musicVolume);
                                MooSettings.save();
                                Main.elapsedKeystrokeMS = 0;
                            }
                            else if (tempProfile.MenuRight())
                            {
                                musicVolume += 1.0;
                                if (musicVolume > 10) musicVolume = 10;
                                MooSettings.volumeMusic = musicVolume;
                                Main.MooConsoleSettings.setMusicVolume(musicVolume);
                                MooSettings.save();
                                Main.elapsedKeystrokeMS = 0;
                            }
                            break;
                        case "options_screensize":
                            // Screen size steps through ScreenSizes, stopping at 0 and at
                            // x1920x1200, and is applied at once through checkResolutions.
                            if (tempProfile.MenuLeft())
                            {
                                if (MooSettings.screenSize != 0) MooSettings.screenSize--;
                                Main.checkResolutions();
                                MooSettings.save();
                                Main.elapsedKeystrokeMS = 0;
                            }
                            else if (tempProfile.MenuRight())
                            {
                                if (MooSettings.screenSize != MooSettings.ScreenSizes.x1920x1200) MooSettings.screenSize += 1;
                                Main.checkResolutions();
                                MooSettings.save();
                                Main.elapsedKeystrokeMS = 0;
                            }
                            break;
                        // Minimum and maximum player counts are each kept between 1 and 16.
                        case "newmulti_minimumplayers":
                        case "currentgame_minimumplayers":
                            if (tempProfile.MenuLeft())
                            {

                                if (MooSettings.numMinimumPlayers > 1)
                                {
                                    MooSettings.numMinimumPlayers--;
                                }
                                Main.elapsedKeystrokeMS = 0;
                            }
                            else if (tempProfile.MenuRight() && MooSettings.numMinimumPlayers < 16)
                            {
                                MooSettings.numMinimumPlayers++;
                                Main.elapsedKeystrokeMS = 0;
                            }

                            break;
                        case "newmulti_maximumplayers":
                            if (tempProfile.MenuLeft())
                            {

                                if (MooSettings.numMaxPlayers > 1)
                                {
                                    MooSettings.numMaxPlayers--;
                                }
                                Main.elapsedKeystrokeMS = 0;
                            }
                            else if (tempProfile.MenuRight() && MooSettings.numMaxPlayers < 16)
                            {
                                MooSettings.numMaxPlayers++;
                                Main.elapsedKeystrokeMS = 0;
                            }

                            break;
                        case "newmulti_fraglimit":
                        case "currentgame_fraglimit":
                            if (tempProfile.MenuLeft())
                            {
                                // Limits move in steps of 100 and only go down while above 100, so
                                // a limit of 100 stays 100; there is no upper limit here.
                                if (MooSettings.scoreLimit > 100)
                                {
                                    MooSettings.scoreLimit -= 100;
                                }
                                
                                
                                Main.elapsedKeystrokeMS = 0;

                            }
                            else if (tempProfile.MenuRight())
                            {
                                MooSettings.scoreLimit += 100;
                                Main.elapsedKeystrokeMS = 0;
                            }                        
                            break;
                        // The team limit follows the same steps and floor as the frag limit.
                        case "newmulti_teamlimit":
                        case "currentgame_teamlimit":
                            if (tempProfile.MenuLeft())
                            {

                                if (MooSettings.scoreLimitTeam > 100)
                                {
                                    MooSettings.scoreLimitTeam -= 100;
                                }
                                Main.elapsedKeystrokeMS = 0;

                            }
                            else if (tempProfile.MenuRight())
                            {
                                MooSettings.scoreLimitTeam += 100;
                                Main.elapsedKeystrokeMS = 0;
                            }

                            break;
                    }
                    // Confirm runs the action for the highlighted key; only a profile with a
                    // controller assigned can confirm.
                    if (tempProfile.MenuSelect() && tempProfile.MooControlIndex != MooSettings.ControllerOptions.None)
                    {
                        Main.elapsedKeystrokeMS = 0;
                        switch (selectedOption)
                        {
                            case "main_newmultipm":
                                // With at least one signed-in Live gamer the host page opens set
                                // to Live play, otherwise to system link.
                                if (MooSettings.SignedInLiveGamers().Count > 0)
                                {
                                    MooSettings.boolEnableSystemLink = false;
                                }
                                else
                                {
                                    MooSettings.boolEnableSystemLink = true;
                                }
                                whichmenu = "newmulti";
                                break;
                            case "newmulti_systemlink":
                            case "search_systemlink":
                                Main.elapsedKeystrokeMS = 0;
                                // Changing the network type is refused in trial mode and when no
                                // Live gamer is signed in, each time with an error box; the trial
                                // error offers Buy.
                                if (Guide.IsTrialMode)
                                {
                                    popError("Playing over XBOX Live requires\nthe full version of the game\nand an XBOX Live Gold account.", true, false);
                                }
                                else
                                {
                                    if (MooSettings.SignedInLiveGamers().Count > 0)
                                    {
                                        MooSettings.boolEnableSystemLink = !MooSettings.boolEnableSystemLink;
                                    }
                                    else
                                    {
                                        popError("Playing over XBOX Live requires\na logged-in XBOX Live Gold account.", false, false);
                                    }
                                }
                                break;
                            case "search_browse":
                                // Loads the server list, then opens the browser page.
                                MooXna.MooNet.ServerList.loadServerList();
                                whichmenu = "browser";
                                break;
                            case "main_search":
                                if (MooSettings.SignedInLiveGamers().Count > 0)
                                {
                                    MooSettings.boolEnableSystemLink = false;
                                }
                                else
                                {
                                    MooSettings.boolEnableSystemLink = true;
                                }
                                whichmenu = "search";
                                break;
                            case "main_newsingle":
                                whichmenu = "newsingle";
                                break;
                            case "pause_currentgame":
                                whichmenu = "currentgame";
                                break;
                            // Login, new-account and password requests are sent through
                            // ServerList; their replies are not handled here.
                            case "login_dologin":
                                MooXna.MooNet.ServerList.sendLogin();
                                break;
                            case "newaccount_donewaccount":
                                MooXna.MooNet.ServerList.sendNewAccount();
                                break;
                            // In trial mode, exiting first shows a box with Buy and Quit, and
                            // confirming that box then exits through clearError.
                            case "main_exit":
                                if (Guide.IsTrialMode)
                                {
                                    popError("Thank you for trying out\nAgent MOO: Maximum Overdeath!\nUpgrade now to the full version\nof AMMO and get the following:\n  17 Playable characters\n  10 Perks\n  5 Maps\n  16-Player XBOX Live play \n(XBOX Live Gold account required\n for online play)", true, true);
                                }
                                else
                                {
                                    Main.currentGameState = Main.MooGameState.exiting;
                                }
                                break;
                            // The login page's exit leaves at once, with no trial check.
                            case "login_exit":
                                Main.currentGameState = Main.MooGameState.exiting;
                                break;
                            case "pause_resume":
                                Main.boolPauseMenu = false;
                                break;
                            case "pause_invite":
                                Main.MooConsoleSettings.popFriends(tempProfile.gPad.playerIndex);
                                break;
                            case "currentgame_endround":
                                // Only the host can end a round. The state moves to inGameDecided,
                                // whose setter advances the map, and the encoded server state is
                                // broadcast on the unreliable channel.
                                if (Main.theGame.boolIsServer)
                                {
                                    Main.elapsedKeystrokeMS = 0;
                                    Main.currentGameState = Main.MooGameState.inGameDecided;
                                    Main.theGame.broadcastPacket(Packets.serverState.Encode(), MooNet.NetworkObject.MooChannel.Unreliable);
                                }
                                break;
                            // Leaving a match closes the pause menu, returns to the menu state and
                            // stops the game's thread; theGame itself stays assigned.
                            case "pause_exit":
                                Main.elapsedKeystrokeMS = 0;
                                Main.boolPauseMenu = false;
                                Main.currentGameState = Main.MooGameState.gameMenu;
                                Main.theGame.killThread("Intentional");
                                break;
                            case "info_credits":
                                whichmenu = "credits";
                                break;
                            case "info_help":
                                whichmenu = "help";
                                break;
                            case "info_stats":
                                whichmenu = "stats";
                                break;
                            case "main_buy":
                            case "pause_buy":
                                Main.MooConsoleSettings.popMarketplace(tempProfile.gPad.playerIndex);
                                // After the marketplace opens, the selection moves to the host
                                // row.
                                selectedOption = "main_newmultipm";
                                break;
                            case "main_options":
                            case "pause_options":
                                whichmenu = "options";
                                break;
                            case "main_info":
                            case "pause_info":
                                whichmenu = "info";
                                break;
                            case "main_playeroptions":
                            case "pause_playeroptions":
                                whichmenu = "playeroptions";
                                break;
                            // Both start keys create a hosted game with the current settings.
                            case "newmulti_start":
                            case "newsingle_start":
                                Main.initializeServer();
                                break;
                            case "options_hitboxes":
                                MooSettings.boolDebugBoxes = !MooSettings.boolDebugBoxes;
                                break;
                            case "options_pews":
                                MooSettings.boolPews = !MooSettings.boolPews;
                                // The Pews achievement is granted on the first use of this toggle,
                                // whatever the new value.
                                if (!MooSettings.Cheevo.cheevos[(int)MooSettings.CheevoType.Pews].enabled)
                                {
                                    MooSettings.Stat.popCheevo(MooSettings.CheevoType.Pews);                                
                                }
                                MooSettings.save();
                                break;
                            case "newsingle_announce":
                            case "newmulti_announce":
                            case "currentgame_announce":
                                MooSettings.boolAnnounce = !MooSettings.boolAnnounce;
                                break;
                            case "newmulti_botskill":
                            case "currentgame_botskill":
                                // Bot skill steps through the DifficultyTypes values and goes from
                                // Random back to Low.
                                if (MooSettings.botSkill == BotPlayer.DifficultyTypes.Random)
                                {
                                    MooSettings.botSkill = BotPlayer.DifficultyTypes.Low;
                                }
                                else
                                {
                                    MooSettings.botSkill += 1;
                                }
                                break;
                            case "newsingle_friendlyfire":
                            case "newmulti_friendlyfire":
                            case "currentgame_friendlyfire":
                                MooSettings.boolFriendlyFire = !MooSettings.boolFriendlyFire;
                                break;
                            case "credits_back":
                            case "stats_back":
                            case "help_back":
                                whichmenu = "info";
                                break;
                            case "options_back":
                            case "info_back":
                                // Back from the info or options page returns to main in the menu
                                // state and to pause otherwise.
                                if (Main.currentGameState == Main.MooGameState.gameMenu)
                                {
                                    whichmenu = "main";
                                }
                                else
                                {
                                    whichmenu = "pause";
                                }
                                break;
                            // Toggling full screen reapplies the display mode at once and saves.
                            case "options_fullscreen":
                                MooSettings.boolIsFullscreen = !MooSettings.boolIsFullscreen;
                                Main.checkResolutions();
                                MooSettings.save();
                                break;
                            case "browser_back":
                                whichmenu = "main";
                                break;
                            case "browser_local":
                                Main.initializeClient(-1);
                                break;
                            case "newmulti_port":
                                // The port field edits a copy of the part after the colon in
                                // gameAddress; an address without a colon makes the [1] index
                                // throw.
                                textbuffer = new StringBuilder(MooSettings.gameAddress.Split(':')[1]);
                                Main.elapsedKeystrokeMS = 0;
                                keyboardWaitingState = KeyboardWaitingStates.textInput;
                                break;
                            case "login_username":
                                // Text rows switch to textInput with textbuffer pointing at the
                                // field's builder, so the shown value and the edit are the same
                                // object.
                                textbuffer = MooSettings.stringUsername;
                                Main.elapsedKeystrokeMS = 0;
                                keyboardWaitingState = KeyboardWaitingStates.textInput;
                                break;
                            case "login_password":
                                textbuffer = MooSettings.stringPassword;
                                Main.elapsedKeystrokeMS = 0;
                                keyboardWaitingState = KeyboardWaitingStates.textInput;
                                break;
                            case "newaccount_username":
                                textbuffer = newAccountUsername;
                                Main.elapsedKeystrokeMS = 0;
                                keyboardWaitingState = KeyboardWaitingStates.textInput;
                                break;
                            case "newmulti_gametype":
                            case "currentgame_gametype":
                                MooSettings.MooBonus.tempSelectedType = MooSettings.BonusType.GameType;
                                // Picker rows set the picker's type, start it on the current value
                                // and hand input over to selectInput.
                                MooSettings.MooOption.tempSelected = (int)MooSettings.gameType;
                                Main.elapsedKeystrokeMS = 0;
                                keyboardWaitingState = KeyboardWaitingStates.selectInput;
                                break;
                            case "newmulti_map": 
                            case "currentgame_map":
                                MooSettings.MooBonus.tempSelectedType = MooSettings.BonusType.Level;
                                MooSettings.MooOption.tempSelected = MooSettings.selectedMap;                            
                                Main.elapsedKeystrokeMS = 0;
                                keyboardWaitingState = KeyboardWaitingStates.selectInput;
                                break;

                            case "options_playermodel_0":
                            case "options_playermodel_1":
                            case "options_playermodel_2":
                            case "options_playermodel_3":
                                MooSettings.MooBonus.tempSelectedType = MooSettings.BonusType.PlayerSkin;
                                // Model and perk rows start the picker on the chosen profile's
                                // current value.
                                MooSettings.MooOption.tempSelected = (int)MooSettings.MooProfiles[tempindex].playerModel;
                                Main.elapsedKeystrokeMS = 0;
                                keyboardWaitingState = KeyboardWaitingStates.selectInput;
                                break;

                            case "options_playerperk_0":
                            case "options_playerperk_1":
                            case "options_playerperk_2":
                            case "options_playerperk_3":
                                MooSettings.MooBonus.tempSelectedType = MooSettings.BonusType.PlayerPerk;
                                MooSettings.MooOption.tempSelected = MooSettings.MooProfiles[tempindex].playerPerk;
                                Main.elapsedKeystrokeMS = 0;
                                keyboardWaitingState = KeyboardWaitingStates.selectInput;
                                break;

                            case "info_cheevo":
                            case "pause_cheevo":
                                MooSettings.MooBonus.tempSelectedType = MooSettings.BonusType.Cheevo;
                                // The achievement list always starts at its first entry.
                                MooSettings.MooOption.tempSelected = 0;
                                Main.elapsedKeystrokeMS = 0;
                                keyboardWaitingState = KeyboardWaitingStates.selectInput;
                                break;

                            case "newaccount_email":
                                textbuffer = newEmail;
                                Main.elapsedKeystrokeMS = 0;
                                keyboardWaitingState = KeyboardWaitingStates.textInput;
                                break;
                            case "newaccount_password":
                                textbuffer = newAccountPassword;
                                Main.elapsedKeystrokeMS = 0;
                                keyboardWaitingState = KeyboardWaitingStates.textInput;
                                break;
                            case "newaccount_retypepassword":
                                textbuffer = newAccountRetypePassword;
                                Main.elapsedKeystrokeMS = 0;
                                keyboardWaitingState = KeyboardWaitingStates.textInput;
                                break;
                            case "login_newaccount":
                                whichmenu = "newaccount";
                                break;
                            case "login_forgot":
                                MooXna.MooNet.ServerList.sendPassword();
                                break;
                            case "newaccount_cancel":
                                whichmenu = "login";
                                break;
                            case "main_logout":
                                whichmenu = "login";
                                break;
                            case "main_playergender":
                                MooSettings.boolIsMale = !MooSettings.boolIsMale;
                                MooSettings.save();
                                break;



                            case "options_workmode":
                                MooSettings.boolIsWorkMode = !MooSettings.boolIsWorkMode;
                                MooSettings.save();
                                break;
                            default:
                                // In the server browser, any key not matched above names a server:
                                // browser_3 joins the server at index 3. A second part that is not
                                // a number makes int.Parse throw.
                                if (whichmenu == "browser")
                                {
                                    int tempNum = int.Parse(selectedOption.Split('_')[1]);
                                    MooXna.MooNet.ServerElement tempElement = (MooXna.MooNet.ServerElement)MooXna.MooNet.ServerElement.elementList[tempNum];
                                    Main.initializeClient(tempNum);
                                }

                                break;
                        }
                    }

                    // Back handling only runs in plain navigation after 250 ms, and B, Escape and
                    // the Back button all count as back.
                    if (Main.elapsedKeystrokeMS > 250 && keyboardWaitingState == KeyboardWaitingStates.none)
                    {
                        if (tempProfile.gPad.Buttons.B == ButtonState.Pressed || Main.currentKeyboardState.IsKeyDown(Keys.Escape) || tempProfile.gPad.Buttons.Select == ButtonState.Pressed)
                        {
                            Main.elapsedKeystrokeMS = 0;
                            // Back moves up one level: browser to search, and credits, stats and
                            // help to info. Any other pause page goes to pause, and a back on
                            // pause itself closes the pause menu.
                            if (whichmenu == "browser")
                            {
                                whichmenu = "search";
                            }
                            else if (whichmenu == "credits" || whichmenu == "stats" || whichmenu == "help")
                            {
                                whichmenu = "info";
                            }
                            else if (Main.boolPauseMenu)
                            {
                                if (whichmenu == "pause")
                                {
                                    Main.boolPauseMenu = false;
                                }
                                else
                                {
                                    whichmenu = "pause";
                                }
                            }
                            else if ((whichmenu == "main" && !MooXna.MooPlatforms.MooBaseConsolePrefs.boolTrueXNA) || whichmenu == "newaccount")
                            {
                                // Without trueXNA, back from main logs out to login, and the
                                // new-account form always returns to login. On trueXNA back on
                                // main does nothing; login ignores back, and any other page
                                // returns to main.
                                whichmenu = "login";
                            }
                            else if (whichmenu == "login") // do nothing
                            { }
                            else if (whichmenu != "main" || !MooXna.MooPlatforms.MooBaseConsolePrefs.boolTrueXNA)
                            {
                                whichmenu = "main";
                            }
                            
                        }
                    }
                    // Down moves to the row after the selection by tracking the last key of the
                    // current page seen during enumeration; if that row is in SkipOptions, the
                    // walk repeats from it. On the last row no later key matches and the selection
                    // stays. Example on trueXNA outside trial: from main_info, down reaches
                    // main_buy, which is skipped, so a second pass lands on main_exit.
                    if (tempProfile.MenuDown())
                    {
                        Main.elapsedKeystrokeMS = 0;
                        string theLast = "";
                       
                        // Locked so Draw, which takes the same lock, never enumerates the
                        // dictionary at the same time.
                        lock (optionsMain)
                        {
                            do
                            {
                                foreach (KeyValuePair<string, string> entry in optionsMain)
                                {
                                    // A prefix test at position 0 keeps the walk to the current
                                    // page's keys.
                                    if (entry.Key.IndexOf(whichmenu + "_") == 0)
                                    {
                                        if (theLast == selectedOption)
                                        {
                                            selectedOption = entry.Key;
                                            break;
                                        }
                                        else
                                        {
                                            theLast = entry.Key;
                                        }
                                    }
                                }
                            } while (SkipOptions.Contains(selectedOption));
                        }
                    }
                    else if (tempProfile.MenuUp())
                    {
                        // Up moves to the key enumerated just before the selection; on the first
                        // row theLast is still empty, so nothing changes. Skipped rows are passed
                        // the same way: from main_exit with Buy hidden, up lands on main_info.
                        Main.elapsedKeystrokeMS = 0;
                        string theLast = "";
                       
                        lock (optionsMain)
                        {
                            do
                            {
                                foreach (KeyValuePair<string, string> entry in optionsMain)
                                {
                                    if (entry.Key.IndexOf(whichmenu + "_") == 0)
                                    {
                                        if (entry.Key == selectedOption && theLast.Length > 0)
                                        {
                                            selectedOption = theLast;
                                            break;
                                        }
                                        else
                                        {
                                            theLast = entry.Key;
                                        }
                                    }
                                }
                            } while (SkipOptions.Contains(selectedOption));
                        }
                    } 
                }

            }
            /// <summary>
            /// Pulses the highlight green, with elapsed in seconds. The value climbs from 0 to 100
            /// at 500 per second (0.2 s) and falls back at 150 per second (about 0.67 s). Green is
            /// 139 plus 1.16 times the value, so it runs from 139 to 255; at 50 it is 197.
            /// </summary>
            public static void UpdateTextColor(double elapsed)
            {
                int limit = 100;
                int limitBottom = 0;
                if (activeColorIncreasing)
                {
                    activeColorValue += 500 * elapsed;
                    if (activeColorValue >= limit)
                    {
                        activeColorValue = limit;
                        activeColorIncreasing = false;
                    }
                }
                else
                {
                    activeColorValue -= 150 * elapsed;
                    if (activeColorValue <= limitBottom)
                    {
                        activeColorValue = limitBottom;
                        activeColorIncreasing = true;
                    }
                }
                colorHighlight = new Color(0, (byte)(((139 + (activeColorValue / 100) * 116))), 0);
                colorHighlightShadow = new Color(0, 0, 0, 255);
            }
            /// <summary>
            /// The profile text is drawn twice, black 1 px offset then white, in the title-safe
            /// corner at UI scale.
            /// </summary>
            public void DrawNerdPoints(SpriteBatch tsb, GameTime gameTime)
            {
                string theString = MooSettings.Stat.Profile();
                
                tsb.DrawString(Main.fontSmall, theString, new Vector2(Main.viewTitleSafeArea.X + 1, Main.viewTitleSafeArea.Y + 1), Color.Black, 0, new Vector2(), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
                tsb.DrawString(Main.fontSmall, theString, new Vector2(Main.viewTitleSafeArea.X, Main.viewTitleSafeArea.Y), Color.White, 0, new Vector2(), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
            }
            /// <summary>
            /// Draws the open error box centred in viewTitleSafeArea, with a row of buttons under
            /// the text: Continue or Quit, with Buy to its left when the box offers it in trial
            /// mode.
            /// </summary>
            public static void drawError(SpriteBatch tsb)
            {
                string theString = errorMessage;
                SpriteFont fontA = Main.fontMedium;
                SpriteFont fontB = Main.fontMediumBold;
                // The box is the message measured at UI scale and centred in the title-safe area.
                // Its height then grows by one bold line to make room for the buttons below.
                Rectangle tempError = new Rectangle(Main.viewTitleSafeArea.Center.X - (int)(MooSettings.DisplayMultiplierReverse * fontA.MeasureString(theString).X / 2), Main.viewTitleSafeArea.Center.Y - (int)(MooSettings.DisplayMultiplierReverse * fontA.MeasureString(theString).Y / 2)
                , (int)(MooSettings.DisplayMultiplierReverse * fontA.MeasureString(theString).X), (int)(MooSettings.DisplayMultiplierReverse * fontA.MeasureString(theString).Y));
                // The button row's Y is the bottom of the text, taken before the panel is
                // extended.
                int tempHeight = tempError.Bottom;
                Color tempColor  = colorHighlight;
                Color tempColorAlt = colorHighlightShadow;
                tempError.Height += (int)(fontB.MeasureString("X").Y * MooSettings.DisplayMultiplierReverse);
                // A white rectangle 11 px out with a black one 10 px out over it leaves a 1 px
                // white border.
                tsb.Draw(Main.texturePixel, new Rectangle(tempError.X - 11, tempError.Y - 11, tempError.Width + 22, tempError.Height + 22), Color.White);
                tsb.Draw(Main.texturePixel, new Rectangle(tempError.X - 10, tempError.Y - 10, tempError.Width + 20, tempError.Height + 20), Color.Black);
                tsb.DrawString(fontA, theString, new Vector2(tempError.X, tempError.Y), Color.White, 0, new Vector2(), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);

                // A lone button is centred, counting its label plus a square icon as tall as the
                // text. When Buy is shown, the start moves left by half of Buy's width so the pair
                // stays centred.
                int tempDrawX = Main.viewTitleSafeArea.Center.X - (int)((fontB.MeasureString("Continue").X + (int)(fontB.MeasureString("Continue").Y * MooSettings.DisplayMultiplierReverse)) / 2 * MooSettings.DisplayMultiplierReverse);
                int tempDrawXIcon = tempDrawX - (int)(5 * MooSettings.DisplayMultiplierReverse);
                int tempDrawYIcon = tempHeight;            
                string theLabel = "Buy    ";
                if (Main.errorBuy && Guide.IsTrialMode)
                {
                    tempDrawX -= (int)((fontB.MeasureString(theLabel).X + (int)(fontB.MeasureString(theLabel).Y * MooSettings.DisplayMultiplierReverse)) / 2 * MooSettings.DisplayMultiplierReverse);
                    tempDrawXIcon = tempDrawX - (int)(5 * MooSettings.DisplayMultiplierReverse);
                    // Each button uses a 64x64 cell from the projectile sheet's row at Y 192,
                    // drawn as a square as tall as the label.
                    tsb.Draw(Main.textureProjectiles, new Rectangle(tempDrawXIcon, tempDrawYIcon, (int)(fontB.MeasureString(theLabel).Y * MooSettings.DisplayMultiplierReverse), (int)(fontB.MeasureString(theLabel).Y * MooSettings.DisplayMultiplierReverse)), new Rectangle(0, 192, 64, 64), Color.White);

                    tsb.DrawString(fontB, theLabel, new Vector2(tempDrawX + (int)(fontB.MeasureString(theLabel).Y * MooSettings.DisplayMultiplierReverse) + 1, tempHeight + 1), tempColorAlt, 0, new Vector2(), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
                    tsb.DrawString(fontB, theLabel, new Vector2(tempDrawX + (int)(fontB.MeasureString(theLabel).Y * MooSettings.DisplayMultiplierReverse), tempHeight), tempColor, 0, new Vector2(), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);

                    // Both X positions move past the Buy icon and label, so the next button
                    // follows it.
                    tempDrawXIcon += (int)(fontB.MeasureString(theLabel).X * MooSettings.DisplayMultiplierReverse) + (int)(fontB.MeasureString(theLabel).Y * MooSettings.DisplayMultiplierReverse);
                    tempDrawX += (int)(fontB.MeasureString(theLabel).X * MooSettings.DisplayMultiplierReverse) + (int)(fontB.MeasureString(theLabel).Y * MooSettings.DisplayMultiplierReverse);
                }
                if (Main.errorQuit)
                {
                    theLabel = "Quit";
                }
                else
                {
                    theLabel = "Continue";
                }
                tsb.Draw(Main.textureProjectiles, new Rectangle(tempDrawXIcon, tempDrawYIcon, (int)(fontB.MeasureString(theLabel).Y * MooSettings.DisplayMultiplierReverse), (int)(fontB.MeasureString(theLabel).Y * MooSettings.DisplayMultiplierReverse)), new Rectangle(64, 192, 64, 64), Color.White);

                tsb.DrawString(fontB, theLabel, new Vector2(tempDrawX + (int)(fontB.MeasureString(theLabel).Y * MooSettings.DisplayMultiplierReverse) + 1, tempHeight + 1), tempColorAlt, 0, new Vector2(), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
                tsb.DrawString(fontB, theLabel, new Vector2(tempDrawX + (int)(fontB.MeasureString(theLabel).Y * MooSettings.DisplayMultiplierReverse), tempHeight), tempColor, 0, new Vector2(), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
            }
            /// <summary>
            /// Draws the current tip in a bordered box against the right edge of viewTitleSafeArea,
            /// 128 scaled pixels below its top and sized to the measured text.
            /// </summary>
            public static void drawMooTip(SpriteBatch tsb)
            {
                string theString = stringMooTip;
                SpriteFont fontA = Main.fontSmall;
                SpriteFont fontB = Main.fontMediumBold;
                Rectangle tipBox = new Rectangle(Main.viewTitleSafeArea.Right - (int)(MooSettings.DisplayMultiplierReverse * fontA.MeasureString(theString).X), Main.viewTitleSafeArea.Top + (int)(128 * MooSettings.DisplayMultiplierReverse), 
                    (int)(MooSettings.DisplayMultiplierReverse * fontA.MeasureString(theString).X), (int)(MooSettings.DisplayMultiplierReverse * fontA.MeasureString(theString).Y));
                Color tempColor = colorHighlight;
                Color tempColorAlt = colorHighlightShadow;            
                tsb.Draw(Main.texturePixel, new Rectangle(tipBox.X - 11, tipBox.Y - 11, tipBox.Width + 22, tipBox.Height + 22), Color.White);
                tsb.Draw(Main.texturePixel, new Rectangle(tipBox.X - 10, tipBox.Y - 10, tipBox.Width + 20, tipBox.Height + 20), Color.Black);
                tsb.DrawString(fontA, theString, new Vector2(tipBox.X, tipBox.Y), Color.White, 0, new Vector2(), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
            }
            /// <summary>
            /// Draws the menu for the current state. It updates each profile's control glyph and
            /// scrolls so the selected row fits, then draws a background and the profile text. Next
            /// comes either the picker or the header, message, special content and rows, and
            /// finally the four glyphs and, on main, the tip.
            /// </summary>
            public void Draw(SpriteBatch tsb, GameTime gameTime)
            {
                for (int i = 0; i < 4; i += 1)
                {
                    // Glyph sprites are created on first draw, one 64x64 cell for each of the four
                    // profiles.
                    if (MooSettings.menuPlayerControlSprites[i] == null)
                    {
                        MooSettings.menuPlayerControlSprites[i] = new Sprite(new Rectangle(0, 0, 64, 64), new Rectangle(0, 0, 64, 64), Main.textureProjectiles.Width, Main.textureProjectiles.Height);
                    }
                    // Each profile's assigned input picks one glyph animation; an input not listed
                    // keeps the previous animation.
                    if (MooSettings.MooProfiles[i].MooControlIndex == MooSettings.ControllerOptions.None)
                    {
                        MooSettings.menuPlayerControlSprites[i].currentAnimation = Sprite.Animations.glyphKeyNone;
                    }
                    else if (MooSettings.MooProfiles[i].MooControlIndex == MooSettings.ControllerOptions.FullKeyboard)
                    {
                        MooSettings.menuPlayerControlSprites[i].currentAnimation = Sprite.Animations.glyphKeyAll;
                    }
                    else if (MooSettings.MooProfiles[i].MooControlIndex == MooSettings.ControllerOptions.LeftKeyboard)
                    {
                        MooSettings.menuPlayerControlSprites[i].currentAnimation = Sprite.Animations.glyphKeyLeft;
                    }
                    else if (MooSettings.MooProfiles[i].MooControlIndex == MooSettings.ControllerOptions.RightKeyboard)
                    {
                        MooSettings.menuPlayerControlSprites[i].currentAnimation = Sprite.Animations.glyphKeyRight;
                    }
                    else if (MooSettings.MooProfiles[i].MooControlIndex == MooSettings.ControllerOptions.Gamepad1)
                    {
                        MooSettings.menuPlayerControlSprites[i].currentAnimation = Sprite.Animations.glyphGamepad1;
                    }
                    else if (MooSettings.MooProfiles[i].MooControlIndex == MooSettings.ControllerOptions.Gamepad2)
                    {
                        MooSettings.menuPlayerControlSprites[i].currentAnimation = Sprite.Animations.glyphGamepad2;
                    }
                    else if (MooSettings.MooProfiles[i].MooControlIndex == MooSettings.ControllerOptions.Gamepad3)
                    {
                        MooSettings.menuPlayerControlSprites[i].currentAnimation = Sprite.Animations.glyphGamepad3;
                    }
                    else if (MooSettings.MooProfiles[i].MooControlIndex == MooSettings.ControllerOptions.Gamepad4)
                    {
                        MooSettings.menuPlayerControlSprites[i].currentAnimation = Sprite.Animations.glyphGamepad4;
                    }
                }
                Color tempColor = Color.LightGray;
                int screenCenterWidth = 0;
                int tempY = 0;
                int options = 0;
                SpriteFont fontA = Main.fontMediumBold;
                SpriteFont fontB = Main.fontMedium;
                screenCenterWidth = Main.graphicsDeviceManager.GraphicsDevice.Viewport.Width / 2;            
                // A row is 1.25 times the font's line height at UI scale; the header spacing uses
                // the same rule with its own measured height.
                int normalSpacing = (int)(fontA.MeasureString(buildheader).Y * 1.25 * MooSettings.DisplayMultiplierReverse);
                int spacing = (int)(fontA.MeasureString("X").Y * 1.25 * MooSettings.DisplayMultiplierReverse);
                tempY = Main.viewTitleSafeArea.Top;
                int chosenRow = 0;            
                // Scrolling: tempY starts at the top, and for the selected row (counted from 1) it
                // moves up a row at a time until the header, that row and one more fit above the
                // bottom. Example: top 0, bottom 600, header 50, rows 40, selected row 14: 0 + 50
                // + 15 * 40 = 650 > 600, so two shifts bring tempY to -80 and the sum to 570.
                lock (optionsMain)
                {
                    foreach (KeyValuePair<string, string> entry in optionsMain)
                    {
                        if (entry.Key.IndexOf(whichmenu + "_") == 0)
                        {
                            options++;
                            if (entry.Key == selectedOption)
                            {
                                chosenRow = options;                            
                                while (tempY + (normalSpacing) + ((chosenRow + 1) * spacing) > Main.viewTitleSafeArea.Bottom)
                                {
                                    tempY -= spacing;
                                }
                            }
                        }
                    }
                }
                // The menu and paused states show the current splash slide, tinted to 100/255
                // grey; the end-of-round state and the pause menu darken the game with translucent
                // black instead.
                if (Main.currentGameState == Main.MooGameState.gameMenu || Main.currentGameState == Main.MooGameState.inGamePaused)
                {
                    int tempBackgroundWidth = (int)((double)Main.graphicsDeviceManager.GraphicsDevice.Viewport.Height / Main.textureSlides[Main.currentslide].Height * Main.textureSlides[Main.currentslide].Width);
                    int tempBackgroundX = Main.graphicsDeviceManager.GraphicsDevice.Viewport.Width / 2 - tempBackgroundWidth / 2;
                    tsb.Draw(Main.textureSlides[Main.currentslide], new Rectangle(tempBackgroundX, 0, tempBackgroundWidth, Main.graphicsDeviceManager.GraphicsDevice.Viewport.Height), new Color(100, 100, 100));
                }
                else if (Main.currentGameState == Main.MooGameState.inGameDecided || Main.boolPauseMenu)
                {
                    tsb.Draw(Main.texturePixel, new Rectangle(0, 0, tsb.GraphicsDevice.Viewport.Width, tsb.GraphicsDevice.Viewport.Height), new Color(0, 0, 0, 175));
                }

                // Profile text only appears once a controller is connected.
                if (Main.MooConsoleSettings.numControllers() > 0)
                {
                    this.DrawNerdPoints(tsb, gameTime);
                }

                // An open picker replaces the header and rows entirely; the control glyphs are
                // still drawn.
                if (keyboardWaitingState == KeyboardWaitingStates.selectInput)
                {
                    MooSettings.MooOption.draw(tsb, gameTime);  
                    
                }
                else
                {
                    string theHeaderString = buildheader;
                    if (Guide.IsTrialMode) theHeaderString = String.Format("{0} *TRIAL VERSION*", buildheader);

                    // When the list is scrolled, tempY is above the top and the header is skipped,
                    // but its height is still added so the rows keep their places.
                    if (tempY >= Main.viewTitleSafeArea.Top)
                    {
                        tsb.DrawString(fontA, theHeaderString, new Vector2(screenCenterWidth - (int)(fontA.MeasureString(theHeaderString).X * 0.5 * MooSettings.DisplayMultiplierReverse) + 1, tempY + 1), Color.Black, 0, new Vector2(0, 0), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
                        tsb.DrawString(fontA, theHeaderString, new Vector2(screenCenterWidth - (int)(fontA.MeasureString(theHeaderString).X * 0.5 * MooSettings.DisplayMultiplierReverse), tempY), tempColor, 0, new Vector2(0, 0), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
                        
                    }
                    
                    tempY += (int)(fontA.MeasureString(theHeaderString).Y * 1.25 * MooSettings.DisplayMultiplierReverse);
                    if (menuMessage.Length > 0)
                    {
                        tsb.DrawString(fontA, menuMessage, new Vector2(screenCenterWidth - (int)(fontA.MeasureString(menuMessage).X * 0.5 * MooSettings.DisplayMultiplierReverse) + 1, tempY + 1), Color.Black, 0, new Vector2(0, 0), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
                        tsb.DrawString(fontA, menuMessage, new Vector2(screenCenterWidth - (int)(fontA.MeasureString(menuMessage).X * 0.5 * MooSettings.DisplayMultiplierReverse), tempY), tempColor, 0, new Vector2(0, 0), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
                        tempY += (int)(fontA.MeasureString(menuMessage).Y * 1.25 * MooSettings.DisplayMultiplierReverse);
                        // A quarter line of gap follows the message block.
                        tempY += (int)(fontA.MeasureString("X").Y * 0.25 * MooSettings.DisplayMultiplierReverse);
                    }

                    if (whichmenu == "credits" || whichmenu == "stats")
                    {
                        SpriteFont tempFont = Main.fontSmall;
                        // Credits and stats scroll up at 100 unscaled units per second, restarting
                        // from below the screen once the whole text has passed the top.
                        creditsYposition -= 100 * (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (creditsYposition + tempFont.MeasureString(creditsContent).Y <= 0)
                        {
                            creditsYposition = Main.graphicsDeviceManager.PreferredBackBufferHeight / MooSettings.DisplayMultiplierReverse;
                        }
                        // Horizontally centred on the back-buffer width at UI scale.
                        tsb.DrawString(tempFont, creditsContent, new Vector2(Main.graphicsDeviceManager.PreferredBackBufferWidth / 2 - tempFont.MeasureString(creditsContent).X / 2 * MooSettings.DisplayMultiplierReverse, creditsYposition * MooSettings.DisplayMultiplierReverse), tempColor, 0, new Vector2(0, 0), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
                    }
                    else if (whichmenu == "help")
                    {
                        // Help shows the controls slide (index 3), scaled to the viewport height
                        // and centred, behind the rows.
                        int tempBackgroundWidth = (int)((double)Main.graphicsDeviceManager.GraphicsDevice.Viewport.Height / Main.textureSlides[3].Height * Main.textureSlides[3].Width);
                        int tempBackgroundX = Main.graphicsDeviceManager.GraphicsDevice.Viewport.Width / 2 - tempBackgroundWidth / 2;
                        tsb.Draw(Main.textureSlides[3], new Rectangle(tempBackgroundX, 0, tempBackgroundWidth, Main.graphicsDeviceManager.GraphicsDevice.Viewport.Height), Color.White);
                    }
                    lock (optionsMain)
                    {
                        foreach (KeyValuePair<string, string> entry in optionsMain)
                        {
                            // Hidden rows are not drawn and take no vertical space.
                            if (!SkipOptions.Contains(entry.Key))
                            {
                                // Same profile index parsing as Update, done per row so that each
                                // per-player row shows its own profile's values.
                                int tempindex = 0;
                                if (entry.Key.Split('_').Length > 2)
                                {
                                    tempindex = int.Parse(entry.Key.Split('_')[2]);
                                }
                                if (entry.Key.IndexOf(whichmenu + "_") == 0)
                                {
                                    Color tempColorNew = tempColor;
                                    Color tempColorNewForeground = tempColor;
                                    Color tempColorNewBackground = Color.Black;
                                    Color tempColorNewBackgroundAlt = Color.Black;
                                    // Only rows fully inside viewTitleSafeArea are drawn. A row
                                    // within one row of the top, or within two rows of the bottom,
                                    // is drawn as a rotated arrow character instead of its option,
                                    // showing that the list goes on.
                                    if (tempY >= Main.viewTitleSafeArea.Top && tempY + spacing <= Main.viewTitleSafeArea.Bottom)
                                    {
                                        if (tempY - spacing < Main.viewTitleSafeArea.Top)
                                        {
                                            int tempX1 = screenCenterWidth - (int)(fontA.MeasureString("<").X / 2 * MooSettings.DisplayMultiplierReverse);
                                            Vector2 tempOrigin1 = new Vector2(fontA.MeasureString("<").X * MooSettings.DisplayMultiplierReverse / 2, fontA.MeasureString("<").Y * MooSettings.DisplayMultiplierReverse / 2);
                                            tsb.DrawString(fontA, "<", new Vector2(tempX1 + 1 + tempOrigin1.X, tempY + 1 + tempOrigin1.Y), tempColorNewBackgroundAlt, MathHelper.ToRadians(90), tempOrigin1, MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
                                            tsb.DrawString(fontA, "<", new Vector2(tempX1 + tempOrigin1.X, tempY + tempOrigin1.Y), tempColorNewForeground, MathHelper.ToRadians(90), tempOrigin1, MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
                                        }
                                        else if (tempY + (spacing * 2) > Main.viewTitleSafeArea.Bottom)
                                        {
                                            int tempX1 = screenCenterWidth - (int)(fontA.MeasureString("<").X / 2 * MooSettings.DisplayMultiplierReverse);
                                            Vector2 tempOrigin1 = new Vector2(fontA.MeasureString("<").X * MooSettings.DisplayMultiplierReverse / 2, fontA.MeasureString("<").Y * MooSettings.DisplayMultiplierReverse / 2);
                                            tsb.DrawString(fontA, ">", new Vector2(tempX1 + 1 + tempOrigin1.X, tempY + 1 + tempOrigin1.Y), tempColorNewBackgroundAlt, MathHelper.ToRadians(90), tempOrigin1, MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
                                            tsb.DrawString(fontA, ">", new Vector2(tempX1 + tempOrigin1.X, tempY + tempOrigin1.Y), tempColorNewForeground, MathHelper.ToRadians(90), tempOrigin1, MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
                                        }
                                        else
                                        {
                                            // In text input the highlight colours the value being
                                            // typed; otherwise it colours the option's label.
                                            if (entry.Key == selectedOption)
                                            {
                                                if (keyboardWaitingState == KeyboardWaitingStates.textInput)
                                                {
                                                    tempColorNew = colorHighlight;
                                                    tempColorNewBackground = colorHighlightShadow;
                                                }
                                                else
                                                {
                                                    tempColorNewForeground = colorHighlight;
                                                    tempColorNewBackgroundAlt = colorHighlightShadow;
                                                }
                                                if (selectedOption == "pause_endround" && !Main.theGame.boolIsServer)
                                                {
                                                    tempColorNewForeground = tempColorNew = colorDisabled;
                                                    tempColorNewBackgroundAlt = tempColorNewBackground = colorDisabledShadow;
                                                }
                                            }
                                            // *UNDEFINED* marks a row with no value: rows that
                                            // keep it are drawn as centred buttons, and the rest
                                            // as label and value pairs.
                                            string theString = "*UNDEFINED*";
                                            switch (entry.Key)
                                            {
                                                case "main_playername":
                                                    if (entry.Key == selectedOption && keyboardWaitingState == KeyboardWaitingStates.textInput)
                                                    {
                                                        theString = textbuffer.ToString() + "_";
                                                    }
                                                    else
                                                    {
                                                        theString = MooSettings.playerName.ToString();
                                                    }
                                                    break;
                                                case "login_username":
                                                    if (entry.Key == selectedOption && keyboardWaitingState == KeyboardWaitingStates.textInput)
                                                    {
                                                        theString = textbuffer.ToString() + "_";
                                                    }
                                                    else
                                                    {
                                                        theString = MooSettings.stringUsername.ToString();
                                                    }
                                                    break;
                                                case "newmulti_systemlink":
                                                case "search_systemlink":
                                                    if (MooSettings.boolEnableSystemLink)
                                                    {
                                                        theString = "System Link";
                                                    }
                                                    else
                                                    {
                                                        theString = "XBOX Live";
                                                    }
                                                    break;
                                                case "newmulti_minimumplayers":
                                                case "currentgame_minimumplayers":
                                                    theString = MooSettings.numMinimumPlayers.ToString();
                                                    break;
                                                case "newmulti_maximumplayers":
                                                    theString = MooSettings.numMaxPlayers.ToString();
                                                    break;
                                                case "login_password":
                                                    theString = "";
                                                    if (entry.Key == selectedOption && keyboardWaitingState == KeyboardWaitingStates.textInput)
                                                    {
                                                        // Passwords show one asterisk per character, with an
                                                        // underscore cursor while being typed; the
                                                        // characters themselves are never drawn.
                                                        int barcount = 0;
                                                        while (barcount < textbuffer.ToString().Length)
                                                        {
                                                            theString += "*";
                                                            barcount++;
                                                        }
                                                        theString += "_";
                                                    }
                                                    else
                                                    {
                                                        for (int c = 0; c < MooSettings.stringPassword.ToString().Length; c++)
                                                        {
                                                            theString += "*";
                                                        }
                                                    }
                                                    break;
                                                case "newaccount_username":
                                                    if (entry.Key == selectedOption && keyboardWaitingState == KeyboardWaitingStates.textInput)
                                                    {
                                                        theString = newAccountUsername.ToString() + "_";
                                                    }
                                                    else
                                                    {
                                                        theString = newAccountUsername.ToString();
                                                    }
                                                    break;
                                                case "options_playermodel_0":
                                                case "options_playermodel_1":
                                                case "options_playermodel_2":
                                                case "options_playermodel_3":
                                                    // Names come from the picker's lists, indexed by the
                                                    // profile's stored model or perk.
                                                    theString = MooSettings.MooOption.selectPlayerModels[(int)MooSettings.MooProfiles[tempindex].playerModel].name;

                                                        break;
                                                case "options_playerperk_0":
                                                case "options_playerperk_1":
                                                case "options_playerperk_2":
                                                case "options_playerperk_3":
                                                    theString = MooSettings.MooOption.selectPerks[MooSettings.MooProfiles[tempindex].playerPerk].name;
                                                    break;
                                                case "newaccount_email":
                                                    if (entry.Key == selectedOption && keyboardWaitingState == KeyboardWaitingStates.textInput)
                                                    {
                                                        theString = newEmail.ToString() + "_";
                                                    }
                                                    else
                                                    {
                                                        theString = newEmail.ToString();
                                                    }
                                                    break;
                                                case "newaccount_password":
                                                    theString = "";
                                                    if (entry.Key == selectedOption && keyboardWaitingState == KeyboardWaitingStates.textInput)
                                                    {
                                                        int barcount = 0;
                                                        while (barcount < textbuffer.ToString().Length)
                                                        {
                                                            theString += "*";
                                                            barcount++;
                                                        }
                                                        theString += "_";
                                                    }
                                                    else
                                                    {
                                                        for (int c = 0; c < newAccountPassword.ToString().Length; c++)
                                                        {
                                                            theString += "*";
                                                        }
                                                    }
                                                    break;
                                                case "newaccount_retypepassword":
                                                    theString = "";
                                                    if (entry.Key == selectedOption && keyboardWaitingState == KeyboardWaitingStates.textInput)
                                                    {
                                                        int barcount = 0;
                                                        while (barcount < textbuffer.ToString().Length)
                                                        {
                                                            theString += "*";
                                                            barcount++;
                                                        }
                                                        theString += "_";
                                                    }
                                                    else
                                                    {
                                                        for (int c = 0; c < newAccountRetypePassword.ToString().Length; c++)
                                                        {
                                                            theString += "*";
                                                        }
                                                    }
                                                    break;
                                                case "main_playergender":
                                                    if (MooSettings.boolIsMale)
                                                    {
                                                        theString = "Male";
                                                    }
                                                    else
                                                    {
                                                        theString = "Female";
                                                    }
                                                    break;
                                                case "options_workmode":
                                                    theString = MooSettings.boolIsWorkMode.ToString();
                                                    break;
                                                case "options_workcolor":
                                                    theString = "< " + MooSettings.VeilColor.A.ToString() + " >";
                                                    break;
                                                case "options_fullscreen":
                                                    theString = MooSettings.boolIsFullscreen.ToString();
                                                    break;
                                                case "options_screensize":
                                                    theString = "";
                                                    // Arrows appear only on the sides where screenSize
                                                    // can still move, matching the bounds in Update; the
                                                    // numbers come from the enum name split on 'x', as
                                                    // in checkResolutions.
                                                    if (MooSettings.screenSize != 0) theString += "< ";
                                                    theString += MooSettings.screenSize.ToString().Split('x')[1] + " X " + MooSettings.screenSize.ToString().Split('x')[2];
                                                    if (Main.boolResolutionFail) theString += " (FAIL!)";
                                                    if (MooSettings.screenSize != MooSettings.ScreenSizes.x1920x1200) theString += " >";
                                                    break;
                                                case "options_hitboxes":
                                                    theString = MooSettings.boolDebugBoxes.ToString();
                                                    break;
                                                case "options_pews":
                                                    theString = MooSettings.boolPews.ToString();
                                                    break;
                                                case "newmulti_fraglimit":
                                                case "currentgame_fraglimit":
                                                    theString = MooSettings.scoreLimit.ToString();
                                                    break;
                                                case "newmulti_teamlimit":
                                                case "currentgame_teamlimit":
                                                    theString = MooSettings.scoreLimitTeam.ToString();
                                                    break;
                                                case "newsingle_announce":
                                                case "newmulti_announce":
                                                case "currentgame_announce":
                                                    theString = MooSettings.boolAnnounce.ToString();
                                                    break;
                                                case "newmulti_botskill":
                                                case "currentgame_botskill":
                                                    theString = MooSettings.botSkill.ToString();
                                                    break;
                                                case "newmulti_friendlyfire":
                                                case "newsingle_friendlyfire":
                                                case "currentgame_friendlyfire":
                                                    theString = MooSettings.boolFriendlyFire.ToString();
                                                    break;
                                                
                                                case "newmulti_port":
                                                    if (entry.Key == selectedOption && keyboardWaitingState == KeyboardWaitingStates.textInput)
                                                    {
                                                        theString = textbuffer.ToString() + "_";
                                                    }
                                                    else
                                                    {
                                                        theString = MooSettings.gameAddress.Split(':')[1].ToString();
                                                    }
                                                    break;
                                                case "newmulti_map":
                                                case "currentgame_map":
                                                    theString = MooSettings.MooOption.selectLevels[MooSettings.selectedMap].name;
                                                    break;
                                                case "newmulti_gametype":
                                                case "currentgame_gametype":
                                                    theString = MooSettings.MooOption.selectGameTypes[(int)MooSettings.gameType].name;
                                                    break;
                                                case "options_volumesound":
                                                    // Volume is drawn as a bar from the health textures:
                                                    // the lit part is the first volume/10 of the top
                                                    // texture, tinted lime, and the rest is the matching
                                                    // part of the base texture in grey. Example: volume
                                                    // 7 with a 200 px texture gives 140 px lit and 60 px
                                                    // grey, before scaling by DisplayMultiplier.
                                                    tsb.Draw(Main.textureHealthBottom, new Rectangle(screenCenterWidth + (int)((double)Main.textureHealthBottom.Width * (MooSettings.volumeSound / 10) * (double)MooSettings.DisplayMultiplier), tempY - (int)(30 * MooSettings.DisplayMultiplierReverse),
                                                        (int)((double)(Main.textureHealthBottom.Width - (int)((double)Main.textureHealthBottom.Width * (MooSettings.volumeSound / 10))) * (double)MooSettings.DisplayMultiplier),
                                                        (int)((double)Main.textureHealthBottom.Height * (double)MooSettings.DisplayMultiplier)),                                                                                                                            
                                                        new Rectangle((int)((double)Main.textureHealthBottom.Width * (MooSettings.volumeSound / 10)), 0,
                                                        Main.textureHealthBottom.Width - (int)((double)Main.textureHealthBottom.Width * (MooSettings.volumeSound / 10)), Main.textureHealthBottom.Height),
                                                        new Color(150,150,150,200));

                                                    tsb.Draw(Main.textureHealthTop, new Rectangle(screenCenterWidth, tempY - (int)(30 * MooSettings.DisplayMultiplierReverse),
                                                        (int)((double)Main.textureHealthTop.Width * (MooSettings.volumeSound / 10) * (double)MooSettings.DisplayMultiplier),
                                                        (int)((double)Main.textureHealthTop.Height * (double)MooSettings.DisplayMultiplier)), new Rectangle(0, 0,
                                                        (int)((double)Main.textureHealthTop.Width * (MooSettings.volumeSound / 10)), Main.textureHealthTop.Height),
                                                        Color.Lime);


                                                    // An empty value keeps the label-and-value layout
                                                    // but draws no text.
                                                    theString = "";
                                                    break;
                                                case "options_volumemusic":
                                                    tsb.Draw(Main.textureHealthBottom, new Rectangle(screenCenterWidth + (int)((double)Main.textureHealthBottom.Width * (MooSettings.volumeMusic / 10) * (double)MooSettings.DisplayMultiplier), tempY - (int)(30 * MooSettings.DisplayMultiplierReverse),
                                                        (int)((double)(Main.textureHealthBottom.Width - (int)((double)Main.textureHealthBottom.Width * (MooSettings.volumeMusic / 10))) * (double)MooSettings.DisplayMultiplier),
                                                        (int)((double)Main.textureHealthBottom.Height * (double)MooSettings.DisplayMultiplier)),
                                                        new Rectangle((int)((double)Main.textureHealthBottom.Width * (MooSettings.volumeMusic / 10)), 0,
                                                        Main.textureHealthBottom.Width - (int)((double)Main.textureHealthBottom.Width * (MooSettings.volumeMusic / 10)), Main.textureHealthBottom.Height),
                                                        new Color(150, 150, 150, 200));

                                                    tsb.Draw(Main.textureHealthTop, new Rectangle(screenCenterWidth, tempY - (int)(30 * MooSettings.DisplayMultiplierReverse),
                                                        (int)((double)Main.textureHealthTop.Width * (MooSettings.volumeMusic / 10) * (double)MooSettings.DisplayMultiplier),
                                                        (int)((double)Main.textureHealthTop.Height * (double)MooSettings.DisplayMultiplier)), new Rectangle(0, 0,
                                                        (int)((double)Main.textureHealthTop.Width * (MooSettings.volumeMusic / 10)), Main.textureHealthTop.Height),
                                                        Color.Lime);
                                                    theString = "";
                                                    break;
                                            }
                                            int tempDrawX = 0;
                                            if (theString != "*UNDEFINED*")
                                            {
                                                // Booleans print as True or False through ToString
                                                // and are shown as On and Off.
                                                if (theString == "True")
                                                {
                                                    theString = "On";
                                                }
                                                else if (theString == "False")
                                                {
                                                    theString = "Off";
                                                }
                                                // The label ends at the screen centre, and the value
                                                // starts one space width to the right of it.
                                                tempDrawX = screenCenterWidth - (int)(fontA.MeasureString(entry.Value).X * MooSettings.DisplayMultiplierReverse);
                                                tsb.DrawString(fontB, theString, new Vector2(screenCenterWidth + 1 + (int)fontA.MeasureString(" ").X * MooSettings.DisplayMultiplierReverse, tempY + 1), tempColorNewBackground, 0, new Vector2(0, 0), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
                                                tsb.DrawString(fontB, theString, new Vector2(screenCenterWidth + (int)fontA.MeasureString(" ").X * MooSettings.DisplayMultiplierReverse, tempY), tempColorNew, 0, new Vector2(0, 0), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
                                            }
                                            else
                                            {
                                                // Buttons centre the label over a stretched middle
                                                // cell from the projectile sheet's row at Y 128,
                                                // with a square cell on each side.
                                                tempDrawX = screenCenterWidth - (int)(fontA.MeasureString(entry.Value).X / 2 * MooSettings.DisplayMultiplierReverse);
                                                int tempDrawXIcon = screenCenterWidth - (int)(fontA.MeasureString(entry.Value).X / 2 * MooSettings.DisplayMultiplierReverse) - (int)(5 * MooSettings.DisplayMultiplierReverse);
                                                int tempDrawYIcon = tempY;
                                                tsb.Draw(Main.textureProjectiles, new Rectangle(tempDrawXIcon, tempDrawYIcon, (int)((fontA.MeasureString(entry.Value).X + 10) * MooSettings.DisplayMultiplierReverse), (int)(fontA.MeasureString(entry.Value).Y * MooSettings.DisplayMultiplierReverse)), new Rectangle(256, 128, 64, 64), Color.White);

                                                tempDrawXIcon -= (int)(fontA.MeasureString(entry.Value).Y * MooSettings.DisplayMultiplierReverse);
                                                tsb.Draw(Main.textureProjectiles, new Rectangle(tempDrawXIcon, tempDrawYIcon, (int)(fontA.MeasureString(entry.Value).Y * MooSettings.DisplayMultiplierReverse), (int)(fontA.MeasureString(entry.Value).Y * MooSettings.DisplayMultiplierReverse)), new Rectangle(192, 128, 64, 64), Color.White);

                                                tempDrawXIcon += (int)(fontA.MeasureString(entry.Value).Y * MooSettings.DisplayMultiplierReverse) + (int)((fontA.MeasureString(entry.Value).X + 10) * MooSettings.DisplayMultiplierReverse);
                                                tsb.Draw(Main.textureProjectiles, new Rectangle(tempDrawXIcon, tempDrawYIcon, (int)(fontA.MeasureString(entry.Value).Y * MooSettings.DisplayMultiplierReverse), (int)(fontA.MeasureString(entry.Value).Y * MooSettings.DisplayMultiplierReverse)), new Rectangle(320, 128, 64, 64), Color.White);
                                            }
                                            tsb.DrawString(fontA, entry.Value, new Vector2(tempDrawX + 1, tempY + 1), tempColorNewBackgroundAlt, 0, new Vector2(0, 0), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
                                            tsb.DrawString(fontA, entry.Value, new Vector2(tempDrawX, tempY), tempColorNewForeground, 0, new Vector2(0, 0), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
                                        }
                                    }
                                    // Every row of the current page that is not hidden advances
                                    // tempY by one row height, whether drawn or not, so clipped
                                    // rows still take their space.
                                    tempY += (int)(fontA.MeasureString("X").Y * 1.25 * MooSettings.DisplayMultiplierReverse);
                                }
                            }
                        }
                    }
                    
                     
                        // Four glyph slots, one per profile, sit in a row ending at the right edge
                        // of viewTitleSafeArea, each 64 scaled pixels wide.
                        tsb.Draw(Main.textureProjectiles, new Rectangle((int)(Main.viewTitleSafeArea.Right - 256 * MooSettings.DisplayMultiplierReverse), Main.viewTitleSafeArea.Top, (int)(64 * MooSettings.DisplayMultiplierReverse), (int)(64 * MooSettings.DisplayMultiplierReverse)), MooSettings.menuPlayerControlSprites[0].Source, Color.White);
                        tsb.Draw(Main.textureProjectiles, new Rectangle((int)(Main.viewTitleSafeArea.Right - 192 * MooSettings.DisplayMultiplierReverse), Main.viewTitleSafeArea.Top, (int)(64 * MooSettings.DisplayMultiplierReverse), (int)(64 * MooSettings.DisplayMultiplierReverse)), MooSettings.menuPlayerControlSprites[1].Source, Color.White);
                        tsb.Draw(Main.textureProjectiles, new Rectangle((int)(Main.viewTitleSafeArea.Right - 128 * MooSettings.DisplayMultiplierReverse), Main.viewTitleSafeArea.Top, (int)(64 * MooSettings.DisplayMultiplierReverse), (int)(64 * MooSettings.DisplayMultiplierReverse)), MooSettings.menuPlayerControlSprites[2].Source, Color.White);
                        tsb.Draw(Main.textureProjectiles, new Rectangle((int)(Main.viewTitleSafeArea.Right - 64 * MooSettings.DisplayMultiplierReverse), Main.viewTitleSafeArea.Top, (int)(64 * MooSettings.DisplayMultiplierReverse), (int)(64 * MooSettings.DisplayMultiplierReverse)), MooSettings.menuPlayerControlSprites[3].Source, Color.White);

                        // The tip box is only drawn on the main page.
                        if (whichmenu == "main")
                        {
                            drawMooTip(tsb);
                        }
                    
                }
            }

        }
    }
}
