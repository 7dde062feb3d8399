/*
 * Wraps XNA packet reading and writing for the game's network messages. Every instance shares one
 * static PacketReader and one static PacketWriter, so an instance only adds the sending gamer
 * (owner) on top of that shared buffer state. Senders fill the writer through the Write overloads,
 * and MooSession transmits whatever it holds; MooSession.ReadMessage loads each received packet
 * into the reader before handing a MooMessage to the game. A packet type travels as one byte
 * through WriteMooType and ReadType, and every other read must mirror the matching write in type
 * and order.
 */
using System;
using MooXna.MooNet;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace MooXna.MooNet
{
    public class MooMessage
    {
        /// <summary>
        /// Gamer a received message came from; it stays null for instances made by the
        /// parameterless constructor, and SenderGamertag and AverageTime then throw
        /// NullReferenceException.
        /// </summary>
        public NetworkGamer owner;
        /// <summary>
        /// Shared by all instances: receiving a new packet into it replaces what any earlier
        /// MooMessage was reading.
        /// </summary>
        public static PacketReader pReader = new PacketReader();
        /// <summary>
        /// Shared by all instances, so Write calls on any MooMessage append to the same bytes that
        /// MooSession's send methods transmit.
        /// </summary>
        public static PacketWriter pWriter = new PacketWriter();

        /// <summary>
        /// Maps a channel to an XNA delivery option by its kind only: Unreliable gives None, the
        /// UnreliableInOrder values give InOrder, ReliableUnordered gives Reliable, and everything
        /// else falls to ReliableInOrder.
        /// </summary>
        public static SendDataOptions getPriority(NetworkObject.MooChannel tempType)
        {
            switch (tempType)
            {
                case NetworkObject.MooChannel.Unreliable:
                    return SendDataOptions.None;
                // The number after InOrder makes no difference here; all fifteen of these channels
                // return the same InOrder option.
                case NetworkObject.MooChannel.UnreliableInOrder1:
                    return SendDataOptions.InOrder;
                case NetworkObject.MooChannel.UnreliableInOrder2:
                    return SendDataOptions.InOrder;
                case NetworkObject.MooChannel.UnreliableInOrder3:
                    return SendDataOptions.InOrder;
                case NetworkObject.MooChannel.UnreliableInOrder4:
                    return SendDataOptions.InOrder;
                case NetworkObject.MooChannel.UnreliableInOrder5:
                    return SendDataOptions.InOrder;
                case NetworkObject.MooChannel.UnreliableInOrder6:
                    return SendDataOptions.InOrder;
                case NetworkObject.MooChannel.UnreliableInOrder7:
                    return SendDataOptions.InOrder;
                case NetworkObject.MooChannel.UnreliableInOrder8:
                    return SendDataOptions.InOrder;
                case NetworkObject.MooChannel.UnreliableInOrder9:
                    return SendDataOptions.InOrder;
                case NetworkObject.MooChannel.UnreliableInOrder10:
                    return SendDataOptions.InOrder;
                case NetworkObject.MooChannel.UnreliableInOrder11:
                    return SendDataOptions.InOrder;
                case NetworkObject.MooChannel.UnreliableInOrder12:
                    return SendDataOptions.InOrder;
                case NetworkObject.MooChannel.UnreliableInOrder13:
                    return SendDataOptions.InOrder;
                case NetworkObject.MooChannel.UnreliableInOrder14:
                    return SendDataOptions.InOrder;
                case NetworkObject.MooChannel.UnreliableInOrder15:
                    return SendDataOptions.InOrder;
                case NetworkObject.MooChannel.ReliableUnordered:
                    return SendDataOptions.Reliable;
                // Covers ReliableInOrder1 to ReliableInOrder15 and any value outside the enum; for
                // example ReliableInOrder7 reaches here and returns ReliableInOrder.
                default:
                    return SendDataOptions.ReliableInOrder;
            }
        }

        /// <summary>
        /// Leaves owner null, so this form carries no sender information.
        /// </summary>
        public MooMessage()
        {
            pWriter.Flush();
        }

        /// <summary>
        /// MooSession.ReadMessage builds one of these per remote packet with the gamer that
        /// ReceiveData reported, and the shared reader holds that gamer's packet until the next
        /// receive.
        /// </summary>
        public MooMessage(NetworkGamer inputGamer)
        {
            owner = inputGamer;
        }

        public string SenderGamertag
        {
            get
            {
                return owner.Gamertag;
            }
        }

        public int AverageTime
        {
            get
            {
                // Truncates toward zero to whole milliseconds, so a round trip of 45.8 ms gives
                // 45.
                return (int)owner.RoundtripTime.TotalMilliseconds;
            }
        }

        /// <summary>
        /// Returns false and leaves owner unchanged when the other message has no owner; otherwise
        /// it takes that owner and returns true.
        /// </summary>
        public bool copyOwnerFrom(MooMessage tempMessage)
        {
            if (tempMessage.content != null)
            {
                owner = tempMessage.content;
                return true;
            }
            else
            {
                return false;
            }
        }

        public NetworkGamer content
        {
            get
            {
                return owner;
            }
        }

        /// <summary>
        /// Reports the shared reader, which means the most recently received packet and not
        /// anything stored in this instance.
        /// </summary>
        public int Length
        {
            get
            {
                return pReader.Length;
            }
        }

        public int Position
        {
            get
            {
                return pReader.Position;
            }
        }

        public byte ReadByte()
        {
            return pReader.ReadByte();
        }

        public string ReadString()
        {
            return pReader.ReadString();
        }

        public int ReadInt()
        {
            return pReader.ReadInt32();
        }

        /// <summary>
        /// Consumes two bytes and widens the short to int; it pairs with Write(short), not
        /// Write(int).
        /// </summary>
        public int ReadInt16()
        {
            return pReader.ReadInt16();
        }

        public bool ReadBoolean()
        {
            return pReader.ReadBoolean();
        }

        public float ReadSingle()
        {
            return pReader.ReadSingle();
        }

        /// <summary>
        /// Reads two bytes as the packed half-precision value, which pairs with Write(HalfSingle).
        /// </summary>
        public HalfSingle ReadHalfSingle()
        {
            HalfSingle half = new HalfSingle();
            half.PackedValue = pReader.ReadUInt16();
            return half;
        }

        /// <summary>
        /// Reads four bytes as the packed pair of halves, which pairs with Write(HalfVector2).
        /// </summary>
        public HalfVector2 ReadHalfVector2()
        {
            HalfVector2 halfVector = new HalfVector2();
            halfVector.PackedValue = pReader.ReadUInt32();
            return halfVector;
        }

        /// <summary>
        /// Rewinds and then skips the first byte, the one ReadType consumes, so the next read
        /// starts just after the packet type.
        /// </summary>
        public void ResetReadPointer()
        {
            pReader.Position = 0;
            pReader.ReadByte();
            return;
        }

        /// <summary>
        /// Rewinds fully, so the next ReadType returns the packet type again.
        /// </summary>
        public void ResetReadPointerNoBump()
        {
            pReader.Position = 0;
            return;
        }

        public Packets.PacketType ReadType()
        {
            // Consumes exactly one byte, so only type values from 0 to 255 can come back.
            return (Packets.PacketType)Convert.ToInt32(pReader.ReadByte());
        }

        public void WriteMooType(Packets.PacketType tempType)
        {
            // Convert.ToByte throws OverflowException when the enum's value lies outside 0 to 255,
            // so every packet type has to fit in the one byte that ReadType reads back.
            this.Write(Convert.ToByte(tempType));
        }

        public void Write(byte tempItem)
        {
            pWriter.Write(tempItem);
        }

        public void Write(HalfVector2 tempItem)
        {
            // Writes the 32-bit packed value, four bytes in total.
            pWriter.Write(tempItem.PackedValue);
        }
        public void Write(HalfSingle tempItem)
        {
            pWriter.Write(tempItem.PackedValue);
        }

        public void Write(int tempItem)
        {
            // Four bytes; the receiver must use ReadInt for this value.
            pWriter.Write(tempItem);
        }

        public void Write(ushort tempItem)
        {
            pWriter.Write(tempItem);
        }

        /// <summary>
        /// Two bytes; the receiver must use ReadInt16 for this value.
        /// </summary>
        public void Write(short tempItem)
        {
            pWriter.Write(tempItem);
        }

        public void Write(float tempItem)
        {
            pWriter.Write(tempItem);
        }

        public void Write(uint tempItem)
        {
            pWriter.Write(tempItem);
        }

        public void Write(string tempItem)
        {
            // BinaryWriter writes a length prefix ahead of the characters, and ReadString relies
            // on that prefix.
            pWriter.Write(tempItem);
        }

        public void Write(bool tempItem)
        {
            pWriter.Write(tempItem);
        }

        
    }
}
