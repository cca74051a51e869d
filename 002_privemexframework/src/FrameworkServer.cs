/*
 * Defines event-argument types that hand data to event handlers: one wraps a raw byte message, the
 * other an announcement with its type, text, serial, chain flag and sender login.
 */
using Newtonsoft.Json;
using RestSharp;
using System;

namespace Privemex.Framework
{
    #region EventArgs classes
    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(Byte[] message)
        {
            this.message = message;
        }
        /// <summary>
        /// Message returns this same array reference, so a handler's changes are seen by every
        /// holder.
        /// </summary>
        private Byte[] message;
        public Byte[] Message
        {
            get
            {
                return message;
            }
        }
    }

    public class AnnounceReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Every value is set once here, because the properties are get-only.
        /// </summary>
        public AnnounceReceivedEventArgs(AnnouncementsEnum type, string message, Int64 messageSerial, bool isChainSerialization, string senderLogin)
        {
            this.Type = type;
            this.Message = message;
            this.MessageSerial = messageSerial;
            this.IsChainSerialization = isChainSerialization;
            this.SenderLogin = senderLogin;
        }
        public string Message { get; }
        public AnnouncementsEnum Type { get; }
        public Int64 MessageSerial { get; }
        public Boolean IsChainSerialization { get; }
        public string SenderLogin { get; }
    }
    #endregion


}
