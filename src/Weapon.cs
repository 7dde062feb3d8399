/*
 * Base class for the player weapons. It fires sprite projectiles, moves and collides them every
 * frame, applies direct hits and splash damage, and draws the held weapon and the arm beside the
 * owning player. The owner is looked up by ownerID in MooGame.playerDictionary, and members such
 * as angle, newBullet and drawArm index it without a key check, so the owner must be registered
 * before they run. shootWeapon checks the cooldown and ammo, and on the server calls newBullet,
 * which adds a bullet and broadcasts the shot. Update counts the cooldown down, advances and
 * collides bullets, sends hits to doEffect, and removes hidden bullets. Subclasses tune the
 * protected fields in their constructors and supply DeathMessage.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace MooXna
{
    public abstract class Weapon
    {
        public const int numberOfWeapons = 12;

        /// <summary>
        /// Live projectiles. Update removes a bullet once it reaches the hidden branch, after any
        /// explosion, and drawBullets skips hidden ones.
        /// </summary>
        private System.Collections.ArrayList bullets = new System.Collections.ArrayList();

        /// <summary>
        /// Horizontal spawn offset from the owner's position. newBullet negates it when the owner
        /// faces left.
        /// </summary>
        protected int bulletXOffset;

        public string name = "";

        /// <summary>
        /// Source frame size of the held-weapon art. spriteArm's on-screen size is half of this,
        /// which is 64 by 32 with the defaults.
        /// </summary>
        protected int constGunWidth = 128;
        protected int constGunHeight = 64;

        /// <summary>
        /// Arm rotation pivot inside the frame. rectArmPivot mirrors the X part to constGunWidth
        /// minus X when the owner faces left.
        /// </summary>
        protected int constPivotX = 13;
        protected int constPivotY = 39;
        /// <summary>
        /// Vertical spawn offset. Unlike the X offset, it is not mirrored by facing.
        /// </summary>
        protected int bulletYOffset = 6;

        protected string soundShoot = "pew";

        /// <summary>
        /// Seconds left before the next shot. Update clamps it at 0, which lets shootWeapon test
        /// for exactly 0.
        /// </summary>
        protected double delayShootTime;

        /// <summary>
        /// Projectile speed in units per second on the straight-flight path. It also scales the
        /// splash knockback in Update.
        /// </summary>
        protected double bulletspeed = 1000;

        /// <summary>
        /// When set, a bullet that becomes hidden deals splash within explosionRadius before it is
        /// removed.
        /// </summary>
        protected bool boolExplode = false;

        /// <summary>
        /// Affects the per-model arm offsets, and whether bullets overlapping the owner are skipped
        /// when drawn.
        /// </summary>
        public bool boolSelectable = true;
        /// <summary>
        /// Droppable bullets fall under gravity, bounce, spin, and are not hidden by the plain
        /// terrain check.
        /// </summary>
        protected bool boolDroppable = false;
        /// <summary>
        /// Passed to detectCollisionAndBounce for droppable bullets.
        /// </summary>
        protected bool boolStopAtImpact = true;
        /// <summary>
        /// Routes bullets through detectCollisionAndCreateHazard, which places a mooHole hazard.
        /// </summary>
        protected bool boolCreatePortal = false;
        public int hippieAmmo = 0;
        /// <summary>
        /// Backing field for ammo. A value of -1 means unlimited: shootWeapon allows firing at -1,
        /// and newBullet does not decrement it.
        /// </summary>
        private int pAmmo = -1;
        public int defaultAmmo = -1;
        /// <summary>
        /// Multiplies a droppable bullet's vX each frame it is on the floor, and is passed as the
        /// bounce factor.
        /// </summary>
        public double rateOfMomentum = 1;
        /// <summary>
        /// Ammo granted on pickup, set by each weapon that has ammo; -1 elsewhere.
        /// </summary>
        public int pickupAmmo = -1;

        /// <summary>
        /// A value of 0 or less disables direct hits on players and vehicles in Update.
        /// </summary>
        protected int damageDirectHit = 10;
        protected int damageSplash = 0;
        /// <summary>
        /// Half-width of the splash square and radius of the circle used in Update; damage and push
        /// fall to zero at this distance.
        /// </summary>
        protected int explosionRadius = 0;

        protected Sprite.Animations bulletAnimation = Sprite.Animations.bullet;

        public Sprite spriteArm;
        public Sprite spriteWeapon;

        /// <summary>
        /// Cooldown in seconds that a shot starts.
        /// </summary>
        protected float rateOfFire = 0.5f;

        protected int ownerID;

        /// <summary>
        /// Bullet lifetime in seconds. At 0 or below, bullets never expire by age.
        /// </summary>
        protected double timeToLast = 0;


        /// <summary>
        /// Kill-feed text for a killer and victim id, passed to doHurt with each hit.
        /// </summary>
        protected abstract string DeathMessage(int killer, int victim);

        /// <summary>
        /// Offset in unscaled units from the owner's sprite destination to the arm, chosen by
        /// player model. An unlisted model, or any weapon with boolSelectable false, gets 50.
        /// rectArmDraw mirrors this value for left facing and halves it before applying zoom.
        /// </summary>
        protected int constGunOffsetX
        {
            get
            {
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Gentleman_Dinosaur && boolSelectable) return 35;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Hippie && boolSelectable) return 83;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Guitar_Atomik && boolSelectable) return 80;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.CTZ && boolSelectable) return 80;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Chad && boolSelectable) return 80;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Dyson && boolSelectable) return 80;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Topher && boolSelectable) return 80;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Reverend_Anthony && boolSelectable) return 80;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Cheapy && boolSelectable) return 80;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Workmeng && boolSelectable) return 80;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Colette && boolSelectable) return 80;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Anna && boolSelectable) return 80;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.MR_DESTRUCTOID && boolSelectable) return 80;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Jimmles && boolSelectable) return 80;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Electro_Lemon && boolSelectable) return 85;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Wombat && boolSelectable) return 85;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Agent_MOO && boolSelectable) return 90;
                else return 50;
            }
        }

        /// <summary>
        /// Vertical counterpart of constGunOffsetX, with a fallback of 91. Models such as
        /// Agent_MOO, which have an X entry but no Y entry, also get 91.
        /// </summary>
        protected int constGunOffsetY
        {
            get
            {
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Gentleman_Dinosaur && boolSelectable) return 130;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Electro_Lemon && boolSelectable) return 99;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Wombat && boolSelectable) return 99;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Hippie && boolSelectable) return 84;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Guitar_Atomik && boolSelectable) return 90;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.CTZ && boolSelectable) return 90;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Dyson && boolSelectable) return 90;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Chad && boolSelectable) return 90;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Topher && boolSelectable) return 80;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Reverend_Anthony && boolSelectable) return 80;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Cheapy && boolSelectable) return 80;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Workmeng && boolSelectable) return 80;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Colette && boolSelectable) return 84;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Anna && boolSelectable) return 84;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.MR_DESTRUCTOID && boolSelectable) return 90;
                if (MooGame.playerDictionary[ownerID].playerModel == MooSettings.PlayerModels.Jimmles && boolSelectable) return 90;
                else return 91;
            }
        }

        /// <summary>
        /// Setting a different value marks the owner's status as changed so the next update carries
        /// it. Setting the same value changes nothing.
        /// </summary>
        public int ammo
        {
            get { return pAmmo; }
            set
            {
                if (pAmmo != value)
                {
                    pAmmo = value;
                    // The key check lets ammo be set while the owner is not in the dictionary.
                    if (MooGame.playerDictionary.ContainsKey(this.ownerID))
                    {
                        MooGame.playerDictionary[this.ownerID].boolStatusChangedSinceUpdate = true;
                    }
                }
            }
        }

        /// <summary>
        /// Starts a full cooldown, as if the weapon had just fired.
        /// </summary>
        public void resetTimer()
        {
            delayShootTime = rateOfFire;
        }

        /// <summary>
        /// Example: with the defaults, facing right gives pivot (13, 39) and facing left gives
        /// (115, 39), matching the mirrored draw.
        /// </summary>
        private Vector2 rectArmPivot()
        {
            if (MooGame.playerDictionary[ownerID].sprite.Direction == Sprite.Directions.Left)
            {
                return (new Vector2(constGunWidth - constPivotX, constPivotY));
            }
            return (new Vector2(constPivotX, constPivotY));
        }

        
        /// <summary>
        /// Example: model offset 80 facing left gives 128 − 80 = 48, then 48 × 0.5 × zoom 2 = 48
        /// pixels right of the owner's destination. The size is spriteArm's size times zoom.
        /// </summary>
        private Rectangle rectArmDraw
        {
            get
            {
                int tempConstOffsetX = constGunOffsetX;
                if (MooGame.playerDictionary[ownerID].sprite.Direction == Sprite.Directions.Left)
                {
                    tempConstOffsetX = constGunWidth - tempConstOffsetX;
                }
                
                return new Rectangle((int)(MooGame.playerDictionary[ownerID].sprite.Destination.X + (tempConstOffsetX * 0.5f * Main.cameraZoom)),(int)( MooGame.playerDictionary[ownerID].sprite.Destination.Y + (constGunOffsetY * 0.5f * Main.cameraZoom)),(int)( spriteArm.Width * Main.cameraZoom), (int)(spriteArm.Height * Main.cameraZoom));
            }
        }

        /// <summary>
        /// Draws each visible bullet, with its rotation, from the projectile texture, and draws a
        /// red hit box when debug boxes are on.
        /// </summary>
        public virtual void drawBullets(SpriteBatch theSpriteBatch, double elapsed)
        {

            foreach (Sprite spriteBullet in bullets)
            {
                if (spriteBullet.Visible == false) continue;
                if (MooSettings.boolDebugBoxes) theSpriteBatch.Draw(Main.textureTest, Main.CameraRender(spriteBullet.hitBox), Color.Red);
                // For non-droppable, selectable weapons, a bullet is not drawn while it still
                // overlaps the owner's hit box, such as right after spawning.
                if (boolDroppable == false && boolSelectable)
                {
                    if (MooGame.playerDictionary[ownerID].sprite.hitBox.Intersects(spriteBullet.hitBox))
                    {
                        continue;
                    }
                }
                // This shift pairs with the (32, 32) origin passed to Draw, around which the
                // bullet is rotated by its angle.
                Rectangle rectCamera = new Rectangle((int)(spriteBullet.Destination.X + 32f * Main.cameraZoom), (int)(spriteBullet.Destination.Y + 32f * Main.cameraZoom), spriteBullet.Destination.Width, spriteBullet.Destination.Height);
                theSpriteBatch.Draw(Main.textureProjectiles, rectCamera, spriteBullet.Source, Color.White, spriteBullet.angle, new Vector2(32, 32), spriteBullet.flipEffect, 0);
            }

        }

        /// <summary>
        /// Aim angle in radians from the owner's requestY. Example: requestY 1 gives 1.57 when
        /// facing left and −1.57 when facing right, because the sign flips with the mirrored
        /// sprite.
        /// </summary>
        public virtual float angle
        {
            get
            {
                if (MooGame.playerDictionary[ownerID].sprite.Direction == Sprite.Directions.Left)
                {
                    return (float)((double)MooGame.playerDictionary[ownerID].requestY * (0.5) * 3.14);
                }
                else
                {
                    return (float)((double)(-MooGame.playerDictionary[ownerID].requestY) * (0.5) * 3.14);
                }
            }
        }
        /// <summary>
        /// Fires when the cooldown is exactly 0 and there is ammo, or ammo is -1. gunID is passed
        /// through for the broadcast.
        /// </summary>
        public virtual void shootWeapon(int gunID)
        {
            if (delayShootTime == 0)
            {
                if (ammo > 0 || ammo == -1)
                {

                    // Only the server vibrates, spawns and broadcasts the shot; other machines
                    // only start the cooldown below.
                    if (Main.theGame.boolIsServer)
                    {
                        Main.theGame.broadcastPacket(Packets.playerVibrate.Encode(ownerID, 0, 0.15f), MooXna.MooNet.NetworkObject.MooChannel.Unreliable);
                        MooGame.playerDictionary[ownerID].delayPlayerVibrateLow = 0.15f;

                        newBullet(MooGame.playerDictionary[ownerID].sprite.Position.X, MooGame.playerDictionary[ownerID].sprite.Position.Y, angle, MooGame.playerDictionary[ownerID].sprite.Direction, gunID);
                    }
                    
                    // Runs on every machine, so the cooldown, and any angle override that reads
                    // it, stays in step with the server.
                    delayShootTime = rateOfFire;
                }
            }
        }
        /// <summary>
        /// Spawns one bullet, spends one unit of ammo unless ammo is -1, plays the shot sound, and
        /// on the server broadcasts the shot.
        /// </summary>
        public void newBullet(float xPos, float yPos, float tempAngle, MooXna.Sprite.Directions tempDir, int gunID)
        {
            if (ammo != -1) ammo -= 1;
            int tempBulletXOffset = bulletXOffset;

            // Direction is always taken from the owner's current facing, which also mirrors the X
            // offset.
            if (MooGame.playerDictionary[ownerID].sprite.Direction == MooXna.Sprite.Directions.Left)
            {
                tempBulletXOffset = -tempBulletXOffset;
                tempDir = MooXna.Sprite.Directions.Left;
            }
            else
            {
                tempDir = MooXna.Sprite.Directions.Right;
            }

            

            // The bullet is a 64 by 64 sprite placed at the given position plus the offsets.
            Sprite tempBullet = new Sprite(new Rectangle((int)xPos + tempBulletXOffset, (int)yPos + bulletYOffset, 64, 64), new Rectangle(0, 0, 64, 64), Main.textureProjectiles.Width, Main.textureProjectiles.Height, 0.4, 0.4, 0.25, 0.25);
            tempBullet.currentAnimation = bulletAnimation;
            tempBullet.Visible = true;
            tempBullet.Direction = tempDir;
            tempBullet.angle = tempAngle;
            

            // Example: angle 0 and speed 1000 give vX 1000 and vY 0 facing right, and vX −1000
            // facing left. A left-facing bullet negates both components to match the mirrored
            // angle.
            if (tempBullet.Direction == MooXna.Sprite.Directions.Left)
            {
                tempBullet.vY = -Math.Sin(tempBullet.angle) * bulletspeed;
                tempBullet.vX = -Math.Cos(tempBullet.angle) * bulletspeed;
            }
            else
            {
                tempBullet.vY = Math.Sin(tempBullet.angle) * bulletspeed;
                tempBullet.vX = Math.Cos(tempBullet.angle) * bulletspeed;
            }

            bullets.Add(tempBullet);
            // Plays on each machine that runs newBullet.
            MooSound.Play(soundShoot);

            if (Main.theGame.boolIsServer)
            {
                // Sends the position without offsets, plus the angle and the resolved direction;
                // this method applies the offsets itself.
                Main.theGame.broadcastPacket(Packets.bulletBroadcast.Encode(ownerID, gunID, xPos, yPos, tempAngle, tempDir), MooXna.MooNet.NetworkObject.MooChannel.Unreliable);
            }

        }

        /// <summary>
        /// Draws the weapon art, then the owner's arm texture tinted with tempcolor on top. Both
        /// use the same rectangle, angle, pivot and flip, so they stay aligned.
        /// </summary>
        public void drawArm(SpriteBatch theSpriteBatch, Color tempcolor, double elapsed)
        {
            theSpriteBatch.Draw(Main.textureWeaponHeld, rectArmDraw, spriteArm.Source, Color.White, angle, rectArmPivot(), MooGame.playerDictionary[ownerID].sprite.flipEffect, 0);
            theSpriteBatch.Draw(MooGame.playerDictionary[ownerID].texturePlayerArm, rectArmDraw, spriteArm.Source, tempcolor, angle, rectArmPivot(), MooGame.playerDictionary[ownerID].sprite.flipEffect, 0);
          
        }


        /// <summary>
        /// The base constructor runs before a subclass constructor body. Fields that a subclass
        /// assigns there overwrite anything set here.
        /// </summary>
        protected Weapon(int tempownerid)
        {
            ownerID = tempownerid;

            ammo = defaultAmmo;


            // Destination is half the source frame: 128 by 64 becomes 64 by 32.
            spriteArm = new Sprite(new Rectangle(0, 0, (int)Convert.ToInt16(constGunWidth * 0.5f), (int)Convert.ToInt16(constGunHeight * 0.5f)), new Rectangle(0, 0, constGunWidth, constGunHeight), Main.textureWeaponHeld.Width, Main.textureWeaponHeld.Height);
            spriteArm.Visible = true;

            spriteWeapon = new Sprite(new Rectangle(0, 0, 128, 128), new Rectangle(0, 0, 128, 128), 128 * 4, 64 * 4);
            spriteWeapon.Visible = true;
        }

        /// <summary>
        /// Counts the cooldown down, then advances every bullet backwards through the list, so
        /// RemoveAt does not skip an entry.
        /// </summary>
        public virtual void Update(double elapsed)
        {

            delayShootTime -= elapsed;

            // Clamping keeps the value from going negative, so the exact-zero test in shootWeapon
            // can pass.
            if (delayShootTime < 0) delayShootTime = 0;


            for (int iCount = bullets.Count - 1; iCount >= 0; iCount--)
            {
                Sprite spriteBullet = (Sprite)bullets[iCount];
                spriteBullet.elapsedExistence += elapsed;
                spriteBullet.doAnimation(elapsed);
                // Age past timeToLast hides the bullet. It is then handled by the hidden branch in
                // this same pass.
                if (timeToLast > 0)
                {
                    if (spriteBullet.elapsedExistence > timeToLast)
                    {
                        spriteBullet.Visible = false;
                    }
                }

                bool boolFloor = spriteBullet.checkFloor();
                // Droppable bullets slide with vX scaled by rateOfMomentum on the floor, and
                // otherwise gain gravity times elapsed in vY.
                if (boolDroppable)
                {
                    if (boolFloor) spriteBullet.vX *= rateOfMomentum;
                    else spriteBullet.vY += MooEntity.constGravity * elapsed;
                }

                if (spriteBullet.Visible)
                {
                    spriteBullet.doAnimation(elapsed);

                    if (boolCreatePortal)
                    {
                        // When the hazard call reports a collision, the bullet hides. Otherwise it
                        // moves by the sprite's dX and dY.
                        if (spriteBullet.detectCollisionAndCreateHazard(elapsed, MooHazard.hazardType.mooHole, ownerID))
                        {
                            spriteBullet.Visible = false;
                        }
                        else
                        {
                            spriteBullet.Position = new Vector2((int)(spriteBullet.Position.X + spriteBullet.dX), (int)(spriteBullet.Position.Y + spriteBullet.dY));
                        }


                    }
                    else if (boolDroppable)
                    {
                        // When bounce reports a stop, the bullet hides. Otherwise it moves by dX
                        // and dY.
                        if (spriteBullet.detectCollisionAndBounce(elapsed, rateOfMomentum, boolStopAtImpact))
                        {
                            spriteBullet.Visible = false;
                        }
                        else
                        {
                            spriteBullet.Position = new Vector2((int)(spriteBullet.Position.X + spriteBullet.dX), (int)(spriteBullet.Position.Y + spriteBullet.dY));
                        }
                        // Spin only when |dX| + |dY| exceeds 2. Precedence divides only dY by 100.
                        // Example: dX 5, dY 100 and elapsed 0.016 give (5 + 1) × π × 0.016 ≈ 0.30
                        // rad, added when dX is positive and subtracted otherwise.
                        if (Math.Abs(spriteBullet.dX) + Math.Abs(spriteBullet.dY) > 2)
                        {
                            if (spriteBullet.dX > 0) spriteBullet.angle += (float)((Math.Abs(spriteBullet.dX) + Math.Abs(spriteBullet.dY) / 100) * Math.PI * elapsed);
                            else spriteBullet.angle -= (float)((Math.Abs(spriteBullet.dX) + Math.Abs(spriteBullet.dY) / 100) * Math.PI * elapsed);
                        }

                    }
                    else
                    {
                        // Straight flight moves by velocity times elapsed, truncated to whole
                        // units.
                        spriteBullet.Position = new Vector2((int)(spriteBullet.Position.X + spriteBullet.vX  * elapsed), (int)(spriteBullet.Position.Y + spriteBullet.vY * elapsed));
                    }

                    
                    


                    foreach (KeyValuePair<int, Player> kvp in MooGame.playerDictionary)
                    {
                        // The owner is never hit by their own bullet. The loop does not stop after
                        // a hit, so every qualifying player overlapping the bullet this frame is
                        // affected.
                        if (kvp.Value.playerID != ownerID)
                        {
                            // Players who are dead, riding a vehicle, invulnerable or invisible
                            // are skipped.
                            if (kvp.Value.sprite.hitBox.Intersects(spriteBullet.hitBox) && kvp.Value.currentLife != MooEntity.LifeState.Dead && kvp.Value.currentLife != MooEntity.LifeState.Invisible && kvp.Value.currentLife != MooEntity.LifeState.ridingVehicle && kvp.Value.currentLife != MooEntity.LifeState.Invulnerable)
                            {

                                if (damageDirectHit > 0)
                                {
                                    doEffect(spriteBullet.vX, spriteBullet.vY, kvp.Value);
                                    spriteBullet.Visible = false;
                                }

                            }

                        }
                    }
                    foreach (Vehicle tempVehicle in MooGame.vehicles)
                    {
                        // Skips the vehicle the owner is riding.
                        if (tempVehicle.occupierPlayerID != ownerID)
                        {
                            if (tempVehicle.sprite.hitBox.Intersects(spriteBullet.hitBox) && tempVehicle.currentLife != MooEntity.LifeState.Dead && tempVehicle.currentLife != MooEntity.LifeState.Invisible && tempVehicle.currentLife != MooEntity.LifeState.Invulnerable)
                            {

                                if (damageDirectHit > 0)
                                {
                                    doEffect(tempVehicle);
                                    spriteBullet.Visible = false;
                                }

                            }

                        }
                    }


                    // Non-droppable bullets vanish on terrain contact. Droppable ones rely on the
                    // bounce result instead.
                    if (boolDroppable == false && spriteBullet.detectCollision())
                    {
                        spriteBullet.Visible = false;
                    }

                }

                else
                {

                    if (boolExplode == true)
                    {
                        // A square of side 2 × explosionRadius centred on the bullet is the coarse
                        // test. The distance check below narrows it to a circle.
                        Rectangle rectExplosion = new Rectangle((int)spriteBullet.Center.X - explosionRadius, (int)spriteBullet.Center.Y - explosionRadius, explosionRadius * 2, explosionRadius * 2);
                        foreach (KeyValuePair<int, Player> kvp in MooGame.playerDictionary)
                        {
                            // No owner check here, so the shooter can be pushed and hurt by their
                            // own splash.
                            if (kvp.Value.sprite.hitBox.Intersects(rectExplosion) && kvp.Value.currentLife != MooEntity.LifeState.Dead && kvp.Value.currentLife != MooEntity.LifeState.Invisible && kvp.Value.currentLife != MooEntity.LifeState.ridingVehicle && kvp.Value.currentLife != MooEntity.LifeState.Invulnerable)
                            {
                                double dY = spriteBullet.Center.Y - kvp.Value.sprite.hitBoxCenter.Y;
                                double dX = spriteBullet.Center.X - kvp.Value.sprite.hitBoxCenter.X;
                                double dR = Math.Sqrt((dY * dY) + (dX * dX));
                                double dAngle = Math.Atan2(dY, dX);
                                if (dR < explosionRadius)
                                {
                                    // Falloff scale. Example: radius 100 at distance 25 gives
                                    // 0.75, so the push is 0.75 × bulletspeed and the damage is
                                    // damageSplash × 0.75.
                                    double tempAmp = 1 - (dR / explosionRadius);
                                    // dY and dX point from the player to the bullet, so
                                    // subtracting pushes the player away from the blast.
                                    kvp.Value.sprite.vY -= Math.Sin(dAngle) * bulletspeed * tempAmp;
                                    kvp.Value.sprite.vX -= Math.Cos(dAngle) * bulletspeed * tempAmp;
                                    // The push applies on every machine, but damage is applied
                                    // only on the server.
                                    if (Main.theGame.boolIsServer) kvp.Value.doHurt(damageSplash * tempAmp, ownerID, DeathMessage(ownerID, kvp.Value.playerID), MooEntity.LifeState.TakingDamage, MooSettings.killType.kill);

                                }


                            }
                        }

                        // On the server, shows a synchronized medium explosion at the bullet's
                        // centre.
                        if (Main.theGame.boolIsServer) MooEffect.AddSynchronized((int)((Sprite)bullets[iCount]).Center.X, (int)((Sprite)bullets[iCount]).Center.Y, MooEffect.Types.MediumExplosion, "", Color.White);
                    }
                    bullets.RemoveAt(iCount);

                }
            }



        }

        /// <summary>
        /// Direct hit on a vehicle. The kill is credited against the occupier's id.
        /// </summary>
        public virtual void doEffect(Vehicle tempVehicle)
        {
            tempVehicle.doHurt(damageDirectHit, ownerID, DeathMessage(ownerID, tempVehicle.occupierPlayerID), MooEntity.LifeState.TakingDamage, MooSettings.killType.kill);
        }
        /// <summary>
        /// Direct hit on a player. On the server it adds knockback; every machine then resets
        /// tapTranq and applies damage with hurt sounds.
        /// </summary>
        public virtual void doEffect(double vx, double vy, Player tempPlayer)
        {
            double tempVX = 0;
            double tempVY = 0;
            if(Main.theGame.boolIsServer)
            {
                // Knockback is 15% of the bullet velocity. Example: vX 1000 adds 150 to the
                // player's vX.
                tempVX = vx * 0.15;
                tempVY = vy * 0.15;
                tempPlayer.sprite.vX += (float)(tempVX);
                tempPlayer.sprite.vY += (float)(tempVY);

                // Remote human players are also sent a positionBump carrying the same impulse.
                if (Main.theGame.boolIsServer && tempPlayer.playerType == MooSettings.PlayerTypes.RemoteHuman) Main.theGame.broadcastPacket(Packets.positionBump.Encode(tempPlayer.playerID, (float)tempVX, (float)tempVY,false), MooXna.MooNet.NetworkObject.MooChannel.Unreliable);
            }
            tempPlayer.tapTranq.Reset();
            tempPlayer.doHurt(damageDirectHit, ownerID, DeathMessage(ownerID, tempPlayer.playerID), MooXna.MooEntity.LifeState.TakingDamage, "ach", "augh1", MooSettings.killType.kill);
        }

    }
}
