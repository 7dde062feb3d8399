/*
 * Keeps every item pickup in a static dictionary keyed by its spawn position and moves each one
 * through a cycle of waiting invisibly, respawning as a random type and being collected by a
 * player. The server calls UpdateAll each tick. An invisible pickup adds up elapsed time and
 * respawns once the total passes 30, while an active one tests player hitboxes and applies its
 * effect to the first eligible player it overlaps. On the server, every assignment to currentLife
 * broadcasts the pickup's state, and sendAllPickups sends all of them at once. The static members
 * that add, clear or iterate lock the dictionary; exists reads it without the lock.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MooXna
{
    public class Pickup : MooEntity
    {
        /// <summary>
        /// spawn picks a type with Main.randomizer.Next(9) and casts it to this enum, so the nine
        /// members here line up with values 0 to 8; a member added without raising that bound would
        /// never spawn.
        /// </summary>
        public enum pickupType { healthUp, ammoUZI, ammoFreezer, ammoRocket, ammoGrenade, ammoMine, ammoTranq, ammoMooHole, ammoFire };
        /// <summary>
        /// Each key is the pickup's spawn point, so a position holds at most one pickup.
        /// </summary>
        public static Dictionary<Vector2, Pickup> pickups = new Dictionary<Vector2, Pickup>();

        private pickupType pType;
        /// <summary>
        /// Adds up the elapsed values passed to Update while the pickup is invisible; the
        /// currentLife setter resets it to zero when the pickup turns invisible.
        /// </summary>
        public double elapsedRespawnTime;
        public Vector2 pointSpawn;

        public static void Clear()
        {
            lock (pickups) { pickups.Clear(); }
        }

        /// <summary>
        /// Uses Dictionary.Add, which throws if the position is already present; getPickup is the
        /// form that accepts an existing position.
        /// </summary>
        public static void add(Vector2 tempV)
        {
            lock (pickups) { pickups.Add(tempV, new Pickup(tempV)); }
        }

        public static bool exists(Vector2 tempv)
        {
            return pickups.ContainsKey(tempv);
        }

        /// <summary>
        /// A new pickup starts invisible with a zero timer, so it first appears only after a full
        /// respawn wait; type is set last because its setter writes to the sprite created just
        /// above.
        /// </summary>
        public Pickup(Vector2 tempVector)
        {
            this.pointSpawn = tempVector;
            this.pCurrentLife = LifeState.Invisible;
            this.elapsedRespawnTime = 0.0;
            this.sprite = new Sprite(new Rectangle((int)tempVector.X, (int)tempVector.Y, 64, 64), new Rectangle(0, 0, 128, 128),512, 256);
            this.type = pickupType.healthUp;
        }

        public override void Reset()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// On the server, the setter broadcasts on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public override LifeState currentLife
        {
            set
            {
                // The timer resets only on a real change into Invisible, so assigning Invisible
                // again does not restart a countdown already under way.
                if (this.pCurrentLife != value)
                {
                    if (value == LifeState.Invisible) { this.elapsedRespawnTime = 0; }
                }
                this.pCurrentLife = value;
                if (Main.theGame.boolIsServer) { Main.theGame.broadcastPacket(Packets.pickupPosition.Encode(this), MooNet.NetworkObject.MooChannel.Unreliable); }
            }
            get
            {
                return this.pCurrentLife;
            }
        }
        

        /// <summary>
        /// Storing a type also selects the matching sprite animation; there is no default case, so
        /// a value outside the enum keeps the previous animation.
        /// </summary>
        public pickupType type
        {
            set
            {
                this.pType = value;
                switch (value)
                {
                    case pickupType.healthUp:
                        this.sprite.currentAnimation = Sprite.Animations.weaponHealth;
                        break;
                    case pickupType.ammoFreezer:
                        this.sprite.currentAnimation = Sprite.Animations.weaponFreeze;
                        break;
                    case pickupType.ammoUZI:
                        this.sprite.currentAnimation = Sprite.Animations.weaponUZI;
                        break;
                    case pickupType.ammoRocket:
                        this.sprite.currentAnimation = Sprite.Animations.weaponRocket;
                        break;
                    case pickupType.ammoGrenade:
                        this.sprite.currentAnimation = Sprite.Animations.weaponGrenade;
                        break;
                    case pickupType.ammoMine:
                        this.sprite.currentAnimation = Sprite.Animations.weaponMine;
                        break;
                    case pickupType.ammoTranq:
                        this.sprite.currentAnimation = Sprite.Animations.weaponTranq;
                        break;
                    case pickupType.ammoMooHole:
                        this.sprite.currentAnimation = Sprite.Animations.weaponMooHole;
                        break;
                    case pickupType.ammoFire:
                        this.sprite.currentAnimation = Sprite.Animations.weaponFire;
                        break;
                }
            }
            get
            {
                return this.pType;
            }
        }

        /// <summary>
        /// Broadcasts every pickup's current state over the unreliable channel; unlike the
        /// currentLife setter, it does not check boolIsServer itself.
        /// </summary>
        public static void sendAllPickups()
        {
            lock (pickups)
            {
                foreach (KeyValuePair<Vector2, Pickup> kvp in pickups)
                {
                    Main.theGame.broadcastPacket(Packets.pickupPosition.Encode(kvp.Value), MooNet.NetworkObject.MooChannel.Unreliable);

                }
            }

        }

        /// <summary>
        /// The type is assigned before currentLife, so the packet that the currentLife setter
        /// encodes and broadcasts is built after the new type is in place.
        /// </summary>
        public void spawn()
        {
            this.type = (pickupType)Main.randomizer.Next(9);
            this.currentLife = LifeState.Active;
        }

        /// <summary>
        /// Creates and registers a pickup at an unknown position instead of throwing, so callers
        /// always get an entry back.
        /// </summary>
        public static Pickup getPickup(Vector2 tempV)
        {
            lock (pickups)
            {
                if (!pickups.ContainsKey(tempV))
                {
                    pickups.Add(tempV, new Pickup(tempV));
                }

                return pickups[tempV];
            }
        }

        /// <summary>
        /// Visits every registered pickup, but Draw paints only the ones that are currently active.
        /// </summary>
        public static void DrawAll(SpriteBatch theSpriteBatch, double elapsed)
        {
            lock (pickups)
            {
                foreach (KeyValuePair<Vector2, Pickup> kvp in pickups)
                {
                    kvp.Value.Draw(theSpriteBatch, elapsed);
                }
            }
        }

        /// <summary>
        /// Clients never run pickup logic; they see pickup state only through the broadcasts sent
        /// from the currentLife setter and sendAllPickups.
        /// </summary>
        public static void UpdateAll(double elapsed)
        {
            //Only the server deals with items
            if (Main.theGame.boolIsServer)
            {
                lock (pickups)
                {
                    foreach (KeyValuePair<Vector2, Pickup> kvp in pickups)
                    {
                        kvp.Value.Update(elapsed);
                    }
                }
            }
        }
        
        public override void Draw(SpriteBatch theSpriteBatch, double elapsed)
        {
            if (this.currentLife == LifeState.Active)
            {
                theSpriteBatch.Draw(Main.textureWeapons, this.sprite.Destination, this.sprite.Source, Color.White);
            }
        }

        /// <summary>
        /// Example: with an elapsed value of 0.5 per call, the timer reaches 30.5 on the 61st
        /// invisible call, which is the first total greater than 30, and spawn runs. Because spawn
        /// makes the pickup active, the second block runs in the same call, so a player already
        /// standing on the spot collects it at once.
        /// </summary>
        public override void Update(double elapsed)
        {
            //Process respawning
            if (this.currentLife == LifeState.Invisible)
            {
                this.elapsedRespawnTime += elapsed;
                if (this.elapsedRespawnTime > 30)
                {
                    spawn();
                }
            }

            //Process an active pickup
            if (this.currentLife == LifeState.Active)
            {
                //Process interaction with players
                lock (Program.lockPlayers)
                {
                    foreach (KeyValuePair<int, Player> kvp in MooGame.playerDictionary)
                    {
                        // Only players who are active, on fire or taking damage can collect a
                        // pickup; players in any other life state pass over it.
                        if (kvp.Value.currentLife == LifeState.Active || kvp.Value.currentLife == LifeState.OnFire || kvp.Value.currentLife == LifeState.TakingDamage)
                        {
                            //Check this pickup against each player
                            if(kvp.Value.sprite.hitBox.Intersects(this.sprite.hitBox))
                            {
                                // In the Hippietitis game type, players on the infected team
                                // cannot collect pickups; in every other game type, any
                                // overlapping eligible player can.
                                if ((Main.theGame.gameType != MooSettings.GameTypes.Hippietitis) || (kvp.Value.team != MooSettings.Team.Hippie_Infected))
                                {
                                    this.doEffect(kvp.Value);
                                    // Stops after the first collector in dictionary order, so a
                                    // single pickup never applies its effect to two players.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The effect goes to tempPlayer, then the pickup turns invisible, which restarts its
        /// respawn timer and, on the server, broadcasts that it is gone.
        /// </summary>
        public void doEffect(Player tempPlayer)
        {

            string message = "";

            //Apply to the player who hits the pickup
            switch (this.type)
            {
                case pickupType.healthUp:
                    message = "Delicious Turkey Dinner!";
                    // Example: a life of 100 plus 75 gives 175, which the check below lowers to
                    // the cap of 150.
                    tempPlayer.lifeMeter += 75;
                    if (tempPlayer.lifeMeter > 150)
                    {
                        tempPlayer.lifeMeter = 150;
                    }
                    break;
                case pickupType.ammoFreezer:
                    message = tempPlayer.weapons[(int)MooSettings.WeaponTypes.Freezer].name;
                    tempPlayer.weapons[(int)MooSettings.WeaponTypes.Freezer].ammo += tempPlayer.weapons[(int)MooSettings.WeaponTypes.Freezer].pickupAmmo;
                    // Each ammo case also switches the player to that weapon, so picking up ammo
                    // changes the weapon in hand.
                    tempPlayer.currentWeapon = (int)MooSettings.WeaponTypes.Freezer;
                    break;
                case pickupType.ammoRocket:
                    message = tempPlayer.weapons[(int)MooSettings.WeaponTypes.Rocket].name;
                    tempPlayer.weapons[(int)MooSettings.WeaponTypes.Rocket].ammo += tempPlayer.weapons[(int)MooSettings.WeaponTypes.Rocket].pickupAmmo;
                    tempPlayer.currentWeapon = (int)MooSettings.WeaponTypes.Rocket;
                    break;
                case pickupType.ammoGrenade:
                    message = tempPlayer.weapons[(int)MooSettings.WeaponTypes.Grenade].name;
                    tempPlayer.weapons[(int)MooSettings.WeaponTypes.Grenade].ammo += tempPlayer.weapons[(int)MooSettings.WeaponTypes.Grenade].pickupAmmo;
                    tempPlayer.currentWeapon = (int)MooSettings.WeaponTypes.Grenade;
                    break;
                case pickupType.ammoMine:
                    message = tempPlayer.weapons[(int)MooSettings.WeaponTypes.Mine].name;
                    tempPlayer.weapons[(int)MooSettings.WeaponTypes.Mine].ammo += tempPlayer.weapons[(int)MooSettings.WeaponTypes.Mine].pickupAmmo;
                    tempPlayer.currentWeapon = (int)MooSettings.WeaponTypes.Mine;
                    break;
                case pickupType.ammoUZI:
                    message = tempPlayer.weapons[(int)MooSettings.WeaponTypes.UZI].name;
                    tempPlayer.weapons[(int)MooSettings.WeaponTypes.UZI].ammo += tempPlayer.weapons[(int)MooSettings.WeaponTypes.UZI].pickupAmmo;
                    tempPlayer.currentWeapon = (int)MooSettings.WeaponTypes.UZI;
                    break;
                case pickupType.ammoTranq:
                    message = tempPlayer.weapons[(int)MooSettings.WeaponTypes.Tranquillaizer].name;
                    tempPlayer.weapons[(int)MooSettings.WeaponTypes.Tranquillaizer].ammo += tempPlayer.weapons[(int)MooSettings.WeaponTypes.Tranquillaizer].pickupAmmo;
                    tempPlayer.currentWeapon = (int)MooSettings.WeaponTypes.Tranquillaizer;
                    break;
                case pickupType.ammoMooHole:
                    message = tempPlayer.weapons[(int)MooSettings.WeaponTypes.MooHole].name;
                    // MooHole and Fire set the ammo to pickupAmmo instead of adding it, so
                    // collecting these twice does not stack.
                    tempPlayer.weapons[(int)MooSettings.WeaponTypes.MooHole].ammo = tempPlayer.weapons[(int)MooSettings.WeaponTypes.MooHole].pickupAmmo;
                    tempPlayer.currentWeapon = (int)MooSettings.WeaponTypes.MooHole;
                    break;
                case pickupType.ammoFire:
                    message = tempPlayer.weapons[(int)MooSettings.WeaponTypes.Fire].name;
                    tempPlayer.weapons[(int)MooSettings.WeaponTypes.Fire].ammo = tempPlayer.weapons[(int)MooSettings.WeaponTypes.Fire].pickupAmmo;
                    tempPlayer.currentWeapon = (int)MooSettings.WeaponTypes.Fire;
                    break;
            }

            //Remove this pickup
            this.currentLife = LifeState.Invisible;

            // The pickup sound and the floating text use the pickup's position and are created
            // only on the server; the text is drawn in the collecting player's colour.
            if (Main.theGame.boolIsServer)
            {
                //Play the pickup sound at the target
                MooEffect.AddSynchronized((int)this.sprite.Position.X, (int)this.sprite.Position.Y, MooEffect.Types.sound, "ItemPickup", Color.White);

                //Create some nice effect text over the target
                MooEffect.AddSynchronized((int)this.sprite.Position.X, (int)this.sprite.Position.Y, MooEffect.Types.textSmall, message, tempPlayer.color);
            }
        }

        public override void doHurt(double damageAmount, int attackerID, string messageIfDead, LifeState tempState, MooSettings.killType tempKillType)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
