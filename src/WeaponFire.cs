/*
 * A crossbow weapon whose hit sets the target on fire. The constructor configures inherited Weapon
 * fields, DeathMessage picks one of two random kill lines, and both doEffect overloads pass
 * damageDirectHit and LifeState.OnFire to the target's doHurt.
 */
namespace MooXna
{
    class WeaponFire:Weapon
    {
        
        public WeaponFire(int ownerid)
            : base(ownerid)
        {
            defaultAmmo = 0;
            pickupAmmo = 10;
            soundShoot = "IceShoot";
            damageDirectHit = 5;
            spriteWeapon.currentAnimation = Sprite.Animations.weaponFire;
            spriteArm.currentAnimation = Sprite.Animations.armFire;
            bulletAnimation = Sprite.Animations.bulletFire;
            rateOfFire = 0.5f;
            name = "Fire Crossbow";
        }

        protected override string DeathMessage(int killer, int victim)
        {
            if (!MooGame.playerDictionary.ContainsKey(victim))
                return "";
            switch (Main.randomizer.Next(2))
            {
                case 0:
                    return MooGame.playerDictionary[victim].name + " got burned by " + MooGame.playerDictionary[killer].name + "!";
                case 1:
                    return MooGame.playerDictionary[killer].name + " lit " + MooGame.playerDictionary[victim].name + " like a bag of poo.";
                default:
                    return "SHIT! " + this.GetType().ToString();
            }
        }

        public override void doEffect(double vx, double vy, Player tempPlayer)
        {
            // Targets already OnFire or Invulnerable are skipped, so repeated hits do not re-apply
            // damage while the target burns.
            if (tempPlayer.currentLife != MooEntity.LifeState.OnFire && tempPlayer.currentLife != MooEntity.LifeState.Invulnerable)
            {
                tempPlayer.doHurt(damageDirectHit,ownerID,DeathMessage(ownerID,tempPlayer.playerID),MooEntity.LifeState.OnFire, MooSettings.killType.kill);
            }

        }
        public override void doEffect(Vehicle tempVehicle)
        {
            if (tempVehicle.currentLife != MooEntity.LifeState.OnFire && tempVehicle.currentLife != MooEntity.LifeState.Invulnerable)
            {
                // Damage goes to the vehicle, but the kill text names its occupier; if that id is
                // not in playerDictionary, DeathMessage returns an empty string.
                tempVehicle.doHurt(damageDirectHit, ownerID, DeathMessage(ownerID, tempVehicle.occupierPlayerID), MooEntity.LifeState.OnFire, MooSettings.killType.kill);
            }

        }
    }
}
