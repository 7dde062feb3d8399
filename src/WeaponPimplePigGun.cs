/*
 * Pimplepig Gun: an unlimited-ammo weapon (-1) firing every 0.5 seconds, whose bullet spawns 20
 * units up and 20 units back from the owner's position.
 */
namespace MooXna
{
    class WeaponPimplePigGun : Weapon
    {
        public WeaponPimplePigGun(int ownerid)
            : base(ownerid)
        {

            defaultAmmo = -1;
            // With boolSelectable false, the arm uses the fallback offsets of 50 and 91, and
            // bullets overlapping the owner are still drawn.
            boolSelectable = false;
            bulletYOffset = -20;
            bulletXOffset = -20;
            rateOfFire = 0.5f;
            name = "Pimplepig Gun";
        }
        protected override string DeathMessage(int killer, int victim)
        {
            if (!MooGame.playerDictionary.ContainsKey(victim)) return "";
            switch (Main.randomizer.Next(3))
            {
                case 0: return MooGame.playerDictionary[victim].name + " got gunned down by " + MooGame.playerDictionary[killer].name + "!";
                case 1: return MooGame.playerDictionary[victim].name + " was pimplepigged by " + MooGame.playerDictionary[killer].name + "!";
                case 2: return MooGame.playerDictionary[killer].name + " gunninated " + MooGame.playerDictionary[victim].name;
                default: return "SHIT! " + this.GetType().ToString();
            }
        }
    }
}
