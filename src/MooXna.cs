/*
 * Defines two Player subclasses. LocalPlayer turns one local profile's keyboard or gamepad input
 * into movement and action requests and draws that player's view and HUD; RemotePlayer only runs
 * the network-packet and game-logic update. Each frame LocalPlayer.Update reads the packet, then,
 * while in game, runs logic, every weapon and UpdateKeyboard, and always shifts the background
 * offset pointBG by the sprite's movement. UpdateKeyboard rewrites the request fields and sets
 * boolControlsChangedSinceUpdate only when input differs from the saved previousRequest values.
 * drawPerspective reads pointBG, boolShowMiniMap and keyJump from the other members.
 */
#region Using Statements
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using MooXna.MooPlatforms;
#endregion

namespace MooXna
{
	/// <summary>
	/// This is a subclass of the Player class that is controlled by the
	/// local player.
	/// </summary>
	public class LocalPlayer : Player
	{
		/// <summary>
		/// Copied from this player's profile in the constructor; it picks the key mapping and is
		/// passed to getKeyboardState and vibrate to choose the device.
		/// </summary>
		MooSettings.ControllerOptions controlScheme;
		/// <summary>
		/// When true, Update stops moving the background on that axis; the stored sprite position
		/// is still refreshed, so unlocking later applies only movement made after that.
		/// </summary>
		public bool skyLockX = false;
		public bool skyLockY = false;

		// Button mappings for PC ports.
		private Keys keyNextWeapon;
		/// <summary>
		/// Only the FullKeyboard scheme assigns keyZoomIn and keyZoomOut, and gamepad schemes
		/// assign no key at all, so unassigned keys keep the enum default. LeftKeyboard and
		/// RightKeyboard map keyDuck and keyUse to the same key, so that key sets both presses.
		/// </summary>
		private Keys keyPrevWeapon;
		private Keys keyJump;
		private Keys keyDuck;
		private Keys keyShoot;
		private Keys keyUp;
		private Keys keyDown;
		private Keys keyLeft;
		private Keys keyRight;
		private Keys keyZoomIn;
		private Keys keyZoomOut;
		private Keys keyUse;

		// Save these values for network packets.
		public bool previousRequestShoot;
		/// <summary>
		/// UpdateKeyboard compares fresh input against these and copies the input into them
		/// whenever anything changed.
		/// </summary>
		public bool previousRequestTalk;
		public bool previousRequestJump;
		public bool previousRequestDuck;
		public bool previousRequestUse;
		public bool previousRequestPrevWeapon;
		public bool previousRequestNextWeapon;
		public float previousRequestX;
		public float previousRequestY;
		/// <summary>
		/// Starts true, is forced off in the constructor when more than one controller is in use,
		/// and is flipped by R3 or M.
		/// </summary>
		private bool boolShowMiniMap = true;

		public LocalPlayer(int playertempid, PlayerIndex tempindex) : base(playertempid)
		{
			// With more than one controller the screen is split, so the minimap and the scoreboard
			// are turned off.
			if (Main.MooConsoleSettings.numControllers() > 1)
			{
				boolShowMiniMap = false;
				if (MooSettings.boolShowScores)
					MooSettings.boolShowScores = false;
			}

			// Fewer than three controllers turns messages on; nothing here turns them off, so with
			// three or more the earlier setting stays.
			if (Main.MooConsoleSettings.numControllers() < 3)
			{
				MooSettings.boolShowMessages = true;
			}

			// Records this player's id in the profile at its PlayerIndex so the profile can be
			// matched back to the player.
			MooSettings.MooProfiles[(int)tempindex].localPlayerID = playertempid;

			// Gamer code.
			localhost = MooSettings.localhost.Gamertag;
			
			// Player setup code.
			playerType = MooSettings.PlayerTypes.LocalHuman;

			playerIndex = tempindex;

			controlScheme = MooSettings.MooProfiles[(int)playerIndex].MooControlIndex;

			gender = MooSettings.boolIsMale;
                        // This name is overwritten just below by a gamertag in both branches.
                        name = MooSettings.playerName.ToString(); 

			// On PC every local player reads the gamertag signed in at PlayerIndex.One, so all of
			// them get that name; elsewhere each uses its own index.
			if (MooBaseConsolePrefs.boolPC)
				name = Gamer.SignedInGamers[PlayerIndex.One].Gamertag;
			else
				name = Gamer.SignedInGamers[playerIndex].Gamertag;

			playerModel = MooSettings.MooProfiles[(int)playerIndex].playerModel;
			perk = (MooSettings.PerkTypes)MooSettings.MooProfiles[(int)playerIndex].playerPerk;

			// The rank comes from one shared stat, not from the per-index profile, so every local
			// player gets the same level.
			playerLevel = MooSettings.Stat.playerRank;
			color = Color.White;

			// Keyboard settings.
			switch (controlScheme)
			{
				// Gamepad schemes match no case and leave every key field at its default.
				case MooSettings.ControllerOptions.FullKeyboard:
					this.keyNextWeapon = Keys.X;
					this.keyPrevWeapon = Keys.Z;
					this.keyJump = Keys.LeftControl;
					this.keyDuck = Keys.LeftAlt;
					this.keyShoot = Keys.LeftShift;
					this.keyUp = Keys.Up;
					this.keyDown = Keys.Down;
					this.keyLeft = Keys.Left;
					this.keyRight = Keys.Right;
					this.keyZoomIn = Keys.OemPlus;
					this.keyZoomOut = Keys.OemMinus;
					this.keyUse = Keys.Space;
					break;
				case MooSettings.ControllerOptions.RightKeyboard:
					this.keyNextWeapon = Keys.OemQuestion;
					this.keyPrevWeapon = Keys.OemPeriod;
					this.keyJump = Keys.RightControl;
					this.keyDuck = Keys.RightAlt;
					this.keyShoot = Keys.RightShift;
					this.keyUp = Keys.Up;
					this.keyDown = Keys.Down;
					this.keyLeft = Keys.Left;
					this.keyRight = Keys.Right;
					this.keyUse = Keys.RightAlt;
					break;
				case MooSettings.ControllerOptions.LeftKeyboard:
					this.keyNextWeapon = Keys.E;
					this.keyPrevWeapon = Keys.Q;
					this.keyJump = Keys.LeftControl;
					this.keyDuck = Keys.LeftAlt;
					this.keyShoot = Keys.LeftShift;
					this.keyUp = Keys.W;
					this.keyDown = Keys.S;
					this.keyLeft = Keys.A;
					this.keyRight = Keys.D;
					this.keyUse = Keys.LeftAlt;
					break;
			}
		}

		#region Update Functions

		/// <summary>
		/// The packet is read first; logic, weapon updates and input run only in the inGame state,
		/// while the background shift below runs in every state.
		/// </summary>
		public override void Update(double elapsed)
		{
			UpdateNetworkPacket();

			if (Main.currentGameState == Main.MooGameState.inGame)
			{
				UpdateLogic(elapsed);

				for (int i = 0; i < Weapon.numberOfWeapons; i++)
				{
					weapons[i].Update(elapsed);
				}

				UpdateKeyboard(elapsed);
			}

			// pointBGLastPosition still holds last frame's sprite position, so this leaves (last -
			// current) here. Example: last X 100, now 110, zoomIndex 1 gives a delta of -10 and
			// moves pointBG.X by -5. It must run before the assignment below overwrites the stored
			// position.
			pointBGLastPosition.X -= sprite.Position.X;
			pointBGLastPosition.Y -= sprite.Position.Y;
			// Only the addition is skipped when locked; the stored position is still updated on
			// the next line.
			if (!skyLockX)
				pointBG.X += pointBGLastPosition.X * zoomIndex / 2;
			if (!skyLockY)
				pointBG.Y += pointBGLastPosition.Y * zoomIndex / 2;
			pointBGLastPosition = sprite.Position;
		}

		#endregion

		#region Input

		/// <summary>
		/// Raised toward 2 by zoom input, lowered by zoom-out input only while the safe-area check
		/// allows it, and also scales the background shift in Update.
		/// </summary>
		public float zoomIndex = 1.0f;
		/// <summary>
		/// Accumulated background offset handed to the level's Draw in drawPerspective.
		/// </summary>
		private Vector2 pointBG = new Vector2();
		/// <summary>
		/// Holds the sprite position from the previous Update so the next frame can take the
		/// difference.
		/// </summary>
		private Vector2 pointBGLastPosition = new Vector2();

		/// <summary>
		/// Reads input for this control scheme, applies zoom, minimap and debug toggles directly,
		/// and stores movement and button requests only when they change.
		/// </summary>
		private void UpdateKeyboard(double elapsed)
		{
			KeyboardState inputKeyboard;
			MooGamePad.MooGamePadState inputGamepad;

			inputKeyboard = MooGamePad.getKeyboardState(controlScheme);
			// The gamepad state is read from the profile's stored gPad rather than polled here.
			inputGamepad = MooSettings.MooProfiles[(int)playerIndex].gPad;

			// Only one strength is applied, highest first; all delays at zero stop the motors.
			// This runs before the pause check, so rumble keeps updating while paused.
			if (delayPlayerVibrateHigh > 0)
			{
				Main.MooConsoleSettings.vibrate(controlScheme, 1f, 1f);
			}
			else if (delayPlayerVibrateMedium > 0)
			{
				Main.MooConsoleSettings.vibrate(controlScheme, 0.66f, 0.66f);
			}
			else if (delayPlayerVibrateLow > 0)
			{
				Main.MooConsoleSettings.vibrate(controlScheme, 0.33f, 0.33f);
			}
			else
			{
				Main.MooConsoleSettings.vibrate(controlScheme, 0f, 0f);
			}

			float movement_x = 0.0f;
			float movement_y = 0.0f;

			bool pressJump = false;
			bool pressDuck = false;
			bool pressShoot = false;
			bool pressChat = false;
			bool pressUse = false;
			bool pressNextWeapon = false;
			bool pressPrevWeapon = false;

			// Don't pay attention to any input while in the pause menu.
			if (Main.boolPauseMenu || (Main.MooMenu.keyboardWaitingState != Main.MooMenu.KeyboardWaitingStates.none))
			{
				// While paused or waiting on text entry, pressChat is raised and both input states
				// are replaced with empty ones, so no other press or stick value registers.
				pressChat = true;

				inputKeyboard = new KeyboardState();
				inputGamepad = new MooGamePad.MooGamePadState();
			}
			
			// Make sure area stays completely on screen.
			if (inputKeyboard.IsKeyDown(keyZoomIn)
				|| inputGamepad.ThumbSticks.Right.Y < -0.15d)
			{
				// Zoom-in comes from the key or the right stick pushed past -0.15. A step that
				// would pass 2 snaps to exactly 2, e.g. 1.95 with elapsed 0.1 gives 2.0.
				float temp = zoomIndex + (float)(1f * elapsed);
				if (temp > 2f)
					zoomIndex = 2f;
				else
					zoomIndex += (float)(1f * elapsed);
			}

			if (inputKeyboard.IsKeyDown(keyZoomOut)
				|| inputGamepad.ThumbSticks.Right.Y > 0.15d)
			{
				float temp = zoomIndex - (float)(1f * elapsed);
				// Zoom-out is refused outright rather than clamped. Example: safe-area height 720,
				// zoomIndex 0.6, elapsed 0.05 gives temp 0.55 and 1280*0.55 = 704, which is not
				// above 720, so the zoom stays 0.6.
				if (Main.viewTitleSafeAreaLocal.Height < (1280*temp))
					zoomIndex -= (float)(1f * elapsed);
			}

			if ((inputGamepad.Buttons.R3 == ButtonState.Pressed) 
				|| (inputKeyboard.IsKeyDown(Keys.M)))
			{
				// Main.elapsedKeystrokeMS is one shared debounce timer; the M, F1 and F11 toggles
				// all reset it, so a toggle blocks the others for 250 ms.
				if (Main.elapsedKeystrokeMS > 250)
				{
					Main.elapsedKeystrokeMS = 0;
					boolShowMiniMap = !boolShowMiniMap;
				}
			}

			// Previous weapon is checked first, so holding both shoulders selects only the
			// previous weapon.
			if ((inputGamepad.Buttons.LeftShoulder == ButtonState.Pressed)
				|| (inputKeyboard.IsKeyDown(keyPrevWeapon)))
			{
				pressPrevWeapon = true;
			}
			else if ((inputGamepad.Buttons.RightShoulder == ButtonState.Pressed)
				|| (inputKeyboard.IsKeyDown(keyNextWeapon)))
			{
				pressNextWeapon = true;
			}

			if ((inputGamepad.Buttons.A == ButtonState.Pressed)
				|| (inputKeyboard.IsKeyDown(keyJump)))
			{
				pressJump = true;
			}
			else
			{
				pressJump = false;
			}

			// Duck is mapped to the gamepad Y button.
			if ((inputGamepad.Buttons.Y == ButtonState.Pressed)
				|| (inputKeyboard.IsKeyDown(keyDuck)))
			{
				pressDuck = true;
			}
			else
			{
				pressDuck = false;
			}

			// PC only: F1 toggles debug info and shows or hides Main.snippy along with it.
			if (inputKeyboard.IsKeyDown(Keys.F1)
				&& (MooBaseConsolePrefs.boolPC)
				&& (Main.elapsedKeystrokeMS >= 250))
			{
				if (MooGame.boolDebugInfo)
				{
					MooGame.boolDebugInfo = false;
                                        Main.snippy.currentLife = MooEntity.LifeState.Invisible;
				}
				else
				{
					MooGame.boolDebugInfo = true;
                                        Main.snippy.currentLife = MooEntity.LifeState.Active;
				}
				Main.elapsedKeystrokeMS = 0;
			}

			// Shoot fires on a right trigger past 0.3, X, L1 or the shoot key.
			if ((inputGamepad.rightTrigger > 0.3d)
				|| (inputGamepad.IsButtonDown(inputGamepad.Buttons.X))
				|| (inputGamepad.Buttons.L1 == ButtonState.Pressed)
				|| (inputKeyboard.IsKeyDown(keyShoot)))
			{
				pressShoot = true;
			}

			if ((inputGamepad.Buttons.B == ButtonState.Pressed)
				|| (inputKeyboard.IsKeyDown(keyUse)))
			{
				pressUse = true;
			}

			// Digital left forces a full -1; the stick alone passes its analog value, e.g. -0.6.
			// The right block runs after this one, so when both directions trigger, the right
			// block decides.
			if ((inputGamepad.ThumbSticks.Left.X < -0.2d)
				|| (inputGamepad.DPad.Left == ButtonState.Pressed)
				|| (inputKeyboard.IsKeyDown(keyLeft)))
			{
				if (inputKeyboard.IsKeyDown(keyLeft)
					|| (inputGamepad.DPad.Left == ButtonState.Pressed))
					movement_x = -1.0f;
				else
					movement_x = inputGamepad.ThumbSticks.Left.X;
			}

			if ((inputGamepad.ThumbSticks.Left.X > 0.2d)
				|| (inputKeyboard.IsKeyDown(keyRight))
				|| (inputGamepad.DPad.Right == ButtonState.Pressed))
			{
				if (inputKeyboard.IsKeyDown(keyRight)
					|| (inputGamepad.DPad.Right == ButtonState.Pressed))
					movement_x = 1.0f;
				else
					movement_x = inputGamepad.ThumbSticks.Left.X;
			}

			// The stick's Y is negated before testing against 0.1. Digital up together with any
			// digital horizontal input gives 0.5 instead of 1.0, halving vertical speed on
			// diagonals. The down block runs second and wins when both trigger.
			if ((-inputGamepad.ThumbSticks.Left.Y < -0.1d)
				|| (inputKeyboard.IsKeyDown(keyUp))
				|| (inputGamepad.DPad.Up == ButtonState.Pressed))
			{
				if (inputKeyboard.IsKeyDown(keyUp)
					|| (inputGamepad.DPad.Up == ButtonState.Pressed))
				{
					if (
						inputKeyboard.IsKeyDown(keyLeft)
						|| inputKeyboard.IsKeyDown(keyRight)
						|| (inputGamepad.DPad.Right == ButtonState.Pressed)
						|| (inputGamepad.DPad.Left == ButtonState.Pressed))
						movement_y = 0.5f;
					else
						movement_y = 1.0f;
				}
				else
					movement_y = -inputGamepad.ThumbSticks.Left.Y;
			}

			if ((-inputGamepad.ThumbSticks.Left.Y > 0.1d)
				|| (inputKeyboard.IsKeyDown(keyDown))
				|| (inputGamepad.DPad.Down == ButtonState.Pressed))
			{
				if (inputKeyboard.IsKeyDown(keyDown)
					|| (inputGamepad.DPad.Down == ButtonState.Pressed))
				{
					if (
						inputKeyboard.IsKeyDown(keyLeft)
						|| inputKeyboard.IsKeyDown(keyRight)
						|| (inputGamepad.DPad.Right == ButtonState.Pressed)
						|| (inputGamepad.DPad.Left == ButtonState.Pressed))
						movement_y = -0.5f;
					else
						movement_y = -1.0f;
				}
				else
					movement_y = -inputGamepad.ThumbSticks.Left.Y;
			}

			// F11 toggles the HUD, and only for the server on PC.
			if (Main.theGame.boolIsServer && inputKeyboard.IsKeyDown(Keys.F11)
				&& Main.elapsedKeystrokeMS > 250 && MooBaseConsolePrefs.boolPC) // keyboard
			{
				MooSettings.boolDrawHud = !MooSettings.boolDrawHud;
				Main.elapsedKeystrokeMS = 0;
			}

			// Horizontal movement is compared against requestX; the other values are compared
			// against the saved previous fields. When nothing differs, every request field keeps
			// its last value and no update is flagged.
			if (requestX != movement_x
				|| previousRequestY != movement_y
				|| previousRequestJump != pressJump
				|| previousRequestDuck != pressDuck
				|| previousRequestShoot != pressShoot
				|| previousRequestNextWeapon != pressNextWeapon
				|| previousRequestPrevWeapon != pressPrevWeapon
				|| previousRequestUse != pressUse
				|| previousRequestTalk != pressChat
				|| prevRequestPrevWeapon != requestPrevWeapon
				|| prevRequestNextWeapon != requestNextWeapon )
			{
				previousRequestX = movement_x;
				previousRequestY = movement_y;
				previousRequestJump = pressJump;
				previousRequestDuck = pressDuck;
				previousRequestShoot = pressShoot;
				previousRequestUse = pressUse;
				previousRequestNextWeapon = pressNextWeapon;
				previousRequestPrevWeapon = pressPrevWeapon;
				previousRequestTalk = pressChat;
				// prevRequest takes the old request before it is overwritten, so a change in
				// weapon input makes the next call see them differ and flag another update, until
				// the two agree.
				prevRequestPrevWeapon = requestPrevWeapon;
				prevRequestNextWeapon = requestNextWeapon;

				requestX = movement_x;
				requestY = movement_y;
				requestJump = pressJump;
				requestDuck = pressDuck;
				requestShoot = pressShoot;
				requestUse = pressUse;
				requestNextWeapon = pressNextWeapon;
				requestPrevWeapon = pressPrevWeapon;
				// When boolTrueXNA is set, requestTalk is never written here and keeps whatever
				// value it had.
				if (!MooBaseConsolePrefs.boolTrueXNA)
					requestTalk = pressChat;
			boolControlsChangedSinceUpdate = true;
			}
		}

		#endregion Input

		#region Drawing

		// Draw the view from the perspective of this player.
		public void drawPerspective(SpriteBatch graphicsSpriteBatch, double elapsed)
		{
			// The camera is set for this player's id before the level and entities are drawn; the
			// level also gets the tranquilized flag and the background offset.
			Main.CalcCameraPos(playerID);
			if (currentLife == MooEntity.LifeState.trippingBalls)
				Main.theGame.currentLevel.Draw(graphicsSpriteBatch, elapsed, true, pointBG);
			else
				Main.theGame.currentLevel.Draw(graphicsSpriteBatch, elapsed, false, pointBG);

			// Each shared collection stays locked for its whole loop so it cannot change while it
			// is being drawn.
			lock (MooGame.vehicles)
				foreach (Vehicle veh in MooGame.vehicles)
				{
					veh.Draw(graphicsSpriteBatch, elapsed);
				}

			lock (Program.lockPlayers)
				foreach (KeyValuePair<int, Player> entry in MooGame.playerDictionary)
				{
					// With no team every player, including this one, is tagged as an enemy; with a
					// team, only players on a different team are tagged.
					bool enemyTag = true;
					if (team != MooSettings.Team.None)
						if (team == entry.Value.team)
							enemyTag = false;

					entry.Value.Draw(graphicsSpriteBatch, elapsed, enemyTag);
				}

			MooEffect.Draw(graphicsSpriteBatch, elapsed);
			Pickup.DrawAll(graphicsSpriteBatch, elapsed);
			MooHazard.DrawAll(graphicsSpriteBatch, elapsed);

			// Once the game is decided no HUD is drawn; while paused the world is drawn and the
			// method returns before the HUD.
			if (Main.currentGameState != Main.MooGameState.inGameDecided)
			{
				if (Main.currentGameState == Main.MooGameState.inGamePaused)
				{
					return;
				}

				Color drawColorString = MooSettings.colorHud;

				if (delayPlayerScoreFlash > 0)
				{
					// The colour switches every 10 ms of wall-clock time: 123 ms gives 12, which
					// is even, so lime; 135 ms gives 13, so white.
					if ((System.DateTime.Now.Millisecond / 10) % 2 == 0)
						drawColorString = Color.Lime;
					else
						drawColorString = Color.White;
				}

				// Rescale some of the action so it's not fucking huge for 1080p.
				float hudScaleAdjustment = MooSettings.DisplayMultiplierReverse;
				// xnaUIAdjustment stays at the display multiplier, while hudScaleAdjustment is
				// halved whenever there is more than one local player; both branches below do the
				// same thing.
				float xnaUIAdjustment = MooSettings.DisplayMultiplierReverse;

				SpriteFont hudFontLarge = Main.fontLargeBold;
				SpriteFont hudFontSmall = Main.fontMediumBold;
				if (Main.theGame.numberOfLocalPlayers > 2)
				{
					hudFontLarge = Main.fontMediumBold;
					hudFontSmall = Main.fontSmallBold;
					hudScaleAdjustment = hudScaleAdjustment * 0.5f;
				}
				else if (Main.theGame.numberOfLocalPlayers > 1)
				{
					hudFontLarge = Main.fontMediumBold;
					hudFontSmall = Main.fontSmallBold;
					hudScaleAdjustment = hudScaleAdjustment * 0.5f;
				}				


				string scoreText = String.Format("Score: {0} ", score.ToString());
				// Draw score with shadow.
				if (MooSettings.boolDrawHud)
				{
					// Shadow first.
					graphicsSpriteBatch.DrawString(hudFontLarge, scoreText,
							new Vector2(
								(float)Main.viewTitleSafeAreaLocal.Left + 1f,
								(float)Main.viewTitleSafeAreaLocal.Top + 1f),
							Color.Black, 0f, new Vector2(0f, 0f), xnaUIAdjustment, SpriteEffects.None, 1f);

					// Same text on top.
					graphicsSpriteBatch.DrawString(hudFontLarge, scoreText,
							new Vector2(
								(float)Main.viewTitleSafeAreaLocal.Left,
								(float)Main.viewTitleSafeAreaLocal.Top),
							drawColorString, 0f, new Vector2(0f, 0f), xnaUIAdjustment, SpriteEffects.None, 1f);


					// Lifebar bottom, scaled up for 1080p
					if ((pCurrentLife != MooEntity.LifeState.Invisible)
						&& (pCurrentLife != MooEntity.LifeState.Dead))
					{
						// The bar starts at the right edge of the score text, 15 scaled units
						// above the safe area. The top part is 450*lifeMeter/100 scaled units
						// wide, e.g. 270 at 60 life and scale 1, and this bottom part is drawn
						// where it ends to fill the rest of the 450.
						graphicsSpriteBatch.Draw(Main.textureHealthBottom, 
							new Rectangle(
								(int)((double)Main.viewTitleSafeAreaLocal.Left + (int)((double)450 * (lifeMeter / (double)100) * hudScaleAdjustment) + (hudFontLarge.MeasureString(scoreText).X * xnaUIAdjustment)),
								(int)((double)Main.viewTitleSafeAreaLocal.Top - ((float)15 * hudScaleAdjustment)),
								(int)((double)(450 - (int)((double)450 * (lifeMeter / 100))) * hudScaleAdjustment),
								(int)((double)125 * hudScaleAdjustment)),
							new Rectangle((int)(Main.textureHealthBottom.Width * (lifeMeter / 100)),
								0, Main.textureHealthBottom.Width - (int)(Main.textureHealthBottom.Width * (lifeMeter / 100)), Main.textureHealthBottom.Height),
							new Color((byte)150, (byte)150, (byte)150, (byte)200));
						// Lifebar top, scaled up for 1080p
						graphicsSpriteBatch.Draw(Main.textureHealthTop,
							new Rectangle(
								(int)((double)Main.viewTitleSafeAreaLocal.Left + (hudFontLarge.MeasureString(scoreText).X * xnaUIAdjustment)),
								(int)((double)Main.viewTitleSafeAreaLocal.Top - ((float)15 * hudScaleAdjustment)),
								(int)((double)450 * (lifeMeter / (double)100) * hudScaleAdjustment),
								(int)((double)125 * hudScaleAdjustment)),
							new Rectangle(0, 0, (int)(Main.textureHealthTop.Width * (lifeMeter / 100)), Main.textureHealthTop.Height),
							healthBarColor);
					}
				}

				float tempmod = xnaUIAdjustment;
				if (MooSettings.boolDrawHud)
				{
					// A dead or invisible player gets a continue prompt where the health bar would
					// be, naming the jump key for keyboard schemes, then the minimap, and the
					// method returns before any weapon HUD.
					if ((pCurrentLife == MooEntity.LifeState.Invisible)
						|| (pCurrentLife == MooEntity.LifeState.Dead))
					{
						string tempstr = "";
									
						if ((controlScheme == MooSettings.ControllerOptions.FullKeyboard)
							|| (controlScheme == MooSettings.ControllerOptions.LeftKeyboard)
							|| (controlScheme == MooSettings.ControllerOptions.RightKeyboard))
							tempstr += "Press " + keyJump + " to continue.";
						else
							tempstr += " Press A to continue!";

						// Shadow first, scaled up for 1080p.
						int pozX = (int)((double)Main.viewTitleSafeAreaLocal.Left + (hudFontLarge.MeasureString(scoreText).X * xnaUIAdjustment));
						int pozY = Main.viewTitleSafeAreaLocal.Top;
						graphicsSpriteBatch.DrawString(hudFontLarge, tempstr,
							new Vector2(pozX + 1, pozY + 1),
							Main.MooMenu.colorHighlightShadow, 0f, new Vector2(0f, 0f), tempmod, SpriteEffects.None, 1f);

						// Same text on top.
						graphicsSpriteBatch.DrawString(hudFontLarge, tempstr,
							new Vector2(
								pozX,
								pozY),
							Main.MooMenu.colorHighlight, 0f, new Vector2(0f, 0f), tempmod, SpriteEffects.None, 1f);

						// Update: Draw minimap in HUD in place of scoreboard when player is dead.
						if (boolShowMiniMap)
						{
							// This minimap uses the HUD scale, which is halved in split screen,
							// unlike the one drawn further down for a living player.
							Main.theGame.currentLevel.DrawMiniMap(graphicsSpriteBatch, this, (currentLife == MooEntity.LifeState.trippingBalls), hudScaleAdjustment);
						}
						return;
					}
				}

				// Don't show anything below this point if it's inappropriate.
				if (!MooSettings.boolDrawHud)
					return;

				// The living player's minimap uses the unhalved UI scale.
				if (boolShowMiniMap)
					Main.theGame.currentLevel.DrawMiniMap(graphicsSpriteBatch, this, (currentLife == MooEntity.LifeState.trippingBalls), xnaUIAdjustment);

				// Weapons are drawn left to right: those before the current one as small icons,
				// the current one large, then those after it. Only selectable weapons with ammo of
				// -1 or above 0 appear, and every row sits just above the current weapon's name
				// line.
				int offset_right = Main.viewTitleSafeAreaLocal.Left;
				for (int a = 0; a < currentWeapon; a++)
				{
					if (weapons[a].boolSelectable)
					{
						if ((weapons[a].ammo == -1)
							|| (weapons[a].ammo > 0))
						{
							Rectangle r = new Rectangle(
								offset_right,
								Main.viewTitleSafeAreaLocal.Bottom - (int)((hudFontLarge.MeasureString(weapons[currentWeapon].name).Y * xnaUIAdjustment) + (100 * hudScaleAdjustment)),
								(int)(100 * hudScaleAdjustment),
								(int)(100 * hudScaleAdjustment));

							// A semi-transparent background tile is taken from a fixed cell of the
							// weapon texture, and the weapon's own sprite is drawn over it.
							graphicsSpriteBatch.Draw(Main.textureWeapons, r,
								new Rectangle(128 * 3, 128 * 2, 128, 128),
								new Color((byte)255, (byte)255, (byte)255, (byte)200));

							graphicsSpriteBatch.Draw(Main.textureWeapons, r,
								weapons[a].spriteWeapon.Source, Color.White);

							offset_right += (int)(100 * hudScaleAdjustment);

							if (weapons[a].ammo >= 0)
							{
								// The count is drawn only for ammo of 0 or more, with its left
								// edge at r.X + (80 - textWidth)*scale; e.g. a 20-unit-wide count
								// at scale 1 starts 60 units in. A black copy offset by one unit
								// gives the shadow.
								graphicsSpriteBatch.DrawString(hudFontSmall, weapons[a].ammo.ToString(),
									new Vector2((float)(r.X + (int)((80 - hudFontSmall.MeasureString(weapons[a].ammo.ToString()).X) * hudScaleAdjustment) + 1), (float)(r.Y + (r.Height / 2) + 1)), Color.Black, 0f, new Vector2(0f, 0f), xnaUIAdjustment, SpriteEffects.None, 1f);

								graphicsSpriteBatch.DrawString(hudFontSmall, weapons[a].ammo.ToString(),
									new Vector2((float)(r.X + (int)((80 - hudFontSmall.MeasureString(weapons[a].ammo.ToString()).X) * hudScaleAdjustment)), (float)(r.Y + (r.Height / 2))), MooSettings.colorHud, 0f, new Vector2(0f, 0f), xnaUIAdjustment, SpriteEffects.None, 1f);
							}
						}
					}
				}

				// Draw weapon icon, scaled up for 1080p
				Rectangle rectW = new Rectangle(offset_right,
					Main.viewTitleSafeAreaLocal.Bottom - (int)((hudFontLarge.MeasureString(weapons[currentWeapon].name).Y * xnaUIAdjustment) + (200 * hudScaleAdjustment)),
					(int)(200 * hudScaleAdjustment),
					(int)(200 * hudScaleAdjustment));

				graphicsSpriteBatch.Draw(Main.textureWeapons,
						rectW,new Rectangle(128 * 3, 128 * 2, 128, 128),
						new Color((byte)255, (byte)255, (byte)255, (byte)200)
					);

				graphicsSpriteBatch.Draw(Main.textureWeapons,
						rectW,
						weapons[currentWeapon].spriteWeapon.Source, Color.White
					);

				if (weapons[currentWeapon].ammo >= 0)
				{
					graphicsSpriteBatch.DrawString(hudFontLarge, weapons[currentWeapon].ammo.ToString(),
						new Vector2((float)(rectW.X + (int)((160 - hudFontLarge.MeasureString(weapons[currentWeapon].ammo.ToString()).X) * hudScaleAdjustment) + 1), (float)(rectW.Y + (rectW.Height / 2) + 1)), Color.Black, 0f, new Vector2(0f, 0f), xnaUIAdjustment, SpriteEffects.None, 1f);

					graphicsSpriteBatch.DrawString(hudFontLarge, weapons[currentWeapon].ammo.ToString(),
						new Vector2((float)(rectW.X + (int)((160 - hudFontLarge.MeasureString(weapons[currentWeapon].ammo.ToString()).X) * hudScaleAdjustment)), (float)(rectW.Y + (rectW.Height / 2))), MooSettings.colorHud, 0f, new Vector2(0f, 0f), xnaUIAdjustment, SpriteEffects.None, 1f);
				}

				// The current weapon's icon is twice the size of the others, so the strip advances
				// by 200 scaled units.
				offset_right += (int)(200 * hudScaleAdjustment);

				for (int a = currentWeapon + 1; a < Weapon.numberOfWeapons; a++)
				{
					if (weapons[a].boolSelectable)
					{
						if ((weapons[a].ammo == -1)
							|| (weapons[a].ammo > 0))
						{
							Rectangle r = new Rectangle(
								offset_right,
								Main.viewTitleSafeAreaLocal.Bottom - (int)((hudFontLarge.MeasureString(weapons[currentWeapon].name).Y * xnaUIAdjustment) + (100 * hudScaleAdjustment)),
								(int)(100 * hudScaleAdjustment),
								(int)(100 * hudScaleAdjustment));

							graphicsSpriteBatch.Draw(Main.textureWeapons, r,
								new Rectangle(128 * 3, 128 * 2, 128, 128), 
								new Color((byte)255, (byte)255, (byte)255, (byte)200));

							graphicsSpriteBatch.Draw(Main.textureWeapons, r,
								weapons[a].spriteWeapon.Source, Color.White);

							offset_right += (int)(100 * hudScaleAdjustment);

							if (weapons[a].ammo >= 0)
							{
								graphicsSpriteBatch.DrawString(hudFontSmall, weapons[a].ammo.ToString(),
									new Vector2((float)(r.X + (int)((80 - hudFontSmall.MeasureString(weapons[a].ammo.ToString()).X) * hudScaleAdjustment) + 1), (float)(r.Y + (r.Height / 2) + 1)), Color.Black, 0f, new Vector2(0f, 0f), xnaUIAdjustment, SpriteEffects.None, 1f);

								graphicsSpriteBatch.DrawString(hudFontSmall, weapons[a].ammo.ToString(),
									new Vector2((float)(r.X + (int)((80 - hudFontSmall.MeasureString(weapons[a].ammo.ToString()).X) * hudScaleAdjustment)), (float)(r.Y + (r.Height / 2))), MooSettings.colorHud, 0f, new Vector2(0f, 0f), xnaUIAdjustment, SpriteEffects.None, 1f);
							}

						}
					}
				}

				string weaponName = weapons[currentWeapon].name;

				// A tranquilized player gets messageTranq centred in the camera view.
				if (pCurrentLife == MooEntity.LifeState.trippingBalls)
				{
					int x = (int)(Main.CameraPos.Width / 2 - (hudFontLarge.MeasureString(messageTranq).X * xnaUIAdjustment / 2f));
					int y = (int)(Main.CameraPos.Height / 2 - (hudFontLarge.MeasureString(messageTranq).Y * xnaUIAdjustment / 2f));
					graphicsSpriteBatch.DrawString(hudFontLarge, messageTranq,
						new Vector2(x, y), Level.tranqColor, 0f, new Vector2(0f, 0f), xnaUIAdjustment, SpriteEffects.None, 1f);
				}

				// Draw weapon/perk name with shadow.
				graphicsSpriteBatch.DrawString(hudFontLarge, weaponName,
					new Vector2(
						(float)Main.viewTitleSafeAreaLocal.Left + 1f,
						(float)(Main.viewTitleSafeAreaLocal.Bottom - (int)(hudFontLarge.MeasureString(weapons[currentWeapon].name).Y * xnaUIAdjustment) + 1)),
					Color.Black, 0f, new Vector2(0f, 0f), xnaUIAdjustment, SpriteEffects.None, 1f);
			
				graphicsSpriteBatch.DrawString(hudFontLarge, weaponName,
					new Vector2(
						(float)Main.viewTitleSafeAreaLocal.Left,
						(float)(Main.viewTitleSafeAreaLocal.Bottom - (int)(hudFontLarge.MeasureString(weapons[currentWeapon].name).Y * xnaUIAdjustment))),
					MooSettings.colorHud, 0f, new Vector2(0f, 0f), xnaUIAdjustment, SpriteEffects.None, 1f);
			}
		}
		#endregion
	}


	/// <summary>
	/// This subclass of Player is controlled remotely, usually over a network.
	/// </summary>
	public class RemotePlayer : Player
	{
		/// <summary>
		/// The remote player is created with only an id; its name and index stay at the base
		/// defaults.
		/// </summary>
		public RemotePlayer(int playertempid)
			: base(playertempid)
		{
			playerType = MooSettings.PlayerTypes.RemoteHuman;
			color = Color.White;
		}

		public RemotePlayer(int playertempid, string tname, int cloneid)
			: base(playertempid)
		{
			playerType = MooSettings.PlayerTypes.RemoteHuman;
			color = Color.White;
			// The clone id is cast straight to PlayerIndex.
			playerIndex = (PlayerIndex)cloneid;
			name = tname;
		}
		#region Update Functions

		/// <summary>
		/// Runs the same packet, logic and weapon updates as LocalPlayer but reads no input and
		/// moves no background, since this player's state comes through the network packet.
		/// </summary>
		public override void Update(double elapsed)
		{
			UpdateNetworkPacket();

			if (Main.currentGameState == Main.MooGameState.inGame)
			{
				UpdateLogic(elapsed);

				for (int i = 0; i < Weapon.numberOfWeapons; i++)
				{
					weapons[i].Update(elapsed);
				}
			}
		}
		#endregion
	}
} // namespace MooXna
