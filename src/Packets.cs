/*
 * Defines the game's network messages and how each one is written to and read from a MooMessage.
 * Each nested class pairs a static Encode with a reader. Encode writes the type tag through
 * WriteMooType and then the fields in a fixed order. The reader calls ResetReadPointer and reads
 * the same fields back in that order. Some readers change game state at once in a static Bind;
 * others first cache the fields, from a constructor or from update, and later copy them into the
 * shared player dictionary, vehicle list, level or game state in BindFromCache. Writing holds
 * Program.lockWritePackets, reading holds Program.lockReadPackets, and most changes to players
 * hold Program.lockPlayers.
 */
namespace MooXna
{
   using MooNet;
   using System;
   using System.Collections.Generic;
   using Microsoft.Xna.Framework;
   using Microsoft.Xna.Framework.Graphics;
   using Microsoft.Xna.Framework.Graphics.PackedVector;
   using Microsoft.Xna.Framework.GamerServices;

   public static class Packets
   {
      /// <summary>
      /// Slot for one cached packet waiting to be applied; bindAll applies whatever is stored here
      /// and then empties the slot.
      /// </summary>
      public static PacketBase currentPacket = null;
      /// <summary>
      /// Checks an index that arrived over the network before it is used on a collection. A null
      /// collection, a negative index or an index equal to or above Count gives false; for example
      /// index 3 on a three-element array fails, and index 2 passes.
      /// </summary>
      private static bool IsValidIndex(System.Collections.ICollection items, int index)
      {
         return items != null && index >= 0 && index < items.Count;
      }
      /// <summary>
      /// Applies the pending packet and then drops it, so a second call without a new packet does
      /// nothing. Calling it when the slot is already empty is a no-op.
      /// </summary>
      public static void bindAll()
      {
         if (currentPacket != null)
            currentPacket.BindFromCache();
         currentPacket = null;
      }
      /// <summary>
      /// The numeric value of each member is the packet's wire ID, counted from zero in declaration
      /// order. For example ping is 0, pong is 1 and playerInfo is 28. Inserting, removing or
      /// reordering members changes the IDs of every later member, so peers would disagree. The
      /// legacy members keep their positions so the later numbers stay the same.
      /// </summary>
      public enum PacketType : int
      {
         ping,
         pong,
         serverInfo,
         serverState,
         removePlayer,
         handshakeInit,
         handshakeAck,
         playerControls,
         chatMessageBroadcast,
         specialEffect_LEGACY1_6,
         gameMessageBroadcast,
         playerInfo_LEGACY1_6,
         playerPosition_LEGACY1_6,
         playerStatus_LEGACY1_6,
         vehiclePosition_LEGACY1_6,
         pickupPosition,
         vehicleStatus_LEGACY1_6,
         bulletBroadcast,
         teamScore,
         hazardPosition,
         playerVibrate,
         playerStat,
         positionBump,
         requestServerInfo,
         invalidPacket,
         playerPreferences_LEGACY1_6,
         problemHandshake,
         playerPreferences,
         playerInfo,
         playerPosition,
         playerStatus,
         vehiclePosition,
         vehicleStatus,
         specialEffect,
         specialEffectMoving
      }

      /// <summary>
      /// Base for packets that are read once into a new object and applied later. Both methods do
      /// nothing by default. No subclass here overrides update; the ones with constructors override
      /// BindFromCache, and the others use static Bind methods instead.
      /// </summary>
      public abstract class PacketBase
      {
         public virtual void update(MooMessage tempPacket)
         {
         }
         public virtual void BindFromCache()
         {
         }
      }
      /// <summary>
      /// Base for reusable packet objects whose cached fields are refreshed by update and applied
      /// by BindFromCache. It does not derive from PacketBase, so these objects cannot be stored in
      /// currentPacket. Subclasses call the base methods after their own work, so hasData changes
      /// only after the fields have been read or applied.
      /// </summary>
      public abstract class InstancePacket
      {
         /// <summary>
         /// True from the moment update has read a message until BindFromCache has applied it.
         /// </summary>
         public bool hasData = false;
         public virtual void update(MooMessage tempPacket)
         {
            hasData = true;
         }
         public virtual void BindFromCache()
         {
            hasData = false;
         }
      }

      /// <summary>
      /// Full server snapshot. The constructor applies the level, game state, game type, next
      /// player ID and minimum player count at once, and keeps the list of player IDs.
      /// BindFromCache uses that list to drop players the server no longer has.
      /// </summary>
      public class serverInfo : PacketBase
      {
         /// <summary>
         /// Static, so all instances share it, and each construction replaces it with the newest
         /// list. BindFromCache therefore prunes against the most recently received snapshot.
         /// </summary>
         private static List<int> allIDs;
         public serverInfo(MooMessage tempPacket)
         {
            lock (Program.lockReadPackets)
            {
               tempPacket.ResetReadPointer();
               string thePalleteName = tempPacket.ReadString();
               string theMapName = tempPacket.ReadString();
               // The level is rebuilt only when the game state changes. A second serverInfo in the
               // same state keeps the current Level, even if it carries different palette or map
               // names.
               Main.MooGameState newState = (Main.MooGameState)tempPacket.ReadInt();
               if (Main.currentGameState != newState)
               {
                  Main.theGame.currentLevel = new Level(thePalleteName, theMapName);
               }
               Main.currentGameState = newState;
               Main.theGame.gameType = (MooSettings.GameTypes)tempPacket.ReadInt();
               Main.theGame.nextPlayerID = tempPacket.ReadInt();
               MooSettings.numMinimumPlayers = tempPacket.ReadInt();

               // A count comes first and is followed by that many IDs, the same layout Encode
               // writes. For example, a count of 2 followed by 5 and 9 gives allIDs = [5, 9].
               int num = tempPacket.ReadInt();
               allIDs = new List<int>();
               for (int i = 0; i < num; i++)
               {
                  allIDs.Add(tempPacket.ReadInt());
               }
            }
         }
         /// <summary>
         /// Removes every player that is not a LocalHuman and is missing from allIDs. Local human
         /// players stay even if the server's list leaves them out. The IDs are collected first and
         /// removed afterwards, because removing entries while a foreach walks a Dictionary throws
         /// InvalidOperationException. For example, with server IDs [0, 2] and players 0 (local), 1
         /// and 2 (remote), only player 1 is removed.
         /// </summary>
         public override void BindFromCache()
         {
            List<int> allremovablePlayers = new List<int>();
            // Set before lockPlayers is taken, and this method does not set it back to false.
            Program.boolChangingPlayers = true;
            lock (Program.lockPlayers)
            {
               foreach (var player in MooGame.playerDictionary)
               {
                  if (player.Value.playerType != MooSettings.PlayerTypes.LocalHuman && !allIDs.Contains(player.Key))
                  {
                     allremovablePlayers.Add(player.Value.playerID);
                  }
               }
               if (allremovablePlayers.Count > 0)
               {
                  for (int i = 0; i < allremovablePlayers.Count; i++)
                  {
                     MooGame.playerDictionary.Remove(allremovablePlayers[i]);
                  }
               }
            }
         }
         /// <summary>
         /// Copies the player IDs under lockPlayers first and writes the message under
         /// lockWritePackets afterwards, so the two locks are never held at the same time. If the
         /// first copy throws, a debug message is set and the copy is tried once more from an empty
         /// list. An exception from the second try reaches the caller. The field order must stay in
         /// step with the serverInfo constructor.
         /// </summary>
         public static MooMessage Encode()
         {
            List<int> tempPlayerIDS;
            try
            {
               tempPlayerIDS = new List<int>();
               // This lock covers only the foreach statement that follows it.
               lock (Program.lockPlayers)
               foreach (var temp in MooGame.playerDictionary.Keys)
                  tempPlayerIDS.Add(temp);
            }
            catch
            {
               Program.debugMessage = "Error copying players to serverinfo (First time)";
               tempPlayerIDS = new List<int>();
               lock (Program.lockPlayers)
               foreach (var temp in MooGame.playerDictionary.Keys)
                  tempPlayerIDS.Add(temp);
            }
            lock (Program.lockWritePackets)
            {
               MooMessage messageToSend = new MooMessage();
               messageToSend.WriteMooType(PacketType.serverInfo);
               messageToSend.Write(Main.theGame.currentLevel.palleteName);
               messageToSend.Write(Main.theGame.currentLevel.mapName);
               messageToSend.Write((int)Main.currentGameState);
               messageToSend.Write((int)Main.theGame.gameType);
               messageToSend.Write(Main.theGame.nextPlayerID);
               messageToSend.Write(MooSettings.numMinimumPlayers);

               messageToSend.Write(tempPlayerIDS.Count);
               foreach (var temp in tempPlayerIDS)
                  messageToSend.Write(temp);

               return messageToSend;
            }
         }
      }
      /// <summary>
      /// Carries only the type tag and has no fields, so no reader is needed.
      /// </summary>
      public class requestServerInfo : PacketBase
      {
         public static MooMessage Encode()
         {
            lock (Program.lockWritePackets)
            {
               MooMessage messageToSend = new MooMessage();
               messageToSend.WriteMooType(PacketType.requestServerInfo);
               return messageToSend;
            }
         }
      }
      /// <summary>
      /// Only the server answers. It marks its online visibility as confirmed and broadcasts a
      /// reply on the unreliable channel. The reply body is just the pong type number, written as a
      /// single byte through Convert.ToByte. On a client this does nothing.
      /// </summary>
      public class ping : PacketBase
      {
         public static void Bind(MooMessage tempPacket)
         {
            lock (Program.lockWritePackets)
            {
               if (Main.theGame.boolIsServer)
               {
                  MooGame.statusOnlineVisibility = "Confirmed";
                  MooMessage messageToSend = new MooMessage();
                  messageToSend.Write(Convert.ToByte((int)PacketType.pong));
                  Main.theGame.broadcastPacket(messageToSend, NetworkObject.MooChannel.Unreliable);
               }
            }
         }
      }
      public class serverState : PacketBase
      {
         /// <summary>
         /// Applies the server's game state, game type, round timer flag and new-round delay as
         /// soon as the message is read, without caching.
         /// </summary>
         public static void Bind(MooMessage tempPacket)
         {
            lock (Program.lockReadPackets)
            {
               tempPacket.ResetReadPointer();
               Main.MooGameState newState = (Main.MooGameState)tempPacket.ReadInt();
               Main.theGame.gameType = (MooSettings.GameTypes)tempPacket.ReadInt();
               // A new Level is built only on the change into inGame. In every other case the two
               // name strings are still read and discarded, so the read pointer reaches the timer
               // flag and the delay that follow. For example, inGame to inGame keeps the current
               // level, and gameMenu to inGame loads the named one.
               if (Main.currentGameState != Main.MooGameState.inGame && newState == Main.MooGameState.inGame)
               {
                  Main.currentGameState = newState;
                  // C# evaluates arguments from left to right, so the first ReadString gives the
                  // palette name and the second gives the map name, the order Encode writes them
                  // in.
                  Main.theGame.currentLevel = new Level(tempPacket.ReadString(),tempPacket.ReadString());
               }
               else
               {
                  Main.currentGameState = newState;
                  tempPacket.ReadString();
                  tempPacket.ReadString();
               }
               Main.theGame.boolTimerStarted = tempPacket.ReadBoolean();
               // The delay is sent as a single through Convert.ToSingle, so only float precision
               // arrives, whatever type delayNewRound has.
               Main.theGame.delayNewRound = tempPacket.ReadSingle();
            }
         }
         public static MooMessage Encode()
         {
            lock (Program.lockWritePackets)
            {
               MooMessage messageToSend = new MooMessage();
               messageToSend.WriteMooType(PacketType.serverState);
               messageToSend.Write((int)Main.currentGameState);
               messageToSend.Write((int)Main.theGame.gameType);
               messageToSend.Write(Main.theGame.currentLevel.palleteName);
               messageToSend.Write(Main.theGame.currentLevel.mapName);
               messageToSend.Write(Main.theGame.boolTimerStarted);
               messageToSend.Write(Convert.ToSingle(Main.theGame.delayNewRound));
               return messageToSend;
            }
         }
      }
      public class playerStat : PacketBase
      {
         /// <summary>
         /// Writes the player ID as an int, the stat type as a byte and the value narrowed from
         /// double to float. The constructor reads these back in the same order.
         /// </summary>
         public static MooMessage Encode(int playerid, MooSettings.StatType tempStatType, double value)
         {
            lock (Program.lockWritePackets)
            {
               MooMessage messageToSend = new MooMessage();
               messageToSend.WriteMooType(PacketType.playerStat);
               messageToSend.Write(playerid);
               // Convert.ToByte throws OverflowException for a stat type number above 255 or below
               // 0.
               messageToSend.Write(Convert.ToByte((int)tempStatType));
               messageToSend.Write((float)value);
               return messageToSend;
            }
         }
         private int playerid;
         private MooSettings.StatType tempStatType;
         /// <summary>
         /// Stored as a double but filled from a single, so it carries only float precision.
         /// </summary>
         private double value;
         public playerStat(MooMessage tempPacket)
         {
            lock (Program.lockReadPackets)
            {
               tempPacket.ResetReadPointer();
               playerid = tempPacket.ReadInt();
               tempStatType = (MooSettings.StatType)Convert.ToInt32(tempPacket.ReadByte());
               value = tempPacket.ReadSingle();
            }
         }
         /// <summary>
         /// Adds the value only on the console where the player is a local human using
         /// MooSettings.MainController; every other recipient ignores it. The value is added to the
         /// stored stat, not written over it: 10 plus a received 2.5 gives 12.5, and receiving the
         /// same packet twice adds it twice.
         /// </summary>
         public override void BindFromCache()
         {
            lock (Program.lockPlayers)
            {
               if (MooGame.playerDictionary.ContainsKey(playerid) && MooGame.playerDictionary[playerid].playerType == MooSettings.PlayerTypes.LocalHuman && MooGame.playerDictionary[playerid].playerIndex == MooSettings.MainController)
               {
                  MooSettings.Stat.stats[(int)tempStatType].value += value;
               }
            }
         }
      }
      public class handshakeInit : PacketBase
      {
         private string gamertag;
         private string remoteEndpoint;
         private int controllerIndex;
         private bool gender;
         private string localhost;
         private MooSettings.PlayerModels playerModel;
         private MooSettings.PerkTypes playerPerk;
         private int level;
         /// <summary>
         /// The incoming message is kept so the problemHandshake reply can be sent back to the
         /// console that sent this handshake.
         /// </summary>
         private MooMessage tempMessage;
         private int minorVersion;
         /// <summary>
         /// cloneid is used both as the controller slot, cast to PlayerIndex for SignedInGamers,
         /// and as the index into MooProfiles. The fields are written as: minor build number, that
         /// controller's gamertag, the local host gamertag, cloneid, the gender flag, model, perk
         /// and rank. The constructor reads them back in this order.
         /// </summary>
         public static MooMessage Encode(int cloneid)
         {
            lock (Program.lockWritePackets)
            {
               MooMessage messageToSend = new MooMessage();
               messageToSend.WriteMooType(PacketType.handshakeInit);
               messageToSend.Write(MooSettings.buildMinor);
               messageToSend.Write(SignedInGamer.SignedInGamers[(PlayerIndex)cloneid].Gamertag);
               messageToSend.Write(MooSettings.localhost.Gamertag);
               messageToSend.Write(cloneid);
               messageToSend.Write(MooSettings.boolIsMale);
               messageToSend.Write((int)MooSettings.MooProfiles[cloneid].playerModel);
               messageToSend.Write(MooSettings.MooProfiles[cloneid].playerPerk);
               messageToSend.Write(MooSettings.Stat.playerRank);
               return messageToSend;
            }
         }
         /// <summary>
         /// Reads the fields in Encode's order. remoteEndpoint comes from the message's
         /// SenderGamertag rather than from the body.
         /// </summary>
         public handshakeInit(MooMessage tempPacket)
         {
            lock (Program.lockReadPackets)
            {
               tempPacket.ResetReadPointer();
               this.minorVersion = tempPacket.ReadInt();
               this.gamertag = tempPacket.ReadString();
               this.localhost = tempPacket.ReadString();
               this.controllerIndex = tempPacket.ReadInt();
               this.gender = tempPacket.ReadBoolean();
               this.playerModel = (MooSettings.PlayerModels)tempPacket.ReadInt();
               this.playerPerk = (MooSettings.PerkTypes)tempPacket.ReadInt();
               this.level = tempPacket.ReadInt();
               this.remoteEndpoint = tempPacket.SenderGamertag;
               this.tempMessage = tempPacket;
            }
         }
         /// <summary>
         /// Runs on the receiving host. A minor build number that differs from the local one is
         /// fatal: no player is added, and the sender gets a fatal problemHandshake. When the
         /// versions match, a new RemotePlayer is added unless one with the same localhost and
         /// controller index already exists. A successful join is announced to everyone and written
         /// to the local console.
         /// </summary>
         public override void BindFromCache()
         {
            string handshakeMessage = "";
            bool shouldContinue = true;
            bool isFatal = false;
            if (this.minorVersion != MooSettings.buildMinor)
            {
               shouldContinue = false;
               isFatal = true;
            }
            lock (Program.lockPlayers)
            {
               if (!isFatal)
               {
                  // Moves nextPlayerID past IDs that are already taken. For example, with IDs 0, 1
                  // and 2 in use and nextPlayerID at 1, the loop stops at 3.
                  while (MooGame.playerDictionary.ContainsKey(Main.theGame.nextPlayerID))
                  {
                     Main.theGame.nextPlayerID += 1;
                  }
                  bool boolExists = false;
                  // A match needs both the same localhost string and the same controller index.
                  // Two controllers on one console therefore get separate players, while a
                  // repeated handshake from the same controller adds nothing.
                  foreach (var temp in MooGame.playerDictionary)
                  {
                     if (temp.Value.localhost == this.localhost && (int)temp.Value.playerIndex == this.controllerIndex)
                     {
                        boolExists = true;
                     }
                  }
                  if (!boolExists)
                  {
                     MooGame.playerDictionary.Add(Main.theGame.nextPlayerID, new RemotePlayer(Main.theGame.nextPlayerID, gamertag, controllerIndex));
                     MooGame.playerDictionary[Main.theGame.nextPlayerID].localhost = this.localhost;
                     MooGame.playerDictionary[Main.theGame.nextPlayerID].gender = this.gender;
                     MooGame.playerDictionary[Main.theGame.nextPlayerID].playerModel = this.playerModel;
                     MooGame.playerDictionary[Main.theGame.nextPlayerID].perk = this.playerPerk;
                     MooGame.playerDictionary[Main.theGame.nextPlayerID].playerLevel = this.level;

                     MooGame.playerDictionary[Main.theGame.nextPlayerID].remoteEndpoint = this.remoteEndpoint;
                     handshakeMessage = MooGame.playerDictionary[Main.theGame.nextPlayerID].name + " Connected!";
                     // Incremented after the add so the next handshake starts searching from an ID
                     // that is not yet known to be taken.
                     Main.theGame.nextPlayerID += 1;
                  }
               }
            }
            // The message is non-empty only when a player was just added, so version mismatches
            // and duplicates send no announcement.
            if (handshakeMessage.Length > 0)
            {
               Main.theGame.broadcastPacket(
                  Packets.gameMessageBroadcast.Encode(handshakeMessage,MooGame.GameMessage.MessageType.Status),
                  NetworkObject.MooChannel.Unreliable);
               MooGame.WriteInGameConsole(MooGame.GameMessage.MessageType.Status, handshakeMessage);
               // Sets the scene timer to its threshold, the same way the next line does for the
               // server update timer.
               Main.theGame.elapsedSceneUpdateMS = MooSettings.delaySceneRefresh;
               MooGame.elapsedServerUpdateMS = MooGame.loopRefreshThreshold; //Forces the sends on the next server update.
            }
            Program.debugMessage = "Handshake Recieved, sending Acknowlegement";
            // shouldContinue is cleared only by the version check, so a reply goes out only for a
            // version mismatch, and isFatal is always true at that point.
            if (!shouldContinue)
            {
               Main.theGame.sendPacketToClient(
                  Packets.problemHandshake.Encode(gamertag,isFatal),
                  this.tempMessage,
                  NetworkObject.MooChannel.Unreliable);
            }

         }
      }
      public class chatMessageBroadcast : PacketBase
      {
         /// <summary>
         /// Writes the sender's player ID and then the text; the constructor reads them in that
         /// order.
         /// </summary>
         public static MooMessage Encode(int playerID, string Message)
         {
            lock (Program.lockWritePackets)
            {
               MooMessage messageToSend = new MooMessage();
               messageToSend.WriteMooType(PacketType.chatMessageBroadcast);
               messageToSend.Write(playerID);
               messageToSend.Write(Message);
               return messageToSend;
            }
         }
         private int playerid;
         private string message;
         public chatMessageBroadcast(MooMessage tempPacket)
         {
            lock (Program.lockReadPackets)
            {
               tempPacket.ResetReadPointer();
               this.playerid = tempPacket.ReadInt();
               this.message = tempPacket.ReadString();
            }
         }
         /// <summary>
         /// Prints "name says: message" only when the sender's ID is in the local player
         /// dictionary. Chat from an unknown ID is dropped silently.
         /// </summary>
         public override void BindFromCache()
         {
            lock (Program.lockPlayers)
            {
               if (MooGame.playerDictionary.ContainsKey(playerid))
               {
                  MooGame.WriteInGameConsole(MooGame.GameMessage.MessageType.ChatMessage,
                     MooGame.playerDictionary[playerid].name + " says: " + message);
               }
            }
         }
      }

      public class problemHandshake : PacketBase
      {
         /// <summary>
         /// Writes the gamertag of the player being refused and whether the refusal is fatal.
         /// </summary>
         public static MooMessage Encode(string playerGamerTag, bool fatal)
         {
            lock (Program.lockWritePackets)
            {
               MooMessage messageToSend = new MooMessage();
               messageToSend.WriteMooType(PacketType.problemHandshake);
               messageToSend.Write(playerGamerTag);
               messageToSend.Write(fatal);
               return messageToSend;
            }
         }
         private bool isfatal;
         private string playername;
         public problemHandshake(MooMessage tempPacket)
         {
            lock (Program.lockReadPackets)
            {
               tempPacket.ResetReadPointer();
               this.playername = tempPacket.ReadString();
               this.isfatal = tempPacket.ReadBoolean();
            }
         }
         /// <summary>
         /// Every console that receives this compares the gamertag with its own signed-in gamers,
         /// and only a console with a match reacts. boolIsSet makes the version error pop up at
         /// most once. When the refusal is fatal, the pause menu is closed, the state returns to
         /// the game menu and the network thread is stopped. With no match, nothing happens.
         /// </summary>
         public override void BindFromCache()
         {
            bool boolIsSet = false;
            foreach (SignedInGamer tempPlayer in MooSettings.SignedInGamers())
            {
               //Match
               if (tempPlayer.Gamertag == playername && !boolIsSet)
               {
                  Main.MooMenu.popError
                     ("Your version of AMMO incompatible with this host.\nPlease make sure you have the latest version of\nthe game.",false,false);
                  if (isfatal)
                  {
                     Main.boolPauseMenu = false;
                     Main.currentGameState = Main.MooGameState.gameMenu;
                     Main.theGame.killThread("Intentional");
                  }
                  boolIsSet = true;
               }
            }
         }
      }
      public class teamScore : PacketBase
      {
         /// <summary>
         /// The score is read from Main.theGame.teamScore inside the write lock, and the message is
         /// returned after the lock is released.
         /// </summary>
         public static MooMessage Encode(int teamID)
         {
            MooMessage messageToSend;
            lock (Program.lockWritePackets)
            {
               messageToSend = new MooMessage();
               messageToSend.WriteMooType(PacketType.teamScore);
               messageToSend.Write(teamID);
               messageToSend.Write(Main.theGame.teamScore[teamID]);
            }
            return messageToSend;
         }
         /// <summary>
         /// Both integers are read before the index check, and a team index outside the teamScore
         /// collection is ignored. For example, team 5 with two teams changes nothing.
         /// </summary>
         public static void Bind(MooMessage tempPacket)
         {
            lock(Program.lockReadPackets)
            {
               tempPacket.ResetReadPointer();
               int tempTeam = tempPacket.ReadInt();
               int tempScore = tempPacket.ReadInt();
               if (IsValidIndex(Main.theGame.teamScore, tempTeam))
                  Main.theGame.teamScore[tempTeam] = tempScore;
            }
         }
      }
      public class bulletBroadcast : PacketBase
      {
         /// <summary>
         /// The direction is written as one byte, so Sprite.Directions values must fit in 0 to 255.
         /// </summary>
         public static MooMessage Encode(int playerID, int weaponID, float xPos, float yPos, float tempAngle,Sprite.Directions tempDir)
         {
            lock (Program.lockWritePackets)
            {
               MooMessage messageToSend = new MooMessage();
               messageToSend.WriteMooType(PacketType.bulletBroadcast);
               messageToSend.Write(playerID);
               messageToSend.Write(weaponID);
               messageToSend.Write(xPos);
               messageToSend.Write(yPos);
               messageToSend.Write(tempAngle);
               messageToSend.Write(Convert.ToByte((int)tempDir));
               return messageToSend;
            }
         }
         private float xPos;
         private float yPos;
         private float angle;
         private int playerid;
         private int weaponid;
         private Sprite.Directions tempdir;
         public bulletBroadcast(MooMessage tempPacket)
         {
            lock (Program.lockReadPackets)
            {
               tempPacket.ResetReadPointer();
               this.playerid = tempPacket.ReadInt();
               this.weaponid = tempPacket.ReadInt();
               this.xPos = tempPacket.ReadSingle();
               this.yPos = tempPacket.ReadSingle();
               this.angle = tempPacket.ReadSingle();
               this.tempdir = (Sprite.Directions)Convert.ToInt32(tempPacket.ReadByte());
            }
         }
         /// <summary>
         /// A bullet is spawned only when the player exists locally and weaponid is a valid index
         /// into that player's weapons. Bad or stale IDs are dropped without error. The weapon ID
         /// is passed to newBullet as well as used to pick the weapon.
         /// </summary>
         public override void BindFromCache()
         {
            lock (Program.lockPlayers)
            {
               if (MooGame.playerDictionary.ContainsKey(playerid) &&
                  IsValidIndex(MooGame.playerDictionary[playerid].weapons, this.weaponid))
               {
                  MooGame.playerDictionary[playerid].weapons[this.weaponid].newBullet(
                     xPos, yPos, angle, tempdir, this.weaponid
                  );
               }
            }
         }
      }
      public class specialEffect : PacketBase
      {
         /// <summary>
         /// Writes the position as full ints, the effect type, the text and the color as three
         /// separate R, G and B bytes.
         /// </summary>
         public static MooMessage Encode(int x, int y, int effectType, string tempMessage, Color tempColor)
         {
            lock (Program.lockWritePackets)
            {
               MooMessage messageToSend = new MooMessage();
               messageToSend.WriteMooType(PacketType.specialEffect);
               messageToSend.Write(x);
               messageToSend.Write(y);
               messageToSend.Write(effectType);
               messageToSend.Write(tempMessage);
               messageToSend.Write(tempColor.R);
               messageToSend.Write(tempColor.G);
               messageToSend.Write(tempColor.B);
               return messageToSend;

            }
         }
         /// <summary>
         /// Applies the effect as soon as it is read. Arguments are evaluated from left to right,
         /// so the reads inside the call happen in the order Encode wrote the fields: x, y, type,
         /// text, R, G, B.
         /// </summary>
         public static void Bind(MooMessage tempPacket)
         {
            lock (Program.lockReadPackets)
            {
               tempPacket.ResetReadPointer();
               MooEffect.AddSynchronized(
                  tempPacket.ReadInt(),
                  tempPacket.ReadInt(),
                  (MooEffect.Types)tempPacket.ReadInt(),
                  tempPacket.ReadString(),
                  new Color(tempPacket.ReadByte(), tempPacket.ReadByte(), tempPacket.ReadByte())
               );
            }
         }
      }
      public class specialEffectMoving : PacketBase
      {
         /// <summary>
         /// Packs the position and the velocity into HalfVector2 values of 16-bit floats, which
         /// halves their size but rounds large values. Above 2048 a half float can only hold even
         /// numbers, so an x of 2049 arrives as 2048. The player ID goes last as a full int.
         /// </summary>
         public static MooMessage Encode(int x, int y, int effectType, string tempMessage, Color tempColor, float vx, float vy, int playerid)
         {
            lock (Program.lockWritePackets)
            {
               MooMessage messageToSend = new MooMessage();
               messageToSend.WriteMooType(PacketType.specialEffectMoving);
               messageToSend.Write(new HalfVector2(x, y));
               messageToSend.Write(effectType);
               messageToSend.Write(tempMessage);
               messageToSend.Write(tempColor.R);
               messageToSend.Write(tempColor.G);
               messageToSend.Write(tempColor.B);
               messageToSend.Write(new HalfVector2(vx, vy));
               messageToSend.Write(playerid);
               return messageToSend;

            }
         }
         /// <summary>
         /// Every field is read into a local first, in Encode's order, before the effect is
         /// created. The position is truncated back to int with a cast, while the velocity stays
         /// float.
         /// </summary>
         public static void Bind(MooMessage tempPacket)
         {
            lock (Program.lockReadPackets)
            {
               tempPacket.ResetReadPointer();
               HalfVector2 tempHV = tempPacket.ReadHalfVector2();
               MooEffect.Types tempType = (MooEffect.Types)tempPacket.ReadInt();
               string tempMessage = tempPacket.ReadString();
               Color tempColor = new Color(tempPacket.ReadByte(), tempPacket.ReadByte(), tempPacket.ReadByte());
               HalfVector2 tempVelocity = tempPacket.ReadHalfVector2();
               int tempPlayerid = tempPacket.ReadInt();

               MooEffect.AddSynchronized(
                  (int)tempHV.ToVector2().X,
                  (int)tempHV.ToVector2().Y,
                  tempType,
                  tempMessage,
                  tempColor,
                  tempVelocity.ToVector2().X,
                  tempVelocity.ToVector2().Y,
                  tempPlayerid
               );
            }
         }
      }
      public class gameMessageBroadcast : PacketBase
      {
         /// <summary>
         /// Writes the message type as an int and then the text. handshakeInit uses this to
         /// announce players who join.
         /// </summary>
         public static MooMessage Encode(string Message, MooGame.GameMessage.MessageType tempType)
         {
            lock (Program.lockWritePackets)
            {
               MooMessage messageToSend = new MooMessage();
               messageToSend.WriteMooType(PacketType.gameMessageBroadcast);
               messageToSend.Write((int)tempType);
               messageToSend.Write(Message);
               return messageToSend;

            }
         }
         /// <summary>
         /// Writes the text straight to the in-game console with the type it was sent with; no
         /// player lookup is involved.
         /// </summary>
         public static void Bind(MooMessage tempPacket)
         {
            lock (Program.lockReadPackets)
            {
               tempPacket.ResetReadPointer();
               MooGame.GameMessage.MessageType typeOfMessage = (MooGame.GameMessage.MessageType)tempPacket.ReadInt();
               string message = tempPacket.ReadString();

               MooGame.WriteInGameConsole(typeOfMessage, message);

            }
         }
      }
      public class playerPreferences : PacketBase
      {
         /// <summary>
         /// playerid must be a key in playerDictionary, otherwise the indexer throws
         /// KeyNotFoundException. The model and perk come from that player's entry, but the rank
         /// comes from the local MooSettings.Stat.playerRank whichever player is named.
         /// </summary>
         public static MooMessage Encode(int playerid)
         {
            lock (Program.lockWritePackets)
            {
               MooMessage messageToSend = new MooMessage();
               messageToSend.WriteMooType(PacketType.playerPreferences);
               messageToSend.Write(playerid);
               messageToSend.Write((int)MooGame.playerDictionary[playerid].playerModel);
               messageToSend.Write((int)MooGame.playerDictionary[playerid].perk);
               messageToSend.Write(MooSettings.Stat.playerRank);
               return messageToSend;
            }
         }
         private int playerid;
         private MooSettings.PlayerModels playerModel;
         private MooSettings.PerkTypes playerPerk;
         private int level;
         public playerPreferences(MooMessage tempPacket)
         {
            lock (Program.lockReadPackets)
            {
               tempPacket.ResetReadPointer();
               this.playerid = tempPacket.ReadInt();
               this.playerModel = (MooSettings.PlayerModels)tempPacket.ReadInt();
               this.playerPerk = (MooSettings.PerkTypes)tempPacket.ReadInt();
               this.level = tempPacket.ReadInt();
            }
         }
         /// <summary>
         /// Only updates a player that already exists locally; preferences for an unknown ID are
         /// dropped.
         /// </summary>
         public override void BindFromCache()
         {
            lock (Program.lockPlayers)
            {
               if (MooGame.playerDictionary.ContainsKey(playerid))
               {
                  MooGame.playerDictionary[playerid].playerModel = this.playerModel;
                  MooGame.playerDictionary[playerid].perk = this.playerPerk;
                  MooGame.playerDictionary[playerid].playerLevel = this.level;
               }
            }
         }
      }
      public class playerInfo : PacketBase
      {
         /// <summary>
         /// Holds one player's fields exactly as read from the message, until BindFromCache copies
         /// them into the dictionary.
         /// </summary>
         private class miniInfo
         {
            public int playerid;
            public bool isBot;
            public string name;
            public string localhost;
            public byte r,g,b;
            public byte level;
            public byte playerIndex;
            public MooSettings.PlayerModels playerModel;
            public MooSettings.PerkTypes playerPerk;
         }
         /// <summary>
         /// Static and shared by all instances. Each construction clears it before filling it, and
         /// BindFromCache clears it when done, so only the most recently read player list is ever
         /// applied.
         /// </summary>
         private static List<miniInfo> allInfo = new List<miniInfo>();
         /// <summary>
         /// Each player record is followed by a flag that says whether another record follows. It
         /// is true until the last record: with 3 players the flags are true, true, false. The
         /// index, model, perk and level are sent as single bytes, so Convert.ToByte throws
         /// OverflowException for values above 255, such as a level of 300.
         /// </summary>
         public static MooMessage Encode()
         {
            MooMessage messageToSend = new MooMessage();
            messageToSend.WriteMooType(PacketType.playerInfo);
            Program.debugMessage = "Sent Playerinfos";
            int playersWritten = 0;
            lock (Program.lockWritePackets)
            {
               foreach (var pInfo in MooGame.playerDictionary)
               {
                  playersWritten++;
                  messageToSend.Write(pInfo.Key);
                  messageToSend.Write(pInfo.Value.playerType == MooSettings.PlayerTypes.Bot);
                  messageToSend.Write(pInfo.Value.name);
                  messageToSend.Write(pInfo.Value.localhost);
                  messageToSend.Write(Convert.ToByte(pInfo.Value.playerIndex));
                  messageToSend.Write(Convert.ToByte(pInfo.Value.playerModel));
                  messageToSend.Write(Convert.ToByte(pInfo.Value.perk));
                  messageToSend.Write(Convert.ToByte(pInfo.Value.playerLevel));
                  messageToSend.Write(pInfo.Value.color.R);
                  messageToSend.Write(pInfo.Value.color.G);
                  messageToSend.Write(pInfo.Value.color.B);
                  messageToSend.Write(playersWritten < MooGame.playerDictionary.Count);
               }
               return messageToSend;
            }
         }
         /// <summary>
         /// The do-while reads one record before it checks the continuation flag, so it expects at
         /// least one record in the message. It stops after the record whose trailing flag is
         /// false.
         /// </summary>
         public playerInfo(MooMessage tempPacket)
         {
            lock (Program.lockReadPackets)
            {
               tempPacket.ResetReadPointer();
               allInfo.Clear();
               do
               {
                  miniInfo currentInfo = new miniInfo();
                  currentInfo.playerid = tempPacket.ReadInt();
                  currentInfo.isBot = tempPacket.ReadBoolean();
                  currentInfo.name = tempPacket.ReadString();
                  currentInfo.localhost = tempPacket.ReadString();
                  currentInfo.playerIndex = tempPacket.ReadByte();
                  currentInfo.playerModel = (MooSettings.PlayerModels)Convert.ToInt32(tempPacket.ReadByte());
                  currentInfo.playerPerk = (MooSettings.PerkTypes)Convert.ToInt32(tempPacket.ReadByte());
                  currentInfo.level = tempPacket.ReadByte();
                  currentInfo.r = tempPacket.ReadByte();
                  currentInfo.g = tempPacket.ReadByte();
                  currentInfo.b = tempPacket.ReadByte();
                  allInfo.Add(currentInfo);
               }
               while (tempPacket.ReadBoolean());
            }
         }
         /// <summary>
         /// A player ID that is not known yet creates a new entry. It becomes a BotPlayer for bots,
         /// a LocalPlayer when the name and slot match a signed-in gamer on this console, and a
         /// RemotePlayer otherwise. Entries that already exist keep their type. Then, for new and
         /// existing entries alike, the name, host, slot, model, perk, level and color are
         /// overwritten from the record.
         /// </summary>
         public override void BindFromCache()
         {
            lock (Program.lockPlayers)
            {
               foreach (miniInfo m in allInfo)
               {
                  if (!MooGame.playerDictionary.ContainsKey(m.playerid))
                  {
                     bool boolisLocalHumanPlayer = false;
                     // Checks the four controller slots, 0 to 3. A slot counts only when its
                     // profile has a control option other than None, a gamer is signed in there,
                     // the gamertag equals the record's name and the slot number equals the
                     // record's playerIndex.
                     for (int i = 0; i < 4; i++)
                     {
                        if (MooSettings.MooProfiles[i].MooControlIndex != MooSettings.ControllerOptions.None &&
                           SignedInGamer.SignedInGamers[(PlayerIndex)i] != null &&
                           SignedInGamer.SignedInGamers[(PlayerIndex)i].Gamertag == m.name && i == m.playerIndex)
                        {
                           boolisLocalHumanPlayer = true;
                        }
                     }
                     if (m.isBot)
                     {
                        MooGame.playerDictionary.Add(m.playerid, new BotPlayer(m.playerid));
                     }
                     else
                     {
                        if (boolisLocalHumanPlayer)
                        {
                           MooGame.playerDictionary.Add(m.playerid, new LocalPlayer(m.playerid, (PlayerIndex)m.playerIndex));
                           // The count goes up only when a LocalPlayer entry is created, not when
                           // an existing local entry is refreshed.
                           Main.theGame.numberOfLocalPlayers += 1;
                        }
                        else
                        {

                           MooGame.playerDictionary.Add(m.playerid, new RemotePlayer(m.playerid));
                        }
                     }
                  }
                  MooGame.playerDictionary[m.playerid].name = m.name;
                  MooGame.playerDictionary[m.playerid].localhost = m.localhost;
                  MooGame.playerDictionary[m.playerid].playerIndex = (PlayerIndex)m.playerIndex;
                  MooGame.playerDictionary[m.playerid].playerModel = m.playerModel;
                  MooGame.playerDictionary[m.playerid].perk = m.playerPerk;
                  MooGame.playerDictionary[m.playerid].playerLevel = m.level;
                  MooGame.playerDictionary[m.playerid].color = new Color(m.r,m.g,m.b);
               }
               allInfo.Clear();
            }
         }
      }

      public class playerVibrate : PacketBase
      {
         /// <summary>
         /// Writes the player ID, a magnitude byte that is compared against Main.VibrationPattern
         /// values, and the duration as a float.
         /// </summary>
         public static MooMessage Encode(int playerid, byte magnitude, float lengthOfTime)
         {
            lock (Program.lockWritePackets)
            {
               MooMessage messageToSend = new MooMessage();
               messageToSend.WriteMooType(PacketType.playerVibrate);
               messageToSend.Write(playerid);
               messageToSend.Write(magnitude);
               messageToSend.Write(lengthOfTime);
               return messageToSend;

            }
         }
         private int playerid;
         private byte magnitude;
         private float lengthOfTime;
         public playerVibrate(MooMessage tempPacket)
         {
            lock (Program.lockReadPackets)
            {
               tempPacket.ResetReadPointer();
               playerid = tempPacket.ReadInt();
               magnitude = tempPacket.ReadByte();
               lengthOfTime = tempPacket.ReadSingle();
            }
         }
         /// <summary>
         /// Sets one of three vibration timers on a known player. A magnitude equal to Low or
         /// Medium sets that timer, and any other value sets the High timer. For example, a
         /// magnitude matching neither pattern sets delayPlayerVibrateHigh.
         /// </summary>
         public override void BindFromCache()
         {
            lock (Program.lockPlayers)
            {
               if (MooGame.playerDictionary.ContainsKey(playerid))
               {
                  if (magnitude == (int)Main.VibrationPattern.Low)
                     MooGame.playerDictionary[playerid].delayPlayerVibrateLow = lengthOfTime;
                  else if (magnitude == (int)Main.VibrationPattern.Medium)
                     MooGame.playerDictionary[playerid].delayPlayerVibrateMedium = lengthOfTime;
                  else
                     MooGame.playerDictionary[playerid].delayPlayerVibrateHigh = lengthOfTime;
               }
            }
         }
      }
      #region PacketRevisions
      public class playerPosition : InstancePacket
      {
         /// <summary>
         /// Position, velocity and requested movement are each packed as a HalfVector2. Five input
         /// flags, the weapon byte and the action byte follow. The talk flag is added only when
         /// boolTrueXNA is false, so both peers must have the same setting or the reader's field
         /// positions no longer line up.
         /// </summary>
         public static MooMessage Encode(int playerid)
         {
            lock (Program.lockWritePackets)
            {
               MooMessage messageToSend = new MooMessage();
               messageToSend.WriteMooType(PacketType.playerPosition);
               messageToSend.Write(playerid);
               messageToSend.Write(new HalfVector2(
                  MooGame.playerDictionary[playerid].sprite.Position.X,
                  MooGame.playerDictionary[playerid].sprite.Position.Y));
               messageToSend.Write(new HalfVector2(
                  Convert.ToSingle(MooGame.playerDictionary[playerid].sprite.vX),
                  Convert.ToSingle(MooGame.playerDictionary[playerid].sprite.vY)));
               messageToSend.Write(new HalfVector2(
                  MooGame.playerDictionary[playerid].requestX,
                  MooGame.playerDictionary[playerid].requestY));

               messageToSend.Write(MooGame.playerDictionary[playerid].requestJump);
               messageToSend.Write(MooGame.playerDictionary[playerid].boolDuckCancel);
               messageToSend.Write(MooGame.playerDictionary[playerid].requestDuck);
               messageToSend.Write(MooGame.playerDictionary[playerid].requestShoot);
               messageToSend.Write(MooGame.playerDictionary[playerid].requestUse);
               messageToSend.Write(Convert.ToByte(MooGame.playerDictionary[playerid].currentWeapon));
               messageToSend.Write(Convert.ToByte((int)MooGame.playerDictionary[playerid].currentAction));
               if (!MooPlatforms.MooBaseConsolePrefs.boolTrueXNA)
                  messageToSend.Write(MooGame.playerDictionary[playerid].requestTalk);
               return messageToSend;
            }
         }
         private HalfVector2 localPos;
         private HalfVector2 localV;
         private HalfVector2 localReq;
         private bool requestJump;
         private bool requestDuck;
         private bool requestUse;
         private bool requestShoot;
         private bool requestTalk;
         private bool duckCancel;
         private int playerid;
         private int currentWeapon;
         private MooEntity.ActionStates currentAction;
         /// <summary>
         /// Reads the fields in Encode's order, including the same boolTrueXNA check for the talk
         /// flag, and then sets hasData through the base update.
         /// </summary>
         public override void update(MooMessage tempPacket)
         {
            lock (Program.lockReadPackets)
            {
               tempPacket.ResetReadPointer();
               playerid = tempPacket.ReadInt();
               localPos = tempPacket.ReadHalfVector2();
               localV = tempPacket.ReadHalfVector2();
               localReq = tempPacket.ReadHalfVector2();

               requestJump = tempPacket.ReadBoolean();
               duckCancel = tempPacket.ReadBoolean();
               requestDuck = tempPacket.ReadBoolean();
               requestShoot = tempPacket.ReadBoolean();
               requestUse = tempPacket.ReadBoolean();
               currentWeapon = Convert.ToInt32(tempPacket.ReadByte());
               currentAction = (MooEntity.ActionStates)Convert.ToInt32(tempPacket.ReadByte());
               if (!MooPlatforms.MooBaseConsolePrefs.boolTrueXNA)
                  requestTalk = tempPacket.ReadBoolean();
            }
            base.update(tempPacket);
         }
         /// <summary>
         /// Local human players are skipped, so their own input and position are never replaced by
         /// network copies. The new position is set first. If the player is invulnerable and
         /// detectPitForMove reports the hitbox after that move, the position goes back to the
         /// previous one. Because Vector2 is a struct, prevPosition is a separate copy taken before
         /// the move. Velocity, requests, weapon, action and the talk flag are then copied over.
         /// </summary>
         public override void BindFromCache()
         {
            lock (Program.lockPlayers)
            {
               if (MooGame.playerDictionary.ContainsKey(playerid) &&
                  MooGame.playerDictionary[playerid].playerType != MooSettings.PlayerTypes.LocalHuman)
               {
                  Vector2 prevPosition = MooGame.playerDictionary[playerid].sprite.Position;

                  MooGame.playerDictionary[playerid].sprite.Position.X = localPos.ToVector2().X;
                  MooGame.playerDictionary[playerid].sprite.Position.Y = localPos.ToVector2().Y;
                  if (MooGame.playerDictionary[playerid].currentLife == MooEntity.LifeState.Invulnerable &&
                     MooGame.playerDictionary[playerid].sprite.detectPitForMove(MooGame.playerDictionary[playerid].sprite.hitBox))
                  {
                     MooGame.playerDictionary[playerid].sprite.Position = prevPosition;
                  }
                  MooGame.playerDictionary[playerid].sprite.vX = localV.ToVector2().X;
                  MooGame.playerDictionary[playerid].sprite.vY = localV.ToVector2().Y;
                  MooGame.playerDictionary[playerid].requestX = localReq.ToVector2().X;
                  MooGame.playerDictionary[playerid].requestY = localReq.ToVector2().Y;

                  MooGame.playerDictionary[playerid].requestJump = requestJump;
                  MooGame.playerDictionary[playerid].boolDuckCancel = duckCancel;
                  MooGame.playerDictionary[playerid].requestDuck = requestDuck;
                  MooGame.playerDictionary[playerid].requestShoot = requestShoot;
                  MooGame.playerDictionary[playerid].requestUse = requestUse;
                  MooGame.playerDictionary[playerid].currentWeapon = currentWeapon;
                  MooGame.playerDictionary[playerid].currentAction = currentAction;
                  if (!MooPlatforms.MooBaseConsolePrefs.boolTrueXNA)
                     MooGame.playerDictionary[playerid].requestTalk = requestTalk;
               }
               //For Debugging
               else if (!MooGame.playerDictionary.ContainsKey(playerid))
               {
                  Program.debugMessage = String.Format("Player not found {0}", playerid);
               }
               // Runs whether the player was found or not, so hasData is cleared in every branch.
               base.BindFromCache();
            }
         }
      }
      public class playerStatus : InstancePacket
      {
         /// <summary>
         /// Ping is packed into a HalfSingle and the spawn point into a HalfVector2, both written
         /// as their packed values. Each weapon then gets a flag saying whether it has ammo,
         /// followed by the ammo as an Int16 only when that ammo is non-zero. For example, ammo [0,
         /// 12, 0] is written as false, true, 12, false. Convert.ToInt16 throws OverflowException
         /// for ammo above 32767.
         /// </summary>
         public static MooMessage Encode(int playerid)
         {
            lock (Program.lockWritePackets)
            {
               MooMessage messageToSend = new MooMessage();

               messageToSend.WriteMooType(PacketType.playerStatus);
               messageToSend.Write(playerid);
               messageToSend.Write(MooGame.playerDictionary[playerid].score);
               messageToSend.Write(Convert.ToByte(MooGame.playerDictionary[playerid].lifeMeter));
               messageToSend.Write(Convert.ToByte((int)MooGame.playerDictionary[playerid].currentLife));
               messageToSend.Write(Convert.ToByte((int)MooGame.playerDictionary[playerid].team));
               messageToSend.Write(new HalfSingle(MooGame.playerDictionary[playerid].ping).PackedValue);
               messageToSend.Write(new HalfVector2(MooGame.playerDictionary[playerid].spawnPoint.X, MooGame.playerDictionary[playerid].spawnPoint.Y).PackedValue);
               for (int i = 0; i < Weapon.numberOfWeapons; i++)
               {
                  messageToSend.Write(!(MooGame.playerDictionary[playerid].weapons[i].ammo == 0));
                  if (MooGame.playerDictionary[playerid].weapons[i].ammo != 0)
                     messageToSend.Write(Convert.ToInt16(MooGame.playerDictionary[playerid].weapons[i].ammo));
               }
               return messageToSend;
            }
         }

         /// <summary>
         /// Sized once to Weapon.numberOfWeapons and refilled in place on each update; a weapon
         /// sent without ammo is stored as 0.
         /// </summary>
         private int[] weaponAmmo = new int[Weapon.numberOfWeapons];
         private byte lifeMeter;
         private HalfSingle ping;
         private int playerid;
         private int score;
         private HalfVector2 spawnPoint;
         private MooEntity.LifeState currentLife;
         private MooSettings.Team team;
         public override void update(MooMessage tempPacket)
         {
            lock (Program.lockReadPackets)
            {
               tempPacket.ResetReadPointer();
               playerid = tempPacket.ReadInt();
               score = tempPacket.ReadInt();
               lifeMeter = tempPacket.ReadByte();
               currentLife = (MooEntity.LifeState)Convert.ToInt32(tempPacket.ReadByte());
               team = (MooSettings.Team)Convert.ToInt32(tempPacket.ReadByte());
               ping = tempPacket.ReadHalfSingle();
               spawnPoint = tempPacket.ReadHalfVector2();
               for (int i = 0; i < Weapon.numberOfWeapons; i++)
               {
                  if (!tempPacket.ReadBoolean())
                     weaponAmmo[i] = 0;
                  else
                     weaponAmmo[i] = tempPacket.ReadInt16();
               }
            }
            base.update(tempPacket);
         }
         /// <summary>
         /// An unknown player only clears hasData. For a known player, the life state before the
         /// update is saved, and then score, life meter, life state, team, ping and spawn point are
         /// overwritten. Local human players are updated too.
         /// </summary>
         public override void BindFromCache()
         {
            lock (Program.lockPlayers)
            {
               if (!MooGame.playerDictionary.ContainsKey(playerid))
               {
                  base.BindFromCache();
                  return;
               }
               MooEntity.LifeState previousState = MooGame.playerDictionary[playerid].currentLife;
               MooGame.playerDictionary[playerid].score = score;
               MooGame.playerDictionary[playerid].lifeMeter = lifeMeter;
               MooGame.playerDictionary[playerid].currentLife = currentLife;
               MooGame.playerDictionary[playerid].team = team;
               MooGame.playerDictionary[playerid].ping = ping.ToSingle();
               MooGame.playerDictionary[playerid].spawnPoint = this.spawnPoint.ToVector2();
               for (int i = 0; i < Weapon.numberOfWeapons; i++)
               {
                  // A weapon whose ammo goes up becomes the current weapon if the earlier state
                  // was neither Dead nor Alive, or if its index is 1. Later weapons in the loop
                  // win: if weapons 1 and 3 both gain ammo while the earlier state is another
                  // state, the result is 3, but while Alive it is 1.
                  if (weaponAmmo[i] > MooGame.playerDictionary[playerid].weapons[i].ammo)
                  {
                     if ((previousState != MooEntity.LifeState.Dead && previousState != MooEntity.LifeState.Alive) || i == 1)
                        MooGame.playerDictionary[playerid].currentWeapon = i;
                  }
                  MooGame.playerDictionary[playerid].weapons[i].ammo = weaponAmmo[i];
               }
               base.BindFromCache();
            }
         }
      }
      public class vehiclePosition : InstancePacket
      {
         /// <summary>
         /// The vehicle ID is sent as a byte, so IDs above 255 make Convert.ToByte throw. The
         /// vehicles list is locked while its fields are read.
         /// </summary>
         public static MooMessage Encode(int vehicleID)
         {
            lock (Program.lockWritePackets)
            {
               MooMessage messageToSend = new MooMessage();
               lock (MooGame.vehicles)
               {
                  Vehicle tempVehicle = (Vehicle)MooGame.vehicles[vehicleID];
                  messageToSend.WriteMooType(PacketType.vehiclePosition);
                  messageToSend.Write(Convert.ToByte(vehicleID));
                  messageToSend.Write(new HalfVector2(tempVehicle.sprite.Position.X, tempVehicle.sprite.Position.Y));
                  messageToSend.Write(new HalfVector2(
                     Convert.ToSingle(tempVehicle.sprite.vX),
                     Convert.ToSingle(tempVehicle.sprite.vY)));
                  messageToSend.Write(Convert.ToByte((int)tempVehicle.currentAction));
               }
               return messageToSend;
            }
         }
         private HalfVector2 localPos;
         private HalfVector2 localV;
         private int playerid;
         private int vehicleID;
         private MooEntity.ActionStates currentAction;
         public override void update(MooMessage tempPacket)
         {
            lock (Program.lockReadPackets)
            {
               tempPacket.ResetReadPointer();
               vehicleID = tempPacket.ReadByte();
               localPos = tempPacket.ReadHalfVector2();
               localV = tempPacket.ReadHalfVector2();
               currentAction = (MooEntity.ActionStates)Convert.ToInt32(tempPacket.ReadByte());
            }
            base.update(tempPacket);
         }
         /// <summary>
         /// Out-of-range vehicle IDs are ignored. The occupier is looked up on the local vehicle
         /// rather than taken from the message, and the update is applied unless that occupier is a
         /// known local human, so a vehicle driven on this console keeps its locally simulated
         /// motion. A vehicle with no known occupier is always updated.
         /// </summary>
         public override void BindFromCache()
         {
            if (vehicleID >= 0 && vehicleID < MooGame.vehicles.Count)
            {
               playerid = ((Vehicle)MooGame.vehicles[vehicleID]).occupierPlayerID;
               if (!MooGame.playerDictionary.ContainsKey(playerid) ||
                  MooGame.playerDictionary[playerid].playerType != MooSettings.PlayerTypes.LocalHuman)
               {
                  ((Vehicle)MooGame.vehicles[vehicleID]).sprite.Position.X = localPos.ToVector2().X;
                  ((Vehicle)MooGame.vehicles[vehicleID]).sprite.Position.Y = localPos.ToVector2().Y;
                  ((Vehicle)MooGame.vehicles[vehicleID]).sprite.vX = localV.ToVector2().X;
                  ((Vehicle)MooGame.vehicles[vehicleID]).sprite.vY = localV.ToVector2().Y;
                  ((Vehicle)MooGame.vehicles[vehicleID]).currentAction = currentAction;
               }
            }
            base.BindFromCache();
         }
      }
      public class vehicleStatus : InstancePacket
      {
         /// <summary>
         /// Writes the vehicle ID, life state and occupier ID as ints and the life meter as a
         /// float.
         /// </summary>
         public static MooMessage Encode(int vehicleID)
         {
            lock (Program.lockWritePackets)
            {
               MooMessage messageToSend = new MooMessage();
               Vehicle tempVehicle;
               lock (MooGame.vehicles)
               {
                  tempVehicle = (Vehicle)MooGame.vehicles[vehicleID];
                  messageToSend.WriteMooType(PacketType.vehicleStatus);
                  messageToSend.Write(vehicleID);
                  messageToSend.Write((int)tempVehicle.currentLife);
                  messageToSend.Write(tempVehicle.occupierPlayerID);
                  messageToSend.Write((float)tempVehicle.lifeMeter);
               }
               return messageToSend;
            }
         }
         private float lifeMeter;
         private int playerid;
         private int vehicleID;
         private MooEntity.LifeState currentLife;
         public override void update(MooMessage tempPacket)
         {
            lock (Program.lockReadPackets)
            {
               tempPacket.ResetReadPointer();
               vehicleID = tempPacket.ReadInt();
               currentLife = (MooEntity.LifeState)tempPacket.ReadInt();
               playerid = tempPacket.ReadInt();
               lifeMeter = tempPacket.ReadSingle();
            }
            base.update(tempPacket);
         }
         /// <summary>
         /// The life state and life meter are set whenever the ID is in range. The occupant changes
         /// only when the received ID differs from the current one.
         /// </summary>
         public override void BindFromCache()
         {
            if (vehicleID >= 0 && vehicleID < MooGame.vehicles.Count)
            {
               Vehicle myVehicle = (Vehicle)MooGame.vehicles[vehicleID];

               int tempPlayerID = playerid;
               //No matter what, set stuff.
               myVehicle.currentLife = currentLife;
               if (tempPlayerID != myVehicle.occupierPlayerID)
               {
                  // A received -1 with a known current occupier ejects them, and a received known
                  // player ID makes that player enter. Any other difference leaves the occupant as
                  // it is, such as an unknown ID, or -1 when the current occupier is not in the
                  // dictionary. For example, occupier 4 followed by a received -1 ejects player 4.
                  if (tempPlayerID == -1 &&
                     MooGame.playerDictionary.ContainsKey(myVehicle.occupierPlayerID))
                  {
                     myVehicle.Eject();
                  }
                  else if (MooGame.playerDictionary.ContainsKey(tempPlayerID))
                  {
                     myVehicle.Enter(MooGame.playerDictionary[tempPlayerID]);
                  }

               }

               myVehicle.lifeMeter = lifeMeter;
            }
            base.BindFromCache();
         }
      }
      #endregion

      #region closedpackets

      public class positionBump : InstancePacket
      {
         /// <summary>
         /// boolAbsolute chooses between replacing the velocity and adding to it on the receiving
         /// side.
         /// </summary>
         public static MooMessage Encode(int playerID, float vX, float vY, bool boolAbsolute)
         {
            lock (Program.lockWritePackets)
            {
               MooMessage messageToSend = new MooMessage();
               messageToSend.WriteMooType(PacketType.positionBump);
               messageToSend.Write(playerID);
               messageToSend.Write(vX);
               messageToSend.Write(vY);
               messageToSend.Write(boolAbsolute);
               return messageToSend;

            }
         }
         private float vX;
         private float vY;
         private bool boolAbsolute;
         private int playerid;
         public override void update(MooMessage tempPacket)
         {
            lock (Program.lockReadPackets)
            {
               tempPacket.ResetReadPointer();

               playerid = tempPacket.ReadInt();
               vX = tempPacket.ReadSingle();
               vY = tempPacket.ReadSingle();
               boolAbsolute = tempPacket.ReadBoolean();
            }
            base.update(tempPacket);
         }
         /// <summary>
         /// Acts only on the console where the player is a local human. An absolute bump replaces
         /// the velocity, and a relative one adds to it. For example, vX 3 with a bump of 2 becomes
         /// 2 when absolute and 5 when relative.
         /// </summary>
         public override void BindFromCache()
         {
            if (MooGame.playerDictionary.ContainsKey(playerid) &&
               MooGame.playerDictionary[playerid].playerType == MooSettings.PlayerTypes.LocalHuman)
            {
               if (boolAbsolute)
               {
                  MooGame.playerDictionary[playerid].sprite.vX = vX;
                  MooGame.playerDictionary[playerid].sprite.vY = vY;
               }
               else
               {
                  MooGame.playerDictionary[playerid].sprite.vX += vX;
                  MooGame.playerDictionary[playerid].sprite.vY += vY;
               }
            }
            base.BindFromCache();
         }
      }

      public class pickupPosition : PacketBase
      {
         /// <summary>
         /// Identifies the pickup by its spawn point, written as two floats, followed by its type
         /// and life state as ints.
         /// </summary>
         public static MooMessage Encode(Pickup tempPick)
         {
            lock (Program.lockWritePackets)
            {
               MooMessage messageToSend = new MooMessage();
               messageToSend.WriteMooType(PacketType.pickupPosition);
               messageToSend.Write(tempPick.pointSpawn.X);
               messageToSend.Write(tempPick.pointSpawn.Y);
               messageToSend.Write((int)tempPick.type);
               messageToSend.Write((int)tempPick.currentLife);
               return messageToSend;
            }
         }
         /// <summary>
         /// Finds the pickup through Pickup.getPickup using the spawn point; the X and Y reads run
         /// left to right, matching Encode. The type and life state from the message are then
         /// written onto it.
         /// </summary>
         public static void Bind(MooMessage tempPacket)
         {
            lock (Program.lockReadPackets)
            {
               tempPacket.ResetReadPointer();
               Pickup tempPickup = Pickup.getPickup(new Vector2(tempPacket.ReadSingle(), tempPacket.ReadSingle()));
               tempPickup.type = (Pickup.pickupType)tempPacket.ReadInt();
               tempPickup.currentLife = (MooEntity.LifeState)tempPacket.ReadInt();
            }
         }
      }

      public class hazardPosition : PacketBase
      {
         /// <summary>
         /// Writes the hazard ID, the spawn point as two floats, the type, the owner ID and the
         /// direction as a single byte.
         /// </summary>
         public static MooMessage Encode(MooHazard hazard)
         {
            lock (Program.lockWritePackets)
            {
               MooMessage messageToSend = new MooMessage();
               messageToSend.WriteMooType(PacketType.hazardPosition);
               messageToSend.Write(hazard.hazardID);
               messageToSend.Write(hazard.pointSpawn.X);
               messageToSend.Write(hazard.pointSpawn.Y);
               messageToSend.Write((int)hazard.type);
               messageToSend.Write(hazard.ownerid);
               messageToSend.Write(Convert.ToByte((int)hazard.sprite.Direction));
               return messageToSend;
            }
         }
         /// <summary>
         /// Reads every field into locals in Encode's order and then passes them all to
         /// MooHazard.getHazard at once.
         /// </summary>
         public static void Bind(MooMessage tempPacket)
         {
            lock (Program.lockReadPackets) 
            {
               tempPacket.ResetReadPointer();
               int tempID = tempPacket.ReadInt();
               Vector2 tempPoint = new Vector2(tempPacket.ReadSingle(), tempPacket.ReadSingle());
               MooHazard.hazardType newType = (MooHazard.hazardType)tempPacket.ReadInt();
               int newOwner = tempPacket.ReadInt();
               Sprite.Directions newDirection = (Sprite.Directions)Convert.ToInt32(tempPacket.ReadByte());

               MooHazard.getHazard(tempID, tempPoint, newType, newOwner, newDirection);
            }
         }
      }
      #endregion

   }
}
