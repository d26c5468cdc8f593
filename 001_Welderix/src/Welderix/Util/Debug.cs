/*
 * Gates logging through a bitmask of channels: a message reaches Unity's logger only when its
 * channel's bit is also set in ActiveChannels, and it is prefixed with the real time since startup
 * in parentheses.
 */
using System;

using UnityEngine;


namespace Welderix.Util {
    public class Debug
    {
        public enum Channel
        {
            Error       =   1<<0,
            Server      =   1<<1,
            Client      =   1<<2,
            UI          =   1<<3,
            Combat      =   1<<4,
            Messages    =   1<<5,
            Simulation  =   1<<6,
            Database    =   1<<7,
            Missions    =   1<<8,

            All         =   ~0x0
        }

        /// <summary>
        /// Zero by default, so every call is dropped until bits are set; for example Error | Combat
        /// gives 17.
        /// </summary>
        public static int ActiveChannels = 0;
        public static void Log(object message)
        {
            Log(message, Channel.Error);
        }

        public static void Log(object message, Channel channel) {
            if ((ActiveChannels & (int)channel) > 0)
                UnityEngine.Debug.Log("("+Time.realtimeSinceStartup+") " + message);
        }

        public static void Log(object message, UnityEngine.Object context, Channel channel)
        {
            if ((ActiveChannels & (int)channel) > 0)
                UnityEngine.Debug.Log("("+Time.realtimeSinceStartup+") " + message, context);
        }
    }
}
