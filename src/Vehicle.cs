/*
 * Implements a drivable vehicle that carries at most one player, steers by that rider's input,
 * runs its own movement and collision physics, and burns and explodes as its life drops. Each
 * frame Update reads the rider's input through the request properties, moves the car, checks
 * run-overs, car crashes and walls, and then places the rider on the seat. The currentLife and
 * currentAction setters carry side effects such as timers, animations and respawn, so other code
 * changes state through them. Three taps record who last touched the car (by damage, by leaving it
 * rolling, by setting it alight), and doExplosion and doPlayerCollision credit kills in that
 * order. Players and vehicles are shared through MooGame.playerDictionary and MooGame.vehicles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using static MooXna.MooNet.NetworkObject;

namespace MooXna
{
    public abstract class Vehicle : MooEntity
    {
        /// <summary>
        /// A negative index means the car has no weapon: requestShoot then returns false, so Update
        /// never indexes the rider's weapons list with it.
        /// </summary>
        protected int weaponIndex = -1;
        /// <summary>
        /// Damage at the blast centre. doExplosion scales it by 1 - distance/explosionRadius, so a
        /// target 128 px away with radius 256 gets scalar 0.5 and takes 50.
        /// </summary>
        protected int damageSplash = 100;
        /// <summary>
        /// Half the side of the square blast box and also the distance cut-off. A target in a box
        /// corner intersects the box but is skipped because its centre distance exceeds the radius.
        /// </summary>
        protected int explosionRadius = 256;
        /// <summary>
        /// Set by the constructor; Reset moves the sprite back here on each respawn.
        /// </summary>
        public Vector2 pointSpawn;
        /// <summary>
        /// Fuel on a 0..100 scale. It refills at 15 per second on the ground and drains at 20 per
        /// second while thrusting.
        /// </summary>
        private double fuel = 100;

        /// <summary>
        /// Eject taps this with the leaving rider's id, so a car left rolling credits its last
        /// driver. Enter, Reset and the stopped action clear it.
        /// </summary>
        public MooTap tapMomentum = new MooTap(MooTap.TapType.Momentum);
        /// <summary>
        /// doHurt taps this with the attacker on every hit. It takes first priority when
        /// doExplosion and doPlayerCollision choose whom to credit.
        /// </summary>
        public MooTap tapExplode = new MooTap(MooTap.TapType.PendingExplosion);
        
        /// <summary>
        /// Seat offset of the rider from the car's top-left, applied at the end of Update. xOffset
        /// is mirrored when the car faces left.
        /// </summary>
        protected int xOffset;
        protected int yOffset;

        /// <summary>
        /// -1 means empty. Any other value is a key into MooGame.playerDictionary; reads check
        /// ContainsKey first, so an id with no matching player acts like an empty seat.
        /// </summary>
        private int pOccupierPlayerID = -1;
        public int occupierPlayerID
        {
            get
            {
                return pOccupierPlayerID;
            }
            set
            {
                if (pOccupierPlayerID != value)
                {
                    pOccupierPlayerID = value;
                    // Raised only on a real change, so assigning the same rider again does not
                    // mark the status as changed.
                    boolStatusChangedSinceUpdate = true;
                }
            }
        }

        /// <summary>
        /// Frees the seat. The momentum tap, the use-key delay and the fake-damage state apply only
        /// when the rider is still in the ridingVehicle state; the seat is cleared either way.
        /// </summary>
        public void Eject()
        {
            // Copied first because the property is set to -1 at the end while the tap and the
            // player lookups still need the id.
            int riderID = this.occupierPlayerID;

            if (MooGame.playerDictionary.ContainsKey(riderID) && MooGame.playerDictionary[riderID].currentLife == MooEntity.LifeState.ridingVehicle)
            {
                tapMomentum.Tap(riderID);

                MooGame.playerDictionary[riderID].delayUseKey = 0.75;
                // Putting the rider into TakingFakeDamage ends ridingVehicle, so a second Eject
                // call does nothing to that player.
                MooGame.playerDictionary[riderID].currentLife = MooEntity.LifeState.TakingFakeDamage;
            }
            this.occupierPlayerID = -1;
        }
        /// <summary>
        /// Seats a player, ejecting any current rider first. The player's action, life state and
        /// animation are switched to riding, with the same 0.75 second use-key delay that Eject
        /// sets.
        /// </summary>
        public void Enter(Player tempPlayer)
        {
            if (this.occupierPlayerID != -1)
            {
                // The carJacks stat goes to the incoming player whenever the seat holds any id,
                // even one with no matching player.
                MooSettings.Stat.publishStat(tempPlayer.playerID, MooSettings.StatType.carJacks, 1);
                this.Eject();
            }
            
            this.occupierPlayerID = tempPlayer.playerID;
            
            // Eject has just tapped momentum with the previous rider, so this must come after it;
            // otherwise the old rider would keep credit for the new driver's run-overs.
            this.tapMomentum.Reset();
            
            tempPlayer.currentAction = MooEntity.ActionStates.stopped;
            tempPlayer.currentLife = MooEntity.LifeState.ridingVehicle;
            // The rider's own sprite switches to animationRider, which defaults to the pink car
            // pose.
            tempPlayer.sprite.currentAnimation = this.animationRider;
            tempPlayer.delayUseKey = 0.75;
        }
        /// <summary>
        /// Returns the car to its spawn state. It writes pCurrentLife directly rather than through
        /// the setter, because the setter calls Reset when leaving Dead or Invisible and its side
        /// effects would run again.
        /// </summary>
        public override void Reset()
        {
            this.occupierPlayerID = -1;
            this.pCurrentLife = MooEntity.LifeState.Active;
            this.sprite.vX = 0;
            this.sprite.vY = 0;
            this.lifeMeter = 100;
            this.sprite.Position = this.pointSpawn;
            this.sprite.currentAnimation = this.animationStopped;
            this.tapExplode.Reset();
            this.tapFire.Reset();
            this.tapMomentum.Reset();
        }

        /// <summary>
        /// Side effects run only on a real change. The switch still sees the old pCurrentLife until
        /// it is assigned below, which the Active case needs to spot a respawn.
        /// </summary>
        public override MooEntity.LifeState currentLife
        {
            get
            {
                return this.pCurrentLife;
            }
            set
            {
                if (this.pCurrentLife != value)
                {
                    // Cleared on every transition; only the OnFire case turns the fire animation
                    // back on.
                    sprite.animationFire = false;

                    switch (value)
                    {
                        case MooEntity.LifeState.Active:
                            tapExplode.Reset();
                            // At 20 or below the fire tap is kept. Update's low-life check then
                            // puts the car back on fire, so the burn stays credited to the same
                            // player.
                            if (lifeMeter > 20)
                            {
                                tapFire.Reset();
                            }
                            // Coming back from Dead or Invisible means a respawn. Reset sets life
                            // to 100 and moves the car to pointSpawn.
                            if (this.pCurrentLife == MooEntity.LifeState.Dead || this.pCurrentLife == MooEntity.LifeState.Invisible)
                            {
                                this.Reset();
                            }
                            break;
                        case MooEntity.LifeState.TakingDamage:
                            // Short stun windows. While the car is in TakingDamage or
                            // TakingFakeDamage, requestX returns 0 and the rider cannot steer.
                            delayHurtTime = 0.25;
                            break;
                        case MooEntity.LifeState.TakingFakeDamage:
                            delayFakeHurtTime = 0.25;
                            break;
                        case MooEntity.LifeState.Frozen:
                            MooSound.Play("ice crunch");
                            // Frozen also skips the whole movement block in Update for as long as
                            // the state lasts.
                            delayFreezeTime = 2;
                            break;
                        case MooEntity.LifeState.OnFire:
                            delayFireTime = 3;
                            sprite.animationFire = true;
                            break;
                        case MooEntity.LifeState.Invisible:
                            // Invisible starts the same 10 second respawn delay as Dead. Only the
                            // server zeroes life here.
                            delayDeath = 10;
                            if (Main.theGame.boolIsServer)
                            {
                                lifeMeter = 0;
                            }
                            break;
                        case MooEntity.LifeState.Dead:
                            sprite.currentAnimation = animationDead;
                            delayDeath = 10;
                            if (Main.theGame.boolIsServer)
                            {
                                // The effect is placed at the sprite centre. A 256x128 car at
                                // (100, 200) puts it at (228, 264).
                                MooEffect.AddSynchronized((int)sprite.Position.X + sprite.Width / 2, (int)sprite.Position.Y + sprite.Height / 2, MooEffect.Types.LargeExplosion, "", Color.Orange);
                            }
                            // Unlike the Invisible case, life is zeroed on every machine here.
                            lifeMeter = 0;
                            break;
                    }
                    this.pCurrentLife = value;
    
                    boolStatusChangedSinceUpdate = true;
                }
            }
        }
        /// <summary>
        /// Blows up the car. It credits the explode tap, else the momentum tap, else the fire tap,
        /// else no one, then hurts and pushes every player and other vehicle whose hit box meets
        /// the square around the car centre.
        /// </summary>
        public void doExplosion() 
        {
            int explodePlayer = -1;
            if (tapExplode.playerID != -1)
            {
                explodePlayer = tapExplode.playerID;
            }
            else if (tapMomentum.playerID != -1)
            {
                explodePlayer = tapMomentum.playerID;
            }
            else if (tapFire.playerID != -1) 
            {
                explodePlayer = tapFire.playerID;
            }
            // With centre (500, 300) and radius 256 this gives Rectangle(244, 44, 512, 512).
            Rectangle damageBox = new Rectangle((int)(this.sprite.Center.X - this.explosionRadius), (int)(this.sprite.Center.Y - this.explosionRadius), this.explosionRadius * 2, this.explosionRadius * 2);

            foreach (KeyValuePair<int, Player> tempKey in MooGame.playerDictionary)
            {
                // Riders are skipped here. They are reached through their own vehicle in the loop
                // below, whose doHurt kills the rider if the car dies.
                if (tempKey.Value.sprite.hitBox.Intersects(damageBox) &&
                    tempKey.Value.currentLife != MooEntity.LifeState.Dead &&
                    tempKey.Value.currentLife != MooEntity.LifeState.Invisible &&
                    tempKey.Value.currentLife != MooEntity.LifeState.ridingVehicle &&
                    tempKey.Value.currentLife != MooEntity.LifeState.Invulnerable)
                {
                    // The delta points from the target to the car, and the impulse is negated to
                    // push the target away. A player 100 px to the right with radius 256 gives
                    // angle π and scalar 1 - 100/256 ≈ 0.61. The impulse is then about +1219 on X,
                    // and the player takes about 61 damage.
                    double deltaY = this.sprite.Center.Y - tempKey.Value.sprite.hitBoxCenter.Y;
                    double deltaX = this.sprite.Center.X - tempKey.Value.sprite.hitBoxCenter.X;
                    double distance = Math.Sqrt(deltaY * deltaY + deltaX * deltaX);
                    double anglePlayerXvehicle = Math.Atan2(deltaY, deltaX);

                    if (distance < explosionRadius)
                    {
                        double scalar = (1 - distance / explosionRadius);
                        float impulseY = (float)-(Math.Sin(anglePlayerXvehicle) * 2000d * scalar);
                        float impulseX = (float)-(Math.Cos(anglePlayerXvehicle) * 2000d * scalar);

                        // No valid igniter means an uncredited "car bombed" death. An igniter hit
                        // by the blast is a self kill with attacker -1. Any other target is
                        // credited to the igniter.
                        if (!MooGame.playerDictionary.ContainsKey(explodePlayer))
                            tempKey.Value.doHurt(this.damageSplash * scalar, -1, tempKey.Value.name + " got car bombed!", LifeState.TakingDamage, MooSettings.killType.kill);
                        else if (explodePlayer == tempKey.Value.playerID)
                            tempKey.Value.doHurt(this.damageSplash * scalar, -1, String.Format("{0} killed {1} with an exploding car!", tempKey.Value.name, MooSettings.getHeShe(tempKey.Value.gender,"himself")), LifeState.TakingDamage, MooSettings.killType.kill);
                        else
                            tempKey.Value.doHurt(this.damageSplash * scalar, explodePlayer, String.Format("{0} killed {1} with an exploding car!", MooGame.playerDictionary[explodePlayer].name, tempKey.Value.name), LifeState.TakingDamage, MooSettings.killType.kill);

                        // Only the server changes player velocity. Remote humans also get a
                        // positionBump packet with the same impulse on the unreliable channel.
                        if (Main.theGame.boolIsServer)
                        {
                                tempKey.Value.sprite.vY += impulseY;
                                tempKey.Value.sprite.vX += impulseX;

                            if (Main.theGame.boolIsServer && tempKey.Value.playerType == MooSettings.PlayerTypes.RemoteHuman)
                            {
                                Main.theGame.broadcastPacket(Packets.positionBump.Encode(tempKey.Value.playerID, impulseX, impulseY, false), MooChannel.Unreliable);
                            }
                        }
                    }
                }
            }

            // Other vehicles get half the player impulse (1000). Unlike the player push, this runs
            // on every machine, and vehicles with riders are not excluded.
            foreach (Vehicle otherVehicle in MooGame.vehicles)
            {
                if (otherVehicle != this)
                {
                    if (otherVehicle.sprite.hitBox.Intersects(damageBox) &&
                        otherVehicle.currentLife != MooEntity.LifeState.Dead &&
                        otherVehicle.currentLife != MooEntity.LifeState.Invisible &&
                        otherVehicle.currentLife != MooEntity.LifeState.Invulnerable)
                    {
                        double deltaY = this.sprite.Center.Y - otherVehicle.sprite.hitBoxCenter.Y;
                        double deltaX = this.sprite.Center.X - otherVehicle.sprite.hitBoxCenter.X;
                        double distance = Math.Sqrt(deltaY * deltaY + deltaX * deltaX);
                        double anglePlayerXvehicle = Math.Atan2(deltaY, deltaX);

                        if (distance < explosionRadius)
                        {
                            double scalar = (1 - distance / explosionRadius);
                            otherVehicle.sprite.vY -= Math.Sin(anglePlayerXvehicle) * 1000 * scalar;
                            otherVehicle.sprite.vX -= Math.Cos(anglePlayerXvehicle) * 1000 * scalar;

                            // For vehicles the self case compares the igniter with the other car's
                            // rider, since a car has no playerID of its own.
                            if (!MooGame.playerDictionary.ContainsKey(explodePlayer))
                                otherVehicle.doHurt(this.damageSplash * scalar, -1, otherVehicle.ownerName + " got car bombed!", LifeState.TakingDamage, MooSettings.killType.kill);
                            else if (explodePlayer == otherVehicle.occupierPlayerID)
                                otherVehicle.doHurt(this.damageSplash * scalar, -1, String.Format("{0} killed themself with an exploding car!", otherVehicle.ownerName), LifeState.TakingDamage, MooSettings.killType.kill);
                            else
                                otherVehicle.doHurt(this.damageSplash * scalar, explodePlayer, String.Format("{0} killed {1} with an exploding car!", MooGame.playerDictionary[explodePlayer].name, otherVehicle.ownerName), LifeState.TakingDamage, MooSettings.killType.kill);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The rider's name, or the literal "NULL" when the seat id matches no player. It is used
        /// in death messages.
        /// </summary>
        public string ownerName
        {
            get
            {
                if (MooGame.playerDictionary.ContainsKey(this.occupierPlayerID))
                    return MooGame.playerDictionary[this.occupierPlayerID].name;
                else
                    return "NULL";
            }
        }

        /// <summary>
        /// Protected defaults that subclasses may replace. The action setter, Reset and the Dead
        /// case pick from these.
        /// </summary>
        protected Sprite.Animations animationJump = Sprite.Animations.vehicleJumping;
        protected Sprite.Animations animationStopped = Sprite.Animations.vehicleStopped;
        protected Sprite.Animations animationMoving = Sprite.Animations.vehicleMoving;
        protected Sprite.Animations animationDead = Sprite.Animations.vehicleDead;
        protected Sprite.Animations animationRider = Sprite.Animations.playerInPinkCar;

        /// <summary>
        /// Ignored while Dead. Setting jumping gives the upward speed whenever airborne (the
        /// flying-type flag) is false, without checking ground contact. Setting stopped
        /// drops momentum credit, because a stopped car can no longer run anyone over.
        /// </summary>
        public override MooEntity.ActionStates currentAction
        {
            get
            {
                return this.pCurrentAction;
            }
            set
            {
                if (pCurrentAction != value && currentLife != MooEntity.LifeState.Dead)
                {
                    pCurrentAction = value;
                    switch (pCurrentAction)
                    {
                        case MooEntity.ActionStates.jumping:
                            sprite.currentAnimation = animationJump;
                            if (!airborne)
                            {
                                sprite.vY = -constJumpSpeed;
                            }
                            break;
                        case MooEntity.ActionStates.stopped:
                            tapMomentum.Reset();
                            sprite.currentAnimation = animationStopped;
                            break;
                        case MooEntity.ActionStates.moving:
                            sprite.currentAnimation = animationMoving;
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Cached packet objects are made once here and reused for network updates. The sprite is a
        /// 256x128 frame from a 512x256 sheet. hitx, hity, hitw and hith give the hit box, which
        /// the subclasses pass in.
        /// </summary>
        protected Vehicle(int x, int y, double hitx , double hity, double hitw, double hith)
        {
            cachedPositionPacket = new Packets.vehiclePosition();
            cachedPositionBumpPacket = new Packets.positionBump();
            cachedStatusPacket = new Packets.vehicleStatus();

            this.pointSpawn = new Vector2(x, y);
            this.sprite = new Sprite(new Rectangle(x, y, 256, 128),new Rectangle(0,0,256,128),512,256,hitx,hity,hitw,hith);
        }

        /// <summary>
        /// Draws the debug hit box, then the body unless Invisible. For a live car it also draws a
        /// name label when empty, a health bar and, for fueled cars, a fuel bar.
        /// </summary>
        public override void Draw(SpriteBatch theSpriteBatch, double elapsed)
        {
            if (MooSettings.boolDebugBoxes)
            {
                theSpriteBatch.Draw(Main.textureTest, Main.CameraRender(this.sprite.hitBox), Color.Red);
            }
            if (currentLife != MooEntity.LifeState.Invisible)
            {
                theSpriteBatch.Draw(this.vehicleTex, this.sprite.Destination, sprite.Source, this.statedColor, 0, new Vector2(0, 0), this.sprite.flipEffect, 0);
                if (currentLife != MooEntity.LifeState.Dead)
                {
                    if (this.occupierPlayerID < 0)
                    {
                        // The name is drawn twice, black one pixel down and right, then lime on
                        // top, which gives it a shadow.
                        theSpriteBatch.DrawString(Main.fontSmall, this.name, new Vector2(sprite.Destination.X + 1, (int)(sprite.Destination.Y - 8 - (int)(2*MooSettings.DisplayMultiplier) - Main.fontSmall.MeasureString(name).Y * MooSettings.DisplayMultiplierReverse + 1)) , Color.Black, 0, new Vector2(0,0), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
                        theSpriteBatch.DrawString(Main.fontSmall, this.name, new Vector2(sprite.Destination.X, (int)(sprite.Destination.Y - 8 - (int)(2*MooSettings.DisplayMultiplier) - Main.fontSmall.MeasureString(name).Y * MooSettings.DisplayMultiplierReverse)), Color.Lime, 0, new Vector2(0,0), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1);
                    }
                    // The health bar sits 2*DisplayMultiplier above the fuel bar's row. A dark
                    // green full-width strip is drawn first, and the coloured fill is drawn over
                    // it in proportion to lifeMeter/100.
                    theSpriteBatch.Draw(Main.texturePixel, new Rectangle(this.sprite.Destination.X, this.sprite.Destination.Y - 8 - (int)(2 * MooSettings.DisplayMultiplier), (int)(75 * MooSettings.DisplayMultiplier), (int)(2 * MooSettings.DisplayMultiplier)), Color.DarkGreen);
                    theSpriteBatch.Draw(Main.texturePixel, new Rectangle(this.sprite.Destination.X, this.sprite.Destination.Y - 8 - (int)(2 * MooSettings.DisplayMultiplier), (int)(75 * (lifeMeter / 100) * MooSettings.DisplayMultiplier), (int)(2 * MooSettings.DisplayMultiplier)), healthBarColor);
                    if (boolFueled)
                    {
                        theSpriteBatch.Draw(Main.texturePixel, new Rectangle(this.sprite.Destination.X, this.sprite.Destination.Y - 8, (int)(75 * MooSettings.DisplayMultiplier), (int)(2 * MooSettings.DisplayMultiplier)), Color.DarkGreen);
                        // The fill scales with fuel. At fuel 50 and multiplier 1 it is (int)(75 *
                        // 0.5) = 37 pixels wide.
                        theSpriteBatch.Draw(Main.texturePixel, new Rectangle(this.sprite.Destination.X, this.sprite.Destination.Y - 8, (int)(75 * (fuel / 100) * MooSettings.DisplayMultiplier), (int)(2 * MooSettings.DisplayMultiplier)), Color.Orange);
                    }
                }
            }
        }
        /// <summary>
        /// Selects the thrust-flying branch in Update. That branch refuels on the ground and lifts
        /// while jump is held, instead of jumping once.
        /// </summary>
        protected bool airborne;
        protected bool boolFueled;
        protected Texture2D vehicleTex;

        /// <summary>
        /// The rider's horizontal input, forced to 0 while the car is in either hurt state, so a
        /// hit car coasts and then decelerates.
        /// </summary>
        public float requestX
        {
            get
            {
                if (MooGame.playerDictionary.ContainsKey(this.occupierPlayerID))
                {
                    if (this.currentLife != MooEntity.LifeState.TakingDamage && this.currentLife != MooEntity.LifeState.TakingFakeDamage)
                        return MooGame.playerDictionary[this.occupierPlayerID].requestX;
                }
                return 0;
            }
        }

        public bool requestJump
        {
            get
            {
                if (MooGame.playerDictionary.ContainsKey(this.occupierPlayerID))
                    return MooGame.playerDictionary[this.occupierPlayerID].requestJump;
                else
                    return false;
            }
        }

        /// <summary>
        /// Gated on weaponIndex as well as the rider, so a car without a weapon never asks for a
        /// shot.
        /// </summary>
        public bool requestShoot
        {
            get 
            {
                if (MooGame.playerDictionary.ContainsKey(this.occupierPlayerID) && weaponIndex >= 0)
                    return MooGame.playerDictionary[this.occupierPlayerID].requestShoot;
                else
                    return false;
            }
        }
        public float requestY
        {
            get
            {
                if (MooGame.playerDictionary.ContainsKey(this.occupierPlayerID))
                    return MooGame.playerDictionary[this.occupierPlayerID].requestY;
                return 0;
            }
        }
        /// <summary>
        /// One frame for the car. It refreshes the packet and timers, sets fire and smoke from
        /// life, and respawns after the death delay. On the server a burning car spreads fire and
        /// loses life. Then the car moves, collides, sets its facing and places the rider. Nothing
        /// past the smoke step runs once the game state is inGameDecided.
        /// </summary>
        public override void Update(double elapsed)
        {
            UpdateNetworkPacket();

            UpdateTimerVariables(elapsed);
            // A burn ends when its timer runs out, unless life is 20 or below, which sets fire
            // again in the next check.
            if (currentLife == LifeState.OnFire && delayFireTime <= 0 && lifeMeter > 20)
            {
                currentLife = LifeState.Active;
            }
            // Smoke tiers by life: 50 gives rate .25, 30 gives .175, and 80 gives no smoke. At 20
            // or below the car burns, except while TakingDamage, which falls to the .175 smoke
            // tier.
            if (lifeMeter <= 20 && currentLife != LifeState.TakingDamage && lifeMeter > 0)
            {
                currentLife = LifeState.OnFire;
                sprite.animationSmoke = false;
            }
            else if (lifeMeter < 35 && lifeMeter > 0) 
            {
                sprite.animationSmoke = true;
                sprite.animationSmokeRate = .175;
            }
            else if (lifeMeter < 70 && lifeMeter > 0)
            {
                sprite.animationSmoke = true;
                sprite.animationSmokeRate = .25;
            }
            else 
            {
                sprite.animationSmoke = false;
            }
            if (Main.currentGameState != Main.MooGameState.inGameDecided)
            {

                bool boolGrounded = sprite.checkFloor();

                // When the death delay has run out, assigning Active goes through the setter,
                // which calls Reset.
                if (delayDeath <= 0)
                {
                    if (this.currentLife == LifeState.Invisible || this.currentLife == LifeState.Dead)
                    {
                        this.currentLife = LifeState.Active;
                    }
                }
                // Server-only burning. Fire spreads to touching Active players other than the
                // rider (unless they have the Immunity perk) and to touching Active vehicles. The
                // rider is credited, or the car's own fire tap when empty. This car is OnFire, so
                // the vehicle loop skips it.
                if (currentLife == LifeState.OnFire && Main.theGame.boolIsServer)
                {
                    foreach (KeyValuePair<int, Player> tempPlayer in MooGame.playerDictionary)
                    {
                        if (tempPlayer.Value.playerID != this.occupierPlayerID && tempPlayer.Value.currentLife == LifeState.Active)
                        {
                            if (tempPlayer.Value.sprite.hitBox.Intersects(sprite.hitBox) && tempPlayer.Value.perk != MooSettings.PerkTypes.Immunity)
                            {
                                tempPlayer.Value.currentLife = LifeState.OnFire;
                                if (occupierPlayerID == -1)
                                    tempPlayer.Value.tapFire.Tap(this.tapFire.playerID);
                                else
                                    tempPlayer.Value.tapFire.Tap(occupierPlayerID);

                            }
                        }
                    }
                    for (int i = 0; i < MooGame.vehicles.Count; i++)
                    {
                        Vehicle temp = (Vehicle)MooGame.vehicles[i];
                        if (temp.currentLife == LifeState.Active)
                        {
                            if (temp.sprite.hitBox.Intersects(sprite.hitBox))
                            {
                                temp.currentLife = LifeState.OnFire;
                                if (occupierPlayerID == -1)
                                    temp.tapFire.Tap(this.tapFire.playerID);
                                else
                                    temp.tapFire.Tap(occupierPlayerID);
                            }
                        }
                    }
                    // Burning costs 5 life per second, so a car at 20 burns out in 4 seconds if
                    // nothing else hurts it.
                    lifeMeter -= 5 * elapsed;
                    if (lifeMeter <= 0)
                    {
                        currentLife = LifeState.Dead;
                        doExplosion();
                        if (MooGame.playerDictionary.ContainsKey(this.occupierPlayerID))
                            MooGame.playerDictionary[this.occupierPlayerID].kill(MooGame.playerDictionary[this.occupierPlayerID].noteFire(this.tapFire.playerID), this.tapFire.playerID, MooSettings.killType.carKill, true);
                        this.Eject();
                    }
                }
                // Frozen and Invisible cars skip movement, collisions and shooting.
                if (currentLife != LifeState.Frozen && currentLife != LifeState.Invisible)
                {
                    // Run-over checks happen only above 50 units of horizontal speed, so a slow
                    // car does not hurt players it touches.
                    if (Math.Abs(this.sprite.vX) > 50)
                    {
                        this.doPlayerCollision();
                    }
                    // The flying branch keeps the action at moving while occupied or drifting. It
                    // also never sets jumping, so the action setter's jump impulse is not used
                    // here.
                    if (airborne)
                    {
                        if (this.occupierPlayerID >= 0 || sprite.vX != 0)
                            this.currentAction = MooEntity.ActionStates.moving;
                        else
                            this.currentAction = MooEntity.ActionStates.stopped;
                        sprite.vX += constAccMove * elapsed * requestX;
                        if (boolGrounded)
                        {
                            // Refuels at 15 per second on the ground, capped at 100, so an empty
                            // tank refills in about 6.7 seconds.
                            this.fuel += elapsed*15;
                            if (fuel > 100)
                                fuel = 100;
                            // Coasting deceleration. If one step would cross zero, speed snaps to
                            // 0. For the pink car, constDecMove 100 at elapsed 0.016 removes 1.6
                            // per frame, so a speed of 1 becomes 0.
                            if (requestX == 0 && sprite.vX > 0 && sprite.vX - constDecMove * elapsed > 0)
                            {
                                sprite.vX -= constDecMove * elapsed;
                            }
                            else if (requestX == 0 && sprite.vX < 0 && sprite.vX + constDecMove * elapsed < 0)
                            {
                                sprite.vX += constDecMove * elapsed;
                            }
                            else if (requestX == 0)
                            {
                                sprite.vX = 0;
                            }

                        }
                        else if (this.occupierPlayerID >= 0)
                        {
                            // An occupied flying car falls at a fixed 600 per second squared. An
                            // empty one uses constGravity.
                            sprite.vY += 600 * elapsed;
                        }
                        else
                        {
                            sprite.vY += constGravity * elapsed;
                        }
                        // Thrust drains 20 fuel per second, so a full tank lasts 5 seconds of
                        // lift. Fuel is clamped at 0 and the last partial frame still lifts.
                        if (requestJump && fuel > 0)
                        {
                            fuel -= elapsed * 20;
                            if (fuel < 0)
                                fuel = 0;
                            sprite.vY -= constJumpSpeed * elapsed ;
                        }

                    }
                    else if (boolGrounded)
                    {
                        if (requestX == 0 && sprite.vX == 0)
                        {
                            currentAction = ActionStates.stopped;
                        }
                        else
                        {
                            currentAction = ActionStates.moving;
                        }
                        if (requestJump)
                        {
                            currentAction = ActionStates.jumping;
                        }
                        sprite.vX += constAccMove * elapsed * requestX;
                        if (requestX == 0 && sprite.vX > 0 && sprite.vX - constDecMove * elapsed > 0)
                        {
                            sprite.vX -= constDecMove * elapsed;
                        }
                        else if (requestX == 0 && sprite.vX < 0 && sprite.vX + constDecMove * elapsed < 0)
                        {
                            sprite.vX += constDecMove * elapsed;
                        }
                        else if (requestX == 0)
                        {
                            sprite.vX = 0;
                        }
                    }
                    else
                    {
                        // With no ground contact the driver gets half the ground acceleration.
                        sprite.vX += .5 * constAccMove * elapsed * requestX;
                        if (!airborne)
                        {
                            sprite.vY += constGravity * elapsed;
                        }
                    }
                    if (MooGame.playerDictionary.ContainsKey(this.occupierPlayerID))
                    {
                        if (requestShoot)
                        {
                            // The shot uses the rider's weapon at this car's weaponIndex, which
                            // requestShoot has already checked to be non-negative.
                            MooGame.playerDictionary[this.occupierPlayerID].weapons[weaponIndex].shootWeapon(weaponIndex);
                        }
                    }
                    // Clamps speed to ±constMoveSpeed, which is 1400 for the pink car.
                    if (sprite.vX > this.constMoveSpeed)
                    {
                        sprite.vX = constMoveSpeed;
                    }
                    else if (sprite.vX < -this.constMoveSpeed)
                    {
                        sprite.vX = -constMoveSpeed;
                    }
                    // Speed saved before the car crash; afterMOV holds it after the crash.
                    // Together they split the speed lost to other cars from the speed lost to
                    // walls.
                    double tempVX = sprite.vX;

                    if (Math.Abs(sprite.vX) > 0)
                        doVehicleCollision(elapsed);
                    double afterMOV = sprite.vX;

                    // When this returns true, the rider dies as a suicide and the car turns
                    // Invisible, starting the 10 second respawn delay.
                    if (!sprite.detectCollisionAndStop(elapsed, false, -1))
                    {
                        double speedLost = Math.Abs(sprite.vX - afterMOV);
                        // Wall damage is 100 per 2000 speed lost, truncated: losing 1000 deals 50,
                        // and losing 39 deals (int)1.95 = 1.
                        double wallDamage = (int)(speedLost / 2000 * 100);
                        if (wallDamage > 0)
                        {
                            doHurt(wallDamage, this.occupierPlayerID, this.ownerName + " drove into a wall. ", MooEntity.LifeState.TakingDamage, MooSettings.killType.environmentalKill);
                            MooSound.Play("clunk");
                        }

                        // sprite.dX and sprite.dY are added to the position here and truncated
                        // toward zero to whole pixels.
                        sprite.Position = new Vector2((int)(sprite.Position.X + sprite.dX), (int)(sprite.Position.Y + sprite.dY));
                        // The rider is thrown out if the crash and the wall together changed speed
                        // by more than 1000 in this frame.
                        if (MooGame.playerDictionary.ContainsKey(this.occupierPlayerID) && Math.Abs(sprite.vX - tempVX) > 1000)
                        {
                            Eject();
                        }
                    }
                    else
                    {
                        if (MooGame.playerDictionary.ContainsKey(this.occupierPlayerID))
                        {
                            int playerTemp = this.occupierPlayerID;
                            MooGame.playerDictionary[playerTemp].kill(MooGame.playerDictionary[playerTemp].name + " drove his chevy into the levee.", -1, MooSettings.killType.environmentalKill, false);
                            // The rider is made Invisible before Eject, so Eject sees no
                            // ridingVehicle state. It then only clears the seat, without a
                            // momentum tap or fake damage.
                            MooGame.playerDictionary[playerTemp].currentLife = MooEntity.LifeState.Invisible;
                            this.Eject();
                            if (Main.theGame.boolIsServer)
                            {
                                MooEffect.AddSynchronized((int)sprite.Position.X, (int)sprite.Position.Y, MooEffect.Types.sound, "noooooo", Color.White);
                                MooSettings.Stat.publishStat(playerTemp, MooSettings.StatType.Suicides, 1);
                            }
                        }
                        this.currentLife = MooEntity.LifeState.Invisible;
                    }
                }
                // Zero speed keeps the previous facing.
                if (sprite.vX > 0)
                {
                    sprite.Direction = Sprite.Directions.Right;
                }
                else if (sprite.vX < 0)
                {
                    sprite.Direction = Sprite.Directions.Left;
                }
                sprite.doAnimation(elapsed);
                // Facing left mirrors the seat: seatX = Width - xOffset - riderWidth. With a
                // 256-wide car, xOffset 90 and, for example, a 64-wide rider, this gives 102.
                if (MooGame.playerDictionary.ContainsKey(this.occupierPlayerID))
                {
                    int seatX = this.xOffset;
                    if (this.sprite.Direction == Sprite.Directions.Left)
                    {
                        seatX = this.sprite.Width - this.xOffset - MooGame.playerDictionary[this.occupierPlayerID].sprite.Width;
                    }
                    MooGame.playerDictionary[this.occupierPlayerID].sprite.Direction = this.sprite.Direction;
                    MooGame.playerDictionary[this.occupierPlayerID].sprite.Position = new Vector2(this.sprite.Position.X + seatX, this.sprite.Position.Y + this.yOffset);
                    // Copying the car's velocity to the rider means the rider keeps the car's
                    // speed after ejecting.
                    MooGame.playerDictionary[this.occupierPlayerID].sprite.vX = this.sprite.vX;
                    MooGame.playerDictionary[this.occupierPlayerID].sprite.vY = this.sprite.vY;
                }
            }
        }

        /// <summary>
        /// Run-over handling, called only above 50 horizontal speed. It hurts and launches each
        /// touching player who is not the rider, not already hurt or riding, and not Invulnerable
        /// or Invisible. The car's own speed is changed by the collision.
        /// </summary>
        private void doPlayerCollision()
        {
            foreach (KeyValuePair<int, Player> tempKey in MooGame.playerDictionary)
            {
                if (tempKey.Value.playerID != this.occupierPlayerID && tempKey.Value.currentLife != MooEntity.LifeState.TakingDamage && tempKey.Value.currentLife != MooEntity.LifeState.TakingFakeDamage && tempKey.Value.currentLife != MooEntity.LifeState.ridingVehicle)
                {
                    if (tempKey.Value.sprite.hitBox.Intersects(sprite.hitBox))
                    {
                        if (tempKey.Value.currentLife != MooEntity.LifeState.Invulnerable && tempKey.Value.currentLife != MooEntity.LifeState.Invisible)
                        {
                            // This reads the speed before impact, before collision() writes vX.
                            double tempVX = MooEntity.collisionB(this.sprite.vX, mass, tempKey.Value.sprite.vX, tempKey.Value.mass);
                            sprite.vX = MooEntity.collision(sprite.vX, mass, tempKey.Value.sprite.vX, tempKey.Value.mass);

                            // Damage from the pre-impact speed: |tempVX| = 1000 gives (int)50.
                            int runOverDamage = (int)(Math.Abs(tempVX) / 2000 * 100);

                            // In Ghost_Ride_The_Whip mode the server also adds the run-over damage
                            // to the victim's score and stats.
                            if (Main.theGame.gameType == MooSettings.GameTypes.Ghost_Ride_The_Whip && Main.theGame.boolIsServer && tempKey.Value.lifeMeter > 0 && runOverDamage > 0)
                            {
                                tempKey.Value.bumpScore(runOverDamage);
                                MooSettings.Stat.publishStat(tempKey.Key, MooSettings.StatType.ghostRidePoints, runOverDamage);
                            }
                            // Same crediting order as doExplosion: explode tap, then momentum tap,
                            // then fire tap.
                            int tempPlayerID = -1;

                            if (tapExplode.playerID != -1)
                            {
                                tempPlayerID = this.tapExplode.playerID;
                            }
                            else if (tapMomentum.playerID != -1)
                            {
                                tempPlayerID = this.tapMomentum.playerID;
                            }
                            else if (tapFire.playerID != -1)
                            {
                                tempPlayerID = this.tapFire.playerID;
                            }

                            // A rider is always credited. An empty car credits its tapper unless
                            // that tapper is the victim. Otherwise the hit is uncredited, using
                            // attacker id occupierPlayerID, which here has no matching player.
                            if (MooGame.playerDictionary.ContainsKey(occupierPlayerID))
                            {//If there is an occupier
                                tempKey.Value.doHurt(Math.Abs(tempVX) / 2000 * 100, this.occupierPlayerID, tempKey.Value.name + " got mowed down by " + MooGame.playerDictionary[this.occupierPlayerID].name + "!", LifeState.TakingDamage, MooSettings.killType.carKill);
                            }
                            else if (MooGame.playerDictionary.ContainsKey(tempPlayerID) && tempPlayerID != tempKey.Value.playerID)
                            {//If there isn't an occupier, but there is a tappayer
                                tempKey.Value.doHurt(Math.Abs(tempVX) / 2000 * 100, tempPlayerID, tempKey.Value.name + " received a free car from " + MooGame.playerDictionary[tempPlayerID].name + "!", LifeState.TakingDamage, MooSettings.killType.carKill);
                            }
                            else if (tempKey.Value.currentLife != LifeState.Invisible && tempKey.Value.currentLife != LifeState.Dead)
                            {
                                tempKey.Value.doHurt(Math.Abs(tempVX) / 2000 * 100, this.occupierPlayerID, tempKey.Value.name + " ghost rides the whip!", LifeState.TakingDamage, MooSettings.killType.carKill);
                            }
                            else
                            {
                                tempKey.Value.delayHurtTime = 0.25;
                            }

                            // 0.707 is about cos 45°, so the victim is launched diagonally upward.
                            // tempVX 1000 gives vX 707 and vY -707.
                            tempKey.Value.sprite.vX = 0.707 * tempVX;
                            tempKey.Value.sprite.vY = -0.707 * Math.Abs(tempVX);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Server only, and ignored once the car is Dead or Invisible. Every hit taps the explode
        /// tap with the attacker before life is reduced.
        /// </summary>
        public override void doHurt(double damageAmount, int attackerID, string messageIfDead, MooEntity.LifeState tempState, MooSettings.killType tempKillType)
        {
            if (this.currentLife != MooEntity.LifeState.Dead && this.currentLife != MooEntity.LifeState.Invisible && Main.theGame.boolIsServer)
            {
                this.tapExplode.Tap(attackerID);
                this.lifeMeter -= damageAmount;
                // At zero life the car turns Dead, explodes and kills its rider with the caller's
                // message and kill type, then frees the seat.
                if (this.lifeMeter <= 0)
                {
                    this.currentLife = MooEntity.LifeState.Dead;
                    if (Main.theGame.boolIsServer)
                    {
                        this.doExplosion();
                    }
                    if (MooGame.playerDictionary.ContainsKey(occupierPlayerID))
                    {
                        MooGame.playerDictionary[this.occupierPlayerID].kill(messageIfDead, attackerID, tempKillType, true);
                    }
                    this.Eject();
                }
                else 
                {
                    // Hits that leave the car at 50 or below also tap fire, so the last attacker
                    // is credited if the car later burns out.
                    if (this.lifeMeter <= 50) 
                    {
                        this.tapFire.Tap(attackerID);
                    }
                    // Goes through the setter, so TakingDamage starts its 0.25 second stun.
                    this.currentLife = tempState;
                }
            }
        }
        /// <summary>
        /// Car-against-car crashes. Both cars must be Active and distinct. The hit test uses this
        /// car's hit box moved by its planned horizontal step, and a crash needs the cars to be
        /// closing. Speeds are exchanged through the collision helpers, and each car is damaged by
        /// its own speed change.
        /// </summary>
        private void doVehicleCollision(double elapsed)
        {
            foreach (Vehicle otherVehicle in MooGame.vehicles)
            {
                // The look-ahead box is moved by this frame's horizontal travel: vX 1000 at
                // elapsed 0.02 shifts it 20 px.
                Rectangle newBox = new Rectangle((int)(this.sprite.hitBox.X + this.sprite.vX * elapsed), this.sprite.hitBox.Y, this.sprite.hitBox.Width, this.sprite.hitBox.Height);

                if (this.currentLife == MooEntity.LifeState.Active &&
                    MooGame.vehicles.IndexOf(this) != MooGame.vehicles.IndexOf(otherVehicle) &&
                    otherVehicle.currentLife == MooEntity.LifeState.Active)
                {
                    if (otherVehicle.sprite.hitBox.Intersects(newBox))
                    {
                        // Closing test: this car sits more than half a width to the left and moves
                        // right faster than the other car, or the mirror case on the right. Cars
                        // that are separating or level do not crash.
                        if ((this.sprite.Position.X < otherVehicle.sprite.Position.X - this.sprite.Width / 2 && this.sprite.vX > otherVehicle.sprite.vX && sprite.vX > 0) || (this.sprite.Position.X > otherVehicle.sprite.Position.X + this.sprite.Width / 2 && this.sprite.vX < 0 && this.sprite.vX < otherVehicle.sprite.vX))
                        {
                            // Both old speeds are saved before either write, so both helper calls
                            // use the pre-crash values.
                            double thisOVX = this.sprite.vX;
                            double otherOVX = otherVehicle.sprite.vX;

                            otherVehicle.sprite.vX = MooEntity.collision(otherOVX,otherVehicle.mass , thisOVX, this.mass);
                            this.sprite.vX = MooEntity.collisionB(otherOVX,otherVehicle.mass , thisOVX, this.mass);

                            // 100 damage per 2000 change in speed, truncated. Losing 600 gives
                            // (int)30.
                            double damage = (int)(Math.Abs(this.sprite.vX - thisOVX) / 2000 * 100);
                            double damage2 = (int)(Math.Abs(otherVehicle.sprite.vX - otherOVX) / 2000 * 100);

                            // A car is credited to the other car's rider only when both cars are
                            // occupied. A lone driver gets an uncredited "can't drive" death, and
                            // an empty car gets an empty message.
                            if (MooGame.playerDictionary.ContainsKey(this.occupierPlayerID) && MooGame.playerDictionary.ContainsKey(otherVehicle.occupierPlayerID))
                            {
                                this.doHurt(damage, otherVehicle.occupierPlayerID, MooGame.playerDictionary[this.occupierPlayerID].name + " died crashing into " + MooGame.playerDictionary[otherVehicle.occupierPlayerID].name, MooEntity.LifeState.TakingDamage, MooSettings.killType.kill);
                            }
                            else if (MooGame.playerDictionary.ContainsKey(this.occupierPlayerID))
                            {
                                this.doHurt(damage, -1, MooGame.playerDictionary[this.occupierPlayerID].name + " can't drive", MooEntity.LifeState.TakingDamage, MooSettings.killType.kill);
                            }
                            else
                            {
                                this.doHurt(damage, -1, "", MooEntity.LifeState.TakingDamage, MooSettings.killType.kill);
                            }

                            if (MooGame.playerDictionary.ContainsKey(otherVehicle.occupierPlayerID) && MooGame.playerDictionary.ContainsKey(occupierPlayerID))
                            {
                                otherVehicle.doHurt(damage2, this.occupierPlayerID, MooGame.playerDictionary[otherVehicle.occupierPlayerID].name + " died crashing into " + MooGame.playerDictionary[occupierPlayerID].name, MooEntity.LifeState.TakingDamage, MooSettings.killType.kill);
                            }
                            else if (MooGame.playerDictionary.ContainsKey(otherVehicle.occupierPlayerID))
                            {
                                otherVehicle.doHurt(damage2, -1, MooGame.playerDictionary[otherVehicle.occupierPlayerID].name + " can't drive", MooEntity.LifeState.TakingDamage, MooSettings.killType.kill);
                            }
                            else
                            {
                                otherVehicle.doHurt(damage2, -1, "", MooEntity.LifeState.TakingDamage, MooSettings.killType.kill);
                            }
                        }
                    }
                }
            }
        }
    }
}
