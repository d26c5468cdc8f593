/*
 * Delivers messages by type to subscribers through a single router component that survives scene
 * loads. A Subscription pairs a callback with a message type and optional sender and receiver
 * filters; SendMessage stamps the message and either routes it at once or queues it in one of four
 * delayed lists, drained in FixedUpdate, Update, LateUpdate and an end-of-frame coroutine. Routing
 * walks from the message's own type up through its base types, so subscribers to a base type also
 * receive derived messages. Handler wraps this for clients, keeping one router subscription per
 * message type and forwarding each message to a typed callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Welderix.Util {
    //--------------------------------------------------------------------------------------------------------
    // MessageRouter
    //    Helper component to route all message types to their delivery channels
    //--------------------------------------------------------------------------------------------------------
    // this object implements a singleton pattern
    public class MessageRouter : MonoBehaviour {
        // ideally, we shouldn't have to traverse the heritage, since it would make life easier to subscribe to
        // all types: we can subscribe to the base Message type and just traverse the heritage to match
        // the desired message types we are interested in
        internal delegate void Callback(Message m);

        public class Handler {
            /// <summary>
            /// When true, a handler for a base type is skipped if this Handler also has one for a
            /// more derived type of the message, so only the most specific callback runs.
            /// </summary>
            public bool RestrictToType = false;
            public delegate void Callback<T>(T m) where T : Message;

            /// <summary>
            /// Values are Callback&lt;T&gt; stored as object, one per message type, because the
            /// delegate type differs for each T.
            /// </summary>
            internal Dictionary<Type, System.Object> Handlers = new Dictionary<Type, System.Object>();
            internal List<MessageRouter.Subscription> Subscriptions = new List<MessageRouter.Subscription>();

            public Handler() { }

            public void AddHandler<T>(Callback<T> handler) where T : Message {
                // Before the router's Awake has set Instance, the call does nothing at all, not
                // even recording the callback.
                if (MessageRouter.Instance != null) {
                    bool foundMatch = false;
                    // One router subscription per type; a second for the same type would call
                    // OnMessage<T> twice for each message.
                    for (int i = 0; i < Subscriptions.Count && !foundMatch; i++)
                        if (Subscriptions[i].type == typeof(T))
                            foundMatch = true;

                    if (!foundMatch) {
                        MessageRouter.Subscription subT = new MessageRouter.Subscription();
                        subT.handler = new MessageRouter.Callback(this.OnMessage<T>);
                        subT.type = typeof(T);
                        MessageRouter.Instance.Subscribe(subT);

                        Subscriptions.Add(subT);
                    }
                    // Dictionary.Add throws on a repeated type, so each T can have only one
                    // callback per Handler.
                    Handlers.Add(typeof(T), handler);
                }
            }

            public void RemoveAll() {
                // Uses Instance without a check, so it expects the router to still exist.
                foreach (MessageRouter.Subscription subT in Subscriptions) {
                    MessageRouter.Instance.Unsubscribe(subT);
                }

                Handlers.Clear();
                Subscriptions.Clear();
            }
            
            private void OnMessage<T>(Message m) where T : Message {
                System.Type type = typeof(T);

                // verify the type of the message
                bool restrictHandled = false;
                if (RestrictToType) {
                    // loop through all the types, so we don't block inherited messages
                    Type derivedType = m.GetType();
                    // Example: handlers for Message and for a subclass A, and an A is sent; the
                    // router calls OnMessage<A> and OnMessage<Message>, the first finds A equal to
                    // T and runs, the second starts at A, finds a handler for it and skips. Since
                    // the router only walks up from the message's type, this walk reaches T.
                    while (!restrictHandled && derivedType != type) {
                        restrictHandled = Handlers.ContainsKey(derivedType);
                        derivedType = derivedType.BaseType;
                    }
                }

                if (!restrictHandled && Handlers.ContainsKey(typeof(T))) {
                    (Handlers[type] as Callback<T>)(m as T);
                }
            }
        }

        // Inner class for keeping track of delayed messages
        protected class DelayedMessageList {
            List<Message> list;
            /// <summary>
            /// Earliest pending arrival time and frame, a gate that lets SendDelayedMessages skip
            /// scanning until something may be due; Infinity and -1 mean nothing pending.
            /// </summary>
            float nextMessageTime;
            int nextMessageFrame;
            Callback routeMessage;

            internal DelayedMessageList(Callback routerCb) {
                list = new List<Message>();
                nextMessageTime = Mathf.Infinity;
                nextMessageFrame = -1;
                routeMessage = routerCb;
            }

            public void Add(Message m) {
                UpdateNextMessageInfo(m);
                list.Add(m);
            }

            public void SendDelayedMessages() {
                if (nextMessageTime <= Time.time || (nextMessageFrame != -1 && nextMessageFrame <= Time.frameCount)) {
                    // Both gates are reset and then rebuilt from the messages left undelivered
                    // during this pass.
                    nextMessageTime = float.PositiveInfinity;
                    nextMessageFrame = -1;

                    // let's iterate for all of a list rather than use looping lambdas for readability's sake
                    for (int i = 0; i < list.Count; i++) {
                        // The index loop with i-- after RemoveAt visits every message once, and
                        // unlike foreach it does not throw if a routed handler queues another
                        // message into this list.
                        if (ProcessDelayedMessage(list[i])) {
                            list.RemoveAt(i);
                            i--;
                        }
                    }
                }
            }

            private void UpdateNextMessageInfo(Message m) {
                // Update the information about the next message we need to send
                if (m.header.deliveryTime != -1) {
                    // Time-delayed messages lower only the time gate, frame-based ones only the
                    // frame gate.
                    nextMessageTime = (m.desiredArrivalTime < nextMessageTime) ? m.desiredArrivalTime : nextMessageTime;
                } else {
                    // Keeps the smaller frame, treating -1 as empty: with a gate of 12, a message
                    // due at 10 lowers it to 10, while one due at 15 leaves 12.
                    nextMessageFrame = (nextMessageFrame != -1 && m.desiredArrivalFrame >= nextMessageFrame) ? nextMessageFrame : m.desiredArrivalFrame;
                }
            }

            private bool ProcessDelayedMessage(Message m) {
                bool isComplete = false;
                if (MessageIsDeliverable(m)) {
                    routeMessage(m);
                    isComplete = true;
                } else {
                    UpdateNextMessageInfo(m);
                }

                return isComplete;
            }

            private bool MessageIsDeliverable(Message m) {
                bool isDeliverable = false;

                // A message with a time delay ignores frames entirely; otherwise its target frame
                // decides, which for a message with no delay is its send frame, so it goes out at
                // the next drain.
                if (m.header.deliveryTime != -1) {
                    isDeliverable = (m.desiredArrivalTime <= Time.time);
                } else {
                    isDeliverable = (m.desiredArrivalFrame <= Time.frameCount);
                }
                return isDeliverable;
            }
        }

        internal class Subscription {
            internal MessageRouter.Callback handler;
            /// <summary>
            /// A match on a hidden subscription still calls it but does not count toward satisfying
            /// requireReceiver.
            /// </summary>
            internal bool hiddenReceiver = false;
            internal System.Object sender = null;
            internal System.Object receiver = null;
            /// <summary>
            /// Defaults to Message, which every message derives from, so a subscription left at
            /// this type receives every message.
            /// </summary>
            internal Type type = typeof(Message);
        }

        // message delivery stages
        DelayedMessageList fixedUpdateMessages;
        DelayedMessageList updateMessages;
        DelayedMessageList lateUpdateMessages;
        DelayedMessageList endOfFrameMessages;

        /// <summary>
        /// Set by the first router to wake; later ones destroy their own game object.
        /// </summary>
        static MessageRouter instance = null;

        public static MessageRouter Instance {
            get { return instance; }
        }

        // the actual subscription container
        Dictionary<Type, List<Subscription>> subscriptions = new Dictionary<Type, List<Subscription>>();

        
        // Routes messages to their subscribers, immediately or at the requested delivery stage
        public void SendMessage(Message m) {
            // A message without a header is logged on the Messages channel and dropped.
            if (m.header == null)
                Debug.Log("Invalid message.  A message requires a message header", this, Debug.Channel.Messages);
            else {
                m.sentTime = Time.time;
                m.sentFrame = Time.frameCount;
                // Header delays are relative and become absolute here; deliveryFrame 3 sent on
                // frame 200 gives 203, and without a delay the current time and frame are used.
                m.desiredArrivalTime = (m.header.deliveryTime != -1) ? m.header.deliveryTime + Time.time : Time.time;
                m.desiredArrivalFrame = (m.header.deliveryFrame != -1) ? m.header.deliveryFrame + Time.frameCount : Time.frameCount;

                // deliver the message back to us
                switch (m.header.deliveryStage) {
                    case Message.DeliveryStage.Immediate: {
                            RouteMessage(m);
                            break;
                        }
                    case Message.DeliveryStage.FixedUpdate: {
                            fixedUpdateMessages.Add(m);
                            break;
                        }
                    case Message.DeliveryStage.Update: {
                            updateMessages.Add(m);
                            break;
                        }
                    case Message.DeliveryStage.LateUpdate: {
                            lateUpdateMessages.Add(m);
                            break;
                        }
                    case Message.DeliveryStage.EndOfFrame: {
                            endOfFrameMessages.Add(m);
                            break;
                        }
                }
            }
        }

        internal void Subscribe(Subscription sub) {
            if (sub.handler == null || sub.type == null)
                Debug.Log("Invalid subscription.  A subscription requires a message handler and a message type", this, Debug.Channel.Messages);
            else {
                List<Subscription> list = null;
                if (!subscriptions.ContainsKey(sub.type)) {
                    list = new List<Subscription>();
                    subscriptions[sub.type] = list;
                } else {
                    list = subscriptions[sub.type];
                }
                list.Add(sub);
            }
        }

        internal bool Unsubscribe(Subscription sub) {
            bool result = false;
            if (subscriptions.ContainsKey(sub.type)) {
                List<Subscription> list = subscriptions[sub.type];
                result = list.Remove(sub);
            }
            return result;
        }

        void Awake() {
            // Lists are created before the singleton check; a duplicate is then destroyed, leaving
            // the first router as Instance.
            DontDestroyOnLoad(transform.gameObject);
            fixedUpdateMessages = new DelayedMessageList(RouteMessage);
            updateMessages = new DelayedMessageList(RouteMessage);
            lateUpdateMessages = new DelayedMessageList(RouteMessage);
            endOfFrameMessages = new DelayedMessageList(RouteMessage);


            // singleton enforcement
            if (instance != null) {
                Destroy(gameObject);
            } else {
                instance = this;
                // Only the kept instance starts the end-of-frame loop, which drains that stage
                // after each frame's rendering.
                StartCoroutine(EndOfFrame());
            }
        }

        void Start() { }

        void FixedUpdate() {
            fixedUpdateMessages.SendDelayedMessages();
        }

        void Update() {
            updateMessages.SendDelayedMessages();
        }

        void LateUpdate() {
            lateUpdateMessages.SendDelayedMessages();
        }

        IEnumerator EndOfFrame() {
            while (true) {
                yield return new WaitForEndOfFrame();
                endOfFrameMessages.SendDelayedMessages();
            }
        }

        private void RouteMessage(Message m) {
            bool isRequiredMessageHandled = false;

            // walk the heritage tree, so we can route messages to the subscribers of its parent Message
            Type type = m.GetType();

            do {
                // Example: for an A derived from Message, subscribers to A are called first, then
                // those to Message; System.Object itself is never looked up.
                isRequiredMessageHandled |= RouteMessageWithList(m, subscriptions.ContainsKey(type) ? subscriptions[type] : null);
                type = type.BaseType;
            } while (type != typeof(System.Object));

            // Logged only when requireReceiver is set and no non-hidden subscription matched at
            // any level of the type walk.
            if (m.header.requireReceiver && !isRequiredMessageHandled)
                Debug.Log("Message routed without a required receiver: " + m, this, Debug.Channel.Messages);
        }

        private bool RouteMessageWithList(Message m, List<Subscription> list) {
            bool isRequiredMessageHandled = false;
            if (list != null) {
                // let's iterate for all of a list rather than use looping lambdas for readability's sake
                foreach (Subscription sub in list)
                    if (SubscriptionIncludesMessage(sub, m)) {
                        sub.handler(m);
                        if (!sub.hiddenReceiver)
                            isRequiredMessageHandled = true;
                    }
            }
            return isRequiredMessageHandled;
        }

        private bool SubscriptionIncludesMessage(Subscription sub, Message m) {
            // A null filter accepts anything; a set filter compares by reference, since both sides
            // are typed as object.
            bool validSender = (sub.sender == null ? true : (sub.sender == m.header.sender));
            bool validReceiver = (sub.receiver == null ? true : (sub.receiver == m.header.receiver));
            return validSender && validReceiver;
        }
    }
}
