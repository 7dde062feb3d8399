/*
 * Bag o' Oranges: a melee weapon that fires no projectiles. Swinging only starts the cooldown and,
 * on the server, a sound. While the cooldown is in its active window, Update hurts and knocks back
 * any target overlapping a box half a body-width in front of the owner. The angle override
 * animates the swing from the same cooldown value, so the visible arm and the hit window stay in
 * step. Ammo is never read or spent.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;


namespace MooXna
{
    class WeaponOranges : Weapon
    {
        public WeaponOranges(int ownerid)
            : base(ownerid)
        {

            spriteWeapon.currentAnimation = Sprite.Animations.weaponOranges;
            spriteArm.currentAnimation = Sprite.Animations.armOranges;
            rateOfFire = 0.5f;
            hippieAmmo = -1;
            damageDirectHit = 10;
            // 5 × 1000 = 5000, used for the knockback velocity in Update.
            bulletspeed *= 5;
            name = "Bag o' Oranges";
        }

        protected override string DeathMessage(int killer, int victim)
        {
            if (!MooGame.playerDictionary.ContainsKey(victim)) return "";
            switch (Main.randomizer.Next(2))
            {
                case 0: return MooGame.playerDictionary[victim].name + " got sacked by " + MooGame.playerDictionary[killer].name + "!";
                case 1: return MooGame.playerDictionary[killer].name.ToUpper() + " MADE ORNGE DRANK WITH " + MooGame.playerDictionary[victim].name.ToUpper() + "'S FACE!";
                default: return "SHIT! " + this.GetType().ToString();
            }
        }

        /// <summary>
        /// Swing pose driven by elapsed cooldown, with rateOfFire 0.5. In the first 0.05 s the pose
        /// ramps from −1 to 0.5. While at least 0.125 s of cooldown remains, it holds 0.5.
        /// Otherwise, including when idle at 0, it rests at −1. Example: 0.025 s after a swing,
        /// alpha is 0.5, so the pose is −1 + 0.75 = −0.25, then scaled by 0.5 × 3.14 and
        /// sign-flipped for right facing.
        /// </summary>
        public override float angle
        {
            get
            {
                double tempRampTime = 0.1;
                float tempRampUpMaxScalar = 1.5f;
                float tempRampDownMaxScalar = 0.5f;
                float tempAngle = -1f;
                float rateOfFireElapsed = (float)(rateOfFire - delayShootTime);
                if (rateOfFireElapsed <= tempRampTime * rateOfFire && rateOfFireElapsed > 0f)
                {

                    float angleAlpha = rateOfFireElapsed / (float)((tempRampTime * rateOfFire));
                    tempAngle = -1f + angleAlpha * (tempRampUpMaxScalar);
                }
                else if (delayShootTime >= 0.25 * rateOfFire)
                {
                    tempAngle = tempRampDownMaxScalar;
                }

                if (MooGame.playerDictionary[ownerID].sprite.Direction == Sprite.Directions.Left)
                {

                    return tempAngle * 0.5f * 3.14f;
                }
                else
                {
                    return -tempAngle * 0.5f * 3.14f;
                }


            }
        }
        /// <summary>
        /// Owner's hit box shifted half its width toward the facing side. Rectangle is a value
        /// type, so the owner's own hit box is unchanged.
        /// </summary>
        public Rectangle meleeHitBox
        {
            get
            {
                Rectangle tempHitBox = MooGame.playerDictionary[ownerID].sprite.hitBox;
                if (MooGame.playerDictionary[ownerID].sprite.Direction == Sprite.Directions.Left)
                {
                    tempHitBox.X -= tempHitBox.Width / 2;
                }
                else
                {
                    tempHitBox.X += tempHitBox.Width / 2;
                }
                return tempHitBox;
            }
        }

        /// <summary>
        /// Replaces bullet drawing: only the debug outline of the melee box is drawn.
        /// </summary>
        public override void drawBullets(SpriteBatch theSpriteBatch, double elapsed)
        {
            if (MooSettings.boolDebugBoxes) theSpriteBatch.Draw(Main.textureTest, Main.CameraRender(this.meleeHitBox), Color.Red);
        }

        /// <summary>
        /// Starts the cooldown whenever it has expired, with no ammo check. On the server it also
        /// plays the swing sound at the weapon sprite's position.
        /// </summary>
        public override void shootWeapon(int gunID)
        {
            if (delayShootTime == 0)
            {
                {
                    delayShootTime = rateOfFire;

                    if (Main.theGame.boolIsServer)
                    {
                        MooEffect.AddSynchronized((int)spriteWeapon.Position.X, (int)spriteWeapon.Position.Y, MooEffect.Types.sound, "OrangeSwing", Color.White);
                    }
                }
            }
        }

        public override void Update(double elapsed)
        {

            delayShootTime -= elapsed;

            if (delayShootTime < 0) delayShootTime = 0;
            // Active window: the 0.375 s after a swing while at least 25% of the 0.5 s cooldown
            // remains. Targets are checked every frame in it.
            if (delayShootTime >= 0.25 * rateOfFire)
            {

                foreach (KeyValuePair<int, Player> kvp in MooGame.playerDictionary)
                {
                    if (kvp.Value.playerID != ownerID)
                    {

                        // Besides the states the bullet code skips, targets in TakingDamage or
                        // TakingFakeDamage are skipped as well.
                        if (kvp.Value.sprite.hitBox.Intersects(this.meleeHitBox) && kvp.Value.currentLife != MooEntity.LifeState.Dead && kvp.Value.currentLife != MooEntity.LifeState.Invisible && kvp.Value.currentLife != MooEntity.LifeState.TakingDamage && kvp.Value.currentLife != MooEntity.LifeState.TakingFakeDamage && kvp.Value.currentLife != MooEntity.LifeState.ridingVehicle && kvp.Value.currentLife != MooEntity.LifeState.Invulnerable)
                        {

                            if (damageDirectHit > 0)
                            {


                                double tempAngle = angle;
                                double tempBulletSpeed = bulletspeed;
                                if (MooGame.playerDictionary[ownerID].perk == MooSettings.PerkTypes.Orange) tempBulletSpeed *= 1.5;
                                double vY, vX;
                                if (MooGame.playerDictionary[ownerID].sprite.Direction == Sprite.Directions.Left)
                                {
                                    
                                    // Knockback uses a fixed 0.785 rad instead of the aim angle.
                                    // Example facing right at 5000: vX ≈ 3536 and vY ≈ −3535; the
                                    // Orange perk raises only vX, to ≈ 5303. doEffect then adds
                                    // 15% of these values.
                                    tempAngle = 0.785;
                                    vY = -Math.Sin(tempAngle) * bulletspeed;
                                    vX = -Math.Cos(tempAngle) * tempBulletSpeed;
                                }
                                else
                                {
                                    tempAngle = -0.785;
                                    vY = Math.Sin(tempAngle) * bulletspeed;
                                    vX = Math.Cos(tempAngle) * tempBulletSpeed;
                                }
                                doEffect(vX, vY, kvp.Value);
                            }

                        }

                    }
                }
                foreach (Vehicle tempVehicle in MooGame.vehicles)
                {
                    if (tempVehicle.occupierPlayerID != ownerID)
                    {
                        if (tempVehicle.sprite.hitBox.Intersects(this.meleeHitBox) && tempVehicle.currentLife != MooEntity.LifeState.Dead && tempVehicle.currentLife != MooEntity.LifeState.TakingDamage && tempVehicle.currentLife != MooEntity.LifeState.TakingFakeDamage && tempVehicle.currentLife != MooEntity.LifeState.Invisible && tempVehicle.currentLife != MooEntity.LifeState.Invulnerable)
                        {

                            if (damageDirectHit > 0)
                            {

                                doEffect(tempVehicle);


                            }

                        }

                    }
                }
            }
        }
    }



}
