using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace MooXna.Tests
{
    [Collection("game")]
    public class StartTests
    {
        private readonly GameFixture fixture;

        public StartTests(GameFixture fixture)
        {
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
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(fixture.StorageFolder, "AMMO", "settings.xml")));
        }
    }
}
