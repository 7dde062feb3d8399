/*
 * Freeze Beam: a weapon whose hits freeze instead of knocking back. It starts with 0 ammo, grants
 * 25 on pickup and fires every 0.5 seconds. Both doEffect overrides skip targets that are already
 * Frozen or Invulnerable.
 */
namespace MooXna
{
    class WeaponFreezer : Weapon
    {
        public WeaponFreezer(int ownerid)
            : base(ownerid)
        {

            defaultAmmo = 0;
            pickupAmmo = 25;
            soundShoot = "IceShoot";
            damageDirectHit = 10;
            
                spriteWeapon.currentAnimation = Sprite.Animations.weaponFreeze;
                spriteArm.currentAnimation = Sprite.Animations.armFreeze;
                bulletAnimation = Sprite.Animations.bulletIce;
            rateOfFire = 0.5f;
            name = "Freeze Beam";
        }

        /// <summary>
        /// Returns one of two kill lines at random, or empty when the victim is not a registered
        /// player. Next(2) yields only 0 or 1, so the default case is not reached.
        /// </summary>
        protected override string DeathMessage(int killer, int victim)
        {
            if (!MooGame.playerDictionary.ContainsKey(victim)) return "";
            switch (Main.randomizer.Next(2))
            {
                case 0: return MooGame.playerDictionary[victim].name + " got iced by " + MooGame.playerDictionary[killer].name + "!";
                case 1: return MooGame.playerDictionary[killer].name + " froze " + MooGame.playerDictionary[victim].name + " like " + MooSettings.getHeShe(MooGame.playerDictionary[victim].gender, "he") + " was Han Solo.";
                default: return "SHIT! " + this.GetType().ToString();
            }
        }
        public override void doEffect(double vx, double vy, Player tempPlayer)
        {

            // Unlike the base version, there is no knockback and there are no hurt sounds. A
            // target that is already frozen is not frozen again.
            if (tempPlayer.currentLife != MooEntity.LifeState.Frozen && tempPlayer.currentLife != MooEntity.LifeState.Invulnerable)
                tempPlayer.doHurt(damageDirectHit, ownerID, DeathMessage(ownerID, tempPlayer.playerID), MooEntity.LifeState.Frozen, MooSettings.killType.kill);
        }
        public override void doEffect(Vehicle tempVehicle)
        {
            if (tempVehicle.currentLife != MooEntity.LifeState.Frozen && tempVehicle.currentLife != MooEntity.LifeState.Invulnerable)
                tempVehicle.doHurt(damageDirectHit, ownerID, DeathMessage(ownerID, tempVehicle.occupierPlayerID), MooEntity.LifeState.Frozen, MooSettings.killType.kill);
        }
    }
}
