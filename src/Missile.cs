/*
 * Five Weapon subclasses that differ only in the inherited fields their constructors assign and in
 * the kill text their DeathMessage overrides return. Each constructor passes the owner id to
 * Weapon and then sets ammo, explosion and drop flags, damage, firing sound and the weapon, arm
 * and projectile animations. Each DeathMessage looks both players up by id in the shared
 * MooGame.playerDictionary and returns an empty string when the victim is not registered.
 */
namespace MooXna
{
    class WeaponRocket : Weapon
    {
        /// <summary>
        /// Each value below overwrites whatever Weapon's constructor set, because the base
        /// constructor runs before this body.
        /// </summary>
        public WeaponRocket(int ownerid)
            : base(ownerid)
        {
            defaultAmmo = 0;
            pickupAmmo = 5; ;
            boolExplode = true;
            soundShoot = "RocketFire";
            explosionRadius = 200;
            damageSplash = 25;
            // spriteWeapon and spriteArm must already be non-null here, so Weapon has to create
            // them before this body runs.
            spriteWeapon.currentAnimation = Sprite.Animations.weaponRocket;
            spriteArm.currentAnimation = Sprite.Animations.armRocket;
            bulletAnimation = Sprite.Animations.bulletRocket;
            rateOfFire = 0.5f;
            damageDirectHit = 25;
            name = "ROCKET LOUNGAH";
        }
        
        protected override string DeathMessage(int killer, int victim)
        {
            if (!MooGame.playerDictionary.ContainsKey(victim))
                return "";
            // Main.randomizer.Next(2) picks one of two phrasings, so repeated kills vary; for
            // victim A and killer B, case 1 yields "B schooled A in the art of rockets."
            switch (Main.randomizer.Next(2))
            {
                case 0:
                    // The word between "got" and "face" is whatever MooSettings.getHeShe returns
                    // for the victim's gender and "his".
                    return MooGame.playerDictionary[victim].name + " got " + MooSettings.getHeShe(MooGame.playerDictionary[victim].gender,"his") + " face rocked by " + MooGame.playerDictionary[killer].name + "!";
                case 1:
                    return MooGame.playerDictionary[killer].name + " schooled " + MooGame.playerDictionary[victim].name + " in the art of rockets.";
                default:
                    return "SHIT! " + this.GetType().ToString();
            }
        }
    }
    /// <summary>
    /// Set up like the rocket but with explosionRadius 100 instead of 200, lower splash and direct
    /// damage, a bulletspeed of 1100 and boolSelectable false; it assigns no pickupAmmo, so that
    /// field keeps Weapon's value.
    /// </summary>
    class WeaponMissile : Weapon
    {
        public WeaponMissile(int ownerid)
            : base(ownerid)
        {
            defaultAmmo = -1;
            boolExplode = true;
            boolSelectable = false;
            explosionRadius = 100;
            damageSplash = 10;
            soundShoot = "RocketFire";
            spriteWeapon.currentAnimation = Sprite.Animations.weaponRocket;
            spriteArm.currentAnimation = Sprite.Animations.armRocket;
            bulletAnimation = Sprite.Animations.bulletRocket;
            bulletspeed = 1100;
            rateOfFire = 1.25f;
            damageDirectHit = 15;
            name = "CHOPPA MISSLE";
        }
        protected override string DeathMessage(int killer, int victim)
        {
            if (!MooGame.playerDictionary.ContainsKey(victim))
                return "";
            switch (Main.randomizer.Next(2))
            {
                case 0:
                    return MooGame.playerDictionary[victim].name + " got " + MooSettings.getHeShe(MooGame.playerDictionary[victim].gender,"his") + " to " + MooGame.playerDictionary[killer].name + "'s choppa!";
                case 1:
                    return MooGame.playerDictionary[killer].name + " fired an air to nerd missle at " + MooGame.playerDictionary[victim].name + ".";
                default:
                    return "SHIT! " + this.GetType().ToString();
            }
        }
    }
    /// <summary>
    /// Unlike the rocket it is droppable, sets rateOfMomentum and bulletspeed, and has a timeToLast
    /// of 3.
    /// </summary>
    class WeaponGrenade : Weapon
    {
        public WeaponGrenade(int ownerid)
            : base(ownerid)
        {
            defaultAmmo = 0;
            pickupAmmo = 5; ;
            boolExplode = true;
            boolDroppable = true;
            rateOfMomentum = 0.45;
            bulletspeed = 1250;
            soundShoot = "GrenadeShoot";
            explosionRadius = 200;
            damageSplash = 25;
            spriteWeapon.currentAnimation = Sprite.Animations.weaponGrenade;
            spriteArm.currentAnimation = Sprite.Animations.armGrenade;
            bulletAnimation = Sprite.Animations.bulletGrenade;
            timeToLast = 3;
            rateOfFire = 0.5f;
            damageDirectHit = 15;
            name = "Grenade Launcher";
        }
        protected override string DeathMessage(int killer, int victim)
        {
            if (!MooGame.playerDictionary.ContainsKey(victim))
                return "";
            // One fixed phrasing, with no random choice as in the rocket and missile.
            return MooGame.playerDictionary[victim].name + " got GRENADE'D by " + MooGame.playerDictionary[killer].name + "!";

        }
    }
    /// <summary>
    /// Sets boolCreatePortal rather than boolExplode and deals 0 direct-hit damage; its
    /// DeathMessage builds the same text as the grenade's.
    /// </summary>
    class WeaponMooHoleGun : Weapon
    {
        public WeaponMooHoleGun(int ownerid)
            : base(ownerid)
        {
            defaultAmmo = 0;
            pickupAmmo = 5; ;
            soundShoot = "MooHoleShoot";
            boolCreatePortal = true;
            boolDroppable = true;
            rateOfMomentum = 0.45;
            bulletspeed = 1250;
            explosionRadius = 200;
            damageSplash = 25;
            spriteWeapon.currentAnimation = Sprite.Animations.weaponMooHole;
            spriteArm.currentAnimation = Sprite.Animations.armMooHole;
            bulletAnimation = Sprite.Animations.bulletMooHole;
            rateOfFire = 0.5f;
            damageDirectHit = 0;
            name = "Moo Hole Launcher";
        }
        protected override string DeathMessage(int killer, int victim)
        {
            if (!MooGame.playerDictionary.ContainsKey(victim))
                return "";
            return MooGame.playerDictionary[victim].name + " got GRENADE'D by " + MooGame.playerDictionary[killer].name + "!";

        }
    }
    /// <summary>
    /// The only weapon in this file that sets boolStopAtImpact; it pairs the lowest bulletspeed
    /// assigned here, 500, with the longest timeToLast, 60.
    /// </summary>
    class WeaponMine : Weapon
    {
        public WeaponMine(int ownerid)
            : base(ownerid)
        {
            defaultAmmo = 0;
            pickupAmmo = 5; ;
            boolExplode = true;
            boolDroppable = true;
            boolStopAtImpact = true;
            rateOfMomentum = 0.45;
            bulletspeed = 500;
            soundShoot = "MineShoot";
            timeToLast = 60;
            explosionRadius = 200;
            damageSplash = 25;
            spriteWeapon.currentAnimation = Sprite.Animations.weaponMine;
            spriteArm.currentAnimation = Sprite.Animations.armMine;
            bulletAnimation = Sprite.Animations.bulletMine;
            rateOfFire = 0.5f;
            damageDirectHit = 25;
            name = "Mine Launcher";
        }
        protected override string DeathMessage(int killer, int victim)
        {
            if (!MooGame.playerDictionary.ContainsKey(victim))
                return "";
            return MooGame.playerDictionary[victim].name + " stepped on " + MooGame.playerDictionary[killer].name + "'s Mine!";

        }
    }
}
