/*
 * Base message passed through MessageRouter: a header names sender, receiver, whether a receiver
 * is required, and the stage and delay of delivery, while internal fields hold the send and
 * arrival stamps that SendMessage fills in. Only the header and its delivery stage are serialized;
 * references and timings are NonSerialized.
 */
using UnityEngine;
using System;


//--------------------------------------------------------------------------------------------------------
// Message
//    Base class for all message types
//--------------------------------------------------------------------------------------------------------
namespace Welderix.Util {
    [Serializable]
    public class Message {
        public enum DeliveryStage { Immediate, FixedUpdate, Update, LateUpdate, EndOfFrame };

        [Serializable]
        public class Header {
            public Header() {}
            public Header(System.Object s) { sender = s; }

            [NonSerialized]
            public System.Object sender;
            [NonSerialized]
            public System.Object receiver;
            [NonSerialized]
            public bool requireReceiver = false;

            /// <summary>
            /// Immediate routes inside SendMessage; the other stages queue until the router's
            /// matching callback.
            /// </summary>
            public DeliveryStage deliveryStage = DeliveryStage.Immediate;
            [NonSerialized]
            public float deliveryTime = -1; // -1 means it is invalid
            [NonSerialized]
            public int deliveryFrame = -1; // -1 means it is invalid
        }

        public Header header;

        /// <summary>
        /// Absolute time and frame: the header delay added to the send time, so 0.5 sent at 10.0
        /// gives 10.5.
        /// </summary>
        [NonSerialized]
        internal float desiredArrivalTime;
        [NonSerialized]
        internal int   desiredArrivalFrame;

        [NonSerialized]
        internal float sentTime = -1;
        [NonSerialized]
        internal int sentFrame = -1;

        public Message(Header newHeader) {
            header = newHeader;
        }

        public Message() {
            header = new Header();
        }

        public override string ToString() {
            string type = GetType().ToString();
            if (header != null) {
                if (header.sender != null) {
                    type += " From: " + header.sender.ToString();
                }
                if (header.receiver != null) {
                    type += " To: " + header.receiver.ToString();
                }
            }
            return type;
        }
    }
}
