/*
 * Declares the delivery channels that callers pass to MooSession's send methods;
 * MooMessage.getPriority turns each one into an XNA SendDataOptions value.
 */
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace MooXna.MooNet
{
    /// <summary>
    /// Only holds the MooChannel enum that senders use to pick a delivery option.
    /// </summary>
    public abstract class NetworkObject
    {
        /// <summary>
        /// Thirty-two values numbered 0 to 31 in declared order: one Unreliable, fifteen
        /// UnreliableInOrder, one ReliableUnordered and fifteen ReliableInOrder.
        /// </summary>
        public enum MooChannel
        {
            Unreliable,
            UnreliableInOrder1,
            UnreliableInOrder2,
            UnreliableInOrder3,
            UnreliableInOrder4,
            UnreliableInOrder5,
            UnreliableInOrder6,
            UnreliableInOrder7,
            UnreliableInOrder8,
            UnreliableInOrder9,
            UnreliableInOrder10,
            UnreliableInOrder11,
            UnreliableInOrder12,
            UnreliableInOrder13,
            UnreliableInOrder14,
            UnreliableInOrder15,
            ReliableUnordered,
            /// <summary>
            /// These fifteen have no case of their own in getPriority and reach its default,
            /// ReliableInOrder.
            /// </summary>
            ReliableInOrder1,
            ReliableInOrder2,
            ReliableInOrder3,
            ReliableInOrder4,
            ReliableInOrder5,
            ReliableInOrder6,
            ReliableInOrder7,
            ReliableInOrder8,
            ReliableInOrder9,
            ReliableInOrder10,
            ReliableInOrder11,
            ReliableInOrder12,
            ReliableInOrder13,
            ReliableInOrder14,
            ReliableInOrder15,
        }
        
        /// <summary>
        /// Together with abstract, this keeps the class from being instantiated directly.
        /// </summary>
        protected NetworkObject()
        {
        }
        
    }
}
