/*
 * Tests of match rules and round flow, run against one shared running game through the collection
 * fixture. Most tests host a system-link match with Host. They then change player or level state
 * inside fixture.Run, step whole frames with fixture.Frames, and read the static game state. Each
 * test puts back the static settings it changed and calls LeaveMatch in a finally block, so later
 * tests in the collection do not inherit the match or the changed values. The last three tests
 * call the rule methods directly on a RulesGame with bots from Bots, without hosting anything.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using MooXna.MooNet;
using Xunit;

namespace MooXna.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share the fixture and never run in parallel. These tests need
    /// that, because they all read and write the same static Main, MooGame and MooSettings state.
    /// </summary>
    [Collection("game")]
    public class MatchTests
    {
        private readonly GameFixture fixture;

        public MatchTests(GameFixture fixture)
        {
            this.fixture = fixture;
            // xUnit builds a new instance for every test, so each test starts with the keyboard
            // player joined. StartTests shows that this leaves gamer "Tester" signed in at
            // PlayerIndex.One.
            fixture.JoinKeyboardPlayer();
        }

        /// <summary>
        /// The settings are written before the server is built inside Run, and Frames(2) lets the
        /// match run before anything is asserted. With the one keyboard player, minimumPlayers 3
        /// gives two bots and 2 gives one, as BotsFillToTheMinimumAndLeaveWhenItDrops shows for 4.
        /// </summary>
        private void Host(MooSettings.GameTypes type, int minimumPlayers)
        {
            MooSettings.boolEnableSystemLink = true;
            MooSettings.gameType = type;
            MooSettings.selectedMap = 0;
            MooSettings.numMinimumPlayers = minimumPlayers;
            fixture.Run(() =>
            {
                Main.currentGameState = Main.MooGameState.inGame;
                Main.theGame = new MooGameServer();
            });
            fixture.Frames(2);
        }

        [Fact]
        public void RoundEndsAtTheScoreLimitAndTheNextMapStarts()
        {
            // Set before Host so that a score of 100 reaches the limit. The finally block puts it
            // back to 1000.
            MooSettings.scoreLimit = 100;
            Host(MooSettings.GameTypes.Free_For_All, 3);
            try
            {
                Player bot = MooGame.playerDictionary.Values.First(p => p.playerType == MooSettings.PlayerTypes.Bot);
                // The bot's score is changed inside Run, and the next frame is the one that
                // decides the round.
                fixture.Run(() => bot.score = 100);
                fixture.Frames(1);

                Assert.Equal(Main.MooGameState.inGameDecided, Main.currentGameState);
                // Host started on map 0, so deciding the round has moved the selection on by one.
                Assert.Equal(1, MooSettings.selectedMap);
                Assert.Contains(MooGame.currentMessages, m => m.text == bot.name + " wins!");

                // Clearing the delay lets the very next frame start the new game instead of
                // waiting it out.
                fixture.Run(() => Main.theGame.delayNewGame = 0);
                fixture.Frames(1);

                Assert.Equal(Main.MooGameState.inGame, Main.currentGameState);
                // The loaded level is rebuilt as "palette:map" and must match entry 1 of the
                // multiplayer list, the map chosen when the round ended.
                Assert.Equal(Main.listMultiPlayerLevels[1], Main.theGame.currentLevel.palleteName + ":" + Main.theGame.currentLevel.mapName);
                Assert.All(MooGame.playerDictionary.Values, p => Assert.Equal(0, p.score));
            }
            finally
            {
                MooSettings.scoreLimit = 1000;
                fixture.LeaveMatch();
            }
        }

        [Fact]
        public void ACoopRoundEndStaysOnTheOnlyCoopLevel()
        {
            Host(MooSettings.GameTypes.Coop, 2);
            try
            {
                // The round is decided by setting the state directly instead of reaching a score.
                // LevelComesFromTheListOfTheGameTypeAndWraps shows that Coop always takes entry 0
                // of the single-player list.
                fixture.Run(() => Main.currentGameState = Main.MooGameState.inGameDecided);

                Assert.Equal(0, MooSettings.selectedMap);
            }
            finally
            {
                fixture.LeaveMatch();
            }
        }

        [Fact]
        public void ARespawnedMooHoleKeepsItsTypeAndItsPartner()
        {
            Host(MooSettings.GameTypes.Free_For_All, 2);
            try
            {
                fixture.Run(() =>
                {
                    // Two holes are added, and the test asserts from the first one that each keeps
                    // a partner in destinationHazard.
                    MooHazard.add(new Vector2(1, 1), MooHazard.hazardType.mooHole, 0, Sprite.Directions.Up);
                    MooHazard.add(new Vector2(3, 1), MooHazard.hazardType.mooHole, 0, Sprite.Directions.Up);
                    MooHazard hole = MooHazard.hazards.Values.First();
                    // Twenty rounds of triggering the hole and then advancing it by 31 check that
                    // type, partner and Active state come back after each one, not just after the
                    // first.
                    for (int i = 0; i < 20; i++)
                    {
                        hole.doEffect(null);
                        hole.Update(31);

                        Assert.Equal(MooEntity.LifeState.Active, hole.currentLife);
                        Assert.Equal(MooHazard.hazardType.mooHole, hole.type);
                        Assert.NotNull(hole.destinationHazard);
                    }
                });
            }
            finally
            {
                fixture.LeaveMatch();
            }
        }

        [Fact]
        public void FallingOutOfTheMapKillsAPlayerButAnInvulnerableOneOnlyBounces()
        {
            Host(MooSettings.GameTypes.Free_For_All, 2);
            try
            {
                fixture.Run(() =>
                {
                    Player bot = MooGame.playerDictionary.Values.First(p => p.playerType == MooSettings.PlayerTypes.Bot);
                    // The map height is scaled by 64 and then 256 is added, which puts the
                    // position below the bottom of the map.
                    Vector2 belowTheMap = new Vector2(128, Main.theGame.currentLevel.map_MapHeight * 64 + 256);

                    // The invulnerable case runs first. A bot it killed would already be Invisible
                    // before the active case could be checked.
                    bot.currentLife = MooEntity.LifeState.Invulnerable;
                    bot.sprite.Position = belowTheMap;
                    bot.Update(0.02);
                    Assert.Equal(MooEntity.LifeState.Invulnerable, bot.currentLife);

                    bot.currentLife = MooEntity.LifeState.Active;
                    bot.sprite.Position = belowTheMap;
                    bot.Update(0.02);
                    // An Active player that falls out of the map ends in the Invisible state.
                    Assert.Equal(MooEntity.LifeState.Invisible, bot.currentLife);
                });
            }
            finally
            {
                fixture.LeaveMatch();
            }
        }

        [Fact]
        public void ACarRunningOverAPlayerLaunchesItWithTheSpeedBeforeImpact()
        {
            Host(MooSettings.GameTypes.Free_For_All, 2);
            try
            {
                fixture.Run(() =>
                {
                    // Cast<Vehicle> is needed because vehicles is read through a base or
                    // non-generic type before the pink car is picked out.
                    Vehicle car = MooGame.vehicles.Cast<Vehicle>().First(v => v is vehiclePinkCar);
                    Player bot = MooGame.playerDictionary.Values.First(p => p.playerType == MooSettings.PlayerTypes.Bot);
                    bot.currentLife = MooEntity.LifeState.Active;
                    // The bot is placed on the car, standing still, and the car is given vX 1000,
                    // so the very next car update finds them colliding.
                    bot.sprite.Position = car.sprite.Position;
                    bot.sprite.vX = 0;
                    car.sprite.vX = 1000;

                    car.Update(0.001);

                    // The expected value uses the speeds before the hit, 1000 for the car and 0
                    // for the bot, scaled by 0.707. It is compared to 6 decimal places, so a
                    // launch worked out from the car's speed after the impact would fail.
                    Assert.Equal(0.707 * MooEntity.collisionB(1000, car.mass, 0, bot.mass), bot.sprite.vX, 6);
                });
            }
            finally
            {
                fixture.LeaveMatch();
            }
        }

        [Fact]
        public void AOneFrameHurtAnimationReturnsToTheNormalOne()
        {
            Sprite sprite = new Sprite(new Rectangle(0, 0, 128, 128), new Rectangle(0, 0, 128, 128), 256, 256);
            sprite.currentAnimation = Sprite.Animations.snippyHurt;

            // 1.1 of elapsed time is given in one call, which is long enough for the single-frame
            // hurt animation to end and give way to the normal one.
            sprite.doAnimation(1.1);

            Assert.Equal(Sprite.Animations.snippyNormal, sprite.currentAnimation);
        }

        [Fact]
        public void BotsFillToTheMinimumAndLeaveWhenItDrops()
        {
            Host(MooSettings.GameTypes.Free_For_All, 4);
            try
            {
                // One keyboard human plus three bots fills the minimum of 4.
                Assert.Equal(4, MooGame.playerDictionary.Count);
                Assert.Equal(3, MooGame.playerDictionary.Values.Count(p => p.playerType == MooSettings.PlayerTypes.Bot));

                // The minimum is lowered between frames, and one frame is enough to drop the
                // surplus bots. The human stays.
                MooSettings.numMinimumPlayers = 2;
                fixture.Frames(1);

                Assert.Equal(2, MooGame.playerDictionary.Count);
                Assert.Single(MooGame.playerDictionary.Values, p => p.playerType == MooSettings.PlayerTypes.LocalHuman);
            }
            finally
            {
                // 5 is also the value NetworkTests puts back, so later tests see the same minimum.
                MooSettings.numMinimumPlayers = 5;
                fixture.LeaveMatch();
            }
        }

        [Fact]
        public void AWonRoundAddsAWinAndTheFirstWinMoochievementThatBothSurviveSaveAndLoad()
        {
            // The win count and the first-win moochievement are reset first, so that a count of 1
            // and the enabled flag can only come from this round.
            MooSettings.Stat.stats[(int)MooSettings.StatType.Wins].value = 0;
            MooSettings.Cheevo.cheevos[(int)MooSettings.CheevoType.Wins1].enabled = false;
            MooSettings.scoreLimit = 100;
            Host(MooSettings.GameTypes.Free_For_All, 2);
            try
            {
                // MooProfiles[0] is the keyboard player, so this test checks a win by the local
                // human rather than by a bot.
                fixture.Run(() => MooSettings.MooProfiles[0].player.score = 100);
                fixture.Frames(1);

                Assert.Equal(1, MooSettings.Stat.stats[(int)MooSettings.StatType.Wins].value);
                Assert.True(MooSettings.Cheevo.cheevos[(int)MooSettings.CheevoType.Wins1].enabled);
                Assert.Equal(MooSettings.CheevoType.Wins1, Main.cheevoPromptType);

                fixture.Run(() =>
                {
                    // The values are saved, cleared in memory and then loaded, so the asserts
                    // below only pass if the win and the moochievement came back from storage.
                    MooSettings.save();
                    MooSettings.Stat.stats[(int)MooSettings.StatType.Wins].value = 0;
                    MooSettings.Cheevo.cheevos[(int)MooSettings.CheevoType.Wins1].enabled = false;
                    MooSettings.load();
                });

                Assert.Equal(1, MooSettings.Stat.stats[(int)MooSettings.StatType.Wins].value);
                Assert.True(MooSettings.Cheevo.cheevos[(int)MooSettings.CheevoType.Wins1].enabled);
            }
            finally
            {
                MooSettings.scoreLimit = 1000;
                fixture.LeaveMatch();
            }
        }

        /// <summary>The platform's safe area, noting the viewport each call is made in.</summary>
        private class ViewportRecorder : MooXna.MooPlatforms.MooConsolePrefs
        {
            /// <summary>
            /// Holds the viewport bounds in force at each getTitleSafe call, in the order of the
            /// calls.
            /// </summary>
            public readonly List<Rectangle> Viewports = new List<Rectangle>();

            public override Rectangle getTitleSafe(SpriteBatch graphicsSpriteBatch)
            {
                // Records the viewport and then returns the base result, so drawing goes on
                // exactly as it would without the recorder.
                Viewports.Add(graphicsSpriteBatch.GraphicsDevice.Viewport.Bounds);
                return base.getTitleSafe(graphicsSpriteBatch);
            }
        }

        [Fact]
        public void TwoLocalPlayersEachDrawInTheirOwnHalfOfTheScreen()
        {
            fixture.Run(() =>
            {
                // A second gamer is signed in at PlayerIndex.Two and the Gamepad2 option is added
                // before hosting, so the match starts with two local players.
                Gamer.SignedInGamers.SignIn(new SignedInGamer("Second", PlayerIndex.Two));
                Main.MooConsoleSettings.addControllerOption(MooSettings.ControllerOptions.Gamepad2);
            });
            Host(MooSettings.GameTypes.Free_For_All, 2);
            ViewportRecorder recorder = new ViewportRecorder();
            Rectangle full = Rectangle.Empty;
            try
            {
                // Profiles 0 and 1 must be bound to controllers One and Two, in that order, for
                // the top and bottom halves to belong to them.
                Assert.Equal(new[] { PlayerIndex.One, PlayerIndex.Two }, MooSettings.MooProfiles.Take(2).Select(p => p.player.playerIndex));

                fixture.Run(() =>
                {
                    MooXna.MooPlatforms.MooConsolePrefs platform = Main.MooConsoleSettings;
                    // The batch is made on the game's own device, inside Run, and disposed in the
                    // finally block after drawing.
                    SpriteBatch batch = new SpriteBatch(Main.graphicsDeviceManager.GraphicsDevice);
                    // The match's own threads go on using the session through the recorder.
                    recorder.session = platform.session;
                    // The recorder stands in as the platform only for this one Draw call. The
                    // finally block puts the real platform back.
                    Main.MooConsoleSettings = recorder;
                    try
                    {
                        // The full viewport is read before Draw, which narrows the viewport to
                        // each player's half.
                        full = Main.graphicsDeviceManager.GraphicsDevice.Viewport.Bounds;
                        batch.Begin();
                        Main.theGame.Draw(new GameTime(), batch, Main.graphicsDeviceManager);
                        batch.End();
                    }
                    finally
                    {
                        Main.MooConsoleSettings = platform;
                        batch.Dispose();
                    }
                });

                // Halves come from integer division: a full height of 720 gives a top half at Y 0
                // and a bottom half at Y 360, each 360 high.
                Rectangle top = new Rectangle(full.X, full.Y, full.Width, full.Height / 2);
                Rectangle bottom = new Rectangle(full.X, full.Y + full.Height / 2, full.Width, full.Height / 2);
                // Exactly two calls are expected, top and then bottom. An extra getTitleSafe call,
                // or the two in swapped order, fails the test.
                Assert.Equal(new[] { top, bottom }, recorder.Viewports);
            }
            finally
            {
                fixture.LeaveMatch();
                // Gamepad2 is taken off after the match is left, so later tests are back to one
                // local player.
                fixture.Run(() => Main.MooConsoleSettings.removeControllerOption(MooSettings.ControllerOptions.Gamepad2));
                MooSettings.boolShowScores = true;
            }
        }

        /// <summary>A match with no threads or session, for the rules alone.</summary>
        private class RulesGame : MooGame
        {
            public override void broadcastPacket(MooMessage thePacket, NetworkObject.MooChannel tempChannel = NetworkObject.MooChannel.Unreliable) { }
            public override void killThread(string reason) { }
        }

        /// <summary>
        /// The bots are built inside Run, in the fixture's game context, and are numbered 0 to
        /// count-1 through the constructor argument.
        /// </summary>
        private List<Player> Bots(int count)
        {
            List<Player> bots = new List<Player>();
            fixture.Run(() => { for (int i = 0; i < count; i++) bots.Add(new BotPlayer(i)); });
            return bots;
        }

        [Fact]
        public void RoundEndsByTheRuleOfEachGameType()
        {
            RulesGame game = new RulesGame();
            List<Player> players = Bots(3);

            game.gameType = MooSettings.GameTypes.Free_For_All;
            // In Free For All there is no result while no score has reached scoreLimit.
            Assert.Null(game.roundResult(players));
            players[1].score = MooSettings.scoreLimit;
            Assert.Equal(players[1].name + " wins!", game.roundResult(players));

            game.gameType = MooSettings.GameTypes.Team_Deathmatch;
            Assert.Null(game.roundResult(players));
            // The team score array is indexed by the team enum's value, and the winner's name is
            // that enum's text with underscores turned into spaces.
            game.teamScore[(int)MooSettings.teamTwo] = MooSettings.scoreLimitTeam;
            Assert.Equal(MooSettings.teamTwo.ToString().Replace('_', ' ') + " wins!", game.roundResult(players));

            game.gameType = MooSettings.GameTypes.Hippietitis;
            players.ForEach(p => p.team = MooSettings.Team.Moo_Team);
            players[0].team = MooSettings.Team.Hippie_Infected;
            // One infected player among Moo Team players, with the timer running and 10 of
            // delayNewRound left, is still an open round.
            game.boolTimerStarted = true;
            game.delayNewRound = 10;
            Assert.Null(game.roundResult(players));
            // When the delay runs out with Moo Team players left, the Moo Team wins.
            game.delayNewRound = 0;
            Assert.Equal("The Moo Team outlasted the hippies!", game.roundResult(players));
            game.delayNewRound = 10;
            // Once every player is infected, the hippies win even with 10 of the delay left.
            players.ForEach(p => p.team = MooSettings.Team.Hippie_Infected);
            Assert.Equal("The hippies infected everyone!", game.roundResult(players));
        }

        [Fact]
        public void LevelComesFromTheListOfTheGameTypeAndWraps()
        {
            RulesGame game = new RulesGame();
            game.gameType = MooSettings.GameTypes.Free_For_All;
            // A selection past the end wraps around: with 4 multiplayer levels, 4 + 1 = 5 picks
            // entry 5 mod 4 = 1.
            MooSettings.selectedMap = Main.listMultiPlayerLevels.Length + 1;
            Assert.Equal(Main.listMultiPlayerLevels[1], game.getLevel());

            game.gameType = MooSettings.GameTypes.Coop;
            // Coop ignores the out-of-range selection and takes the first single-player level. The
            // selection is then put back to 0.
            Assert.Equal(Main.listSinglePlayerLevels[0], game.getLevel());
            MooSettings.selectedMap = 0;
        }

        [Fact]
        public void TeamsAreGivenByTheGameType()
        {
            RulesGame game = new RulesGame();
            List<Player> players = Bots(5);

            game.gameType = MooSettings.GameTypes.Team_Deathmatch;
            game.assignTeams(players);
            // Five players split 3 and 2, with the odd player going to teamOne.
            Assert.Equal(3, players.Count(p => p.team == MooSettings.teamOne));
            Assert.Equal(2, players.Count(p => p.team == MooSettings.teamTwo));

            game.gameType = MooSettings.GameTypes.Hippietitis;
            game.assignTeams(players);
            // Hippietitis infects exactly one player and puts the other four in the Moo Team.
            Assert.Single(players, p => p.team == MooSettings.Team.Hippie_Infected);
            Assert.Equal(4, players.Count(p => p.team == MooSettings.Team.Moo_Team));

            // Run last on the same players, so it checks that Free For All clears the teams the
            // earlier modes set.
            game.gameType = MooSettings.GameTypes.Free_For_All;
            game.assignTeams(players);
            Assert.All(players, p => Assert.Equal(MooSettings.Team.None, p.team));
        }
    }
}
