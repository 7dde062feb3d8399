/*
 * Models a human or bot player: input requests, one weapon per slot, score, and life and action
 * states. UpdateLogic runs each frame. It turns the request fields into weapon switches, movement,
 * fire spread and pit deaths, largely by assigning currentLife and currentAction, whose setters
 * carry side effects such as respawn, timers and animation changes. Damage enters through doHurt,
 * which records the attacker in a tap and calls kill, which scores through bumpScore; both act
 * only on the server. boolPositionChangedSinceUpdate snapshots movement and input for network
 * updates, and the three-argument Draw renders the player.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace MooXna
{
    /// <summary>
    /// Abstract. Draw casts this to BotPlayer when playerType is Bot, so playerType must agree with
    /// the concrete type.
    /// </summary>
    public abstract class Player : MooEntity
    {
        #region Constants
        /// <summary>
        /// Size of the frame rectangle given to the body sprite; at constPlayerScale 0.5 it halves
        /// to 64x128, the size of the sprite's other rectangle.
        /// </summary>
        private const int constPlayerWidth = 128;
        private const int constPlayerHeight = 256;
        public const float constPlayerScale = 0.5f;

        #endregion

        #region Members
        /// <summary>
        /// Only its Source rectangle is used, to cut the glyphTalk frame from
        /// Main.textureProjectiles for the bubble drawn above the head while requestTalk is set.
        /// </summary>
        public Sprite spriteChatBubble;

        /// <summary>
        /// Main.texturePixel doubles as the not-loaded marker: boolProfileLoaded compares against
        /// it by reference, and loadProfile keeps it when the fetched image is too small.
        /// </summary>
        public Texture2D gamerPicture = Main.texturePixel;

        /// <summary>
        /// Decides which side is authoritative for this player: a LocalHuman runs its own respawn,
        /// action choice and gravity, a Bot gets them only on the server, and only a LocalHuman at
        /// PlayerIndex.One feeds the score statistic.
        /// </summary>
        public MooSettings.PlayerTypes playerType;

        /// <summary>
        /// Each tap remembers the last attacker of one kind. UpdateLogic credits a fatal fall to
        /// tapTranq first, then tapAir, then tapMooHole, and doHurt resets the ones it does not
        /// set.
        /// </summary>
        public MooTap tapAir = new MooTap(MooTap.TapType.AirAttack);
        public MooTap tapMooHole = new MooTap(MooTap.TapType.AirAttack);
        public MooTap tapTranq = new MooTap(MooTap.TapType.tapTranq);

        /// <summary>
        /// Indexed by casting MooSettings.WeaponTypes to int. respawn, Draw and UpdateLogic touch
        /// every index below WeaponTypes.NumberTypes, so each of those slots needs a weapon, as the
        /// constructor and Reset provide.
        /// </summary>
        public Weapon[] weapons = new Weapon[Weapon.numberOfWeapons];

        // True = Male
        public bool gender = true;

        public float ping = 0;
        /// <summary>
        /// Last frame's weapon-switch requests. UpdateLogic switches at once on a new press and,
        /// while the request stays held, again only after delayWeaponSwitch runs out.
        /// </summary>
        public bool prevRequestPrevWeapon = false;
        public bool prevRequestNextWeapon = false;
        public bool boolControlsChangedSinceUpdate = true;
        /// <summary>
        /// Set to a random noteOHSNAPYOUHIGHSON line when the player enters trippingBalls.
        /// </summary>
        public string messageTranq = "";
        public string localhost = "";

        /// <summary>
        /// Backing field for score; copyScore writes it directly, without the score setter's side
        /// effects.
        /// </summary>
        private int pScore;
        private int pCurrentWeapon;
        /// <summary>
        /// Snapshots of the request fields taken by boolPositionChangedSinceUpdate, together with
        /// prevPosition, prevVX and prevVy.
        /// </summary>
        protected float prevRequestX;
        protected float prevRequestY;
        protected bool prevRequestJump;
        protected bool prevRequestDuck;
        protected bool prevRequestShoot;
        protected bool prevRequestTalk;

        /// <summary>
        /// Key into MooGame.playerDictionary and the value vehicles store in occupierPlayerID; kill
        /// and the death notes treat -1 as no killer.
        /// </summary>
        public int playerID;
        public int playerLevel;
        public PlayerIndex playerIndex;
        public string remoteEndpoint;
        /// <summary>
        /// Per-frame input read by UpdateLogic, the action setter and Draw; this class only reads
        /// them.
        /// </summary>
        public bool requestShoot;
        public bool requestJump;
        public bool requestDuck;
        public bool requestUse;
        public bool requestPrevWeapon;
        public bool requestNextWeapon;
        public bool requestTalk;
        public bool isHost;
        /// <summary>
        /// Blocks ducking while requestDuck is held after a floor jump or a shot from a duck.
        /// UpdateLogic clears it only once requestDuck is released, so the player must let go and
        /// press again to duck.
        /// </summary>
        public bool boolDuckCancel;
        /// <summary>
        /// Horizontal input. Its sign sets facing and push direction and its size scales the
        /// acceleration, so 0.5 accelerates half as fast as 1. requestY only feeds the change check
        /// here.
        /// </summary>
        public float requestX;
        public float requestY;
        /// <summary>
        /// Chosen model; the playerModel getter returns it only when team does not force a model.
        /// </summary>
        private MooSettings.PlayerModels pPlayerModel;
        /// <summary>
        /// Where respawn places the sprite. The server picks it with findRandSpawn, or a LocalHuman
        /// does in Reset; otherwise it is left as it was.
        /// </summary>
        public Vector2 spawnPoint;
        #endregion
              
        #region Method : Constructor
        /// <summary>
        /// Builds the three cached packet objects, sets movement constants, sprites and weapons,
        /// and starts on Orange. The body sprite's sheet size is read from texturePlayer while team
        /// and model still hold their default values.
        /// </summary>
        protected Player(int playertempid)
        {
            cachedPositionPacket = new Packets.playerPosition();
            cachedPositionBumpPacket = new Packets.positionBump();
            cachedStatusPacket = new Packets.playerStatus();

            //PHYSICS
            constMoveSpeed = 700;
            constAccMove = 1000;
            constDecMove = 2000;
            mass = 150;

            //SPRITES
            playerID = playertempid;
            sprite = new Sprite(new Rectangle(0, 0, 64, 128), new Rectangle(0, 0, constPlayerWidth, constPlayerHeight), texturePlayer.Width, texturePlayer.Height, 0.125,0.125,0.75,0.75);
            // The chat bubble's sheet size comes from Main.textureProjectiles, the texture Draw
            // cuts its Source from.
            spriteChatBubble = new Sprite(new Rectangle(0, 0, 64, 64), new Rectangle(0, 0, 64, 64), Main.textureProjectiles.Width, Main.textureProjectiles.Height);
            spriteChatBubble.currentAnimation = Sprite.Animations.glyphTalk;
            sprite.Visible = true;

            //WEAPONS
            weapons[(int)MooSettings.WeaponTypes.Orange] = new WeaponOranges(playerID);
            weapons[(int)MooSettings.WeaponTypes.Pistol] = new WeaponPistol(playerID);
            weapons[(int)MooSettings.WeaponTypes.UZI] = new WeaponUZI(playerID);
            weapons[(int)MooSettings.WeaponTypes.Freezer] = new WeaponFreezer(playerID);
            weapons[(int)MooSettings.WeaponTypes.Rocket] = new WeaponRocket(playerID);
            weapons[(int)MooSettings.WeaponTypes.Grenade] = new WeaponGrenade(playerID);
            weapons[(int)MooSettings.WeaponTypes.Mine] = new WeaponMine(playerID);
            weapons[(int)MooSettings.WeaponTypes.Tranquillaizer] = new WeaponTranq(playerID);
            weapons[(int)MooSettings.WeaponTypes.PimplePigGun] = new WeaponPimplePigGun(playerID);
            weapons[(int)MooSettings.WeaponTypes.Missile] = new WeaponMissile(playerID);
            weapons[(int)MooSettings.WeaponTypes.MooHole] = new WeaponMooHoleGun(playerID);
            weapons[(int)MooSettings.WeaponTypes.Fire] = new WeaponFire(playerID);
            // Starts on Orange, which findNextWeapon treats as always available.
            currentWeapon = (int)MooSettings.WeaponTypes.Orange;
        }
        #endregion

        #region Properties : score, weapon, model

        /// <summary>
        /// Side effects run only when the value changes. A positive change made for the LocalHuman
        /// at PlayerIndex.One is added to MooSettings.Stat.stats[0], the status flag is raised for
        /// the next network update, and the score flash timer restarts at 2 seconds. Going from 5
        /// to 8 adds 3 to that stat; going from 8 to 6, or resetting to 0, adds nothing.
        /// </summary>
        public int score
        {
            get { return pScore; }
            set
            {
                if (pScore != value)
                {
                    int scoreDelta = value - pScore;
                    if ((playerType == MooSettings.PlayerTypes.LocalHuman) && (playerIndex == PlayerIndex.One) && (scoreDelta > 0))
                    {
                        MooSettings.Stat.stats[0].value += scoreDelta;
                    }
                    pScore = value;
                    boolStatusChangedSinceUpdate = true;
                    delayPlayerScoreFlash = 2;
                }
            }
        }

        /// <summary>
        /// Writes the score with none of the score setter's effects: no stat credit, no status
        /// flag, no flash.
        /// </summary>
        public int copyScore
        {
            get { return pScore; }
            set { pScore = value; }
        }

        public int currentWeapon
        {
            get { return pCurrentWeapon; }
            set
            {
                if (pCurrentWeapon != value)
                {
                    pCurrentWeapon = value;
                }
            }
        }

        /// <summary>
        /// Team overrides the chosen model: Moo_Team gives Agent_MOO and Hippie_Infected gives
        /// Hippie. As a result texturePlayer, texturePlayerArm and boolFullWalk all follow the
        /// team.
        /// </summary>
        public MooSettings.PlayerModels playerModel
        {
            get
            {
                if (team == MooSettings.Team.Moo_Team)
                {
                    return MooSettings.PlayerModels.Agent_MOO;
                }
                if (team == MooSettings.Team.Hippie_Infected)
                {
                    return MooSettings.PlayerModels.Hippie;
                }
                return pPlayerModel;
            }
            set { pPlayerModel = value; }
        }

        #endregion

        #region Method: XNA Management

        /// <summary>
        /// Bots always get the bot icon. For others the image is looked up by name and kept only if
        /// it is wider than 1 pixel, so a one-pixel result leaves the placeholder and
        /// boolProfileLoaded stays false, letting a caller try again.
        /// </summary>
        public void loadProfile()
        {
            if (playerType == MooSettings.PlayerTypes.Bot)
            {
                gamerPicture = Main.textureBotIcon;
            }
            else
            {
                Texture2D tempTexture = Main.MooConsoleSettings.gamerImage(this.name);
                if (tempTexture.Width > 1)
                {
                    this.gamerPicture = tempTexture;
                }
            }
        }
        /// <summary>
        /// True once gamerPicture is anything but the shared Main.texturePixel object; this is a
        /// reference comparison, not a pixel check.
        /// </summary>
        public bool boolProfileLoaded()
        {
            if (gamerPicture == Main.texturePixel)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the player to a pre-round state: fresh weapon objects, cleared taps, no team,
        /// zero life. pCurrentLife is written directly, so the currentLife setter's respawn and
        /// status logic is skipped. score goes through its setter and so raises the status flag
        /// when it was not already 0. A spawn point is chosen only on the server or for a
        /// LocalHuman.
        /// </summary>
        public override void Reset()
        {
            team = MooSettings.Team.None;
            weapons[(int)MooSettings.WeaponTypes.Orange] = new WeaponOranges(playerID);
            weapons[(int)MooSettings.WeaponTypes.Pistol] = new WeaponPistol(playerID);
            weapons[(int)MooSettings.WeaponTypes.UZI] = new WeaponUZI(playerID);
            weapons[(int)MooSettings.WeaponTypes.Freezer] = new WeaponFreezer(playerID);
            weapons[(int)MooSettings.WeaponTypes.Rocket] = new WeaponRocket(playerID);
            weapons[(int)MooSettings.WeaponTypes.Grenade] = new WeaponGrenade(playerID);
            weapons[(int)MooSettings.WeaponTypes.Mine] = new WeaponMine(playerID);
            weapons[(int)MooSettings.WeaponTypes.Tranquillaizer] = new WeaponTranq(playerID);            
            weapons[(int)MooSettings.WeaponTypes.PimplePigGun] = new WeaponPimplePigGun(playerID);
            weapons[(int)MooSettings.WeaponTypes.Missile] = new WeaponMissile(playerID);
            weapons[(int)MooSettings.WeaponTypes.MooHole] = new WeaponMooHoleGun(playerID);
            weapons[(int)MooSettings.WeaponTypes.Fire] = new WeaponFire(playerID);
            tapMooHole.Reset();
            tapTranq.Reset();
            tapAir.Reset();
            tapFire.Reset();
            pCurrentLife = LifeState.Invisible;
            score = 0;
            lifeMeter = 0;

            if ((Main.theGame.boolIsServer || (playerType == MooSettings.PlayerTypes.LocalHuman)))
            {
                this.spawnPoint = Main.theGame.currentLevel.findRandSpawn();
            }
        }
        /// <summary>
        /// Prepares a revived player; the currentLife setter calls it on the server or for a
        /// LocalHuman when leaving FadeIn or Dead. Life is set to 100, or 125 with the Health perk.
        /// Velocity is zeroed, the Pistol is selected and every slot's ammo is refilled before the
        /// position moves to spawnPoint. tapFire is not reset here; the setter resets it
        /// afterwards.
        /// </summary>
        public void respawn()
        {
            tapMooHole.Reset();
            tapAir.Reset();
            tapTranq.Reset();

            if (this.perk == MooSettings.PerkTypes.Health)
            {
                this.lifeMeter = 125;
            }
            else
            {
                this.lifeMeter = 100;
            }



            sprite.vX = 0;
            sprite.vY = 0;
            currentWeapon = (int)MooSettings.WeaponTypes.Pistol;
            // In Hippietitis an infected player gets each weapon's hippieAmmo instead of
            // defaultAmmo.
            for (int i = 0; i < (int)MooSettings.WeaponTypes.NumberTypes; i++)
            {
                if (Main.theGame.gameType == MooSettings.GameTypes.Hippietitis && team == MooSettings.Team.Hippie_Infected)
                {
                    weapons[i].ammo = weapons[i].hippieAmmo;
                }
                else
                {
                    weapons[i].ammo = weapons[i].defaultAmmo;
                }
            }
            // Perk bonuses are applied only on the server and set one slot to an exact count,
            // overriding the refill above; with UziClip, UZI holds 10 whatever its defaultAmmo is.
            if (Main.theGame.boolIsServer)
            {
                if (this.perk == MooSettings.PerkTypes.Grenade)
                {
                    weapons[(int)MooSettings.WeaponTypes.Grenade].ammo = 1;
                }
                else if (this.perk == MooSettings.PerkTypes.Miner)
                {
                    weapons[(int)MooSettings.WeaponTypes.Mine].ammo = 1;
                }
                else if (this.perk == MooSettings.PerkTypes.MooHole)
                {
                    weapons[(int)MooSettings.WeaponTypes.MooHole].ammo = 1;
                }
                else if (this.perk == MooSettings.PerkTypes.Trank)
                {
                    weapons[(int)MooSettings.WeaponTypes.Tranquillaizer].ammo = 1;
                }
                else if (this.perk == MooSettings.PerkTypes.UziClip)
                {
                    weapons[(int)MooSettings.WeaponTypes.UZI].ammo = 10;
                }
            }


            // Only the server picks a new spawn; a LocalHuman client reuses the spawnPoint it
            // already holds.
            if (Main.theGame.boolIsServer)
            {
                this.spawnPoint = Main.theGame.currentLevel.findRandSpawn();
            }

            this.sprite.Position = this.spawnPoint;

            return;

        }
        #endregion

        #region Property: currentLife
        /// <summary>
        /// Setting the state is where life changes take effect. Nothing happens when the value is
        /// unchanged, so repeating a state does not restart its timer. Every real change clears the
        /// fire animation and raises the status flag, and the steps below may replace the requested
        /// value before it is stored.
        /// </summary>
        public override LifeState currentLife
        {
            get { return pCurrentLife; }
            set
            {
                // Captured before anything changes, because inVehicle scans the vehicle list for
                // this playerID and the answer decides the vehicle branch further down.
                int vehicleSlot = inVehicle;
                if (pCurrentLife != value)
                {
                    sprite.animationFire = false;
                    // Any revival from FadeIn or Dead into Active or Invulnerable respawns the
                    // player where this side has authority and starts 2.5 seconds of
                    // invulnerability. It is stored as Invulnerable, so a caller asking for Active
                    // still gets Invulnerable.
                    if ((pCurrentLife == LifeState.FadeIn) || (pCurrentLife == LifeState.Dead))
                    {
                        if ((value == LifeState.Active)||(value == LifeState.Invulnerable))
                        {
                            if ((Main.theGame.boolIsServer) || playerType == MooSettings.PlayerTypes.LocalHuman)
                            {
                                respawn();
                            }
                            sprite.currentAnimation = Sprite.Animations.playerStanding;
                            delayInvulnerable = 2.5;
                            tapFire.Reset();
                            value = LifeState.Invulnerable;
                        }
                    }                    
                    // Each entered state starts its own timer in seconds: 0.25 for real and fake
                    // hurt, 2.5 for invulnerability, 2 for freezing, 10 for tranquilizing, and a
                    // delayDeath of 2 before UpdateLogic lets a dead player come back.
                    if (value == LifeState.TakingDamage)
                    {
                        delayHurtTime = 0.25;
                        delayPlayerVibrateMedium = 0.25;
                    }
                    else if (value == LifeState.TakingFakeDamage)
                    {
                        delayFakeHurtTime = 0.25;
                    }
                    else if (value == LifeState.Invulnerable)
                    {
                        delayInvulnerable = 2.5;
                    }
                    else if (value == LifeState.Frozen)
                    {
                        MooSound.Play("ice crunch");
                        delayFreezeTime = 2;
                    }
                    else if (value == LifeState.OnFire)
                    {
                        // The burn timer starts at 3 seconds only if it has run out, so catching
                        // fire again while still burning does not lengthen the burn.
                        if (delayFireTime <= 0)
                        {
                            delayFireTime = 3;
                        }
                        sprite.animationFire = true;
                    }

                    else if (value == LifeState.trippingBalls)
                    {
                        this.messageTranq = noteOHSNAPYOUHIGHSON;
                        delayTranqTime = 10;
                    }
                    else if (value == LifeState.Dead)
                    {
                        // On the server a death in Hippietitis moves the player to
                        // Hippie_Infected, which also switches the model through playerModel.
                        delayDeath = 2;
                        sprite.currentAnimation = Sprite.Animations.playerWalking;
                        if (Main.theGame.boolIsServer)
                        {
                            if (Main.theGame.gameType == MooSettings.GameTypes.Hippietitis)
                            {
                                team = MooSettings.Team.Hippie_Infected;
                            }
                            lifeMeter = 0;
                        }
                    }
                    // Leaving a vehicle for Active or TakingFakeDamage launches the player upward;
                    // downward speed is dropped first so the full jump impulse applies.
                    if (pCurrentLife == LifeState.ridingVehicle)
                    {
                        if (value == LifeState.Active || value == LifeState.TakingFakeDamage)
                        {
                            if (sprite.vY > 0)
                            {
                                sprite.vY = 0;
                            }
                            sprite.vY -= constJumpSpeed;
                            sprite.currentAnimation = Sprite.Animations.playerJumpingFlip;
                            currentAction = MooEntity.ActionStates.falling;
                        }
                    }
                    // Leaving the tranquilized state clears tapTranq, so a later fall is not
                    // credited to whoever caused it.
                    if (pCurrentLife == LifeState.trippingBalls)
                    {
                        this.tapTranq.Reset();
                    }

                    // && binds tighter than ||, so this branch runs when a ride is requested while
                    // no vehicle lists this player, or when the player leaves ridingVehicle. With
                    // life left, the stored state becomes TakingFakeDamage and the action falling,
                    // whatever was asked; with no life, the requested value is kept. Either way
                    // the use key is locked for 0.75 seconds and the vehicle found earlier loses
                    // its occupant.
                    if ((vehicleSlot == -1) && (value == LifeState.ridingVehicle) || (pCurrentLife == LifeState.ridingVehicle))
                    {
                        delayUseKey = 0.75;// Don't use for .75
                        if (lifeMeter > 0)
                        {
                            delayFakeHurtTime = 0.25;
                            // pCurrentLife is written before currentAction because the action
                            // setter ignores every change while the state is ridingVehicle.
                            pCurrentLife = LifeState.TakingFakeDamage;
                            currentAction = MooEntity.ActionStates.falling;
                        }
                        else
                        {
                            pCurrentLife = value;
                        }

                        if (vehicleSlot >= 0)
                        {
                            ((Vehicle)MooGame.vehicles[vehicleSlot]).occupierPlayerID = -1;
                        }
                    }
                    else
                    {
                        pCurrentLife = value;
                    }
                    boolStatusChangedSinceUpdate = true;
                }
            }
        }
        #endregion

        #region Property: currentAction
        /// <summary>
        /// Changes are ignored when the value is unchanged or the player is Dead or ridingVehicle.
        /// Each accepted change picks the matching animation, then shifts the sprite vertically so
        /// the hit box keeps the bottom it had before.
        /// </summary>
        public override MooEntity.ActionStates currentAction
        {
            get { return pCurrentAction; }
            set
            {
                if ((pCurrentAction != value) && (currentLife != LifeState.Dead) && (currentLife != LifeState.ridingVehicle))
                {
                    pCurrentAction = value;
                    // If the new animation moves the hit box bottom up by 20, the adjustment below
                    // adds 20 to Position.Y, keeping the feet on the same line when switching
                    // between standing and ducking.
                    int previousBottom = sprite.hitBox.Bottom;
                    switch (pCurrentAction)
                    {
                        // Entering stopped, ducking or moving clears tapMooHole and tapAir, so a
                        // later fall is not credited to an earlier push or moo hole hit.
                        case MooEntity.ActionStates.stopped:
                            tapMooHole.Reset();
                            tapAir.Reset();
                            sprite.currentAnimation = Sprite.Animations.playerStanding;
                            break;
                        case MooEntity.ActionStates.ducking:
                            tapMooHole.Reset();
                            tapAir.Reset();
                            sprite.currentAnimation = Sprite.Animations.playerDucking;
                            break;
                        case MooEntity.ActionStates.moving:
                            tapMooHole.Reset();
                            tapAir.Reset();
                            if (boolFullWalk)
                            {
                                sprite.currentAnimation = Sprite.Animations.playerWalkingFull;
                            }
                            else
                            {
                                sprite.currentAnimation = Sprite.Animations.playerWalking;
                            }
                            break;
                        case MooEntity.ActionStates.jumping:
                            // A jump started from the floor sets boolDuckCancel, so a duck held
                            // through the jump does not resume on landing until it is released.
                            if (sprite.checkFloor())
                            {
                                boolDuckCancel = true;
                            }
                            // The flip pose is used only when moving sideways and not shooting.
                            // Shooting keeps the upright pose, which Draw needs in order to show
                            // the arm.
                            if ((Math.Abs(sprite.vX) > 0) && !requestShoot)
                            {
                                sprite.currentAnimation = Sprite.Animations.playerJumpingFlip;
                            }
                            else
                            {
                                sprite.currentAnimation = Sprite.Animations.playerJumping;
                            }
                            // Positive vY is downward, since gravity adds to it. A falling speed
                            // is zeroed before the impulse, while an upward one is kept and added
                            // to.
                            if (sprite.vY > 0)
                            {
                                sprite.vY = 0;
                            }
                            sprite.vY -= constJumpSpeed;
                            break;
                        case MooEntity.ActionStates.falling:
                            // A falling player flips only while still rising with sideways speed;
                            // an existing flip is left running, and any other pose becomes
                            // playerJumping.
                            if ((sprite.vY < 0) && (Math.Abs(sprite.vX) > 0) && !requestShoot)
                            {
                                sprite.currentAnimation = Sprite.Animations.playerJumpingFlip;
                            }
                            else if (sprite.currentAnimation != Sprite.Animations.playerJumpingFlip)
                            {
                                sprite.currentAnimation = Sprite.Animations.playerJumping;
                            }
                            break;
                    }
                    sprite.Position.Y += previousBottom - sprite.hitBox.Bottom;
                }
            }
        }
        #endregion

        #region Method: boolPositionChangedSinceUpdate

        /// <summary>
        /// Returns true when position, velocity or any tracked request differs from the last
        /// snapshot, and takes a new snapshot in that case, so a second call with nothing changed
        /// returns false. Comparisons are exact, so any float change counts. requestTalk is tracked
        /// only when MooBaseConsolePrefs.boolTrueXNA is false.
        /// </summary>
        public override bool boolPositionChangedSinceUpdate()
        {
            if ((sprite.Position != prevPosition) ||
                (sprite.vX != prevVX) ||
                (sprite.vY != prevVy) ||
                (requestX != prevRequestX) ||
                (requestY != prevRequestY) ||
                (requestJump != prevRequestJump) ||
                (requestDuck != prevRequestDuck) ||
                (requestShoot != prevRequestShoot) ||
                ((!MooPlatforms.MooBaseConsolePrefs.boolTrueXNA) && (requestTalk != prevRequestTalk)))
                {
                    prevVX = sprite.vX;
                    prevVy = sprite.vY;
                    prevPosition = sprite.Position;
                    prevRequestX = requestX;
                    prevRequestY = requestY;
                    prevRequestJump = requestJump;
                    prevRequestDuck = requestDuck;
                    prevRequestShoot = requestShoot;
                    if (!MooPlatforms.MooBaseConsolePrefs.boolTrueXNA)
                    {
                        prevRequestTalk = requestTalk;
                    }
                    return true;
                }
            return false;
        }
        #endregion


        #region Method : Notes about deaths
        /// <summary>
        /// Each note picks a line with Main.randomizer.Next(n); if Next(n) returns 0 to n-1, as
        /// System.Random's does, the default branch is never reached. The pronoun comes from
        /// MooSettings.getHeShe using gender.
        /// </summary>
        public string noteSuicide
        {
            get
            {
                switch (Main.randomizer.Next(10))
                {
                    case 0:
                        return name + " died doing what " + MooSettings.getHeShe(gender, "he") + " loved.";
                    case 1:
                        return name + " is so emo.";
                    case 2:
                        return name + " won the spirit award!";
                    case 3:
                        return name + " is a pit afficionado.";
                    case 4:
                        return name + " is just INFATUATED with holes!";
                    case 5:
                        return name + " told you " + MooSettings.getHeShe(gender, "he") + " was hardcore.";
                    case 6:
                        return name + " can't stand any of you jerks.";
                    case 7:
                        return "According to " + name + ", COCAINE IS A HELL OF A DRUG!";
                    case 8:
                        return name + " IS OVER NINE THOUSAND!";
                    case 9:
                        return name + ": HHHHHHHHHHHHHHHHHNNNNNNNNNNNNNNNNGGGGGGGG!!!!!!!!";
                    default:
                        return "SHIT";
                }
            }
        }
        /// <summary>
        /// Used by the currentLife setter to fill messageTranq when the player becomes
        /// tranquilized.
        /// </summary>
        public string noteOHSNAPYOUHIGHSON
        {
            get
            {
                switch (Main.randomizer.Next(7))
                {
                    case 0:
                        return "I AM TOTALLY TRIPPING BALLS RIGHT NOW";
                    case 1:
                        return "WE CAN'T STOP HERE, THIS IS BAT COUNTRY!";
                    case 2:
                        return "OH GOD I CAN SEE FOREVER";
                    case 3:
                        return "YOUR LEVELS!!! YOUR LEVELS!!!!!";
                    case 4:
                        return "MY BRAIN IS MELTY";
                    case 5:
                        return "OH SHIT THOSE WEREN'T BROWN M&M'S";
                    case 6:
                        return "OH SNAP YOU HIGH, SON!";
                    default:
                        return "SHIT";
                }
            }
        }
        /// <summary>
        /// Looks the pusher up in MooGame.playerDictionary without checking, so an unknown id
        /// throws KeyNotFoundException; UpdateLogic checks ContainsKey before calling. In each
        /// format {0} is this player and {1} the other.
        /// </summary>
        public string notePusher(int pusherid)
        {
            switch (Main.randomizer.Next(4))
            {
                case 0:
                    return String.Format("{0} was pushed by {1}!", this.name, MooGame.playerDictionary[pusherid].name);
                case 1:
                    return String.Format("{1} lent {0} a pair of cement shoes.", this.name, MooGame.playerDictionary[pusherid].name);
                case 2:
                    return String.Format("{1} FINAL SMASHED {0}!", this.name.ToUpper(), MooGame.playerDictionary[pusherid].name.ToUpper());
                case 3:
                    return String.Format("{0} got KNOCKED THE FUCK OUT by {1}!", this.name, MooGame.playerDictionary[pusherid].name);
                default:
                    return "SHIT";
            }
        }
        /// <summary>
        /// A self-inflicted moo hole skips the dictionary and uses this player's name alone; any
        /// other id must be in the dictionary.
        /// </summary>
        public string noteMooHole(int attackerID)
        {
            if (attackerID != this.playerID)
            {
                switch (Main.randomizer.Next(2))
                {
                    case 0:
                        return String.Format("{0} was sent MOO Hole Trippin' by  {1}!", this.name, MooGame.playerDictionary[attackerID].name);
                    case 1:
                        return String.Format("{1} gave {0} a piece of delicious cake.", this.name, MooGame.playerDictionary[attackerID].name);
                    default:
                        return "SHIT";
                }
            }
            else
            {
                return String.Format("{0} fell into a moo hole.", this.name);
            }
        }
        /// <summary>
        /// Same precondition as notePusher: attackerID must be a key of MooGame.playerDictionary.
        /// </summary>
        public string noteDrugger(int attackerID)
        {
            switch (Main.randomizer.Next(2))
            {
                case 0: 
                    return String.Format("{1} left {0} in bat country!", this.name, MooGame.playerDictionary[attackerID].name);
                case 1:
                    return String.Format("{1} took {0} for a long walk off a short pier.", this.name, MooGame.playerDictionary[attackerID].name);
                default:
                    return "SHIT";
            }
        }
        /// <summary>
        /// attackerID must be present in MooGame.playerDictionary, or the lookup throws.
        /// </summary>
        public string noteStomp(int attackerID)
        {
            switch (Main.randomizer.Next(2))
            {
                case 0:
                    return String.Format("{1} head stomped {0}!", this.name, MooGame.playerDictionary[attackerID].name);
                case 1:
                    return String.Format("{1} hopped on {0}.", this.name, MooGame.playerDictionary[attackerID].name);
                default:
                    return "SHIT";
            }
        }
        /// <summary>
        /// Called by kill when killer and victim share a team other than None, replacing the
        /// message kill was given; the killer is known to be in the dictionary there.
        /// </summary>
        public string noteTeamKill(int attackerID)
        {
            switch (Main.randomizer.Next(3))
            {
                case 0:
                    return String.Format("{1} betrayed {0}!", this.name, MooGame.playerDictionary[attackerID].name);
                case 1:
                    return String.Format("{1} teamkilled {0}.", this.name, MooGame.playerDictionary[attackerID].name);
                case 2:
                    return String.Format("{1} is a jerk and just killed {0}.", this.name, MooGame.playerDictionary[attackerID].name);
                default:
                    return "SHIT";
            }
        }
        /// <summary>
        /// Handles any id: self, -1 or an id not in MooGame.playerDictionary all give the solo fire
        /// message, and only a listed attacker gets a named line.
        /// </summary>
        public string noteFire(int attackerID)
        {
            if ((attackerID == this.playerID) || (attackerID == -1) || !MooGame.playerDictionary.ContainsKey(attackerID))
            {
                return String.Format("{0} died a fiery embarassing death.", this.name);
            }
            else
            {
                switch (Main.randomizer.Next(3))
                {
                    case 0:
                        return String.Format("{1} burned {0}!", this.name, MooGame.playerDictionary[attackerID].name);
                    case 1:
                        return String.Format("{0} got torched by {1}.", this.name, MooGame.playerDictionary[attackerID].name);
                    case 2:
                        // {1} is the attacker and {0} this player, so the attacker's upper-cased
                        // name comes first in this line.
                        return String.Format("{1} IS THE GOD OF HELLFIRE AND BRINGS DEATH TO {0}.", this.name.ToUpper(), MooGame.playerDictionary[attackerID].name.ToUpper());
                    default:
                        return "SHIT";
                }
            }
            
        }
        #endregion


        #region Property : texturePlayer

        /// <summary>
        /// Follows playerModel, so a team-forced model also changes the body sheet.
        /// </summary>
        public Texture2D texturePlayer
        {
            get
            {
                return lookupTextureForModel(this.playerModel);
            }
        }

        /// <summary>
        /// Main.texturePlayer is indexed by the model's enum value, so it needs an entry for each
        /// PlayerModels value used.
        /// </summary>
        public static Texture2D lookupTextureForModel(MooSettings.PlayerModels tempModel)
        {
            return Main.texturePlayer[(int)tempModel];
        }

        public Texture2D texturePlayerArm
        {
            get
            {
                return Main.texturePlayerArm[(int)playerModel];
            }
        }

        #endregion

        #region Properties : Who the Player is in

        /// <summary>
        /// Index in MooGame.vehicles of the first vehicle whose occupierPlayerID is this player, or
        /// -1 if none. The list is locked during the scan; the index stays meaningful only while
        /// the list keeps its order.
        /// </summary>
        protected int inVehicle {
            get
            {

                lock (MooGame.vehicles)
                {
                    for (int i = 0; i < MooGame.vehicles.Count; i++)
                    {
                        if (((Vehicle)MooGame.vehicles[i]).occupierPlayerID == playerID)
                        {
                            return i;
                        }
                    }
                }
                return -1;
            }
     
        }
        #endregion

        #region Method : draw dead

        /// <summary>
        /// Draws nothing; rendering goes through the overload that also takes an enemy flag.
        /// </summary>
        public override void Draw(SpriteBatch theSpriteBatch, double elapsed)
        {
        }

        /// <summary>
        /// Models in this list use playerWalkingFull when moving, and Draw puts their weapon arm
        /// behind the body; all others use playerWalking and get the arm in front. The check reads
        /// playerModel, so Agent_MOO and Hippie, which team can force, are both full-walk.
        /// </summary>
        public bool boolFullWalk
        {
            get
            {
                if ((this.playerModel == MooSettings.PlayerModels.Agent_MOO) ||
                    (this.playerModel == MooSettings.PlayerModels.Electro_Lemon) ||
                    (this.playerModel == MooSettings.PlayerModels.Wombat) ||
                    (this.playerModel == MooSettings.PlayerModels.Hippie) ||
                    (this.playerModel == MooSettings.PlayerModels.Guitar_Atomik)||
                    (this.playerModel == MooSettings.PlayerModels.CTZ) ||
                    (this.playerModel == MooSettings.PlayerModels.Chad) ||
                    (this.playerModel == MooSettings.PlayerModels.Dyson) ||
                    (this.playerModel == MooSettings.PlayerModels.Topher) ||
                    (this.playerModel == MooSettings.PlayerModels.Reverend_Anthony) ||
                    (this.playerModel == MooSettings.PlayerModels.Cheapy) ||
                    (this.playerModel == MooSettings.PlayerModels.Workmeng) ||
                    (this.playerModel == MooSettings.PlayerModels.MR_DESTRUCTOID) ||
                    (this.playerModel == MooSettings.PlayerModels.Jimmles) ||
                    (this.playerModel == MooSettings.PlayerModels.Colette) ||
                    (this.playerModel == MooSettings.PlayerModels.Anna))
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Bullets of every weapon are drawn first, whatever the life state, so projectiles stay
        /// visible after their owner dies. The living body, arm, name, health bar and chat bubble
        /// are drawn unless the state is FadeIn or Dead; a Dead player is drawn as a rotated corpse
        /// instead.
        /// </summary>
        public virtual void Draw(SpriteBatch theSpriteBatch, double elapsed, bool enemy)
        {
            if (MooSettings.boolDebugBoxes)
            {
                if (currentLife != LifeState.FadeIn)
                {
                    // Debug mode outlines the hit box in red, and bots add their own boxes.
                    theSpriteBatch.Draw(Main.textureTest, Main.CameraRender(sprite.hitBox), Color.Red);
                    if (playerType == MooSettings.PlayerTypes.Bot)
                    {
                        ((BotPlayer)this).DrawHitboxes(theSpriteBatch, elapsed);
                    }
                }
            }
            for (int i = 0; i < (int)MooSettings.WeaponTypes.NumberTypes; i++)
            {
                weapons[i].drawBullets(theSpriteBatch, elapsed);
            }
            if ((pCurrentLife != LifeState.FadeIn)&&(pCurrentLife != LifeState.Dead))
            {
                // Arm order depends on boolFullWalk: here the arm goes behind the body, below it
                // goes in front. It is hidden while flipping or ducking, both of which draw the
                // body rotated.
                if ((currentLife != LifeState.ridingVehicle) && boolFullWalk)
                {
                    if ((sprite.currentAnimation != Sprite.Animations.playerJumpingFlip) && (sprite.currentAnimation != Sprite.Animations.playerDucking))
                    {
                        weapons[currentWeapon].drawArm(theSpriteBatch, statedColor, elapsed);
                    }
                }
                if ((sprite.currentAnimation == Sprite.Animations.playerJumpingFlip) || (sprite.currentAnimation == Sprite.Animations.playerDucking))
                {
                    // Flip and duck frames are drawn rotated by sprite.angle, which UpdateLogic
                    // spins from the sprite's motion.
                    theSpriteBatch.Draw(texturePlayer, sprite.DestinationRotate, sprite.Source, statedColor, sprite.angle, sprite.PointRotate, sprite.flipEffect, 0);
                }
                else
                {
                    theSpriteBatch.Draw(texturePlayer, sprite.Destination, sprite.Source, statedColor, 0, new Vector2(0, 0), sprite.flipEffect, 0);
                }
                if (currentLife != LifeState.ridingVehicle)
                {

                    if (!boolFullWalk)
                    {
                        if ((sprite.currentAnimation != Sprite.Animations.playerJumpingFlip) && (sprite.currentAnimation != Sprite.Animations.playerDucking))
                        {
                            weapons[currentWeapon].drawArm(theSpriteBatch, statedColor, elapsed);
                        }
                    }
                }
                

                String drawName = this.name;

                // Names and health bars are shown only for players that are not LocalHuman. The
                // name is drawn twice: a black copy offset by 1 pixel, under a lime copy, or a red
                // one for enemies.
                if (playerType != MooSettings.PlayerTypes.LocalHuman)
                {
                    Color drawColor = Color.Lime;
                    if (enemy)
                    {
                        drawColor = Color.Red;
                    }
                    // In debug mode the name also carries the status string, when that string is
                    // not empty.
                    if (MooSettings.boolDebugBoxes && (status.Length > 0))
                    {
                        drawName = String.Format("{0} {1}", drawName, status);
                    }
                    theSpriteBatch.DrawString(Main.fontSmall, drawName, new Vector2(sprite.Destination.X + 1, (int)(sprite.Destination.Y - Main.fontSmall.MeasureString(name).Y * MooSettings.DisplayMultiplierReverse + 1)), Color.Black, 0, new Vector2(0, 0), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
                    theSpriteBatch.DrawString(Main.fontSmall, drawName, new Vector2(sprite.Destination.X, (int)(sprite.Destination.Y - Main.fontSmall.MeasureString(name).Y * MooSettings.DisplayMultiplierReverse)), drawColor, 0, new Vector2(0, 0), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
                    if (currentLife != LifeState.ridingVehicle)
                    {
                        // The bar is 75 units wide times DisplayMultiplier, filled in proportion
                        // to lifeMeter / 100. At 50 life and multiplier 1 the fill is 37 pixels
                        // after the int cast, and the 125 of the Health perk gives 93, longer than
                        // the background.
                        theSpriteBatch.Draw(Main.texturePixel, new Rectangle(sprite.Destination.X, sprite.Destination.Y + 5, (int)(75 * MooSettings.DisplayMultiplier), (int)(2 * MooSettings.DisplayMultiplier)), Color.DarkGreen);
                        theSpriteBatch.Draw(Main.texturePixel, new Rectangle(sprite.Destination.X, sprite.Destination.Y + 5, (int)(75 * (lifeMeter / 100) * MooSettings.DisplayMultiplier), (int)(2 * MooSettings.DisplayMultiplier)), this.healthBarColor);
                    }
                }
                // The chat bubble is 32 by 32 scaled by DisplayMultiplier, placed 50 pixels above
                // the sprite's destination.
                if (requestTalk)
                {
                    theSpriteBatch.Draw(Main.textureProjectiles, new Rectangle(sprite.Destination.X, sprite.Destination.Y - 50, (int)(32 * MooSettings.DisplayMultiplier), (int)(32 * MooSettings.DisplayMultiplier)), spriteChatBubble.Source, Color.White);
                }
            }
            else
            if (pCurrentLife == LifeState.Dead)
            {
                // The corpse is rotated -1.57 radians, about a quarter turn, around the sprite's
                // center and pushed down by 7/8 of its height scaled by Main.cameraZoom; a height
                // of 128 at zoom 1 moves it 112.
                Rectangle tempDestination = sprite.Destination;
                tempDestination.Y += (int)(Main.cameraZoom * sprite.Height * 7 / 8);
                theSpriteBatch.Draw(texturePlayer, tempDestination, sprite.Source, color, -1.57f, new Vector2(sprite.Width / 2, sprite.Height / 2), SpriteEffects.None, 0);
            }

        }

        #endregion

        #region Method: Action key (client facing and pseudo server based)

        /// <summary>
        /// Acts on the first vehicle it can. It enters a vehicle the player touches when the player
        /// is not already riding, not tranquilized and not an infected Hippietitis player, and the
        /// vehicle is neither Dead nor FadeIn; otherwise it ejects from the one this player
        /// occupies. Each case broadcasts a vibration and, on the server, a sound. The 0.75 second
        /// use-key lock is set even when no vehicle was touched, so a stray press also waits.
        /// </summary>
        protected void UseKeyAction() {
            
            foreach (Vehicle tempVehicle in MooGame.vehicles)
            {
                if ((currentLife != MooEntity.LifeState.ridingVehicle) &&
                    (currentLife != MooEntity.LifeState.trippingBalls) &&
                    (sprite.hitBox.Intersects(tempVehicle.sprite.fullHitBox)) &&
                    (tempVehicle.currentLife != MooEntity.LifeState.Dead) &&
                    (tempVehicle.currentLife != MooEntity.LifeState.FadeIn) &&
                    ((Main.theGame.gameType != MooSettings.GameTypes.Hippietitis) || (team != MooSettings.Team.Hippie_Infected)))
                {
                    tempVehicle.Enter(this);
                    if (Main.theGame.boolIsServer)
                    {
                        MooEffect.AddSynchronized((int)sprite.Position.X, (int)sprite.Position.Y, MooEffect.Types.sound, "CarEnter", Color.White);
                    }
                    Main.theGame.broadcastPacket(Packets.playerVibrate.Encode(this.playerID, 1, 0.1f));
                    this.delayPlayerVibrateLow = 0.1f;
                    break;
                }
                else if (tempVehicle.occupierPlayerID == playerID)
                {
                    tempVehicle.Eject();
                    if (Main.theGame.boolIsServer)
                    {
                        MooEffect.AddSynchronized((int)sprite.Position.X, (int)sprite.Position.Y, MooEffect.Types.sound, "CarEject", Color.White);
                    }
                    
                    Main.theGame.broadcastPacket(Packets.playerVibrate.Encode(this.playerID, 1, 0.2f));
                    this.delayPlayerVibrateHigh = 0.2f;

                    break;
                }
            }
            this.delayUseKey = 0.75;


        }

        #endregion

        #region Method: findPrevWeapon
        /// <summary>
        /// Steps back one slot, wrapping from Orange to the last slot, and recurses past any slot
        /// whose ammo is exactly 0 or that is not selectable. Unlike findNextWeapon, it gives
        /// Orange no exemption. UpdateLogic calls it with Orange when the current weapon runs dry,
        /// which yields the highest-indexed usable slot.
        /// </summary>
        protected int findPrevWeapon(int x)
        {
            if (x == (int)MooSettings.WeaponTypes.Orange)
            {
                x = (int)(MooSettings.WeaponTypes.NumberTypes - 1);

            }
            else
            {
                x--;
            }

            if ((weapons[x].ammo == 0) || (!weapons[x].boolSelectable))
            {
                return findPrevWeapon(x);

            }
            return x;
        }
        
        #endregion

        #region Method: findNextWeapon
        /// <summary>
        /// Steps forward, wrapping to Orange after the last slot, and skips weapons with no ammo or
        /// that can't be selected. Orange itself is always returned, so the search ends there.
        /// </summary>
        protected int findNextWeapon(int x)
        {
            if (x >= (int)(MooSettings.WeaponTypes.NumberTypes - 1))
            {
                x = (int)MooSettings.WeaponTypes.Orange;
            }
            else
            {
                x++;
            }

            if ((x != (int)MooSettings.WeaponTypes.Orange) && ((weapons[x].ammo == 0) || (!weapons[x].boolSelectable)))
            {
                return findNextWeapon(x);

            }
            return x;
        }
        
        #endregion


        #region Method: Update Timer Variables

        /// <summary>
        /// Counts each player timer down by elapsed seconds while it is positive, so a timer may
        /// stop slightly below 0: 0.01 minus 0.0167 leaves -0.0067.
        /// </summary>
        private void UpdatePlayerTimerVariables(double elapsed)
        {
            if (this.delayPlayerScoreFlash > 0)
            { this.delayPlayerScoreFlash -= elapsed; }
            if (this.delayPlayerVibrateHigh > 0)
            { this.delayPlayerVibrateHigh -= elapsed; }
            if (this.delayPlayerVibrateMedium > 0)
            { this.delayPlayerVibrateMedium -= elapsed; }
            if (this.delayPlayerVibrateLow > 0)
            { this.delayPlayerVibrateLow -= elapsed; }
        }
               
        #endregion


        #region Method : UpdateLogic

        /// <summary>
        /// Seconds left for the score flash and the three vibration strengths. score, the
        /// currentLife setter, UseKeyAction and kill set them, and UpdatePlayerTimerVariables
        /// counts them down.
        /// </summary>
        public double delayPlayerScoreFlash = 0;
        public double delayPlayerVibrateLow = 0;
        public double delayPlayerVibrateMedium = 0;
        public double delayPlayerVibrateHigh = 0;

        /// <summary>
        /// Per-frame update, with steps run in this order: timers, weapon switching, burning, spin,
        /// animation, the use key, then input and acceleration for controllable states or revival
        /// for dead ones, and last friction, jump cut-off, gravity and the move with its pit check.
        /// Frozen, FadeIn and ridingVehicle players skip that last group entirely.
        /// </summary>
        protected void UpdateLogic(double elapsed)
        {
            UpdateTimerVariables(elapsed);
            UpdatePlayerTimerVariables(elapsed);

            // Burning ends once delayFireTime has run out, on every side.
            if ((currentLife == LifeState.OnFire) && (delayFireTime <= 0))
            {
                currentLife = LifeState.Active;
            }
            if (!requestDuck)
            {
                boolDuckCancel = false;
            }

            // A new press switches at once; a held press repeats every 0.75 seconds, once
            // delayWeaponSwitch runs out. Previous has priority over next when both are held.
            if (this.requestPrevWeapon && (!this.prevRequestPrevWeapon || ((this.delayWeaponSwitch) <= 0)))
            {
                this.delayWeaponSwitch = 0.75;
                currentWeapon = findPrevWeapon(currentWeapon);
                // resetTimer is skipped when the switch lands on Orange.
                if (currentWeapon != (int)MooSettings.WeaponTypes.Orange)
                {
                    weapons[currentWeapon].resetTimer();
                }
            }
            else if (this.requestNextWeapon && (!this.prevRequestNextWeapon || ((this.delayWeaponSwitch) <= 0)))
            {
                this.delayWeaponSwitch = 0.75;
                currentWeapon = findNextWeapon(currentWeapon);
                if (currentWeapon != (int)MooSettings.WeaponTypes.Orange)
                {
                    weapons[currentWeapon].resetTimer();
                }
            }
            else if (weapons[currentWeapon].ammo == 0)
            {
                currentWeapon = findPrevWeapon((int)MooSettings.WeaponTypes.Orange);
                if (currentWeapon != (int)MooSettings.WeaponTypes.Orange)
                {
                    weapons[currentWeapon].resetTimer();
                }
            }

            // Burning damage is applied only on the server, at 10 life per second, so a 3 second
            // burn costs 30. A burn that empties lifeMeter is a kill credited to tapFire's player,
            // and the Fires stat goes to that player only when it is someone else.
            if ((currentLife == LifeState.OnFire) && (Main.theGame.boolIsServer))
            {
                lifeMeter -= 10 * elapsed;
                if (lifeMeter <= 0)
                {
                    kill(noteFire(tapFire.playerID), tapFire.playerID, MooSettings.killType.environmentalKill, false);
                    if (tapFire.playerID != this.playerID)
                    {
                        MooSettings.Stat.publishStat(tapFire.playerID, MooSettings.StatType.Fires, 1);
                    }
                }

                // Fire spreads each frame to touching players who are Active and lack the Immunity
                // perk, and who are on team None or on a team other than this player's. Players in
                // any other state, including those already burning, are skipped.
                foreach (KeyValuePair<int, Player> pair in MooGame.playerDictionary)
                {
                    Player tempPlayer = pair.Value;
                    if ((tempPlayer.playerID != this.playerID) && ((tempPlayer.team == MooSettings.Team.None) || (this.team != tempPlayer.team)))
                    {
                        if (tempPlayer.currentLife == LifeState.Active)
                        {
                            if (tempPlayer.sprite.hitBox.Intersects(this.sprite.hitBox) && (tempPlayer.perk != MooSettings.PerkTypes.Immunity))
                            {
                                tempPlayer.currentLife = LifeState.OnFire;
                                tempPlayer.tapFire.Tap(this.playerID);
                            }
                        }
                    }
                }

                // Vehicles catch fire the same way, unless this player occupies them or they are
                // not Active.
                for (int i = 0; i < MooGame.vehicles.Count; i++)
                {
                    Vehicle tempVehicle = (Vehicle)MooGame.vehicles[i];
                    if ((tempVehicle.occupierPlayerID != this.playerID) && (tempVehicle.currentLife == LifeState.Active))
                    {
                        if (tempVehicle.sprite.hitBox.Intersects(this.sprite.hitBox))
                        {
                            tempVehicle.currentLife = LifeState.OnFire;
                            tempVehicle.tapFire.Tap(this.playerID);
                        }
                    }
                }

            }

            // Flip and duck spin at (|dX| + |dY|) times pi times 0.5 radians per second; the angle
            // grows when dX is positive and shrinks otherwise. With dX 10 and dY 0 at 60 frames
            // per second, it changes by about 0.26 radians a frame.
            if (sprite.currentAnimation == Sprite.Animations.playerJumpingFlip || sprite.currentAnimation == Sprite.Animations.playerDucking)
            {
                double spinSpeed = Math.Abs(sprite.dX) + Math.Abs(sprite.dY);
                if (sprite.dX > 0)
                {
                    sprite.angle += (float)(spinSpeed * (Math.PI) * elapsed * 0.5f);
                }
                else
                {
                    sprite.angle -= (float)(spinSpeed * (Math.PI) * elapsed * 0.5f);
                }
            }

            weapons[currentWeapon].spriteArm.doAnimation(elapsed);
            sprite.doAnimation(elapsed);
            // The floor test is taken once here, before any jump or move this frame, and that one
            // value is used for the rest of the update.
            Boolean checkFloor = sprite.checkFloor();



            // Vehicle use runs on the server or with client prediction, once the 0.75 second lock
            // from the last use has passed, and never while Dead or FadeIn.
            if ((Main.theGame.boolIsServer || Main.theGame.boolClientPrediction) && (delayUseKey <= 0) && requestUse && (currentLife != LifeState.Dead) && (currentLife != LifeState.FadeIn))
            {
                UseKeyAction();
            }

            // Only these states take input; Frozen, Dead, FadeIn, ridingVehicle and any other
            // state fall to the revival branch below.
            if ((currentLife == LifeState.Active) ||
                (currentLife == LifeState.TakingDamage) ||
                (currentLife == LifeState.TakingFakeDamage) ||
                (currentLife == LifeState.OnFire) ||
                (currentLife == LifeState.trippingBalls) ||
                (currentLife == LifeState.Invulnerable))
            {
                // Facing changes only with a non-zero request, so releasing the stick keeps the
                // last direction.
                if (requestX > 0)
                {
                    sprite.Direction = Sprite.Directions.Right;
                }
                else if (requestX < 0)
                {
                    sprite.Direction = Sprite.Directions.Left;
                }

                if (requestShoot)
                {
                    // Shooting breaks a duck: the player stands if there is no sideways speed and
                    // otherwise moves. boolDuckCancel keeps the duck from returning until the
                    // button is released.
                    if ((currentAction == MooEntity.ActionStates.ducking) && (sprite.vX == 0))
                    {
                        currentAction = MooEntity.ActionStates.stopped;
                        boolDuckCancel = true;
                    }
                    else if ((currentAction == MooEntity.ActionStates.ducking))
                    {
                        currentAction = MooEntity.ActionStates.moving;
                        boolDuckCancel = true;
                    }
                    weapons[currentWeapon].shootWeapon(currentWeapon);


                    // A mid-air flip is replaced by the upright jump pose so the arm shows while
                    // shooting.
                    if (sprite.currentAnimation == Sprite.Animations.playerJumpingFlip)
                    {
                        sprite.currentAnimation = Sprite.Animations.playerJumping;
                    }
                }
                if (checkFloor)
                {
                    // Actions are chosen here only by the side with authority: the LocalHuman
                    // itself, or the server for bots. This step leaves other players' action as it
                    // is. Jump wins over duck, and duck wins over stopped or moving.
                    if ((playerType == MooSettings.PlayerTypes.LocalHuman) || ((Main.theGame.boolIsServer) && (playerType == MooSettings.PlayerTypes.Bot)))
                    {
                        if (requestJump)
                        {
                            currentAction = MooEntity.ActionStates.jumping;
                        }
                        else
                        {
                            if (requestDuck && !boolDuckCancel)
                            {
                                currentAction = MooEntity.ActionStates.ducking;
                            }
                            else if (requestX == 0)
                            {
                                currentAction = MooEntity.ActionStates.stopped;
                            }
                            else
                            {
                                currentAction = MooEntity.ActionStates.moving;
                            }
                        }
                    } 
                }

                // Acceleration per frame is full on the ground, a quarter while ducking and half
                // in the air. With elapsed 1/60 and requestX 1 that is about 16.7, 4.2 and 8.3.
                double tempReqX = 0;

                if (checkFloor && (currentAction == MooEntity.ActionStates.ducking) && (currentLife != LifeState.Dead))
                {
                    tempReqX = 0.25f * constAccMove * elapsed * requestX;
                }
                else if (checkFloor && (currentLife != LifeState.Dead))
                {
                    tempReqX = constAccMove * elapsed * requestX;
                }
                else if (currentLife != LifeState.Dead)
                {
                    tempReqX = 0.5f * constAccMove * elapsed * requestX;
                }


                // Adding is allowed unless it would pass ±constMoveSpeed in the direction pushed.
                // Past that limit, speed below the cap is raised to exactly the cap, and speed
                // already beyond the cap is left as it is. vX 690 plus 16.7 becomes 700; vX 900
                // pushed right stays 900.
                if (!((((sprite.vX + tempReqX) > constMoveSpeed) && (tempReqX > 0)) || (((sprite.vX + tempReqX) < -constMoveSpeed) && (tempReqX < 0))))
                {
                    sprite.vX += tempReqX;
                }
                else if (((sprite.vX > 0) && (tempReqX > 0) && (sprite.vX < constMoveSpeed)))
                {
                    sprite.vX = constMoveSpeed;
                }
                else if (((sprite.vX < 0) && (tempReqX < 0) && (sprite.vX > -constMoveSpeed)))
                {
                    sprite.vX = -constMoveSpeed;
                }
            }
            else if (delayDeath <= 0)
            {
                if ((requestJump) || Main.theGame.gameType == MooSettings.GameTypes.Hippietitis)
                {
                    if ((Main.theGame.boolIsServer))
                    {
                        if ((currentLife == LifeState.Dead) || (currentLife == LifeState.FadeIn))
                        {
                            currentLife = LifeState.Active;
                        }
                    }
                }
            }
            // Frozen, FadeIn and riding players get no friction, gravity or movement this frame.
            if ((currentLife == LifeState.FadeIn) || (currentLife == LifeState.Frozen) || (currentLife == LifeState.ridingVehicle))
            { }
            else
            {
                // Friction multiplier: none in the air or while tranquilized, a quarter while
                // ducking, full otherwise.
                double colMod = 1;

                if (!checkFloor || (currentLife == LifeState.trippingBalls))
                {
                    colMod = 0;
                }
                else if (currentAction == MooEntity.ActionStates.ducking)
                {
                    colMod = 0.25f;
                }


                // Friction applies unless the player pushes in the direction already travelled.
                // Positive speed drops by constDecMove times elapsed times colMod while it exceeds
                // one step, and negative speed rises the same way. Within a step of zero, speed
                // snaps to 0 when there is no input or the player is dead, provided colMod is
                // non-zero. At 60 frames per second one step is about 33.3, so vX 20 with no input
                // on the ground becomes 0 this frame.
                if ((requestX == 0) || (requestX < 0) || (currentLife == LifeState.Dead) || (sprite.vX < 0))
                {
                    if (sprite.vX - constDecMove * elapsed > 0)
                    {
                        sprite.vX -= constDecMove * elapsed * colMod;
                    }
                    else if ((requestX == 0) || (requestX > 0) || (currentLife == LifeState.Dead) || (sprite.vX > 0))
                    {
                        if (sprite.vX + constDecMove * elapsed < 0)
                        {
                            sprite.vX += constDecMove * elapsed * colMod;
                        }
                        else if ((requestX == 0) || (currentLife == LifeState.Dead))
                        {
                            if (colMod > 0)
                            {
                                sprite.vX = 0;
                            }
                        }
                    }
                }

                // Variable jump height: while airborne in the jumping action, releasing jump or
                // slowing to -constJumpSpeed/5 ends the jump. Any upward or zero speed is then set
                // to -constJumpSpeed/5, so with a jump speed of 1000 a release at -800 leaves
                // -200, and gravity is skipped that frame.
                bool boolStartedFalling = false;
                if (!checkFloor && (currentLife != LifeState.Dead) && (currentAction == MooEntity.ActionStates.jumping))
                {
                    if (!requestJump || (sprite.vY >= -constJumpSpeed / 5))
                    {
                        currentAction = MooEntity.ActionStates.falling;

                        if (sprite.vY <= 0)
                        {
                            sprite.vY = -constJumpSpeed / 5;
                        }
                        boolStartedFalling = true;
                    }
                }
                if (!checkFloor && !boolStartedFalling)
                {
                    // Gravity is added only where this side has authority, and it also forces the
                    // falling action unless the player is still jumping.
                    if (playerType == MooSettings.PlayerTypes.LocalHuman || (Main.theGame.boolIsServer && playerType == MooSettings.PlayerTypes.Bot))
                    {
                        if (currentAction != MooEntity.ActionStates.jumping)
                        { currentAction = MooEntity.ActionStates.falling; }

                        sprite.vY += constGravity * elapsed;
                    }
                }

                // A false result means a normal move: the position advances by dX and dY,
                // truncated to whole units, then snapToTiles runs. A true result is handled as a
                // fatal fall.
                if (!sprite.detectCollisionAndStop(elapsed, true, playerID))
                {
                    sprite.Position = new Vector2((int)(sprite.Position.X + sprite.dX), (int)(sprite.Position.Y + sprite.dY));

                    sprite.snapToTiles(true);
                }
                else
                {
                    // An Invulnerable player is bounced up by the jumping action instead of dying.
                    if (currentLife == LifeState.Invulnerable)
                    {
                        currentAction = MooEntity.ActionStates.jumping;
                    }
                    else if (currentLife != LifeState.Dead)
                    {
                        // Credit for the fall goes to the first valid tap in the order
                        // tranquilizer, push, moo hole. A tap counts only with an id of 0 or more
                        // that is still in MooGame.playerDictionary; with none, the fall is a
                        // suicide and the Suicides stat is published.
                        if (tapTranq.playerID >= 0 && MooGame.playerDictionary.ContainsKey(tapTranq.playerID))
                        {
                            kill(noteDrugger(tapTranq.playerID), tapTranq.playerID, MooSettings.killType.environmentalKill, false);
                        }
                        else if (tapAir.playerID >= 0 && MooGame.playerDictionary.ContainsKey(tapAir.playerID))
                        {
                            kill(notePusher(tapAir.playerID), tapAir.playerID, MooSettings.killType.environmentalKill, false);
                        }
                        else if (tapMooHole.playerID >= 0 && MooGame.playerDictionary.ContainsKey(tapMooHole.playerID))
                        {
                            kill(noteMooHole(tapMooHole.playerID), tapMooHole.playerID, MooSettings.killType.MooHoleKill, false);
                            if (tapMooHole.playerID != this.playerID)
                            {
                                MooSettings.Stat.publishStat(tapMooHole.playerID, MooSettings.StatType.MooHoles, 1);
                            }
                        }
                        else
                        {
                            // killerid -1 makes kill score this as a suicide against the player.
                            kill(noteSuicide, -1, MooSettings.killType.environmentalKill, false);
                            MooSettings.Stat.publishStat(this.playerID, MooSettings.StatType.Suicides, 1);
                        }
                    }
                    // An invulnerable player only bounces; the others were killed above or were
                    // dead already, and are hidden.
                    if (currentLife != LifeState.Invulnerable)
                    {
                        if (Main.theGame.boolIsServer)
                        {
                            MooEffect.AddSynchronized((int)sprite.Position.X, (int)sprite.Position.Y, MooEffect.Types.sound, "noooooo", Color.White);
                        }
                        // kill does nothing off the server, but the player is hidden here on every
                        // side.
                        currentLife = LifeState.Invisible;
                    }
                }
            }
        }
        #endregion


        #region Method : BumpScore

        //Bump Score
        public void bumpScore(int tempPoints)
        {
            // Shows the points as floating text at the player and adds them through score, so its
            // stat and flash logic runs. They are also added to teamScore indexed by team, None
            // included, and that team's score is broadcast. Negative points pass through
            // unchanged.
            MooEffect.AddSynchronized((int)sprite.Position.X, (int)sprite.Position.Y, MooEffect.Types.text, tempPoints.ToString(), this.color);
            this.score += tempPoints;
            Main.theGame.teamScore[(int)this.team] += tempPoints;
            Main.theGame.broadcastPacket(Packets.teamScore.Encode((int)(this.team)));

        }
        #endregion

        #region Method : kill

        /// <summary>
        /// Declared with new, so it hides the base kill: a call through a MooEntity reference runs
        /// the base method, not this one. It acts only on the server and scores first. A self or -1
        /// killer scores suicide points against this player. A same-team killer gets teamKill
        /// points and the message becomes a team-kill note. Any other killer in the dictionary gets
        /// points for tempKillType, plus TalkKill if this player was talking.
        /// </summary>
        new public void kill(string deathMessageTemp, int killerid, MooSettings.killType tempKillType, Boolean boolExplode)
        {
            if (Main.theGame.boolIsServer)
            {
                MooSettings.Team tempKillerTeam = MooSettings.Team.None;
                if (MooGame.playerDictionary.ContainsKey(killerid))
                {
                    tempKillerTeam = MooGame.playerDictionary[killerid].team;
                }

                this.lifeMeter = 0;
                if ((killerid == this.playerID) || (killerid == -1))
                {
                    this.bumpScore(MooSettings.getPoints(MooSettings.killType.suicide));
                }
                else if ((tempKillerTeam != MooSettings.Team.None) && (tempKillerTeam == this.team))
                {
                    deathMessageTemp = this.noteTeamKill(killerid);
                    MooGame.playerDictionary[killerid].bumpScore(MooSettings.getPoints(MooSettings.killType.teamKill));
                }
                else
                {
                    // The Kills stat is published for any id of 0 or more, even one not in the
                    // dictionary, while points need a dictionary entry.
                    if (killerid >= 0)
                    {
                        MooSettings.Stat.publishStat(killerid, MooSettings.StatType.Kills, 1);
                    }
                    if (MooGame.playerDictionary.ContainsKey(killerid))
                    {
                        MooGame.playerDictionary[killerid].bumpScore(MooSettings.getPoints(tempKillType));
                        if ((this.requestTalk == true) && (MooGame.playerDictionary.ContainsKey(killerid)))
                        {
                            MooSettings.Stat.publishStat(killerid, MooSettings.StatType.TalkKill, 1);
                        }
                    }

                }

                // The obituary is written to the local console here and broadcast to everyone
                // else, unreliably, after the state changes.
                MooGame.WriteInGameConsole(MooGame.GameMessage.MessageType.Obituary, deathMessageTemp);


                // The state before death is kept because setting Dead changes it, and a burning
                // death gets a burnt corpse. Setting Dead runs the setter's death steps,
                // delayDeath and Hippietitis infection, before the state moves on to Invisible
                // with a corpse effect.
                LifeState tempLifeHolder = currentLife;
                currentLife = LifeState.Dead;
                Main.theGame.broadcastPacket(Packets.gameMessageBroadcast.Encode(deathMessageTemp, MooGame.GameMessage.MessageType.Obituary), MooXna.MooNet.NetworkObject.MooChannel.Unreliable);

                // boolExplode picks the gory explosion, which doHurt asks for when life falls to
                // -25 or lower.
                if (boolExplode)
                {
                    currentLife = LifeState.Invisible;
                    MooEffect.AddSynchronized((int)sprite.Position.X + sprite.Width / 2, (int)sprite.Position.Y + sprite.Height / 2, MooEffect.Types.GoryExplosion, "", Color.White, (float)(sprite.vX), (float)(sprite.vY), playerID);
                }
                else if (tempLifeHolder == LifeState.OnFire)
                {
                    currentLife = LifeState.Invisible;
                    MooEffect.AddSynchronized((int)sprite.Position.X + sprite.Width / 2, (int)sprite.Position.Y + sprite.Height / 2, MooEffect.Types.PlayerBurntCorpse, "", Color.White, (float)(sprite.vX), (float)(sprite.vY), playerID);
                
                }
                else
                {
                    currentLife = LifeState.Invisible;
                    MooEffect.AddSynchronized((int)sprite.Position.X + sprite.Width / 2, (int)sprite.Position.Y + sprite.Height / 2, MooEffect.Types.PlayerCorpse, "", Color.White, (float)(sprite.vX), (float)(sprite.vY), playerID);
                }

                Main.theGame.broadcastPacket(Packets.playerVibrate.Encode(playerID, 3, 0.5f));
                this.delayPlayerVibrateHigh = 0.5f;
            }
        }
        #endregion

        #region Method : doHurt

        /// <summary>
        /// Server-only damage entry, ignored while Dead, FadeIn or Invulnerable. Immunity turns
        /// every state into TakingDamage, so freeze, fire and tranquilizer effects are dropped. The
        /// damage still lands, and a NonHit effect replaces the blood.
        /// </summary>
        public override void doHurt(double damageAmount, int attackerID, string messageIfDead, LifeState tempState, MooSettings.killType tempKillType)
        {
            
            MooEntity.LifeState tempRealState = tempState;
            if (perk == MooSettings.PerkTypes.Immunity)
            {
                tempState = LifeState.TakingDamage;
            } 
            if ((currentLife != LifeState.Dead) &&
                (currentLife != LifeState.FadeIn) &&
                (currentLife != LifeState.Invulnerable) &&
                Main.theGame.boolIsServer)
            {
                // The last attacker is recorded by damage type so a later pit death can be
                // credited; each branch resets whichever of tapMooHole, tapTranq and tapAir it
                // does not set, but tapFire is never reset here.
                if (((tempState == LifeState.TakingDamage) || (tempState == LifeState.TakingFakeDamage)))
                {
                    tapMooHole.Reset();
                    tapTranq.Reset();
                    tapAir.Tap(attackerID);
                }
                else if ((tempState == LifeState.trippingBalls))
                {
                    tapMooHole.Reset();
                    tapAir.Reset();
                    tapTranq.Tap(attackerID);
                }
                else if ((tempState == LifeState.OnFire))
                {
                    tapTranq.Reset();
                    tapMooHole.Reset();
                    tapAir.Reset();
                    tapFire.Tap(attackerID);
                }



                // Teammates are protected only in Hippietitis and Team_Deathmatch with friendly
                // fire off; there a hit gives TakingFakeDamage and no loss. An attacker not in the
                // dictionary counts as team None, so a victim on team None in Team_Deathmatch is
                // also spared.
                MooSettings.Team tempEnemyTeam = MooSettings.Team.None;
                if (MooGame.playerDictionary.ContainsKey(attackerID))
                {
                    tempEnemyTeam = MooGame.playerDictionary[attackerID].team;
                }

                if (MooSettings.boolFriendlyFire ||
                        (((Main.theGame.gameType != MooSettings.GameTypes.Hippietitis) &&
                        (Main.theGame.gameType != MooSettings.GameTypes.Team_Deathmatch)) ||
                        (team != tempEnemyTeam)))
                {
                    this.lifeMeter -= damageAmount;

                    if (tempState != tempRealState)
                    {
                        MooEffect.AddSynchronized((int)sprite.Center.X, (int)sprite.Center.Y, MooEffect.Types.NonHit, "", Color.White);
                    }
                    else
                    {
                        if (tempState == LifeState.TakingDamage)
                        {
                            MooEffect.AddSynchronized((int)sprite.Center.X, (int)sprite.Center.Y, MooEffect.Types.Blood, "", Color.White);
                        }
                    }
                    // At -25 or below the player explodes, at 0 or below dies normally, and
                    // otherwise takes the requested state. From 30 life, 60 damage reaches -30 and
                    // explodes, while 40 reaches -10 and leaves a corpse.
                    if (lifeMeter <= -25)
                    {
                        kill(messageIfDead, attackerID, tempKillType, true);
                    }
                    else if (lifeMeter <= 0)
                    {
                        kill(messageIfDead, attackerID, tempKillType, false);
                    }
                    else
                    {
                        currentLife = tempState;
                    }
                }
                else
                {
                    currentLife = LifeState.TakingFakeDamage;
                }
            }
        }
        /// <summary>
        /// Same rules as the other doHurt, plus two sounds: deathSound before a normal death and
        /// hurtSound when the player survives. An explosive death and a spared teammate play
        /// neither.
        /// </summary>
        public void doHurt(double damageAmount, int attackerID, string messageIfDead, LifeState tempState, string deathSound, string hurtSound, MooSettings.killType tempKillType)
        {

            MooEntity.LifeState tempRealState = tempState;
            if (perk == MooSettings.PerkTypes.Immunity)
            {
                tempState = LifeState.TakingDamage;
            } 
            if ((currentLife != LifeState.Dead) &&
                (currentLife != LifeState.FadeIn) &&
                (currentLife != LifeState.Invulnerable) &&
                Main.theGame.boolIsServer)
            {
                if (((tempState == LifeState.TakingDamage) || (tempState == LifeState.TakingFakeDamage)))
                {
                    tapMooHole.Reset();
                    tapTranq.Reset();
                    tapAir.Tap(attackerID);
                }
                else if ((tempState == LifeState.trippingBalls))
                {
                    tapMooHole.Reset();
                    tapAir.Reset();
                    tapTranq.Tap(attackerID);
                }
                else if ((tempState == LifeState.OnFire))
                {
                    tapTranq.Reset();
                    tapMooHole.Reset();
                    tapAir.Reset();
                    tapFire.Tap(attackerID);
                }



                MooSettings.Team tempEnemyTeam = MooSettings.Team.None;
                if (MooGame.playerDictionary.ContainsKey(attackerID))
                {
                    tempEnemyTeam = MooGame.playerDictionary[attackerID].team;
                }

                if (MooSettings.boolFriendlyFire ||
                        (((Main.theGame.gameType != MooSettings.GameTypes.Hippietitis) &&
                        (Main.theGame.gameType != MooSettings.GameTypes.Team_Deathmatch)) ||
                        (team != tempEnemyTeam)))
                {
                    this.lifeMeter -= damageAmount;

                    if (tempState != tempRealState)
                    {
                        MooEffect.AddSynchronized((int)sprite.Center.X, (int)sprite.Center.Y, MooEffect.Types.NonHit, "", Color.White);
                    }
                    else
                    {
                        if (tempState == LifeState.TakingDamage)
                        {
                            MooEffect.AddSynchronized((int)sprite.Center.X, (int)sprite.Center.Y, MooEffect.Types.Blood, "", Color.White);
                        }
                    }

                    if (lifeMeter <= -25)
                    {
                        kill(messageIfDead, attackerID, tempKillType, true);
                    }
                    else if (lifeMeter <= 0)
                    {
                        MooEffect.AddSynchronized((int)sprite.Position.X, (int)sprite.Position.Y, MooEffect.Types.sound, deathSound, Color.White);
                        kill(messageIfDead, attackerID, tempKillType, false);
                    }
                    else
                    {
                        MooEffect.AddSynchronized((int)sprite.Position.X, (int)sprite.Position.Y, MooEffect.Types.sound, hurtSound, Color.White);
                        currentLife = tempState;
                    }
                }
                else
                {
                    currentLife = LifeState.TakingFakeDamage;
                }
            }
        }

        #endregion
    }
}
