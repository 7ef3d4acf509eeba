/*
 * Describes a chat reply for Newtonsoft.Json to fill by the key named on each property, plus a
 * separator item that turns a timestamp into display text. A reply holds an array of messages.
 * Each message has one content block, a sender, a type, a numeric timestamp and an array of
 * suggested responses. Keys missing from the JSON leave null or zero.
 */
namespace Shared.Assistant
{
    using System;
    using Newtonsoft.Json;
    using Support;

    public class ChatResponse
    {
        [JsonProperty("messages")]
        public ChatResponseMessage[] Messages { get; set; }
    }

    public class ChatResponseMessage
    {
        [JsonProperty("content")]
        public ChatResponseMessageContent Content { get; set; }

        [JsonProperty("sender")]
        public string Sender { get; set; }

        [JsonProperty("suggestedResponses")]
        public ChatResponseMessageSuggestedResponses[] SuggestedResponses { get; set; }

        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }

    public class ChatResponseMessageContent
    {
        [JsonProperty("data")]
        public string Data { get; set; }

        [JsonProperty("mimeType")]
        public string MimeType { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("imageHeight")]
        public string ImageHeight { get; set; }

        [JsonProperty("imageWidth")]
        public string ImageWidth { get; set; }
    }

    public class ChatResponseMessageSuggestedResponses
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }

    public class ChatTimeSeparator : IAssistantChatItem
    {
        public ChatTimeSeparator(long timestamp)
        {
            // The text is formatted once, in the constructor, so it never tracks later changes.
            // The date sits between bullet marks, padded by four spaces on each side.
            Timestamp = "•    " + DateTimeUtils.FriendlyDateTimeFormat(DateTimeUtils.UnixTimestampToDateTime(timestamp)) + "    •";
        }

        public string Timestamp { get; set; }
    }
}
