/*
 * Pistol: the base gun with pistol art, a 0.5-second cooldown, the default 10 damage and one of
 * three random kill lines.
 */
namespace MooXna
{
    class WeaponPistol : Weapon
    {
        public WeaponPistol(int ownerid)
            : base(ownerid)
        {

            // Starts at 25 rounds. Each shot spends one through newBullet until shootWeapon
            // refuses at 0.
            defaultAmmo = 25;
            spriteWeapon.currentAnimation = Sprite.Animations.weaponPistol;
            spriteArm.currentAnimation = Sprite.Animations.armPistol;
            rateOfFire = 0.5f;
            name = "Pistol";
        }
        protected override string DeathMessage(int killer, int victim)
        {
            if (!MooGame.playerDictionary.ContainsKey(victim)) return "";
            switch (Main.randomizer.Next(3))
            {
                case 0: return MooGame.playerDictionary[victim].name + " got ventilated by " + MooGame.playerDictionary[killer].name + "!";
                case 1: return MooGame.playerDictionary[victim].name + " was ghetto blasted by " + MooGame.playerDictionary[killer].name + "!";
                case 2: return MooGame.playerDictionary[killer].name + " pistol whipped " + MooGame.playerDictionary[victim].name + ". mmmmm.... pistol whip";
                default: return "SHIT! " + this.GetType().ToString();
            }
        }
    }
}
