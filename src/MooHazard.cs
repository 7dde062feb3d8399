/*
 * Keeps a static, id-keyed registry of map hazards. The keyless add creates a hazard under the
 * next free id, and getHazard finds or creates one under a given id through the id-taking add.
 * Both adds prune the registry so at most two hazards of a type remain, which lets
 * destinationHazard return a hazard's single partner. On the server, UpdateAll drives each hazard
 * through its life states: touching an active hazard makes it Invisible, and after its countdown
 * it becomes Active again. Life changes and keyless adds on the server send hazardPosition packets
 * over the unreliable channel.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MooXna
{
    public class MooHazard : MooEntity
    {
       
        public int hazardID;
        public int ownerid;
        /// <summary>
        /// The order of the members matters: the hazard packet sends the type as an int.
        /// </summary>
        public enum hazardType { explosiveBarrel, mooHole }
        hazardType pType;
        /// <summary>
        /// Accumulates elapsed while Invisible; reset to 0 on entering Invisible and compared
        /// against 30.0 in Update.
        /// </summary>
        public double elapsedRespawnTime;
        public Microsoft.Xna.Framework.Vector2 pointSpawn;
        /// <summary>
        /// Last id handed out by the keyless add; it only grows and is shared by every hazard type.
        /// </summary>
        private static int incrementingKey = 0;
        /// <summary>
        /// Shared registry; Clear, both adds, sendAllHazards, getHazard, DrawAll and UpdateAll lock
        /// on this dictionary itself.
        /// </summary>
        public static Dictionary<int, MooHazard> hazards = new Dictionary<int, MooHazard>();
        public hazardType type
        {
            get { return pType; }
            set
            {
                // Choosing the animation here keeps sprite and type in step for every assignment,
                // including the constructor's and spawn's.
                switch (value)
                {
                    case hazardType.explosiveBarrel:
                        sprite.currentAnimation = Sprite.Animations.weaponMine;
                        break;
                    case hazardType.mooHole:
                        sprite.currentAnimation = Sprite.Animations.hazardMooHole;
                        break;
                }
                pType = value;
            }
        }

        public static void Clear()
        {
            lock (hazards)
            {
                hazards.Clear();
            }
        }

        public static void add(Microsoft.Xna.Framework.Vector2 tempV, hazardType tempType, int ownerID, Sprite.Directions tempDir)
        {
            lock (hazards)
            {
                // Bumped once, then again while the key is taken, so ids already inserted by the
                // id-taking add are skipped; with 5 and 6 present and incrementingKey at 4, the
                // new hazard gets 7.
                incrementingKey += 1;
                while (hazards.ContainsKey(incrementingKey))
                {
                    incrementingKey += 1;
                    
                }
                hazards.Add(incrementingKey, new MooHazard(incrementingKey, tempV, tempType, ownerID,tempDir));
                List<int> keyList = new List<int>();
                foreach (KeyValuePair<int, MooHazard> kvp in hazards)
                {
                    if (kvp.Value.type == tempType)
                        keyList.Add(kvp.Key);

                    if (Main.theGame.boolIsServer)
                    {
                        
                        // This covers every hazard of every type and runs inside the scan, before
                        // pruning, so hazards about to be removed are sent as well.
                        Main.theGame.broadcastPacket(Packets.hazardPosition.Encode(kvp.Value), MooNet.NetworkObject.MooChannel.Unreliable);
                    }
                }

                // A descending sort plus two RemoveAt(0) calls spare the two largest ids of this
                // type and delete the rest; ids 3, 7 and a new 9 leave 7 and 9.
                keyList.Sort(delegate(int p1, int p2) { return p2.CompareTo(p1); });

                if (keyList.Count > 0)
                    keyList.RemoveAt(0);
                if (keyList.Count > 0)
                    keyList.RemoveAt(0);

                for (int i = 0, j = keyList.Count; i < j; i++)
                    hazards.Remove(keyList[i]);
            }
        }
        /// <summary>
        /// Keeps only the largest existing id of this type, then adds the new hazard, so the type
        /// ends with at most two. Dictionary.Add throws if tempID is still present after pruning,
        /// which getHazard avoids by checking exists first.
        /// </summary>
        public static void add(int tempID, Microsoft.Xna.Framework.Vector2 tempV, hazardType tempType, int ownerID, Sprite.Directions tempDir)
        {
            lock (hazards)
            {

                List<int> keyList = new List<int>();
                foreach (KeyValuePair<int, MooHazard> kvp in hazards)
                {
                    if (kvp.Value.type == tempType)
                        keyList.Add(kvp.Key);
                }

                keyList.Sort(delegate(int p1, int p2) { return p2.CompareTo(p1); });

                if (keyList.Count > 0)
                    keyList.RemoveAt(0);

                for (int i = 0, j = keyList.Count; i < j; i++)
                    hazards.Remove(keyList[i]);
                hazards.Add(tempID, new MooHazard(tempID, tempV, tempType, ownerID,tempDir));
            }
        }
        public static bool exists(int id)
        {
            return hazards.ContainsKey(id);
        }
        /// <summary>
        /// Scales tile coordinates by Level.tileWidth and tileHeight, so tile (3, 2) becomes
        /// (3·tileWidth, 2·tileHeight). It returns the first hazard whose sprite.Position equals
        /// that point exactly, matches the type and has a partner, or null.
        /// </summary>
        public static MooHazard tileCovered(Microsoft.Xna.Framework.Vector2 tempV, hazardType tempType)
        {
            Microsoft.Xna.Framework.Vector2 thatPoint = new Vector2(tempV.X * Level.tileWidth, tempV.Y * Level.tileHeight);

            foreach (KeyValuePair<int, MooHazard> kvp in hazards)
            {
                if (kvp.Value.sprite.Position == thatPoint)
                {
                    if ((kvp.Value.destinationHazard != null) && (kvp.Value.type == tempType))
                    {
                        return kvp.Value;

                    }
                }

            }
            return null;
        }
        /// <summary>
        /// Returns the first other hazard of the same type in dictionary order; with add pruning
        /// each type to two, that is the one partner, and null when this hazard is alone of its
        /// type.
        /// </summary>
        public MooHazard destinationHazard
        {
            get
            {
                foreach (KeyValuePair<int, MooHazard> kvp in hazards)
                {
                    if (kvp.Value.type == this.type)
                    {
                        if (kvp.Key != this.hazardID)
                        {
                            return kvp.Value;
                        }
                    }
                }
                return null;
            }
        }
        public MooHazard(int tempID, Microsoft.Xna.Framework.Vector2 tempVector, hazardType tempType, int townerID, Sprite.Directions tempDir)
        {
            ownerid = townerID;
            hazardID = tempID;
            pointSpawn = tempVector;
            // Written through the field, not the property, so constructing a hazard neither
            // broadcasts nor resets elapsedRespawnTime.
            pCurrentLife = LifeState.Active;
            elapsedRespawnTime = 0;
            // Placed at tile coordinates times tile size with a 64 by 64 size, drawn from a 128 by
            // 128 source region.
            sprite = new Sprite(new Microsoft.Xna.Framework.Rectangle((int)tempVector.X * Level.tileWidth, (int)tempVector.Y * Level.tileHeight, 64, 64), new Rectangle(0, 0, 128, 128),512,256);

            sprite.Direction = tempDir;
            // Assigned last because the type setter writes sprite.currentAnimation, which needs
            // the sprite created above.
            type = tempType;
        }

        public override void Reset()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public override LifeState currentLife
        {
            get
            {
                return pCurrentLife;
            }
            set
            {
                // The countdown restarts only on a real change into Invisible, so setting
                // Invisible twice does not restart it.
                if (pCurrentLife != value)
                {
                    if (value == LifeState.Invisible)
                    {
                        elapsedRespawnTime = 0;
                    }
                }
                pCurrentLife = value;
                // Every life change set on the server is broadcast.
                if (Main.theGame.boolIsServer)
                {
                    Main.theGame.broadcastPacket(Packets.hazardPosition.Encode(this), MooNet.NetworkObject.MooChannel.Unreliable);
                }
            }
        }

        public static void sendAllHazards()
        {
            lock (hazards)
            {
                foreach (KeyValuePair<int, MooHazard> kvp in hazards)
                {
                    Main.theGame.broadcastPacket(Packets.hazardPosition.Encode(kvp.Value), MooNet.NetworkObject.MooChannel.Unreliable);
                }
            }
        }

        public void spawn()
        {
            // A respawned hazard keeps its type, so its pair still finds its partner.
            this.type = pType;
            // Going through the property makes the server broadcast the reappearance.
            currentLife = LifeState.Active;
        }
        /// <summary>
        /// Find-or-create by id; the nested lock taken inside add is allowed because a C# lock is
        /// reentrant on the same thread.
        /// </summary>
        public static MooHazard getHazard(int tempID, Microsoft.Xna.Framework.Vector2 tempv, hazardType temptype, int owner, Sprite.Directions tempDir)
        {
            lock (hazards)
            {
                if (!exists(tempID))
                {
                    add(tempID, tempv, temptype, owner, tempDir);
                }
                return hazards[tempID];
            }
        }

        public static void DrawAll(SpriteBatch theSpriteBatch, double elapsed)
        {
            lock (hazards)
            {
                foreach (KeyValuePair<int, MooHazard> kvp in hazards)
                {
                    kvp.Value.Draw(theSpriteBatch, elapsed);
                }
            }
        }
        public static void UpdateAll(double elapsed)
        {
            // Clients never run Update here, so their hazards change only through other code.
            if (Main.theGame.boolIsServer)
            {
                lock (hazards)
                {
                    foreach (KeyValuePair<int, MooHazard> kvp in hazards)
                    {
                        kvp.Value.Update(elapsed);
                    }
                }
            }
        }
        public override void Draw(SpriteBatch theSpriteBatch, double elapsed)
        {
            // Rotation in radians by facing: Down a half turn, Right a quarter, Left three
            // quarters, any other direction 0.
            float newAngle = 0;
            if (sprite.Direction == Sprite.Directions.Down)
            {
                newAngle = (float)Math.PI;
            }
            else if (sprite.Direction == Sprite.Directions.Right)
            {
                newAngle = (float)Math.PI / 2;
            }
            else if (sprite.Direction == Sprite.Directions.Left)
            {
                newAngle = (float)Math.PI * 3 / 2;
            }
            // Invisible hazards are not drawn, which is how a triggered hazard disappears until it
            // respawns.
            if (currentLife == LifeState.Active)
            {
                theSpriteBatch.Draw(Main.textureWeapons, this.sprite.DestinationRotate, this.sprite.Source, Color.White, newAngle, this.sprite.PointRotate, SpriteEffects.None, 0);
            }
        }

        public override void Update(double elapsed)
        {

            // With elapsed 0.5 per call, the total passes 30.0 on the 61st call and spawn makes
            // the hazard Active; the Active block below then runs in that same call, so a player
            // already overlapping triggers it at once.
            if (currentLife == LifeState.Invisible)
            {
                elapsedRespawnTime += elapsed;
                if (elapsedRespawnTime > 30.0)
                {
                    spawn();
                }
            }

            if (currentLife == LifeState.Active)
            {

                // The life check is made once before this loop, so every overlapping active player
                // calls doEffect; two players on the hazard set Invisible twice and send two
                // broadcasts.
                lock (Program.lockPlayers)
                {
                    foreach (KeyValuePair<int, Player> kvp in MooGame.playerDictionary)
                    {

                        if (kvp.Value.currentLife == LifeState.Active)
                        {
                            if (kvp.Value.sprite.hitBox.Intersects(this.sprite.hitBox))
                            {
                                // In Hippietitis, players on the Hippie_Infected team pass through
                                // without triggering; in every other game type all active players
                                // trigger.
                                if (Main.theGame.gameType != MooSettings.GameTypes.Hippietitis || kvp.Value.team != MooSettings.Team.Hippie_Infected)
                                {


                                    doEffect(kvp.Value);
                                }
                            }
                        }
                    }
                }

            }

        }

        /// <summary>
        /// The hazard only hides itself; setting Invisible through the property starts the respawn
        /// countdown and broadcasts on the server.
        /// </summary>
        public void doEffect(Player tempPlayer)
        {
            currentLife = LifeState.Invisible;
            
        }
        public override void doHurt(double damageAmount, int attackerID, string messageIfDead, LifeState tempState, MooSettings.killType tempKillType)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
