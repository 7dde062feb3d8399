/*
 * Tests of start-up and the menus: sign-in, trial mode, the refused purchase, settings that
 * survive saving and loading, and menu actions. Each test joins the keyboard player itself. Menu
 * actions go through Select, which fakes an Enter press and runs the menu's own Update inside
 * fixture.Run. Any menu or error state a test changes is put back in a finally block or with
 * clearError, so later tests start from the main menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MooXna.Tests
{
    [Collection("game")]
    public class StartTests
    {
        private readonly GameFixture fixture;

        public StartTests(GameFixture fixture)
        {
            // Unlike the other test classes, nothing is joined here. Each test calls
            // JoinKeyboardPlayer itself, and the first test checks what that call leaves behind.
            this.fixture = fixture;
        }

        [Fact]
        public void KeyboardPlayerSignsInAndReachesTheMainMenuAsTrial()
        {
            fixture.JoinKeyboardPlayer();

            Assert.Equal("Tester", Gamer.SignedInGamers[PlayerIndex.One].Gamertag);
            Assert.True(Main.MooConsoleSettings.boolStorageConnected);
            Assert.Equal(Main.MooGameState.gameMenu, Main.currentGameState);
            Assert.Equal("main", Main.MooMenu.whichmenu);
            Assert.True(Guide.IsTrialMode);
        }

        [Fact]
        public void BuyingIsRefusedForAnOfflineProfileAndTheGameStaysATrial()
        {
            fixture.JoinKeyboardPlayer();

            // The keyboard profile is offline, so opening the marketplace ends in the error
            // waiting state. The game stays a trial, and the error is cleared afterwards.
            fixture.Run(() => Main.MooConsoleSettings.popMarketplace(PlayerIndex.One));

            Assert.Equal(Main.MooMenu.KeyboardWaitingStates.error, Main.MooMenu.keyboardWaitingState);
            Assert.True(Guide.IsTrialMode);
            fixture.Run(() => Main.MooMenu.clearError());
        }

        [Fact]
        public void PlayerSettingsSurviveSaveAndLoad()
        {
            fixture.JoinKeyboardPlayer();
            fixture.Run(() =>
            {
                // Values are set, saved, then changed to other values and loaded, so the asserts
                // only pass if load restored the saved ones.
                MooSettings.volumeMusic = 3;
                MooSettings.boolPews = false;
                MooSettings.MooProfiles[0].playerModel = MooSettings.PlayerModels.Wombat;
                MooSettings.save();
                MooSettings.volumeMusic = 9;
                MooSettings.boolPews = true;
                MooSettings.MooProfiles[0].playerModel = MooSettings.PlayerModels.Agent_MOO;

                MooSettings.load();
            });

            Assert.Equal(3, MooSettings.volumeMusic);
            Assert.False(MooSettings.boolPews);
            Assert.Equal(MooSettings.PlayerModels.Wombat, MooSettings.MooProfiles[0].playerModel);
            // The settings are stored as AMMO/settings.xml under the fixture's storage folder.
            string settingsFile = System.IO.Path.Combine(fixture.StorageFolder, "AMMO", "settings.xml");
            Assert.True(System.IO.File.Exists(settingsFile));

            // A cut-off file keeps the settings in place instead of stopping the game.
            System.IO.File.WriteAllText(settingsFile, "<?xml version=\"1.0\" encoding=\"utf-8\"?><gameSettings><volumeMusic>5</volu");
            // Loading the truncated file leaves volumeMusic at the 3 already loaded. Saving again
            // writes a complete file back for later tests.
            fixture.Run(() => MooSettings.load());
            Assert.Equal(3, MooSettings.volumeMusic);
            fixture.Run(() => MooSettings.save());
        }

        /// <summary>Selects a menu entry with Enter, through the menu's own update.</summary>
        private static void Select(string option)
        {
            // An empty previous keyboard state and a current state holding Enter make this update
            // see a new press. The elapsed keystroke time is set before Update reads it.
            Main.MooMenu.selectedOption = option;
            Main.elapsedKeystrokeMS = 300;
            Main.previousKeyboardState = new KeyboardState();
            Main.currentKeyboardState = new KeyboardState(Keys.Enter);
            Main.theMenu.Update(new GameTime(), MooSettings.MooProfiles[0]);
        }

        [Fact]
        public void CreditsShowTheCreditsFileAndStatsShowThePlayersStats()
        {
            fixture.JoinKeyboardPlayer();
            string credits = null, stats = null;
            fixture.Run(() =>
            {
                try
                {
                    // The credits are opened, closed with credits_back and then the stats are
                    // opened. After each opening, the current menu name and its content are
                    // recorded.
                    Select("info_credits");
                    credits = Main.MooMenu.whichmenu + ":" + Main.MooMenu.creditsContent;
                    Select("credits_back");
                    Select("info_stats");
                    stats = Main.MooMenu.whichmenu + ":" + Main.MooMenu.creditsContent;
                }
                finally
                {
                    // Put back even when a step fails, so later tests are not left in the credits
                    // or stats menu.
                    Main.MooMenu.whichmenu = "main";
                }
            });

            // The credits menu shows the text of credits.txt unchanged, and the stats menu
            // includes a Kills line with the current kill count.
            Assert.Equal("credits:" + System.IO.File.ReadAllText("credits.txt"), credits);
            Assert.StartsWith("stats:", stats);
            Assert.Contains("\nKills:    " + MooSettings.Stat.stats[(int)MooSettings.StatType.Kills].value, stats);
        }

        [Fact]
        public void ExitInTheTrialShowsTheUpsellWhoseQuitExitsTheGame()
        {
            fixture.JoinKeyboardPlayer();
            bool quitOffered = false;
            Main.MooMenu.KeyboardWaitingStates prompt = Main.MooMenu.KeyboardWaitingStates.none;
            Main.MooGameState afterQuit = Main.MooGameState.gameMenu;
            fixture.Run(() =>
            {
                try
                {
                    // Choosing exit in the trial raises the error prompt with errorQuit set.
                    // Clearing that prompt then moves the game to the exiting state.
                    Select("main_exit");
                    prompt = Main.MooMenu.keyboardWaitingState;
                    quitOffered = Main.errorQuit;
                    Main.MooMenu.clearError();
                    afterQuit = Main.currentGameState;
                }
                finally
                {
                    // Back to the menu before the next frame, which would otherwise exit the game.
                    Main.currentGameState = Main.MooGameState.gameMenu;
                    Main.errorQuit = false;
                    Main.MooMenu.clearError();
                }
            });

            Assert.Equal(Main.MooMenu.KeyboardWaitingStates.error, prompt);
            Assert.True(quitOffered);
            Assert.Equal(Main.MooGameState.exiting, afterQuit);
        }
    }
}
