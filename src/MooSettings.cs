/*
 * Holds the game's global settings, tuning constants and enums in static fields, plus a bonus
 * system of achievements, lifetime stats and unlockable menu options that share the MooBonus
 * fields. MooBonus.initAll fills the arrays that the rest of the code reads: first the four
 * profiles, then the achievements, then the stats, then the options, whose constructors read the
 * earned achievement points. publishStat adds to stats. updateCheevos tests each locked
 * achievement, and popCheevo enables it, saves, starts the on-screen prompt and flags any unlock
 * threshold just reached. load and save move settings, profiles, achievement flags and stat values
 * to and from an XML file in the platform storage folder, matching elements by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace MooXna
{
    /// <summary>
    /// Every member is static or nested, so the class acts as one shared settings store for the
    /// whole game rather than something that is instantiated.
    /// </summary>
    public class MooSettings
    {
        public const string httpServerRoot = "http://game.example";
        /// <summary>
        /// Every channel constant here is Unreliable. The broadcasts in Assign and publishStat pass
        /// MooChannel.Unreliable directly and do not use these constants.
        /// </summary>
        public const MooNet.NetworkObject.MooChannel channelServer = MooNet.NetworkObject.MooChannel.Unreliable;
        public const MooNet.NetworkObject.MooChannel channelGeneral = MooNet.NetworkObject.MooChannel.Unreliable;
        public const MooNet.NetworkObject.MooChannel channelVehiclePosition = MooNet.NetworkObject.MooChannel.Unreliable;
        public const MooNet.NetworkObject.MooChannel channelVehicleStatus = MooNet.NetworkObject.MooChannel.Unreliable;
        public const MooNet.NetworkObject.MooChannel channelVehicleInfo = MooNet.NetworkObject.MooChannel.Unreliable;
        public const MooNet.NetworkObject.MooChannel channelPlayerInfo = MooNet.NetworkObject.MooChannel.Unreliable;
        public const MooNet.NetworkObject.MooChannel channelPlayerPosition = MooNet.NetworkObject.MooChannel.Unreliable;
        public const MooNet.NetworkObject.MooChannel channelPlayerStatus = MooNet.NetworkObject.MooChannel.Unreliable;
        /// <summary>
        /// publishStat adds to the local stats only for the local human on this controller index,
        /// so the saved stats follow a single player per machine.
        /// </summary>
        public static PlayerIndex MainController = PlayerIndex.One;
        public static Vector2 shadowOffset = new Vector2(1, 1);
        public static string QueuedServer = "";
        public static int playerMemberID = -1;
        /// <summary>
        /// This is an index into MooOption.selectLevels, and Assign writes it when a level entry is
        /// chosen.
        /// </summary>
        public static int selectedMap = 0;

        public static BotPlayer.DifficultyTypes botSkill = BotPlayer.DifficultyTypes.Low;

        /// <summary>
        /// When true, Cheevo.pointsEarned reports the full achievement total. Every option whose
        /// threshold is within that total then counts as reached, and popCheevo never sees a
        /// threshold crossed because its before and after readings are equal.
        /// </summary>
        public static bool boolCheatMode = false;

        public static bool boolDrawHud = true;
        /// <summary>
        /// This flag, boolPews, boolIsFullscreen and boolIsWorkMode are written by save and read
        /// back by load. The other flags in this group are not stored in the settings file.
        /// </summary>
        public static bool boolIsMale = true;
        public static bool boolIsWorkMode = false;
        public static bool boolIsFullscreen = false;
        public static bool boolAnnounce = true;
        public static bool boolFriendlyFire = false;
        public static bool boolDebugBoxes = false;
        public static bool boolPews = true;
        public static bool boolEnableMusic = true;
        public static bool boolEnableSystemLink = false;
        public static bool boolShowScores = true;
        public static bool boolShowMessages = true;
        public static bool boolInvite = false;

        public static int numMinimumPlayers = 5;
        public static int numMaxPlayers = 12;

        /// <summary>
        /// Sizes selectPlayerModels. MooOption.init writes exactly this many entries, one per
        /// PlayerModels member in the same order, so an entry's index casts straight to
        /// PlayerModels.
        /// </summary>
        public static int NumPlayerModels = 17;
        #region Cheevos and Stats and objects

        /// <summary>
        /// Must equal the StatType member count. It sizes Stat.stats, and save walks indexes 0 up
        /// to this value minus one, casting each index to StatType to get the element name.
        /// </summary>
        public const int numStatTypes = 13;
        /// <summary>
        /// Sizes Cheevo.cheevos. Cheevo.init fills all 45 slots, and the loops in pointsEarned,
        /// updateCheevos, load and save read every slot, so a slot left null would throw.
        /// </summary>
        public const int numCheevoTypes = 45;
        /// <summary>
        /// Sizes selectPerks, whose ten entries follow PerkTypes order up to, but not including,
        /// None.
        /// </summary>
        public const int numPerks = 10;
        /// <summary>
        /// Equals the nine members of Team, with None counted.
        /// </summary>
        public static int NumTeams = 9;
        /// <summary>
        /// Equals the five members of GameTypes. selectGameTypes lists only the first four.
        /// </summary>
        public static int numGameTypes = 5;
        #endregion
        #region Settings
        /// <summary>
        /// load and save store this as its integer position, so inserting or reordering members
        /// changes which size an existing saved file selects.
        /// </summary>
        public enum ScreenSizes
        {
            x400x300,
            x425x350,
            x500x400,
            x640x480,
            x800x600,

            x1000x562,
            x1024x768,
            x1280x720,
            x1280x800,
            x1280x1024,
            x1360x768,
            x1440x900,
            x1600x1200,
            x1920x1080,
            x1920x1200
        }
        #endregion

        #region Bonuses
        /// <summary>
        /// Common shape for achievements, stats and menu options: a display name, an unlocked flag,
        /// and a number whose meaning depends on the subclass. That number is the points awarded,
        /// the running stat count, or the points needed to unlock.
        /// </summary>
        public abstract class MooBonus
        {
            public string name;
            public bool enabled;
            public double value;
            public string description = "";
            /// <summary>
            /// A single static field shared by all subclasses, so MooOption.tempSelectedType and
            /// Cheevo.tempSelectedType are the same value. It picks the list, the icon sheet and
            /// the Assign branch that the option menu uses.
            /// </summary>
            public static BonusType tempSelectedType;

            /// <summary>
            /// PlayerSkin has no sheet in this switch and falls through to Main.texturePixel.
            /// MooOption.draw does not use this property for skins and draws each model's own
            /// texture instead.
            /// </summary>
            public static Texture2D texture
            {
                get
                {
                    switch (MooSettings.MooBonus.tempSelectedType)
                    {
                        case BonusType.PlayerPerk:
                            return Main.texturePerk;
                        case BonusType.Level:
                            return Main.textureLevels;
                        case BonusType.Cheevo:
                            return Main.textureCheevos;
                        case BonusType.GameType:
                            return Main.textureGameTypes;
                        default:
                            return Main.texturePixel;
                    }
                }
            }
            /// <summary>
            /// Maps a flat index to a 128-pixel cell in a 5-column sheet, reading left to right and
            /// then top to bottom. Index 7 gives column 7 % 5 = 2 and row (7 - 2) / 5 = 1, so the
            /// rectangle is at x 256, y 128, 128 pixels square. Index 0 is the top-left cell.
            /// </summary>
            public static Rectangle getSourceCell(int index)
            {
                int size = 128;
                int columns = 5;
                int instanceColumn = index % columns;
                int instanceRow = (index - instanceColumn) / columns;
                return new Rectangle(instanceColumn * size, instanceRow * size, size, size);
            }
            /// <summary>
            /// Order matters here. MooOption constructors read Cheevo.pointsEarned, which walks
            /// every achievement slot, so Cheevo.init must come before MooOption.init. popCheevo
            /// later iterates the perk and model lists that MooOption.init builds.
            /// </summary>
            public static void initAll()
            {
                // Profile slot n is bound to controller n. Assign relies on this when it compares
                // a profile index with a live player's PlayerIndex cast to int.
                MooSettings.MooProfiles[0] = new MooProfile(0, PlayerIndex.One);
                MooSettings.MooProfiles[1] = new MooProfile(1, PlayerIndex.Two);
                MooSettings.MooProfiles[2] = new MooProfile(2, PlayerIndex.Three);
                MooSettings.MooProfiles[3] = new MooProfile(3, PlayerIndex.Four);
                Cheevo.init();
                Stat.init();
                MooOption.init();
            }
        }
        /// <summary>
        /// An achievement. Its value is the points it is worth, enabled means it has been earned,
        /// and subtype is the CheevoType whose condition cheevoCheck tests.
        /// </summary>
        public class Cheevo : MooBonus
        {
            public CheevoType subtype;
            /// <summary>
            /// Indexed by CheevoType. init stores entries in enum order, so cheevos[(int)t].subtype
            /// equals t, and popCheevo and draw both depend on that when they index by a type.
            /// </summary>
            public static Cheevo[] cheevos = new Cheevo[numCheevoTypes];
            /// <summary>
            /// popCheevo sets these when the latest achievement carried the earned points past a
            /// perk or character threshold. draw reads them to add the unlock lines under the
            /// prompt.
            /// </summary>
            public static bool boolNewPerk = false;
            public static bool boolNewCharacter = false;

            /// <summary>
            /// Sums the values of earned achievements, truncating each value to int; three earned
            /// achievements worth 5 each give 15. In cheat mode it returns pointsTotal instead,
            /// without looking at the enabled flags.
            /// </summary>
            public static int pointsEarned
            {
                get
                {
                    if (MooSettings.boolCheatMode)
                    {
                        return pointsTotal;
                    }
                    int temp = 0;
                    foreach (Cheevo c in cheevos)
                    {
                        if (c.enabled)
                        {
                            temp += (int)c.value;
                        }
                    }
                    return temp;
                }
            }
            /// <summary>
            /// Sums every achievement, earned or not. With 45 entries at 5 points each, this is
            /// 225.
            /// </summary>
            public static int pointsTotal
            {
                get
                {
                    int temp = 0;
                    foreach (Cheevo c in cheevos)
                    {
                        temp += (int)c.value;
                    }
                    return temp;
                }
            }

            #region Draw Stuff
            /// <summary>
            /// timeSincePop is CheevoLength minus Main.delayCheevoPrompt. popCheevo sets the
            /// delay to CheevoLength, so this is 0 at the moment of the pop. While the value is
            /// between 0 and growDuration, the box scales up from nothing; text and icon appear only
            /// after growDuration. For example, at 0.1 the box is drawn at 0.4 of full size.
            /// </summary>
            public static void draw(GameTime gameTime, SpriteBatch graphicsSpriteBatch)
            {
                double growDuration = 0.25;
                double timeSincePop = CheevoLength - Main.delayCheevoPrompt;
                // Starts at the display scale, and only the grow phase below scales it down
                // further.
                double multiplier = MooSettings.DisplayMultiplierReverse;
                int cheevoX;
                int cheevoY;

                // The prompt box is centred horizontally and placed three quarters of the way down
                // the viewport.
                cheevoX = Main.graphicsDeviceManager.GraphicsDevice.Viewport.Width / 2;
                cheevoY = Main.graphicsDeviceManager.GraphicsDevice.Viewport.Height * 3 / 4;

                if (timeSincePop < growDuration && timeSincePop > 0)
                {
                    multiplier *= timeSincePop / growDuration;
                }

                int backgroundWidth = 768;
                int backgroundHeight = 192;
                int cheevoSize = 128;

                // When timeSincePop is zero or negative, none of the prompt is drawn.
                if (timeSincePop > 0)
                {
                    graphicsSpriteBatch.Draw(
                        Main.textureCheevo,
                        new Rectangle(
                            cheevoX - (int)(backgroundWidth * multiplier) / 2,
                            cheevoY - (int)(backgroundHeight * multiplier) / 2,
                            (int)(backgroundWidth * multiplier),
                            (int)(backgroundHeight * multiplier)),
                        Color.White);
                }
                // By this point multiplier equals DisplayMultiplierReverse again, so the text
                // scale passed below matches the box. At multiplier 1 the icon starts 240 pixels
                // right of centre, so its 128-pixel square ends 16 pixels inside the box's right
                // edge at 384.
                if (timeSincePop > growDuration)
                {
                    // Reads the name and points of the achievement that Main.cheevoPromptType
                    // selects, which popCheevo sets. The double value prints with default
                    // formatting, so 5 prints as 5.
                    string name = string.Format("{0}\n{1} Nerd Points Earned", Cheevo.cheevos[(int)Main.cheevoPromptType].name, Cheevo.cheevos[(int)Main.cheevoPromptType].value);
                    // This black copy sits one pixel left of and above the white copy drawn next.
                    // At multiplier 1, text starts 192 pixels left of centre, half way between the
                    // box's left edge and the centre, and 26 pixels above centre.
                    graphicsSpriteBatch.DrawString(
                        Main.fontMediumBold,
                        name,
                        new Vector2(
                            cheevoX - (int)(backgroundWidth * multiplier / 2.0 + 1 - backgroundHeight * multiplier),
                            cheevoY - (int)(backgroundHeight * multiplier / 2.0 + 1 - (70 * multiplier))),
                        Color.Black, 0, new Vector2(0, 0),
                    MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);

                    graphicsSpriteBatch.DrawString(
                        Main.fontMediumBold,
                        name,
                        new Vector2(
                            cheevoX - (int)(backgroundWidth * multiplier / 2.0 - backgroundHeight * multiplier),
                            cheevoY - (int)(backgroundHeight * multiplier / 2.0 - (70 * multiplier))),
                        Color.White, 0, new Vector2(0, 0),
                    MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);


                    // The icon's source cell comes from the same 5-column grid as getSourceCell, indexed
                    // by the achievement's enum value.
                    graphicsSpriteBatch.Draw(
                        Main.textureCheevos,
                        new Rectangle(
                            cheevoX + (int)(backgroundWidth * multiplier / 2.0 - backgroundHeight * multiplier * 0.75),
                            cheevoY - (int)(cheevoSize * multiplier / 2.0),
                            (int)(cheevoSize * multiplier),
                            (int)(cheevoSize * multiplier)),
                        MooOption.getSourceCell((int)Main.cheevoPromptType),
                        Color.White);

                    // Collects unlock lines from popCheevo's flags, character line first. Both
                    // lines can appear, and the closing hint is added only when at least one of
                    // them did.
                    string newText = "";

                    if (boolNewCharacter)
                    {
                        newText = string.Format("{0}{1}", newText, "New Character unlocked!\n");
                    }
                    if (boolNewPerk)
                    {
                        newText = string.Format("{0}{1}", newText, "New Perk unlocked!\n");
                    }
                    if (newText.Length > 0)
                    {
                        // Guide.IsTrialMode is the XNA flag for a trial copy, and it chooses which
                        // hint sentence ends the text.
                        if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                        {
                            newText = string.Format("{0}{1}", newText, "Access unlockable perks and characters in the FULL VERSION!.");
                        }
                        else
                        {
                            newText = string.Format("{0}{1}", newText, "Access unlocked perks and characters from PLAYER SETTINGS.");
                        }

                        // Drawn just below the bottom edge of the box. The black copy sits one
                        // pixel right of and below the HUD-coloured text that is drawn over it.
                        graphicsSpriteBatch.DrawString(
                        Main.fontMediumBold,
                        newText,
                        new Vector2(
                            cheevoX - (int)(backgroundWidth * multiplier) / 2 + 1,
                            cheevoY + (int)(backgroundHeight * multiplier) / 2 + 1),
                        Color.Black, 0, new Vector2(0, 0),
                    MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);

                        graphicsSpriteBatch.DrawString(
                            Main.fontMediumBold,
                            newText,
                            new Vector2(
                                cheevoX - (int)(backgroundWidth * multiplier) / 2,
                                cheevoY + (int)(backgroundHeight * multiplier) / 2),
                            MooSettings.colorHud, 0, new Vector2(0, 0),
                        MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
                    }
                }

            }
            #endregion


            /// <summary>
            /// Fills all 45 slots in CheevoType order, each worth 5 points. This order is what
            /// keeps every slot's index equal to its subtype.
            /// </summary>
            public static void init()
            {
                int cheevoCount = 0;
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Pews, 5, "Turn off that damn racket!", "In the Options menu, you disabled the\n'pew pew pew' gun sounds.");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Ghost500, 5, "Don't try this at home!", "Earned 500 points in Ghost Ride the Whip\nmode.");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Ghost2500, 5, "Ghostin'!", "Earned 5,000 points in Ghost Ride the Whip\nmode.");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Ghost5000, 5, "Ghost like Swayze", "Earned 10,000 points in Ghost Ride the Whip\nmode.");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Hippie1Trank, 5, "Chasing the dragon", "Trank a hippie with a dart.");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Hippie5Trank, 5, "RIDE THE SNAKE!", "Tranked 5 hippies with darts");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Wins1, 5, "Noob killer", "Won a game.");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Wins5, 5, "AMMO champ", "Won 5 games.");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Wins20, 5, "Ghetto Vet", "Won 50 games");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Jack1Car, 5, "I need this!", "Hijacked a vehicle");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Jack10Car, 5, "Hot Coffee", "Hijacked 10 vehicles");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Jack50Car, 5, "BEEG ONES", "Hijacked 50 vehicles");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Over9000, 5, "OVER NINE THOUSAAAND!", "Earned 9001 points");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Talk1Kill, 5, "The Ocean Called...", "You killed someone while they were talking. ");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Talk10Kill, 5, "The Jerk Store Called...", "You killed 10 players who were talking. ");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Talk25Kill, 5, "The Ultimate Comeback", "You killed 25 players who were talking. ");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Hippietitis1, 5, "Anti-hipster", "You survived a round of the hippietitis\ngame mode. ");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Hippietitis10, 5, "Captain Buzzkill", "You lasted 10 rounds of hippietitis. ");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Hippietitis25, 5, "HIPPIEGEDDON", "You survived 25 rounds of hippietitis. ");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.CheckYourself, 5, "Check yourself!", "You have suicided at least 10 times. ");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.TeamWin1, 5, "The 'I' in Team", "Your team won a round of Team Deathmatch. ");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.TeamWin5, 5, "High with a little help", "Won in 5 Team Deathmatch rounds. ");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.TeamWin25, 5, "Band of Bovines", "Won in 25 Team Deathmatch rounds. ");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.ItalianPlumber, 5, "Italian Plumber Style", "You killed someone with the\nhead stomp perk.");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Toasty, 5, "Toasty", "You burned someone to a crisp!");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Cake, 5, "The cake is that way...", "Got a kill by using a moo hole pointed\noff a cliff.");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Level2, 5, "Level 2", "Your player reached level 2");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Level3, 5, "Level 3", "Your player reached level 3");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Level4, 5, "Level 4", "Your player reached level 4");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Level5, 5, "Level 5", "Your player reached level 5");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Level6, 5, "Level 6", "Your player reached level 6");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Level7, 5, "Level 7", "Your player reached level 7");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Level8, 5, "Level 8", "Your player reached level 8");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Level9, 5, "Level 9", "Your player reached level 9");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Level10, 5, "Level 10", "Your player reached level 10");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Level11, 5, "Level 11", "Your player reached level 11");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Level12, 5, "Level 12", "Your player reached level 12");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Level13, 5, "Level 13", "Your player reached level 13");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Level14, 5, "Level 14", "Your player reached level 14");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Level15, 5, "Level 15", "Your player reached level 15");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Level16, 5, "Level 16", "Your player reached level 16");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Level17, 5, "Level 17", "Your player reached level 17");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Level18, 5, "Level 18", "Your player reached level 18");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Level19, 5, "Level 19", "Your player reached level 19");
                cheevos[cheevoCount++] = new Cheevo(CheevoType.Level20, 5, "Level 20", "Your player reached level 20");
            }

            /// <summary>
            /// enabled starts false; only load or popCheevo set it afterwards.
            /// </summary>
            public Cheevo(CheevoType tempType, int tempPoints, string tempName, string tempDetail)
            {
                this.subtype = tempType;
                this.value = tempPoints;
                this.name = tempName;
                this.description = tempDetail;
            }
            /// <summary>
            /// Tests only achievements not yet earned, so each one pops once. Several can pop in
            /// one pass, and each pop saves. The prompt shows the last one popped because each call
            /// overwrites Main.cheevoPromptType and clears the unlock flags.
            /// </summary>
            public static void updateCheevos()
            {
                foreach (Cheevo c in Cheevo.cheevos)
                {
                    if (!c.enabled)
                    {
                        if (c.cheevoCheck())
                        {
                            Stat.popCheevo(c.subtype);
                        }
                    }
                }
            }
            /// <summary>
            /// Compares the stat or rank that each subtype watches with its threshold. The test is
            /// "at least the threshold" for every case except Over9000. Pews has no case and falls
            /// through to false, so updateCheevos never earns it; only popCheevo or load can enable
            /// it.
            /// </summary>
            public bool cheevoCheck()
            {
                switch (this.subtype)
                {
                    // level cheevos
                    case CheevoType.Level2:
                        // Level achievements read the rank derived from ScoreTotal. A total of
                        // 2500 gives rank 3, which satisfies both Level2 and Level3 in the same
                        // pass.
                        if (Stat.playerRank >= 2)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Level3:
                        if (Stat.playerRank >= 3)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Level4:
                        if (Stat.playerRank >= 4)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Level5:
                        if (Stat.playerRank >= 5)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Level6:
                        if (Stat.playerRank >= 6)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Level7:
                        if (Stat.playerRank >= 7)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Level8:
                        if (Stat.playerRank >= 8)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Level9:
                        if (Stat.playerRank >= 9)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Level10:
                        if (Stat.playerRank >= 10)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Level11:
                        if (Stat.playerRank >= 11)
                        {
                            return true;
                        }
                        break;
                    case CheevoType.Level12:
                        if (Stat.playerRank >= 12)
                        {
                            return true;
                        }
                        break;
                    case CheevoType.Level13:
                        if (Stat.playerRank >= 13)
                        {
                            return true;
                        }
                        break;
                    case CheevoType.Level14:
                        if (Stat.playerRank >= 14)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Level15:
                        if (Stat.playerRank >= 15)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Level16:
                        if (Stat.playerRank >= 16)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Level17:
                        if (Stat.playerRank >= 17)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Level18:
                        if (Stat.playerRank >= 18)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Level19:
                        if (Stat.playerRank >= 19)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Level20:
                        if (Stat.playerRank >= 20)
                        {
                            return true;
                        }
                        break;
                    // trank cheevos
                    case CheevoType.Hippie1Trank:
                        // Stat values are doubles and are compared as they are; each case reads
                        // the single StatType slot it names.
                        if (Stat.stats[(int)StatType.hippieTranks].value >= 1)
                        {
                            return true;
                        }
                        break;
                    case CheevoType.Hippie5Trank:
                        if (Stat.stats[(int)StatType.hippieTranks].value >= 5)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Wins1:
                        if (Stat.stats[(int)StatType.Wins].value >= 1)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Wins5:
                        if (Stat.stats[(int)StatType.Wins].value >= 5)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Wins20:
                        if (Stat.stats[(int)StatType.Wins].value >= 20)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Jack1Car:
                        if (Stat.stats[(int)StatType.carJacks].value >= 1)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Jack10Car:
                        if (Stat.stats[(int)StatType.carJacks].value >= 10)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Jack50Car:
                        if (Stat.stats[(int)StatType.carJacks].value >= 50)
                        {
                            return true;
                        }
                        break;

                    // The comparison is strictly greater, so a ScoreTotal of exactly 9000 does not
                    // earn this achievement.
                    case CheevoType.Over9000:
                        if (Stat.stats[(int)StatType.ScoreTotal].value > 9000)
                        {
                            return true;
                        }
                        break;
                    // talking kill cheevos
                    case CheevoType.Talk1Kill:
                        if (Stat.stats[(int)StatType.TalkKill].value >= 1)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Talk10Kill:
                        if (Stat.stats[(int)StatType.TalkKill].value >= 10)
                        {
                            return true;
                        }
                        break;
                    case CheevoType.Talk25Kill:
                        if (Stat.stats[(int)StatType.TalkKill].value >= 25)
                        {
                            return true;
                        }
                        break;
                    // hippietitis game cheevos
                    case CheevoType.Hippietitis1:
                        if (Stat.stats[(int)StatType.survivedHippieGames].value >= 1)
                        {
                            return true;
                        }
                        break;
                    case CheevoType.Hippietitis10:
                        if (Stat.stats[(int)StatType.survivedHippieGames].value >= 10)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Hippietitis25:
                        if (Stat.stats[(int)StatType.survivedHippieGames].value >= 25)
                        {
                            return true;
                        }
                        break;
                    // ghost ride cheevos
                    case CheevoType.Ghost500:
                        if (Stat.stats[(int)StatType.ghostRidePoints].value >= 500)
                        {
                            return true;
                        }
                        break;

                    case CheevoType.Ghost2500:
                        if (Stat.stats[(int)StatType.ghostRidePoints].value >= 2500)
                        {
                            return true;
                        }
                        break;
                    case CheevoType.Ghost5000:
                        if (Stat.stats[(int)StatType.ghostRidePoints].value >= 5000)
                        {
                            return true;
                        }
                        break;
                    case CheevoType.CheckYourself:
                        if (Stat.stats[(int)StatType.Suicides].value >= 10)
                        {
                            return true;
                        }
                        break;
                    case CheevoType.TeamWin1:
                        if (Stat.stats[(int)StatType.teamWins].value >= 1)
                        {
                            return true;
                        }
                        break;
                    case CheevoType.TeamWin5:
                        if (Stat.stats[(int)StatType.teamWins].value >= 5)
                        {
                            return true;
                        }
                        break;
                    case CheevoType.TeamWin25:
                        if (Stat.stats[(int)StatType.teamWins].value >= 25)
                        {
                            return true;
                        }
                        break;
                    case CheevoType.ItalianPlumber:
                        if (Stat.stats[(int)StatType.HeadStomps].value >= 1)
                        {
                            return true;
                        }
                        break;
                    case CheevoType.Toasty:
                        if (Stat.stats[(int)StatType.Fires].value >= 1)
                        {
                            return true;
                        }
                        break;
                    case CheevoType.Cake:
                        if (Stat.stats[(int)StatType.MooHoles].value >= 1)
                        {
                            return true;
                        }
                        break;
                }
                // Reached for any subtype whose threshold is not yet met, and for any subtype
                // without a case.
                return false;
            }
        }

        /// <summary>
        /// An entry in the option menu (character, perk, map or game type) whose value is the
        /// number of earned points that unlocks it. Its statics hold the lists and the one cursor
        /// the menu moves.
        /// </summary>
        public class MooOption : MooBonus
        {
            /// <summary>
            /// Sized here at declaration, unlike the other lists, which MooOption.init allocates.
            /// All of them hold nulls, or are null, until init runs.
            /// </summary>
            public static MooOption[] selectPlayerModels = new MooOption[NumPlayerModels];
            public static MooOption[] selectPerks;
            public static MooOption[] selectLevels;
            public static MooOption[] selectGameTypes;
            /// <summary>
            /// Cursor into whichever list tempSelectedType names. Next and Previous keep it inside
            /// that list, and Assign casts it to the matching enum.
            /// </summary>
            public static int tempSelected = 0;
            /// <summary>
            /// Advances only while a later entry exists, and reports whether it moved. With 17
            /// entries, the cursor stops at 16.
            /// </summary>
            public static bool Next()
            {
                if (MooOption.tempSelected < MooOption.currentOptions.Length - 1)
                {
                    MooOption.tempSelected++;
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Applies the entry under the cursor to profile tempID (0 to 3). A locked entry
            /// applies nothing, and in trial mode it also shows the full-version popup.
            /// Achievements have no branch here, so choosing one changes nothing.
            /// </summary>
            public static void Assign(int tempID)
            {
                if (!MooOption.currentOption.enabled)
                {
                    if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                    {
                        Main.MooMenu.popError("This feature plus the following\nare available in the full version\nof AMMO:\n  17 Playable characters\n  10 Perks\n  5 Maps\n  16-Player XBOX Live play \n(XBOX Live Gold account required\n for online play)", true, false);
                    }
                }
                else
                {
                    if (MooOption.tempSelectedType == BonusType.PlayerSkin)
                    {
                        // The cursor index casts straight to PlayerModels because
                        // selectPlayerModels follows that enum's order.
                        MooSettings.MooProfiles[tempID].playerModel = (PlayerModels)MooOption.tempSelected;
                        // During a match, the live player on the same controller changes too. The
                        // loop runs while holding Program.lockPlayers, and each match is followed
                        // by a broadcast of that player's preferences to the other peers.
                        if (Main.currentGameState == Main.MooGameState.inGame || Main.currentGameState == Main.MooGameState.inGamePaused || Main.currentGameState == Main.MooGameState.inGameDecided)
                        {
                            lock (Program.lockPlayers)
                            {
                                foreach (KeyValuePair<int, Player> kvp in MooGame.playerDictionary)
                                {
                                    // Profile index equals player index because initAll binds
                                    // profile n to PlayerIndex n. So tempID 0 finds the local
                                    // human on controller One.
                                    if (kvp.Value.playerType == PlayerTypes.LocalHuman && (int)kvp.Value.playerIndex == tempID)
                                    {
                                        kvp.Value.playerModel = (PlayerModels)MooOption.tempSelected;
                                        Main.theGame.broadcastPacket(MooXna.Packets.playerPreferences.Encode(kvp.Value.playerID), MooNet.NetworkObject.MooChannel.Unreliable);
                                    }
                                }
                            }
                        }
                    }
                    else if (MooOption.tempSelectedType == BonusType.PlayerPerk)
                    {
                        // The perk list follows PerkTypes order. The same index is stored as an
                        // int in the profile and as a PerkTypes value on the live player.
                        MooSettings.MooProfiles[tempID].playerPerk = MooOption.tempSelected;
                        if (Main.currentGameState == Main.MooGameState.inGame || Main.currentGameState == Main.MooGameState.inGamePaused || Main.currentGameState == Main.MooGameState.inGameDecided)
                        {
                            lock (Program.lockPlayers)
                            {
                                foreach (KeyValuePair<int, Player> kvp in MooGame.playerDictionary)
                                {
                                    if (kvp.Value.playerType == PlayerTypes.LocalHuman && (int)kvp.Value.playerIndex == tempID)
                                    {
                                        kvp.Value.perk = (PerkTypes)MooOption.tempSelected;
                                        Main.theGame.broadcastPacket(MooXna.Packets.playerPreferences.Encode(kvp.Value.playerID), MooNet.NetworkObject.MooChannel.Unreliable);
                                    }
                                }
                            }
                        }
                    }
                    else if (MooOption.tempSelectedType == BonusType.Level)
                    {
                        // Map and game type choices only set the globals; a running match is not
                        // changed here.
                        MooSettings.selectedMap = MooOption.tempSelected;
                    }
                    else if (MooOption.tempSelectedType == BonusType.GameType)
                    {
                        // selectGameTypes has four entries, so Coop, the fifth GameTypes member,
                        // cannot be picked through this path.
                        MooSettings.gameType = (GameTypes)MooOption.tempSelected;
                    }
                }
            }
            /// <summary>
            /// Steps back only when the cursor is above index 0, and reports whether it moved.
            /// </summary>
            public static bool Previous()
            {
                if (MooOption.tempSelected > 0)
                {
                    MooOption.tempSelected--;
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Returns the entry under the cursor in the list for tempSelectedType, or null for a
            /// type with no list. A cursor outside that list's bounds throws.
            /// </summary>
            public static MooBonus currentOption
            {
                get
                {
                    if (MooOption.tempSelectedType == BonusType.PlayerSkin)
                    {
                        return MooOption.selectPlayerModels[MooOption.tempSelected];
                    }
                    else if (MooOption.tempSelectedType == BonusType.PlayerPerk)
                    {
                        return MooOption.selectPerks[MooOption.tempSelected];
                    }
                    else if (MooOption.tempSelectedType == BonusType.Cheevo)
                    {
                        return Cheevo.cheevos[MooOption.tempSelected];
                    }
                    else if (MooOption.tempSelectedType == BonusType.Level)
                    {
                        return MooOption.selectLevels[MooOption.tempSelected];
                    }
                    else if (MooOption.tempSelectedType == BonusType.GameType)
                    {
                        return MooOption.selectGameTypes[MooOption.tempSelected];
                    }
                    return null;
                }
            }
            /// <summary>
            /// Unlock state is fixed at construction from the points earned at that moment. An
            /// entry worth 0 always starts enabled; one worth 15 starts enabled only once three
            /// 5-point achievements are earned. Nothing here updates it later, but MooOption.draw
            /// does so for the entries it shows.
            /// </summary>
            public MooOption(string tName, int tvalue)
            {
                this.name = tName;
                this.value = tvalue;
                if (Cheevo.pointsEarned >= tvalue)
                {
                    this.enabled = true;
                }
                else
                {
                    this.enabled = false;
                }
            }
            /// <summary>
            /// Uses the same unlock rule as the two-argument form and also stores a description.
            /// </summary>
            public MooOption(string tName, string tDesc, int tvalue)
            {
                this.name = tName;
                this.value = tvalue;
                this.description = tDesc;
                if (Cheevo.pointsEarned >= tvalue)
                {
                    this.enabled = true;
                }
                else
                {
                    this.enabled = false;
                }
            }
            /// <summary>
            /// Returns the stored array itself, so the enabled writes made in draw change the
            /// stored entries. Achievements come back as Cheevo objects, which is why the element
            /// type is MooBonus.
            /// </summary>
            public static MooBonus[] currentOptions
            {
                get
                {
                    if (MooOption.tempSelectedType == BonusType.PlayerSkin)
                    {
                        return MooOption.selectPlayerModels;
                    }
                    else if (MooOption.tempSelectedType == BonusType.PlayerPerk)
                    {
                        return MooOption.selectPerks;
                    }
                    else if (MooOption.tempSelectedType == BonusType.Cheevo)
                    {
                        return MooSettings.Cheevo.cheevos;
                    }
                    else if (MooOption.tempSelectedType == BonusType.Level)
                    {
                        return MooOption.selectLevels;
                    }
                    else if (MooOption.tempSelectedType == BonusType.GameType)
                    {
                        return MooOption.selectGameTypes;
                    }
                    return null;
                }
            }
            #region Draw Stuff
            /// <summary>
            /// Draws up to nine rows: the cursor row and four on each side, skipping indexes
            /// outside the list. The selected row is full size, opaque and shadowed. Rows below are
            /// scaled 0.75 and rows above 0.85, both at alpha 150.
            /// </summary>
            public static void draw(SpriteBatch tsb, GameTime gameTime)
            {
                for (int rowOffset = -4; rowOffset <= 4; rowOffset++)
                {
                    if (rowOffset + tempSelected >= 0 && rowOffset + tempSelected < MooOption.currentOptions.Length)
                    {
                        int height = 200;
                        int width = 800;
                        int xStart = 0, yStart = 0;
                        int id = rowOffset + tempSelected;
                        float scaleChange = 1;
                        // Outside the achievement menu, and only outside trial mode, an entry
                        // whose threshold is now met is switched on as it is drawn. Because their
                        // threshold is 0, this also switches on the maps and game types that init
                        // disabled.
                        if (MooOption.tempSelectedType != BonusType.Cheevo)
                        {
                            if (Cheevo.pointsEarned >= MooOption.currentOptions[id].value)
                            {
                                if (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                                {
                                    MooOption.currentOptions[id].enabled = true;
                                }
                            }
                        }
                        byte alphaValue = 0;
                        bool doShadow = false;
                        if (rowOffset == 0)
                        {
                            alphaValue = 255;
                            xStart = (int)(tsb.GraphicsDevice.Viewport.Width / 2 - scaleChange * width * DisplayMultiplierReverse / 2);
                            // With the display multiplier at 1 and a viewport height of H, the
                            // selected row starts at H/2 - 100 and is 200 tall, so it is centred
                            // vertically.
                            yStart = (int)(tsb.GraphicsDevice.Viewport.Height / 2 - height / 2 * DisplayMultiplierReverse + height * rowOffset);
                            doShadow = true;
                        }
                        else if (rowOffset > 0)
                        {
                            scaleChange = 0.75f;
                            alphaValue = 150;
                            xStart = (int)(tsb.GraphicsDevice.Viewport.Width / 2 - scaleChange * width * DisplayMultiplierReverse / 2);
                            // Rows below stack down from the selected row's bottom edge. Row 1
                            // starts at H/2 + 100, and row 2 at H/2 + 100 + 200 * 0.75 = H/2 +
                            // 250; each is 150 tall.
                            yStart = (int)(tsb.GraphicsDevice.Viewport.Height / 2 + height / 2 * DisplayMultiplierReverse + height * (rowOffset - 1) * scaleChange * DisplayMultiplierReverse);
                        }
                        else if (rowOffset < 0)
                        {
                            scaleChange = 0.85f;
                            alphaValue = 150;
                            xStart = (int)(tsb.GraphicsDevice.Viewport.Width / 2 - scaleChange * width * DisplayMultiplierReverse / 2);
                            // Rows above stack upward from the selected row's top edge. Row -1
                            // starts at H/2 - 100 - 170 = H/2 - 270 and is 170 tall, so it ends
                            // exactly where the selected row begins.
                            yStart = (int)(tsb.GraphicsDevice.Viewport.Height / 2 - height / 2 * DisplayMultiplierReverse + height * rowOffset * scaleChange * DisplayMultiplierReverse);
                        }
                        // Width and height both take the row scale. Because xStart was centred
                        // with the same scale, every row stays centred on the viewport.
                        Rectangle menuItemDestination = new Rectangle(xStart, yStart, (int)(width * DisplayMultiplierReverse * scaleChange), (int)(height * DisplayMultiplierReverse * scaleChange));
                        #region Background
                        // Left cap: a square as tall as the row, placed just left of it, taken
                        // from a 64-pixel cell of the projectile sheet.
                        tsb.Draw(Main.textureProjectiles,
                            new Rectangle(
                                menuItemDestination.X - menuItemDestination.Height,
                                menuItemDestination.Y,
                                menuItemDestination.Height,
                                menuItemDestination.Height),
                            new Rectangle(192, 128, 64, 64),
                            new Color(255, 255, 255, (int)alphaValue));
                        // The middle cell is stretched across the row's full width.
                        tsb.Draw(Main.textureProjectiles,
                            new Rectangle(
                                menuItemDestination.X,
                                menuItemDestination.Y,
                                menuItemDestination.Width,
                                menuItemDestination.Height),
                            new Rectangle(256, 128, 64, 64),
                            new Color(255, 255, 255, (int)alphaValue));
                        // Right cap: a matching square just past the row's right edge. The three
                        // pieces together span the row width plus twice its height.
                        tsb.Draw(Main.textureProjectiles,
                            new Rectangle(
                                menuItemDestination.X + menuItemDestination.Width,
                                menuItemDestination.Y,
                                menuItemDestination.Height,
                                menuItemDestination.Height),
                            new Rectangle(320, 128, 64, 64),
                            new Color(255, 255, 255, (int)alphaValue));
                        #endregion
                        // Inset 3% from the top and 94% tall, which leaves equal 3% margins above
                        // and below. Text and icon are laid out against this box.
                        Rectangle headerRectangle = new Rectangle(
                            menuItemDestination.X,
                            (int)(menuItemDestination.Y + 0.03 * menuItemDestination.Height),
                            menuItemDestination.Width,
                            (int)(menuItemDestination.Height * 0.94));

                        #region text

                        Color textColor = new Color(255, 255, 255, (int)alphaValue);
                        string descString = MooOption.currentOptions[id].description;
                        string subDescString = "";
                        // Locked entries lose the shadow and draw in black at the same alpha.
                        // Outside the achievement menu their description is replaced with the
                        // unlock requirement; a locked achievement keeps its own description.
                        if (!MooOption.currentOptions[id].enabled)
                        {
                            doShadow = false;
                            textColor = new Color(0, 0, 0, (int)alphaValue);
                            if (MooOption.tempSelectedType != BonusType.Cheevo)
                            {
                                if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                                {
                                    descString = string.Format("Unlockable in the FULL VERSION!");
                                }
                                else
                                {
                                    // Cast to int so that the threshold prints without decimals.
                                    descString = string.Format("Unlocked at {0} Nerd Points", (int)MooOption.currentOptions[id].value);
                                }
                            }
                        }
                        else
                        {
                            textColor = new Color(255, 255, 255, (int)alphaValue);
                            if (MooOption.tempSelectedType == BonusType.Cheevo)
                            {
                                // Only earned achievements get this third line; other menus leave
                                // it empty.
                                subDescString = string.Format("{0} Nerd Points Earned", MooOption.currentOptions[id].value);
                            }
                        }

                        // Shadow copies sit one pixel right of and below the coloured text and are
                        // drawn first, so the coloured text lands on top. Only the opaque selected
                        // row gets them.
                        if (doShadow)
                        {
                            tsb.DrawString(
                              Main.fontSmall,
                              descString,
                              new Vector2(
                                  1 + headerRectangle.X + (height * DisplayMultiplierReverse) * scaleChange,
                                  1 + headerRectangle.Y + Main.fontMediumBold.MeasureString(MooOption.currentOptions[id].name).Y * DisplayMultiplierReverse * scaleChange),
                                  Color.Black, 0.0f, new Vector2(0, 0),
                              MooSettings.DisplayMultiplierReverse * scaleChange, SpriteEffects.None, 1);


                            tsb.DrawString(
                                    Main.fontMediumBold,
                                    MooOption.currentOptions[id].name,
                                    new Vector2(
                                        1 + headerRectangle.X + (height * DisplayMultiplierReverse) * scaleChange,
                                        1 + headerRectangle.Y),
                                    Color.Black, 0.0f, new Vector2(0, 0),
                                MooSettings.DisplayMultiplierReverse * scaleChange, SpriteEffects.None, 1);

                            tsb.DrawString(
                                   Main.fontSmallBold,
                                   subDescString,
                                   new Vector2(
                                       1 + headerRectangle.X + (height * DisplayMultiplierReverse) * scaleChange,
                                       1 + headerRectangle.Y + (Main.fontSmall.MeasureString(descString).Y + Main.fontMediumBold.MeasureString(MooOption.currentOptions[id].name).Y) * DisplayMultiplierReverse * scaleChange),
                                       Color.Black, 0.0f, new Vector2(0, 0),
                                   MooSettings.DisplayMultiplierReverse * scaleChange, SpriteEffects.None, 1);
                        }
                        // Text starts one row-height right of the header's left edge, leaving a
                        // square for the icon. MeasureString sizes are unscaled, so they are
                        // multiplied by the same scale the text is drawn at: the description sits
                        // under the name, and the third line sits under both.
                        tsb.DrawString(
                            Main.fontSmall,
                            descString,
                            new Vector2(
                                headerRectangle.X + (height * DisplayMultiplierReverse) * scaleChange,
                                headerRectangle.Y + Main.fontMediumBold.MeasureString(MooOption.currentOptions[id].name).Y * DisplayMultiplierReverse * scaleChange),
                                textColor, 0.0f, new Vector2(0, 0),
                            MooSettings.DisplayMultiplierReverse * scaleChange, SpriteEffects.None, 1);

                        tsb.DrawString(
                                Main.fontMediumBold,
                                MooOption.currentOptions[id].name,
                                new Vector2(
                                    headerRectangle.X + (height * DisplayMultiplierReverse) * scaleChange,
                                    headerRectangle.Y),
                                    textColor, 0.0f, new Vector2(0, 0),
                                MooSettings.DisplayMultiplierReverse * scaleChange, SpriteEffects.None, 1);

                        tsb.DrawString(
                               Main.fontSmallBold,
                               subDescString,
                               new Vector2(
                                   headerRectangle.X + (height * DisplayMultiplierReverse) * scaleChange,
                                   headerRectangle.Y + (Main.fontSmall.MeasureString(descString).Y + Main.fontMediumBold.MeasureString(MooOption.currentOptions[id].name).Y) * DisplayMultiplierReverse * scaleChange),
                                   textColor, 0.0f, new Vector2(0, 0),
                               MooSettings.DisplayMultiplierReverse * scaleChange, SpriteEffects.None, 1);
                        #endregion

                        // Character entries use a fixed 128-pixel cell from each model's own
                        // texture. Other types use the shared sheet through getSourceCell.
                        if (MooOption.tempSelectedType == BonusType.PlayerSkin)
                        {
                            tsb.Draw(
                                Player.lookupTextureForModel((PlayerModels)id),
                                new Rectangle(
                                    headerRectangle.X, headerRectangle.Y, headerRectangle.Height, headerRectangle.Height),
                                new Rectangle(0, 256, 128, 128),
                                textColor);
                        }
                        else
                        {
                            tsb.Draw(
                                MooOption.texture,
                                new Rectangle(
                                    headerRectangle.X,
                                    headerRectangle.Y,
                                    headerRectangle.Height,
                                    headerRectangle.Height),
                                MooOption.getSourceCell(
                                    id),
                                textColor);
                        }
                    }
                }
            }
            #endregion
            /// <summary>
            /// Builds every option list. The constructors run here read Cheevo.pointsEarned, so the
            /// achievement list must already be filled. Entries with a value of 0 start unlocked.
            /// </summary>
            public static void init()
            {
                #region player modals
                int tempID = 0;
                // Entry order must match PlayerModels, since Assign and draw cast the index to
                // that enum. The first four cost nothing, and the rest unlock at rising point
                // totals up to 110.
                selectPlayerModels[tempID++] = new MooOption("Agent MOO", 0);
                selectPlayerModels[tempID++] = new MooOption("Mr. Destructoid", 0);
                selectPlayerModels[tempID++] = new MooOption("Workmeng", 0);
                selectPlayerModels[tempID++] = new MooOption("Cheapy D", 0);

                selectPlayerModels[tempID++] = new MooOption("Jimmles", 5);
                selectPlayerModels[tempID++] = new MooOption("CTZ", 15);
                selectPlayerModels[tempID++] = new MooOption("Dyson", 25);
                selectPlayerModels[tempID++] = new MooOption("Chad", 35);
                selectPlayerModels[tempID++] = new MooOption("Topher", 45);
                selectPlayerModels[tempID++] = new MooOption("Anna", 55);
                selectPlayerModels[tempID++] = new MooOption("Colette", 65);
                selectPlayerModels[tempID++] = new MooOption("Reverend Anthony", 75);
                selectPlayerModels[tempID++] = new MooOption("Gentleman Dinosaur", 85);
                selectPlayerModels[tempID++] = new MooOption("Hippie", 95);
                selectPlayerModels[tempID++] = new MooOption("Electro Lemon", 100);
                selectPlayerModels[tempID++] = new MooOption("Wombat", 105);
                selectPlayerModels[tempID++] = new MooOption("Guitar Atomik", 110);
                #endregion
                #region player perks
                tempID = 0;
                // Ten entries in PerkTypes order, unlocking every 10 points from 0 to 90.
                selectPerks = new MooOption[MooSettings.numPerks];
                selectPerks[tempID++] = new MooOption("Grenadier", "Start the game with a grenade.", 0);
                selectPerks[tempID++] = new MooOption("Orange you glad", "Sack of oranges throws enemies\nfurther.", 10);
                selectPerks[tempID++] = new MooOption("Head Stomp", "Damage enemies by jumping on their\nheads. Fall from high heights for massive\ndamage!", 20);
                selectPerks[tempID++] = new MooOption("Holeyer than thou", "Start the game with a moo hole.", 30);
                selectPerks[tempID++] = new MooOption("Breakfast of Champions", "Start with 125 health.", 40);
                selectPerks[tempID++] = new MooOption("UZI Spammer", "Start the game with 10 UZI bullets.", 50);
                selectPerks[tempID++] = new MooOption("Miner", "Start the game with a mine.", 60);
                selectPerks[tempID++] = new MooOption("Raver", "Start the game with a tranq dart.", 70);
                selectPerks[tempID++] = new MooOption("White Cows Can't Jump", "This perk gives you an extra high jump.", 80);
                selectPerks[tempID++] = new MooOption("Bovine Constitution", "Gain immunity from Fire, Ice, and Trank Darts.", 90);
                #endregion
                #region maps
                tempID = 0;
                // The array is sized by Level.numberOfMaps, and five entries are written into it,
                // each costing 0.
                selectLevels = new MooOption[Level.numberOfMaps];
                selectLevels[tempID++] = new MooOption("The Barn", "", 0);
                selectLevels[tempID++] = new MooOption("Mexico", "", 0);
                selectLevels[tempID++] = new MooOption("Hockey Rink", "", 0);
                selectLevels[tempID++] = new MooOption("Space Void", "", 0);
                selectLevels[tempID++] = new MooOption("Beedog Space Temple", "", 0);
                // These three start disabled even though their threshold is 0, and Assign refuses
                // them while they stay disabled. In the full version, draw switches them on when
                // they are shown.
                selectLevels[1].enabled = false;
                selectLevels[2].enabled = false;
                selectLevels[3].enabled = false;
                #endregion
                #region game types
                tempID = 0;
                // Four entries in the order of the first four GameTypes members, because Assign
                // casts the index to that enum.
                selectGameTypes = new MooOption[4];
                selectGameTypes[tempID++] = new MooOption("Free For All", "Classic deathmatch mode. Kill all\nyour opponents to earn points.", 0);
                selectGameTypes[tempID++] = new MooOption("Team Deathmatch", "Team deathmatch mode. Kill enemies\non the other team to score points\nfor yours.", 0);
                selectGameTypes[tempID++] = new MooOption("Hippietitis", "One person starts off as a hippie\nand each person he takes out joins him.\nOutlast the hippie invasion to win!\n", 0);
                selectGameTypes[tempID++] = new MooOption("Ghost Ride the Whip", "Classic deathmatch mode. Kill all\nyour opponents to earn points.", 0);
                // Same pattern as the maps: only the first entry is enabled until draw switches
                // the others on outside trial mode.
                selectGameTypes[1].enabled = false;
                selectGameTypes[2].enabled = false;
                selectGameTypes[3].enabled = false;
                #endregion
            }
        }
        /// <summary>
        /// A lifetime counter whose value is its running total. Entries are created only inside
        /// this class, by init.
        /// </summary>
        public class Stat : MooBonus
        {
            /// <summary>
            /// Indexed by StatType. init fills it in enum order, so stats[(int)t].subtype equals t,
            /// and cheevoCheck, publishStat, playerRank and save rely on that.
            /// </summary>
            public static Stat[] stats = new Stat[numStatTypes];
            public StatType subtype;
            private Stat(StatType tempType, string tempName, string tempDetail)
            {
                this.subtype = tempType;
                this.name = tempName;
                this.description = tempDetail;
            }
            /// <summary>
            /// Marks an achievement earned, starts its on-screen prompt and saves at once. It then
            /// compares the points earned before and after to flag any perk or character whose
            /// threshold was crossed. Going from 10 to 15 points flags a character costing 15, but
            /// not the perk costing 10, which was already reached.
            /// </summary>
            public static void popCheevo(CheevoType tempType)
            {
                // The flags are cleared first so that they describe only this pop.
                Cheevo.boolNewCharacter = false;
                Cheevo.boolNewPerk = false;
                // Read before the achievement is enabled, so this total excludes its points. In
                // cheat mode both readings equal the full total, and nothing is flagged.
                int pointsBefore = Cheevo.pointsEarned;
                // Setting the delay to CheevoLength makes timeSincePop zero in Cheevo.draw, which
                // starts the grow animation.
                Main.delayCheevoPrompt = MooSettings.CheevoLength;
                Main.cheevoPromptType = tempType;
                Cheevo.cheevos[(int)tempType].enabled = true;
                // Saves before the lists are scanned; the two unlock flags themselves are not
                // written to the file.
                MooSettings.save();

                // Requires MooOption.init to have run, because iterating a null selectPerks
                // throws.
                foreach (MooOption perk in MooOption.selectPerks)
                {
                    if (Cheevo.pointsEarned >= perk.value && pointsBefore < perk.value)
                    {
                        Cheevo.boolNewPerk = true;
                    }
                }
                foreach (MooOption player in MooOption.selectPlayerModels)
                {
                    if (Cheevo.pointsEarned >= player.value && pointsBefore < player.value)
                    {
                        Cheevo.boolNewCharacter = true;
                    }
                }

            }
            /// <summary>
            /// Creates all 13 stats in StatType order with a value of 0; load can overwrite the
            /// values afterwards.
            /// </summary>
            public static void init()
            {
                int statCount = 0;
                stats[statCount++] = new Stat(StatType.ScoreTotal, "Score Total", "The number of points you have earned in-game.");
                stats[statCount++] = new Stat(StatType.Wins, "Wins", "The number of games where you finished first.");
                stats[statCount++] = new Stat(StatType.Kills, "Kills", "The number of opponents you have killed.");
                stats[statCount++] = new Stat(StatType.TalkKill, "Talk Kills", "The number of players you've killed while they were talking.");
                stats[statCount++] = new Stat(StatType.carJacks, "Hijacked Vehicles", "The number of vehicles you've stolen while someone was driving.");
                stats[statCount++] = new Stat(StatType.hippieTranks, "Hippie Tranks", "The number of hippies you have shot with tranquilizer darts.");
                stats[statCount++] = new Stat(StatType.survivedHippieGames, "Hippietitis Rounds Survived", "The number of times you survived the round in Hippietitis mode.");
                stats[statCount++] = new Stat(StatType.teamWins, "Team Deathmatch Wins", "The number of times your team won a team DM game.");
                stats[statCount++] = new Stat(StatType.ghostRidePoints, "Ghost Ride Points", "The number of points you have accumulated in the Ghost Ride the Whip mode.");
                stats[statCount++] = new Stat(StatType.Suicides, "Suicides", "The number of times you have died by jumping off a cliff.");
                stats[statCount++] = new Stat(StatType.HeadStomps, "Players Stomped", "The number of players you've killed with the Head Stomp perk.");
                stats[statCount++] = new Stat(StatType.Fires, "Kills by Fire", "The number of enemies you have killed with fire.");
                stats[statCount++] = new Stat(StatType.MooHoles, "Kills by Moo Hole", "The number of enemies you have sent off a cliff using moo holes.");
            }
            /// <summary>
            /// Builds a short summary of earned and total achievement points, total score, wins and
            /// rank. The doubles print with default formatting.
            /// </summary>
            public static string Profile()
            {
                return string.Format(
                      "AMMO Stats\n" +
                      "Nerd Points: {0}/{1}\n" +
                      "Game Points:{2}\n" +
                      "Wins:{3}\n" +
                      "Player Level:{4}", Cheevo.pointsEarned, Cheevo.pointsTotal, Stat.stats[(int)StatType.ScoreTotal].value, Stat.stats[(int)StatType.Wins].value, Stat.playerRank);
            }
            /// <summary>
            /// Each stat adds a line that begins with a newline, so the result starts with a line
            /// break, followed by 13 lines of name and value.
            /// </summary>
            public static string toString()
            {
                string temp = "";
                foreach (Stat s in Stat.stats)
                {
                    temp = string.Format("{0}\n{1}:    {2}", temp, s.name, s.value);
                }
                return temp;
            }
            /// <summary>
            /// Maps ScoreTotal to a rank from 1 to 20 using the first threshold it meets, checked
            /// from the top. A total of 5000 fails 7000 and meets 4500, so it gives rank 4.
            /// Anything under 750, negatives included, is rank 1, and 104500 or more is rank 20.
            /// </summary>
            public static int playerRank
            {
                get
                {
                    if (Stat.stats[(int)StatType.ScoreTotal].value >= 104500)
                    {
                        return 20;
                    }
                    else if (Stat.stats[(int)StatType.ScoreTotal].value >= 94500)
                    {
                        return 19;
                    }
                    else if (Stat.stats[(int)StatType.ScoreTotal].value >= 85000)
                    {
                        return 18;
                    }
                    else if (Stat.stats[(int)StatType.ScoreTotal].value >= 76000)
                    {
                        return 17;
                    }
                    else if (Stat.stats[(int)StatType.ScoreTotal].value >= 67500)
                    {
                        return 16;
                    }
                    else if (Stat.stats[(int)StatType.ScoreTotal].value >= 59500)
                    {
                        return 15;
                    }
                    else if (Stat.stats[(int)StatType.ScoreTotal].value >= 52000)
                    {
                        return 14;
                    }
                    else if (Stat.stats[(int)StatType.ScoreTotal].value >= 45000)
                    {
                        return 13;
                    }
                    else if (Stat.stats[(int)StatType.ScoreTotal].value >= 38500)
                    {
                        return 12;
                    }
                    else if (Stat.stats[(int)StatType.ScoreTotal].value >= 32500)
                    {
                        return 11;
                    }
                    else if (Stat.stats[(int)StatType.ScoreTotal].value >= 27000)
                    {
                        return 10;
                    }
                    else if (Stat.stats[(int)StatType.ScoreTotal].value >= 22000)
                    {
                        return 9;
                    }
                    else if (Stat.stats[(int)StatType.ScoreTotal].value >= 17500)
                    {
                        return 8;
                    }
                    else if (Stat.stats[(int)StatType.ScoreTotal].value >= 13500)
                    {
                        return 7;
                    }
                    else if (Stat.stats[(int)StatType.ScoreTotal].value >= 10000)
                    {
                        return 6;
                    }
                    else if (Stat.stats[(int)StatType.ScoreTotal].value >= 7000)
                    {
                        return 5;
                    }
                    else if (Stat.stats[(int)StatType.ScoreTotal].value >= 4500)
                    {
                        return 4;
                    }
                    else if (Stat.stats[(int)StatType.ScoreTotal].value >= 2500)
                    {
                        return 3;
                    }
                    else if (Stat.stats[(int)StatType.ScoreTotal].value >= 750)
                    {
                        return 2;
                    }
                    else
                    {
                        return 1;
                    }
                }
            }
            /// <summary>
            /// Only the server acts. It adds value to the local stat when the player is the local
            /// human on MainController, and broadcasts the increment for a remote human. Bots,
            /// other local players and unknown ids are ignored.
            /// </summary>
            public static void publishStat(int playerid, StatType statType, double value)
            {
                if (Main.theGame.boolIsServer)
                {
                    if (MooGame.playerDictionary.ContainsKey(playerid))
                    {
                        if (MooGame.playerDictionary[playerid].playerType == PlayerTypes.LocalHuman
                            && MooGame.playerDictionary[playerid].playerIndex == MooSettings.MainController)
                        {
                            Stat.stats[(int)statType].value += value;
                        }
                        else if (MooGame.playerDictionary[playerid].playerType == PlayerTypes.RemoteHuman)
                        {
                            // The packet is built from the player id, the stat type and the
                            // increment, not from a running total.
                            Main.theGame.broadcastPacket(MooXna.Packets.playerStat.Encode(playerid, statType, value), MooNet.NetworkObject.MooChannel.Unreliable);
                        }
                    }
                }
            }
        }
        #endregion
        #region Settings
        public static int buildMajor = 0;
        public static int buildMinor = 0;
        /// <summary>
        /// Volumes are doubles, but load reads them with int.Parse, so only whole-number text in
        /// the file is accepted.
        /// </summary>
        public static double volumeSound = 10;
        public static double volumeMusic = 10;
        public static ScreenSizes screenSize = ScreenSizes.x640x480;
        public static string gameAddress = "127.0.0.1:22182";
        public static bool boolAsyncLogic = false;
        public static int scoreLimit = 1000;
        public static int scoreLimitTeam = 2500;
        public static int maxConnections = 24;
        public static int delayPositionSend = 33;
        public static int logicDelay = 20;
        public static int delaySceneRefresh = 5000;
        public static bool boolConsoleOut = false;
        public static bool boolInlineLogic = false;
        /// <summary>
        /// Only the alpha is saved and loaded, under workcolor; the colour channels stay white.
        /// </summary>
        public static Color VeilColor = new Color(255, 255, 255, 100);

        /// <summary>
        /// Reads settings.xml from the storage folder when storage is connected and opens. Each
        /// value is read in its own try block, so a missing element or bad text leaves only that
        /// field unchanged; a missing element makes SelectSingleNode return null. initAll must have
        /// run so that profiles, achievements and stats exist to receive the values.
        /// </summary>
        public static void load()
        {
            XmlDocument settingsDocument = new XmlDocument();
            // With a null resolver, the XML loader does not fetch any external resource the file
            // refers to.
            settingsDocument.XmlResolver = null;
            if (Main.MooConsoleSettings.boolStorageConnected && Main.MooConsoleSettings.storageOpen())
            {
                FileInfo settingsFile = new FileInfo(Path.Combine(Main.MooConsoleSettings.storagePath, "settings.xml"));
                if (settingsFile.Exists)
                {
                    // The stream is closed at the end of this block, and storage is closed whether
                    // or not the file exists.
                    FileStream settingsStream = settingsFile.OpenRead();
                    // A malformed or cut-off file loads nothing, so every field keeps its value
                    // and the file and storage are still closed below.
                    try { settingsDocument.Load(settingsStream); }
                    catch { }
                    // If Load failed, the document is empty and this returns null, so every read
                    // below throws and is caught.
                    XmlNode settingsNode = settingsDocument.SelectSingleNode("gameSettings");

                    try { stringUsername = new StringBuilder(settingsNode.SelectSingleNode("username").InnerText); }
                    catch { }
                    try { stringPassword = new StringBuilder(settingsNode.SelectSingleNode("password").InnerText); }
                    catch { }
                    // bool.Parse accepts True or False in any letter case, which matches what save
                    // writes.
                    try { boolIsMale = bool.Parse(settingsNode.SelectSingleNode("gender").InnerText); }
                    catch { }
                    try { boolPews = bool.Parse(settingsNode.SelectSingleNode("pews").InnerText); }
                    catch { }
                    try { boolIsFullscreen = bool.Parse(settingsNode.SelectSingleNode("isFullscreen").InnerText); }
                    catch { }
                    // Stored as the enum's integer. A number outside ScreenSizes still casts
                    // without error.
                    try { screenSize = (ScreenSizes)int.Parse(settingsNode.SelectSingleNode("screenSize").InnerText); }
                    catch { }
                    try { volumeMusic = int.Parse(settingsNode.SelectSingleNode("volumeMusic").InnerText); }
                    catch { }
                    try { volumeSound = int.Parse(settingsNode.SelectSingleNode("volumeSound").InnerText); }
                    catch { }
                    // Profile n in memory is element n + 1 in the file, matching the names that
                    // save writes.
                    try { MooProfiles[0].playerModel = (PlayerModels)int.Parse(settingsNode.SelectSingleNode("playermodel1").InnerText); }
                    catch { }
                    try { MooProfiles[0].playerPerk = int.Parse(settingsNode.SelectSingleNode("playerperk1").InnerText); }
                    catch { }
                    try { MooProfiles[1].playerModel = (PlayerModels)int.Parse(settingsNode.SelectSingleNode("playermodel2").InnerText); }
                    catch { }
                    try { MooProfiles[1].playerPerk = int.Parse(settingsNode.SelectSingleNode("playerperk2").InnerText); }
                    catch { }
                    try { MooProfiles[2].playerModel = (PlayerModels)int.Parse(settingsNode.SelectSingleNode("playermodel3").InnerText); }
                    catch { }
                    try { MooProfiles[2].playerPerk = int.Parse(settingsNode.SelectSingleNode("playerperk3").InnerText); }
                    catch { }
                    try { MooProfiles[3].playerModel = (PlayerModels)int.Parse(settingsNode.SelectSingleNode("playermodel4").InnerText); }
                    catch { }
                    try { MooProfiles[3].playerPerk = int.Parse(settingsNode.SelectSingleNode("playerperk4").InnerText); }
                    catch { }
                    try { boolIsWorkMode = bool.Parse(settingsNode.SelectSingleNode("workmode").InnerText); }
                    catch { }
                    try
                    {
                        // byte.Parse accepts only 0 to 255, and the number becomes the veil's
                        // alpha.
                        VeilColor = new Color(255, 255, 255, (int)byte.Parse(settingsNode.SelectSingleNode("workcolor").InnerText));
                    }
                    catch { }

                    // Achievement and stat elements are named after enum members, so renaming a
                    // CheevoType or StatType member leaves an existing file's value for it unread.
                    foreach (Cheevo c in Cheevo.cheevos)
                    {
                        try
                        {
                            c.enabled = bool.Parse(settingsNode.SelectSingleNode("cheevos").SelectSingleNode(c.subtype.ToString()).InnerText);
                        }
                        catch { }
                    }
                    foreach (Stat s in Stat.stats)
                    {
                        try
                        {
                            s.value = double.Parse(settingsNode.SelectSingleNode("stats").SelectSingleNode(s.subtype.ToString()).InnerText);
                        }
                        catch { }
                    }
                    settingsStream.Close();
                }
                // Runs whether or not the file existed.
                Main.MooConsoleSettings.storageClose();
                if (MooPlatforms.MooBaseConsolePrefs.boolPC)
                {
                    // On PC, the resolution check runs after loading, once screenSize and
                    // isFullscreen may have changed.
                    Main.checkResolutions();
                }
            }
            else
            {
                Main.MooConsoleSettings.popStorage();
            }
        }

        /// <summary>
        /// Writes every setting, profile choice, achievement flag and stat value to settings.xml,
        /// replacing the file. It is called from popCheevo, so each new achievement is written at
        /// once. load finds elements by name, so the element order here does not need to match
        /// load's reading order.
        /// </summary>
        public static void save()
        {
            if (Main.MooConsoleSettings.boolStorageConnected && Main.MooConsoleSettings.storageOpen())
            {
                FileInfo settingsFile = new FileInfo(Path.Combine(Main.MooConsoleSettings.storagePath, "settings.xml"));
                // CreateText creates or truncates the file. The XML writer writes UTF-8 to its
                // underlying stream, and closing the writer closes that stream.
                XmlTextWriter writer = new XmlTextWriter(settingsFile.CreateText().BaseStream, Encoding.UTF8);
                writer.WriteStartDocument();
                writer.WriteStartElement("gameSettings");
                // Both StringBuilders start empty and must stay non-null, or ToString here throws.
                writer.WriteElementString("username", stringUsername.ToString());
                writer.WriteElementString("password", stringPassword.ToString());
                writer.WriteElementString("screenSize", ((int)screenSize).ToString());
                writer.WriteElementString("volumeMusic", volumeMusic.ToString());
                writer.WriteElementString("volumeSound", volumeSound.ToString());
                // Always writes four profiles, so all four MooProfiles slots must be filled, which
                // initAll does.
                for (int profile = 0; profile < 4; profile++)
                {
                    writer.WriteElementString("playermodel" + (profile + 1), ((int)MooProfiles[profile].playerModel).ToString());
                    writer.WriteElementString("playerperk" + (profile + 1), MooProfiles[profile].playerPerk.ToString());
                }
                writer.WriteElementString("gender", boolIsMale.ToString());
                writer.WriteElementString("pews", boolPews.ToString());
                writer.WriteElementString("isFullscreen", boolIsFullscreen.ToString());
                writer.WriteElementString("workmode", boolIsWorkMode.ToString());
                writer.WriteElementString("workcolor", VeilColor.A.ToString());

                writer.WriteStartElement("cheevos");
                foreach (Cheevo c in Cheevo.cheevos)
                {
                    writer.WriteElementString(c.subtype.ToString(), c.enabled.ToString());
                }
                writer.WriteEndElement();

                writer.WriteStartElement("stats");
                // Stats are written by index, cast to StatType for the element name. That name
                // equals each entry's subtype because Stat.init fills the array in enum order.
                for (int statIndex = 0; statIndex < numStatTypes; statIndex++)
                {
                    writer.WriteElementString(((StatType)statIndex).ToString(), Stat.stats[statIndex].value.ToString());
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Close();
                Main.MooConsoleSettings.storageClose();
            }
            else
            {
                Main.MooConsoleSettings.popStorage();
            }
        }
        #endregion
        #region Management Stuff
        /// <summary>
        /// Colour of the unlock lines drawn under the achievement prompt.
        /// </summary>
        public static Color colorHud = new Color(0, 232, 37);
        public static Team teamOne = Team.Blue_Team;
        public static Team teamTwo = Team.Red_Team;
        public static GameTypes gameType = GameTypes.Free_For_All;
        /// <summary>
        /// Four slots, one per controller, filled by MooBonus.initAll. load, save, Assign and the
        /// signed-in gamer lists all index into them.
        /// </summary>
        public static MooProfile[] MooProfiles = new MooProfile[4];
        public enum ControllerOptions
        {
            None,
            FullKeyboard,
            RightKeyboard,
            LeftKeyboard,
            Gamepad1,
            Gamepad2,
            Gamepad3,
            Gamepad4
        }
        #endregion
        #region HUD
        public static float DisplayMultiplier = 1;
        /// <summary>
        /// Used throughout the draw code here as the scale for positions, sizes and text.
        /// </summary>
        public static float DisplayMultiplierReverse = 1;
        /// <summary>
        /// Starting value of Main.delayCheevoPrompt when an achievement pops. Cheevo.draw measures
        /// the elapsed part as this value minus the remaining delay.
        /// </summary>
        public static float CheevoLength = 10;
        #endregion

        #region Hud and such
        public enum HudType
        {
            Full,
            NoScores,
            NoMap,
            MessageOnly,
            Minimal
        }
        #endregion

        #region Game Stuff
        private static string pPlayerName = "NULL";
        /// <summary>
        /// On the true XNA platform the gamer tag is returned and the stored name is ignored,
        /// although the setter still stores it.
        /// </summary>
        public static string playerName
        {
            get
            {
                if (MooPlatforms.MooBaseConsolePrefs.boolTrueXNA)
                {
                    return Main.MooConsoleSettings.gamerTag;
                }
                return pPlayerName;
            }
            set
            {
                pPlayerName = value;
            }
        }

        /// <summary>
        /// Returns the word unchanged when isMale is true. Otherwise only "he", "himself" and
        /// "his" have female forms, and any other word gets a fixed placeholder string.
        /// </summary>
        public static string getHeShe(bool isMale, string word)
        {
            if (isMale)
            {
                return word;
            }
            switch (word)
            {
                case "he":
                    return "she";
                case "himself":
                    return "herself";
                case "his":
                    return "her";
            }
            return "LOL NO ALTERNATE GENDER WORD";
        }

        public static double roundTime = 90;

        public enum ScoreType
        {
            None,
            Finished,
            FinishedFirst,
            Kill,
            Death,
        }
        public enum PlayerTypes
        {
            invalid,
            LocalHuman,
            RemoteHuman,
            Bot
        }
        /// <summary>
        /// Order must match MooOption.init's character list and the NumPlayerModels count.
        /// </summary>
        public enum PlayerModels
        {
            Agent_MOO,
            MR_DESTRUCTOID,
            Workmeng,
            Cheapy,
            Jimmles,
            CTZ,
            Dyson,
            Chad,
            Topher,
            Anna,
            Colette,
            Reverend_Anthony,
            Gentleman_Dinosaur,
            Hippie,
            Electro_Lemon,
            Wombat,
            Guitar_Atomik
        }
        #region killTypes
        public enum killType
        {
            suicide,
            kill,
            carKill,
            environmentalKill,
            MooHoleKill,
            teamKill,
            T1Win,
            T2Win,
            stompKill,
        }
        /// <summary>
        /// The first three modes use the full point table. Every other mode, including Ghost Ride
        /// and Coop, gives a flat 10 per kill type except suicides, which give 0, while team kills
        /// and wins keep their values.
        /// Every killType has a case in both tables, so -255 is returned only for a value outside
        /// the enum.
        /// </summary>
        public static int getPoints(killType tempKill)
        {
            // Chooses the table by the running game's mode in Main.theGame, not by the gameType
            // field that Assign sets. A normal kill scores 100 in Team Deathmatch, but the same
            // kill scores 10 in Ghost Ride.
            switch (Main.theGame.gameType)
            {
                case GameTypes.Free_For_All:
                case GameTypes.Team_Deathmatch:
                case GameTypes.Hippietitis:
                    switch (tempKill)
                    {
                        case killType.kill:
                            return 100;
                        case killType.carKill:
                            return 50;
                        case killType.suicide:
                            return -15;
                        case killType.teamKill:
                            return -35;
                        case killType.environmentalKill:
                            return 100;
                        case killType.MooHoleKill:
                            return 75;
                        case killType.stompKill:
                            return 100;
                        case killType.T1Win:
                        case killType.T2Win:
                            return 50;
                    }
                    break;
                default:
                    switch (tempKill)
                    {
                        case killType.kill:
                            return 10;
                        case killType.carKill:
                            return 10;
                        case killType.suicide:
                            return 0;
                        case killType.teamKill:
                            return -35;
                        case killType.environmentalKill:
                            return 10;
                        case killType.MooHoleKill:
                            return 10;
                        case killType.stompKill:
                            return 10;
                        case killType.T1Win:
                        case killType.T2Win:
                            return 50;
                    }
                    break;
            }
            return -255;
        }
        #endregion
        public static StringBuilder stringUsername = new StringBuilder("");
        public static StringBuilder stringPassword = new StringBuilder("");
        public static Sprite[] menuPlayerControlSprites = new Sprite[4];
        /// <summary>
        /// Prefers the first signed-in gamer allowed to join online sessions, then falls back to
        /// the first signed-in gamer. With no profile bound to a controller, both lists are empty
        /// and indexing [0] throws.
        /// </summary>
        public static SignedInGamer localhost
        {
            get
            {
                if (SignedInLiveGamers().Count > 0)
                {
                    return SignedInLiveGamers()[0];
                }
                else
                {
                    return SignedInGamers()[0];
                }
            }
        }
        /// <summary>
        /// Adds one entry per profile that has a controller assigned, in profile order, read from
        /// XNA's signed-in gamer table by that profile's PlayerIndex.
        /// </summary>
        public static List<SignedInGamer> SignedInGamers()
        {
            List<SignedInGamer> temp = new List<SignedInGamer>();
            foreach (MooProfile p in MooProfiles)
            {
                if (p.MooControlIndex != ControllerOptions.None)
                {
                    temp.Add(Gamer.SignedInGamers[p.playerIndex]);
                }
            }
            return temp;
        }
        /// <summary>
        /// Works like SignedInGamers but keeps only gamers whose privileges allow online sessions.
        /// On PC, it considers only controller One.
        /// </summary>
        public static List<SignedInGamer> SignedInLiveGamers()
        {
            List<SignedInGamer> temp = new List<SignedInGamer>();
            foreach (MooProfile p in MooProfiles)
            {
                if (p.MooControlIndex != ControllerOptions.None)
                {
                    if (!MooPlatforms.MooBaseConsolePrefs.boolPC || p.playerIndex == PlayerIndex.One)
                    {
                        if (Gamer.SignedInGamers[p.playerIndex].Privileges.AllowOnlineSessions)
                        {
                            temp.Add(Gamer.SignedInGamers[p.playerIndex]);
                        }
                    }
                }
            }
            return temp;
        }
        #endregion
        /// <summary>
        /// Member order is the array order of Cheevo.cheevos and must match Cheevo.init. Member
        /// names are the XML element names used by save and load.
        /// </summary>
        public enum CheevoType
        {
            Pews,
            Ghost500,
            Ghost2500,
            Ghost5000,
            Hippie1Trank,
            Hippie5Trank,
            Wins1,
            Wins5,
            Wins20,
            Jack1Car,
            Jack10Car,
            Jack50Car,
            Over9000,
            Talk1Kill,
            Talk10Kill,
            Talk25Kill,
            Hippietitis1,
            Hippietitis10,
            Hippietitis25,
            CheckYourself,
            TeamWin1,
            TeamWin5,
            TeamWin25,
            ItalianPlumber,
            Toasty,
            Cake,
            Level2,
            Level3,
            Level4,
            Level5,
            Level6,
            Level7,
            Level8,
            Level9,
            Level10,
            Level11,
            Level12,
            Level13,
            Level14,
            Level15,
            Level16,
            Level17,
            Level18,
            Level19,
            Level20
        };
        /// <summary>
        /// Member order must match Stat.init and numStatTypes. Member names are the element names
        /// under stats in the settings file.
        /// </summary>
        public enum StatType
        {
            ScoreTotal,
            Wins,
            Kills,
            TalkKill,
            carJacks,
            hippieTranks,
            survivedHippieGames,
            teamWins,
            ghostRidePoints,
            Suicides,
            HeadStomps,
            Fires,
            MooHoles
        };
        /// <summary>
        /// Selects the option list, the icon sheet and the Assign branch. It has no member for
        /// stats.
        /// </summary>
        public enum BonusType
        {
            PlayerSkin,
            PlayerPerk,
            Level,
            Cheevo,
            GameType
        };
        /// <summary>
        /// NumberTypes is last, so its value, 12, equals the number of members before it.
        /// </summary>
        public enum WeaponTypes
        {
            Orange,
            Pistol,
            UZI,
            Freezer,
            Rocket,
            Grenade,
            Mine,
            Tranquillaizer,
            PimplePigGun,
            Missile,
            MooHole,
            Fire,
            NumberTypes
        };
        /// <summary>
        /// The first ten members follow MooOption.selectPerks order; None, at 10, has no entry in
        /// that list.
        /// </summary>
        public enum PerkTypes
        {
            Grenade,
            Orange,
            HeadStomp,
            MooHole,
            Health,
            UziClip,
            Miner,
            Trank,
            Jump,
            Immunity,
            None
        };
        /// <summary>
        /// The first four members follow the selectGameTypes list. getPoints gives Free_For_All,
        /// Team_Deathmatch and Hippietitis the full point table.
        /// </summary>
        public enum GameTypes
        {
            Free_For_All,
            Team_Deathmatch,
            Hippietitis,
            Ghost_Ride_The_Whip,
            Coop
        }
        /// <summary>
        /// Nine members, matching NumTeams.
        /// </summary>
        public enum Team
        {
            None,
            Moo_Team,
            Hippie_Infected,
            Red_Team,
            Blue_Team,
            Green_Team,
            Pink_Team,
            Purple_Team,
            Yellow_Team
        }
    }
}
