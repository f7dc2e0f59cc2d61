/*
 * Plain data classes for a JSON reply that carries a status text, a status code and, under result,
 * a list of messages. Each message has sender and recipient ids, a subject, a body, a time, image
 * ids and read and deleted flags.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Assets.Bubbles.Scripts.Models.CenterMessage
{
    [System.Serializable]
    public class CenterMessageRoot
    {
        public Result result { get; set; }
        public string status { get; set; }
        public int statusCode { get; set; }
    }

    [System.Serializable]
    public class Message
    {
        public int id { get; set; }
        /// <summary>
        /// Ids only; the images themselves are not part of this reply.
        /// </summary>
        public List<int> imageIds { get; set; }
        public bool isDeleted { get; set; }
        public bool isRead { get; set; }
        public string message { get; set; }
        public int senderId { get; set; }
        public string subject { get; set; }
        public DateTime time { get; set; }
        public int recipientId { get; set; }
    }

    [System.Serializable]
    public class Result
    {
        public List<Message> messages { get; set; }
    }
}
