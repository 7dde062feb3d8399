/*
 * UZI: a fast, lighter-hitting gun that starts empty, grants 50 ammo on pickup and picks one of
 * three random kill lines.
 */
namespace MooXna
{
    class WeaponUZI : Weapon
    {
        public WeaponUZI(int ownerid)
            : base(ownerid)
        {

            defaultAmmo = 0;
            pickupAmmo = 50;

            spriteWeapon.currentAnimation = Sprite.Animations.weaponUZI;
            spriteArm.currentAnimation = Sprite.Animations.armUZI;

            // The 0.1-second cooldown allows at most ten shots a second, each doing 6 damage
            // against the pistol's 10 at 0.5 seconds.
            rateOfFire = 0.1f;
            damageDirectHit = 6;
            name = "UZI";
        }

        protected override string DeathMessage(int killer, int victim)
        {
            if (!MooGame.playerDictionary.ContainsKey(victim)) return "";
            switch (Main.randomizer.Next(3))
            {
                case 0: return MooGame.playerDictionary[victim].name + " was turned into swiss cheese by " + MooGame.playerDictionary[killer].name + "!";
                case 1: return MooGame.playerDictionary[victim].name + " got bullet spammed by " + MooGame.playerDictionary[killer].name + "!";
                case 2: return MooGame.playerDictionary[killer].name + " heard " + MooGame.playerDictionary[victim].name + " lieks bullets!";
                default: return "SHIT! " + this.GetType().ToString();
            }
        }
    }
}
