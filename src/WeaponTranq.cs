/*
 * A dart weapon whose hit puts the target into LifeState.trippingBalls through doHurt, passing the
 * extra strings "donttrankme" and "tranq1" along. Against a vehicle it ejects the occupier and
 * applies the same hurt to that player, not to the vehicle.
 */
using System.Linq;

namespace MooXna
{
    class WeaponTranq : Weapon
    {
        public WeaponTranq(int ownerid)
            : base(ownerid)
        {
            defaultAmmo = 0;
            pickupAmmo = 3;
            soundShoot = "TranqShoot";
            damageDirectHit = 20;
            spriteWeapon.currentAnimation = Sprite.Animations.weaponTranq;
            spriteArm.currentAnimation = Sprite.Animations.armTranq;
            bulletAnimation = Sprite.Animations.bulletTranq;
            
            rateOfFire = 0.5f;
            name = "Tranq Dart";
        }

        protected override string DeathMessage(int killer, int victim)
        {
            if (!MooGame.playerDictionary.ContainsKey(victim))
                return "";
            switch (Main.randomizer.Next(2))
            {
                case 0:
                    return MooGame.playerDictionary[victim].name + " got some bad acid from " + MooGame.playerDictionary[killer].name + "!";
                case 1:
                    return MooGame.playerDictionary[killer].name + " blew " + MooGame.playerDictionary[victim].name + "'s mind!";
                default:
                    return "SHIT! " + this.GetType().ToString();
            }
        }


        public override void doEffect(double vx, double vy, Player tempPlayer)
        {
            // Targets already trippingBalls or Invulnerable are skipped, so neither the stat nor
            // the hurt applies to them.
            if (tempPlayer.currentLife != MooEntity.LifeState.trippingBalls && tempPlayer.currentLife != MooEntity.LifeState.Invulnerable)
            {
                // Published only on the server and only for a Hippie model, adding 1 to the
                // shooter's hippieTranks before the hurt is applied.
                if (Main.theGame.boolIsServer)
                {
                    if (tempPlayer.playerModel == MooSettings.PlayerModels.Hippie)
                    {
                        MooSettings.Stat.publishStat(ownerID, MooSettings.StatType.hippieTranks, 1);
                    }
                }
                tempPlayer.doHurt(damageDirectHit, ownerID, DeathMessage(ownerID, tempPlayer.playerID), MooEntity.LifeState.trippingBalls,"donttrankme","tranq1", MooSettings.killType.kill);
            }
        }

        public override void doEffect(Vehicle tempVehicle)
        {
            // Does nothing for an unregistered occupier. The id is read before Eject, so the later
            // lookup does not depend on the vehicle's occupier after ejecting.
            if (MooGame.playerDictionary.ContainsKey(tempVehicle.occupierPlayerID))
            {
                int playerid = tempVehicle.occupierPlayerID;
                tempVehicle.Eject();
                MooGame.playerDictionary[playerid].doHurt(damageDirectHit, ownerID, DeathMessage(ownerID, MooGame.playerDictionary[playerid].playerID), MooEntity.LifeState.trippingBalls, "donttrankme", "tranq1",MooSettings.killType.kill);
            }
        }

    }
}
