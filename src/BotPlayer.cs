/*
 * Drives a computer-controlled player by setting the request fields it inherits from Player. Each
 * Update first rebuilds probe rectangles from the sprite's hitbox. On the server, UpdateAI then
 * counts every delay down and rebuilds the jump, shoot, use and move requests from them. It then
 * runs the pit and wall instincts and scans the player dictionary for a target; other peers call
 * UpdateNetworkPacket instead. The do and maxOut helpers pair a request with a timer sized by
 * logicIncrement, and a later UpdateAI clears the request once that timer runs out.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MooXna
{
	public class BotPlayer : Player
	{
		/// <summary>
		/// initConstants gives Low, Medium, High and Perfect their own thresholds and step; Random
		/// matches no case there, so those values keep their default of zero.
		/// </summary>
		public enum DifficultyTypes
		{
			Low,
			Medium,
			High,
			Perfect,
			Random
		}
		public enum EmotionTypes
		{
			Curious,
			Aggressive,
			Scared,
			Cocky,
			Pursuit
		}
		public BotPlayer.DifficultyTypes currentDifficulty;
		private const bool boolAwareOfTeams = true;
		/// <summary>
		/// Index of the locked target, or -1 for none; UpdateAI resets it to -1 when
		/// delayBotPlayerLock has run out, which also replaces its initial zero on the first server
		/// update.
		/// </summary>
		private int targetID;
		public BotPlayer.EmotionTypes currentEmotion;
		/// <summary>
		/// Shoot and use flags are raised only while their timer is above zero and at most this
		/// value.
		/// </summary>
		private double thresholdBotShoot;
		private double thresholdBotUse;
		/// <summary>
		/// Base duration for the bot's timers: move holds, think pauses, jump and seek-ground
		/// delays. The target lock lasts three times this, and idle wandering lasts four times
		/// this.
		/// </summary>
		private double logicIncrement;
		/// <summary>
		/// Countdown timers reduced by elapsed in UpdateBotTimerVariables; each counts as expired
		/// once it is zero or below.
		/// </summary>
		private double delayBotJumping;
		private double delaySeekingGround;
		private double delayBotThink;
		private double delayBotShoot;
		private double delayBotXMove;
		private double delayBotUse;
		private double delayBotPlayerLock;
		/// <summary>
		/// Probe rectangles copied from the sprite hitbox each frame and shifted sideways by
		/// UpdateHitboxes.
		/// </summary>
		private Rectangle hitBoxRight3X;
		private Rectangle hitBoxRight1X;
		private Rectangle hitBoxRight4Tile;
		private Rectangle hitBoxRight2Tile;
		private Rectangle hitBoxRight3Tile;
		private Rectangle hitBoxLeft3X;
		private Rectangle hitBoxLeft1X;
		private Rectangle hitBoxLeft4Tile;
		private Rectangle hitBoxLeft2Tile;
		private Rectangle hitBoxLeft3Tile;
		private Rectangle hitBoxRight6Tile;
		private Rectangle hitBoxLeft6Tile;
		private Rectangle hitBoxRight8Tile;
		private Rectangle hitBoxLeft8Tile;
		/// <summary>
		/// Defaults to Perfect difficulty. Next(0, 255) excludes 255, so each color channel lands
		/// in 0..254.
		/// </summary>
		public BotPlayer(int playertempid) : base(playertempid)
		{
			this.currentDifficulty = BotPlayer.DifficultyTypes.Perfect;
			this.playerType = MooSettings.PlayerTypes.Bot;
			this.color = new Color((byte)Main.randomizer.Next(0, 255), (byte)Main.randomizer.Next(0, 255), (byte)Main.randomizer.Next(0, 255));
			this.initConstants();
		}
		/// <summary>
		/// cloneid is cast straight to PlayerIndex, and the model and perk are drawn at random from
		/// their full counts before initConstants reads tempDiff.
		/// </summary>
		public BotPlayer(int playertempid, string tname, int cloneid, BotPlayer.DifficultyTypes tempDiff) : base(playertempid)
		{
			this.currentDifficulty = tempDiff;
			this.playerType = MooSettings.PlayerTypes.Bot;
			this.color = new Color((byte)Main.randomizer.Next(0, 255), (byte)Main.randomizer.Next(0, 255), (byte)Main.randomizer.Next(0, 255));
			this.playerIndex = (PlayerIndex)cloneid;
			this.name = tname;
			this.playerModel = (MooSettings.PlayerModels)Main.randomizer.Next(MooSettings.NumPlayerModels);
			this.perk = (MooSettings.PerkTypes)Main.randomizer.Next(MooSettings.numPerks);
			this.initConstants();
		}
		/// <summary>
		/// For Medium, doShoot(0.25) starts the shoot timer at 0.25, which is above 0.15, so the
		/// shot is requested about 0.1 later and stays requested until the timer reaches zero. For
		/// Perfect the delay equals the threshold, so the shot is requested at once.
		/// </summary>
		private void initConstants()
		{
			switch (this.currentDifficulty)
			{
			case BotPlayer.DifficultyTypes.Low:
				this.thresholdBotShoot = 0.05;
				this.thresholdBotUse = 0.05;
				this.logicIncrement = 0.25;
				break;
			case BotPlayer.DifficultyTypes.Medium:
				this.thresholdBotShoot = 0.15;
				this.thresholdBotUse = 0.15;
				this.logicIncrement = 0.25;
				break;
			case BotPlayer.DifficultyTypes.High:
				this.thresholdBotShoot = 0.25;
				this.thresholdBotUse = 0.25;
				this.logicIncrement = 0.1;
				break;
			case BotPlayer.DifficultyTypes.Perfect:
				this.thresholdBotShoot = 0.25;
				this.thresholdBotUse = 0.25;
				this.logicIncrement = 0.25;
				break;
			}
		}
		/// <summary>
		/// Runs before the AI in Update so the probes match the current sprite position.
		/// </summary>
		private void UpdateHitboxes(double elapsed)
		{
			// Rectangle is a struct, so this chain gives every probe its own copy of the hitbox to
			// offset independently.
			this.hitBoxRight3X = (this.hitBoxRight1X = (this.hitBoxRight4Tile = (this.hitBoxRight2Tile = (this.hitBoxLeft3X = (this.hitBoxLeft1X = (this.hitBoxLeft4Tile = (this.hitBoxLeft2Tile = (this.hitBoxRight3Tile = (this.hitBoxLeft3Tile = (this.hitBoxRight6Tile = (this.hitBoxLeft6Tile = (this.hitBoxRight8Tile = (this.hitBoxLeft8Tile = this.sprite.hitBox)))))))))))));
			// Fixed probes sit 2, 3, 4, 6 and 8 multiples of 64 pixels to either side of the bot.
			this.hitBoxRight8Tile.Offset(new Point(512, 0));
			this.hitBoxRight6Tile.Offset(new Point(384, 0));
			this.hitBoxRight4Tile.Offset(new Point(256, 0));
			this.hitBoxRight2Tile.Offset(new Point(128, 0));
			this.hitBoxRight3Tile.Offset(new Point(192, 0));
			this.hitBoxLeft8Tile.Offset(new Point(-512, 0));
			this.hitBoxLeft6Tile.Offset(new Point(-384, 0));
			this.hitBoxLeft4Tile.Offset(new Point(-256, 0));
			this.hitBoxLeft2Tile.Offset(new Point(-128, 0));
			this.hitBoxLeft3Tile.Offset(new Point(-192, 0));
			// Speed probes lead by one and three frames of travel: vX 300 with elapsed 0.016 gives
			// 4.8, truncated to 4 pixels, and 14.4, truncated to 14. Math.Abs keeps each side's
			// sign fixed whatever the bot's direction.
			this.hitBoxRight1X.Offset(new Point((int)Math.Abs(this.sprite.vX * elapsed), 0));
			this.hitBoxRight3X.Offset(new Point((int)Math.Abs(this.sprite.vX * elapsed * 3.0), 0));
			this.hitBoxLeft1X.Offset(new Point(-(int)Math.Abs(this.sprite.vX * elapsed), 0));
			this.hitBoxLeft3X.Offset(new Point(-(int)Math.Abs(this.sprite.vX * elapsed * 3.0), 0));
		}
		/// <summary>
		/// Draws each probe with a test texture through the camera transform: green for the right
		/// tile probes, yellow for the left ones, YellowGreen and OrangeRed for the speed probes.
		/// </summary>
		public void DrawHitboxes(SpriteBatch graphicsSpriteBatch, double elapsed)
		{
			graphicsSpriteBatch.Draw(Main.textureTest, Main.CameraRender(this.hitBoxRight8Tile), Color.Green);
			graphicsSpriteBatch.Draw(Main.textureTest, Main.CameraRender(this.hitBoxRight6Tile), Color.Green);
			graphicsSpriteBatch.Draw(Main.textureTest, Main.CameraRender(this.hitBoxRight4Tile), Color.Green);
			graphicsSpriteBatch.Draw(Main.textureTest, Main.CameraRender(this.hitBoxRight2Tile), Color.Green);
			graphicsSpriteBatch.Draw(Main.textureTest, Main.CameraRender(this.hitBoxRight3Tile), Color.Green);
			graphicsSpriteBatch.Draw(Main.textureTest, Main.CameraRender(this.hitBoxLeft8Tile), Color.Yellow);
			graphicsSpriteBatch.Draw(Main.textureTest, Main.CameraRender(this.hitBoxLeft6Tile), Color.Yellow);
			graphicsSpriteBatch.Draw(Main.textureTest, Main.CameraRender(this.hitBoxLeft4Tile), Color.Yellow);
			graphicsSpriteBatch.Draw(Main.textureTest, Main.CameraRender(this.hitBoxLeft2Tile), Color.Yellow);
			graphicsSpriteBatch.Draw(Main.textureTest, Main.CameraRender(this.hitBoxLeft3Tile), Color.Yellow);
			graphicsSpriteBatch.Draw(Main.textureTest, Main.CameraRender(this.hitBoxRight1X), Color.YellowGreen);
			graphicsSpriteBatch.Draw(Main.textureTest, Main.CameraRender(this.hitBoxLeft1X), Color.OrangeRed);
			graphicsSpriteBatch.Draw(Main.textureTest, Main.CameraRender(this.hitBoxRight3X), Color.YellowGreen);
			graphicsSpriteBatch.Draw(Main.textureTest, Main.CameraRender(this.hitBoxLeft3X), Color.OrangeRed);
		}
		/// <summary>
		/// Only positive timers are decremented, so each overshoots below zero by at most one frame
		/// and then stays there until reset.
		/// </summary>
		public void UpdateBotTimerVariables(double elapsed)
		{
			if (this.delayBotJumping > 0.0)
			{
				this.delayBotJumping -= elapsed;
			}
			if (this.delaySeekingGround > 0.0)
			{
				this.delaySeekingGround -= elapsed;
			}
			if (this.delayBotShoot > 0.0)
			{
				this.delayBotShoot -= elapsed;
			}
			if (this.delayBotThink > 0.0)
			{
				this.delayBotThink -= elapsed;
			}
			if (this.delayBotXMove > 0.0)
			{
				this.delayBotXMove -= elapsed;
			}
			if (this.delayBotUse > 0.0)
			{
				this.delayBotUse -= elapsed;
			}
			if (this.delayBotPlayerLock > 0.0)
			{
				this.delayBotPlayerLock -= elapsed;
			}
		}
		/// <summary>
		/// Server peers run the AI, and other peers take state from network packets; logic and
		/// weapons update only while in game.
		/// </summary>
		public override void Update(double elapsed)
		{
			this.UpdateHitboxes(elapsed);
			if (!Main.theGame.boolIsServer)
			{
				this.UpdateNetworkPacket();
			}
			else
			{
				this.UpdateAI(elapsed);
			}
			if (Main.currentGameState == Main.MooGameState.inGame)
			{
				this.UpdateLogic(elapsed);
				for (int i = 0; i < Weapon.numberOfWeapons; i++)
				{
					this.weapons[i].Update(elapsed);
				}
			}
		}
		/// <summary>
		/// A requestX of exactly zero falls to the else branch and becomes -1.
		/// </summary>
		private void maxOutMove()
		{
			if (this.requestX > 0f)
			{
				this.requestX = 1f;
			}
			else
			{
				this.requestX = -1f;
			}
			this.delayBotXMove = this.logicIncrement;
		}
		/// <summary>
		/// A standing bot, with vX at zero, moves left.
		/// </summary>
		private void maxOutMoveInCurrentDirection()
		{
			if (this.sprite.vX > 0.0)
			{
				this.requestX = 1f;
			}
			else
			{
				this.requestX = -1f;
			}
			this.delayBotXMove = this.logicIncrement;
		}
		/// <summary>
		/// Each move helper holds its request for logicIncrement through delayBotXMove; UpdateAI
		/// zeroes requestX when that timer runs out.
		/// </summary>
		private void doMove(float rX)
		{
			this.requestX = rX;
			this.delayBotXMove = this.logicIncrement;
		}
		/// <summary>
		/// A standing bot, with vX at zero, moves right.
		/// </summary>
		private void maxOutMoveInReverseDirection()
		{
			if (this.sprite.vX > 0.0)
			{
				this.requestX = -1f;
			}
			else
			{
				this.requestX = 1f;
			}
			this.delayBotXMove = this.logicIncrement;
		}
		/// <summary>
		/// The flag is set here only when delay equals the threshold exactly; otherwise UpdateAI
		/// raises it once the timer is inside the threshold window.
		/// </summary>
		private void doShoot(double delay)
		{
			if (delay == this.thresholdBotShoot)
			{
				this.requestShoot = true;
			}
			this.delayBotShoot = delay;
		}
		/// <summary>
		/// Follows the doShoot pattern, and UpdateAI zeroes delayBotUse on the update that raises
		/// requestUse.
		/// </summary>
		private void doUse(double delay)
		{
			if (delay == this.thresholdBotUse)
			{
				this.requestUse = true;
			}
			this.delayBotUse = delay;
		}
		/// <summary>
		/// Whatever this comparison gives, UpdateAI keeps requestJump on for as long as
		/// delayBotJumping stays positive.
		/// </summary>
		private void doJump(double delay)
		{
			if (delay == this.thresholdBotUse)
			{
				this.requestJump = true;
			}
			this.delayBotJumping = delay;
		}
		/// <summary>
		/// With logicIncrement 0.25 the lock lasts 0.75, and during that time only this target is
		/// considered.
		/// </summary>
		private void lockOnPlayer(int tempid)
		{
			this.targetID = tempid;
			this.delayBotPlayerLock = 3.0 * this.logicIncrement;
		}
		/// <summary>
		/// Standing over a pit is checked first, as its own if/else if. A second chain follows in
		/// priority order: a gap jump, then backing off a ledge, then walls. One branch of each can
		/// act in the same frame.
		/// </summary>
		private void UpdateAIInstincts(double elapsed)
		{
			// Over a pit the bot jumps and starts the seek-ground timer. While that timer runs and
			// no pit is below, horizontal input and the jump timer are cancelled.
			if (this.sprite.detectPitForMove(this.sprite.hitBox))
			{
				this.delaySeekingGround = this.logicIncrement;
				this.doJump(this.logicIncrement);
			}
			else if (this.delaySeekingGround > 0.0)
			{
				this.delayBotXMove = 0.0;
				this.delayBotJumping = 0.0;
				this.requestX = 0f;
			}
			// Jump the gap only if a pit is just ahead but ground exists somewhere 2 to 8 tiles
			// further on. If every far probe is also a pit, the next branches handle it.
			if (this.sprite.vX > 0.0 && this.sprite.detectPitForMove(this.hitBoxRight3X) && (!this.sprite.detectPitForMove(this.hitBoxRight2Tile) || !this.sprite.detectPitForMove(this.hitBoxRight3Tile) || !this.sprite.detectPitForMove(this.hitBoxRight4Tile) || !this.sprite.detectPitForMove(this.hitBoxRight6Tile) || !this.sprite.detectPitForMove(this.hitBoxRight8Tile)))
			{
				this.doMove(1f);
				this.doJump(this.logicIncrement);
				this.delaySeekingGround = this.logicIncrement;
			}
			else
			{
				if (this.sprite.vX < 0.0 && this.sprite.detectPitForMove(this.hitBoxLeft3X) && (!this.sprite.detectPitForMove(this.hitBoxLeft2Tile) || !this.sprite.detectPitForMove(this.hitBoxLeft3Tile) || !this.sprite.detectPitForMove(this.hitBoxLeft4Tile) || !this.sprite.detectPitForMove(this.hitBoxLeft6Tile) || !this.sprite.detectPitForMove(this.hitBoxLeft8Tile)))
				{
					this.doMove(-1f);
					this.doJump(this.logicIncrement);
					this.delaySeekingGround = this.logicIncrement;
				}
				else
				{
					// Moving right with every right probe over a pit but at least one left probe
					// on ground, the bot backs off to the left.
					if (this.sprite.vX > 0.0 && this.sprite.detectPitForMove(this.hitBoxRight2Tile) && this.sprite.detectPitForMove(this.hitBoxRight3Tile) && this.sprite.detectPitForMove(this.hitBoxRight4Tile) && this.sprite.detectPitForMove(this.hitBoxRight6Tile) && this.sprite.detectPitForMove(this.hitBoxRight8Tile) && (!this.sprite.detectPitForMove(this.hitBoxLeft2Tile) || !this.sprite.detectPitForMove(this.hitBoxLeft3Tile) || !this.sprite.detectPitForMove(this.hitBoxLeft4Tile) || !this.sprite.detectPitForMove(this.hitBoxLeft6Tile) || !this.sprite.detectPitForMove(this.hitBoxLeft8Tile)))
					{
						this.status = "NoSafePlatformBackupFromRight";
						this.doMove(-1f);
					}
					else
					{
						if (this.sprite.vX < 0.0 && this.sprite.detectPitForMove(this.hitBoxLeft2Tile) && this.sprite.detectPitForMove(this.hitBoxLeft3Tile) && this.sprite.detectPitForMove(this.hitBoxLeft4Tile) && this.sprite.detectPitForMove(this.hitBoxLeft6Tile) && this.sprite.detectPitForMove(this.hitBoxLeft8Tile) && (!this.sprite.detectPitForMove(this.hitBoxRight2Tile) || !this.sprite.detectPitForMove(this.hitBoxRight3Tile) || !this.sprite.detectPitForMove(this.hitBoxRight4Tile) || !this.sprite.detectPitForMove(this.hitBoxRight6Tile) || !this.sprite.detectPitForMove(this.hitBoxRight8Tile)))
						{
							this.status = "NoSafePlatformBackupFromLeft";
							this.doMove(1f);
						}
						else
						{
							// The bot is blocked one hitbox width ahead in the requested direction
							// at its current height but is clear 1.5 hitbox heights up, so it
							// jumps. With requestX at zero the probe offset is zero.
							if (this.sprite.detectXCollisionForMove(elapsed, (double)((float)this.sprite.hitBox.Width * this.requestX), 0.0) && !this.sprite.detectXCollisionForMove(elapsed, (double)((float)this.sprite.hitBox.Width * this.requestX), -(double)this.sprite.hitBox.Height * 1.5))
							{
								this.status = "JumpOverWall";
								this.doJump(this.logicIncrement);
							}
							else
							{
								// On the floor and blocked by a wall it cannot jump, the bot
								// reverses its requested direction.
								if (this.sprite.checkFloor() && this.sprite.detectXCollisionForMove(elapsed, (double)((float)this.sprite.hitBox.Width * this.requestX), 0.0))
								{
									this.status = "BumpIntoWall";
									this.requestX = -this.requestX;
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Timers are counted down first and the flags are rebuilt from them. Instincts run next,
		/// and targeting runs last, so targeting's writes win over the instincts' on the same
		/// update.
		/// </summary>
		private void UpdateAI(double elapsed)
		{
			this.UpdateBotTimerVariables(elapsed);
			// The jump request mirrors whether the jump timer is still running.
			if (this.delayBotJumping <= 0.0)
			{
				this.requestJump = false;
			}
			else
			{
				this.requestJump = true;
			}
			// Shoot is on only while the timer is above zero and no higher than the threshold.
			if (this.delayBotShoot <= 0.0 || this.delayBotShoot > this.thresholdBotShoot)
			{
				this.requestShoot = false;
			}
			else
			{
				this.requestShoot = true;
			}
			if (this.delayBotUse <= 0.0 || this.delayBotUse > this.thresholdBotUse)
			{
				this.requestUse = false;
			}
			else
			{
				this.requestUse = true;
				// Clearing the timer makes use a single-update pulse.
				this.delayBotUse = 0.0;
			}
			if (this.delayBotPlayerLock <= 0.0)
			{
				this.targetID = -1;
			}
			// An expired move timer stops horizontal input and clears the status text that the
			// instincts set.
			if (this.delayBotXMove <= 0.0)
			{
				this.requestX = 0f;
				this.status = "";
			}
			// Dead or out-of-bounds bots request a jump each update and skip instincts and
			// targeting.
			if (this.currentLife == MooEntity.LifeState.Dead || this.currentLife == MooEntity.LifeState.OutOfBounds)
			{
				this.requestJump = true;
				this.delayBotJumping = 0.0;
				return;
			}
			// In the trippingBalls state the instincts are skipped, but targeting still runs.
			if (this.currentLife != MooEntity.LifeState.trippingBalls)
			{
				this.UpdateAIInstincts(elapsed);
			}
			if (this.delayBotThink <= 0.0)
			{
				foreach (System.Collections.Generic.KeyValuePair<int, Player> current in MooGame.playerDictionary)
				{
					// While locked, only the locked target is considered; with -1, every player
					// is.
					if (this.targetID == -1 || this.targetID == current.Value.playerID)
					{
						// A candidate must be another live, non-invulnerable player on a different
						// team, or on any team when the bot has none. The shoot and think timers
						// must also be expired; once one candidate is handled, the think check
						// turns away the rest.
						if (this.delayBotShoot <= 0.0 && this.delayBotThink <= 0.0 && current.Value.playerID != this.playerID && current.Value.currentLife != MooEntity.LifeState.Dead && current.Value.currentLife != MooEntity.LifeState.OutOfBounds && current.Value.currentLife != MooEntity.LifeState.Invulnerable && (this.team == MooSettings.Team.None || this.team != current.Value.team))
						{
							// Melee range means the target touches the orange weapon's melee box
							// or the bot itself.
							if (current.Value.sprite.hitBox.Intersects(((WeaponOranges)this.weapons[(int)MooSettings.WeaponTypes.Orange]).meleeHitBox) || current.Value.sprite.hitBox.Intersects(this.sprite.hitBox))
							{
								// A target riding a vehicle gets a use request instead of an
								// attack.
								if (current.Value.currentLife == MooEntity.LifeState.ridingVehicle)
								{
									this.doUse(this.logicIncrement);
								}
								else
								{
									this.currentWeapon = (int)MooSettings.WeaponTypes.Orange;
									this.doShoot(this.logicIncrement);
									this.lockOnPlayer(current.Value.playerID);
									// Chasing starts only when no move is in progress: the bot
									// steps toward the target's X and keeps still when the X
									// values are equal.
									if (this.delayBotXMove <= 0.0)
									{
										this.delayBotXMove = this.logicIncrement;
										if (current.Value.sprite.Position.X > this.sprite.Position.X)
										{
											this.requestX = 1f;
										}
										else
										{
											if (current.Value.sprite.Position.X < this.sprite.Position.X)
											{
												this.requestX = -1f;
											}
											else
											{
												this.requestX = 0f;
											}
										}
										// A larger target Y clears the jump timer, a smaller Y
										// starts a jump, and an equal Y leaves jumping as it is.
										if (current.Value.sprite.Position.Y > this.sprite.Position.Y)
										{
											this.delayBotJumping = 0.0;
										}
										else
										{
											if (current.Value.sprite.Position.Y < this.sprite.Position.Y)
											{
												this.doJump(this.logicIncrement);
											}
										}
									}
									// A positive think timer makes the remaining dictionary
									// entries fail the think check in this pass.
									this.delayBotThink = this.logicIncrement;
								}
							}
							else
							{
								// Ranged check: under 1600 units apart, with the target's top or
								// bottom edge inside the bot's vertical span. If the bot spans 100
								// to 164, a target whose top is at 150 passes. A taller target
								// spanning 80 to 200 has neither edge inside and fails.
								if (Math.Abs(current.Value.sprite.Position.X - this.sprite.Position.X) < 1600f && ((current.Value.sprite.hitBox.Top >= this.sprite.hitBox.Top && current.Value.sprite.hitBox.Top <= this.sprite.hitBox.Bottom) || (current.Value.sprite.hitBox.Bottom >= this.sprite.hitBox.Top && current.Value.sprite.hitBox.Bottom <= this.sprite.hitBox.Bottom)))
								{
									// The bot fires only within 960; between 960 and 1600 it only
									// approaches.
									if (Math.Abs(current.Value.sprite.Position.X - this.sprite.Position.X) < 960f)
									{
										// The loop starts at 1 and later entries overwrite earlier
										// ones, so the highest selectable weapon with ammo is
										// chosen. With none, the current weapon stays.
										for (int i = 1; i < Weapon.numberOfWeapons; i++)
										{
											if (this.weapons[i].boolSelectable && this.weapons[i].ammo > 0)
											{
												this.currentWeapon = i;
											}
										}
										this.doShoot(this.logicIncrement);
										this.lockOnPlayer(current.Value.playerID);
									}
									if (this.delayBotXMove <= 0.0)
									{
										this.delayBotXMove = this.logicIncrement;
										if (current.Value.sprite.Position.X > this.sprite.Position.X)
										{
											this.requestX = 1f;
										}
										else
										{
											if (current.Value.sprite.Position.X < this.sprite.Position.X)
											{
												this.requestX = -1f;
											}
											else
											{
												this.requestX = 0f;
											}
										}
										if (current.Value.sprite.Position.Y > this.sprite.Position.Y)
										{
											this.delayBotJumping = 0.0;
										}
										else
										{
											if (current.Value.sprite.Position.Y < this.sprite.Position.Y)
											{
												this.doJump(this.logicIncrement);
											}
										}
									}
									// The think pause is set even when the bot only approaches.
									this.delayBotThink = this.logicIncrement;
								}
							}
						}
					}
				}
				// Idle wander: if no candidate set the think timer and no move is active, the bot
				// walks at half input in a random direction for four logicIncrements, which is 1.0
				// at 0.25. Next(2) returns 0 or 1, so each side has even odds.
				if (this.delayBotThink <= 0.0 && this.delayBotXMove <= 0.0)
				{
					this.delayBotXMove = this.logicIncrement * 4.0;
					this.delayBotThink = this.logicIncrement;
					if (Main.randomizer.Next(2) == 1)
					{
						this.requestX = 0.5f;
						return;
					}
					this.requestX = -0.5f;
				}
			}
		}
	}
}
