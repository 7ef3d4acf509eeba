/*
 * Represents one chat message in the assistant conversation. Each constructor fills every property
 * with its own defaults: one builds an empty message, one a message from user-typed text, and one
 * a message from a server chat response. CompareTo orders messages by timestamp, then sequence
 * number, then Id, so bot items that share a timestamp keep their server order. Equality and
 * hashing rest on Id, Timestamp and Origin alone. Only MessageStatus raises PropertyChanged, so
 * bound views see status changes but not other edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Support;

namespace Shared.Assistant
{
    public sealed class MessageModel : IComparable, INotifyPropertyChanged, IAssistantChatItem
    {
        /// <summary>
        /// Leaves MessageStatus at the enum's default value and SuggestedResponses null.
        /// </summary>
        public MessageModel()
        {
            Id = Guid.NewGuid();
            MessageGroupId = Guid.Empty;
            SequenceNumber = 0;
            Timestamp = DateTimeUtils.UnixTimestamp(DateTime.Now.ToUniversalTime());
            Origin = MessageContext.Origin.User;
            ContentData = string.Empty;
            ContentMimeType = "application/*";
            MessageSourceType = MessageSource.Type.Unknown;
            MessageType = MessageContext.Type.Invalid;
            FileName = string.Empty;
            ImageWidth = 0;
            ImageHeight = 0;
        }

        public Guid Id { get; set; }

        public Guid MessageGroupId { get; set; }

        public int SequenceNumber { get; set; }

        public long Timestamp { get; set; }

        public MessageContext.Origin Origin { get; set; }

        public string ContentData { get; set; }

        public string ContentMimeType { get; set; }

        public string FileName { get; set; }

        public MessageSource.Type MessageSourceType { get; set; }

        public MessageContext.Type MessageType { get; set; }

        public int ImageWidth { get; set; }

        public int ImageHeight { get; set; }

        private MessageContext.Status _messageStatus;

        public MessageContext.Status MessageStatus
        {
            get => _messageStatus;
            set
            {
                _messageStatus = value;
                OnPropertyChanged();
            }
        }

        // Suggested Responses
        public List<SuggestedResponse> SuggestedResponses { get; set; }

        /// <summary>
        /// Builds an outgoing user text message whose status starts at Sending.
        /// </summary>
        public MessageModel(string txt)
        {
            Id = Guid.NewGuid();
            MessageGroupId = Guid.Empty; // is set later by ChatSessionManager
            SequenceNumber = 0; // is set later by ChatSessionManager
            Timestamp = DateTimeUtils.UnixTimestamp(DateTime.Now.ToUniversalTime());
            Origin = MessageContext.Origin.User;
            ContentData = txt;
            ContentMimeType = "text";
            MessageSourceType = MessageSource.Type.Session; // is set later by ChatSessionManager
            MessageType = MessageContext.Type.Text;
            FileName = string.Empty;
            ImageWidth = 0;
            ImageHeight = 0;
            MessageStatus = MessageContext.Status.Sending;
        }

        /// <summary>
        /// Builds a bot message from a server response. itemNumber becomes SequenceNumber, which
        /// breaks timestamp ties in CompareTo between items of one group.
        /// </summary>
        public MessageModel(ChatResponseMessage messageResponse, Guid messageGroupId, int itemNumber = 0)
        {
            Id = Guid.NewGuid();
            MessageGroupId = messageGroupId;
            SequenceNumber = itemNumber;
            Timestamp = DateTimeUtils.UnixTimestamp(DateTime.Now.ToUniversalTime());
            Origin = MessageContext.Origin.Bot;
            ContentMimeType = messageResponse.Content.MimeType;
            MessageSourceType = MessageSource.Type.Server;  // is set later by ChatSessionManager
            MessageType = MessageContext.TypeFromString(messageResponse.Type);
            FileName = messageResponse.Content.FileName;

            // Image size is read only for File messages. A missing or non-numeric width or height
            // leaves that value at 0.
            if (MessageType == MessageContext.Type.File)
            {
                if (int.TryParse(messageResponse.Content.ImageWidth, out var width))
                {
                    ImageWidth = width;
                }

                if (int.TryParse(messageResponse.Content.ImageHeight, out var height))
                {
                    ImageHeight = height;
                }
            }

            ContentData = messageResponse.Content.Data;

            // Without suggestions the list stays null rather than empty; HasSuggestedResponses
            // handles both cases.
            if (messageResponse.SuggestedResponses == null)
            {
                return;
            }

            // Each suggestion is copied into a new SuggestedResponse that keeps its value and
            // type.
            SuggestedResponses = new List<SuggestedResponse>();
            foreach (var suggestedResponse in messageResponse.SuggestedResponses)
            {
                SuggestedResponses.Add(new SuggestedResponse(suggestedResponse.Value, suggestedResponse.Type));
            }
        }

        public bool HasSuggestedResponses()
        {
            // A null list turns this into null > 0, which is false.
            return SuggestedResponses?.Count > 0;
        }

        /// <summary>
        /// Returns 1 for null or non-MessageModel input, so such items rank below this one.
        /// Example: with equal timestamps, sequence 0 against 1 gives -1 and puts item 0 first.
        /// Only equal sequences fall back to Guid order.
        /// </summary>
        public int CompareTo(object obj)
        {
            var other = obj as MessageModel;
            if (other == null)
            {
                return 1;
            }
            if (Equals(other))
            {
                return 0;
            }
            var result = Timestamp.CompareTo(other.Timestamp);
            if (result == 0)
            {
                result = SequenceNumber.CompareTo(other.SequenceNumber);
            }
            if (result == 0)
            {
                result = Id.CompareTo(other.Id);
            }
            return result;
        }

        /// <summary>
        /// Joins Id, Timestamp and Origin into one string and hashes it, so content, status and the
        /// other fields don't affect the result.
        /// </summary>
        public override int GetHashCode()
        {
            return $"{Id}-{Timestamp}-{Origin}".GetHashCode();
        }

        /// <summary>
        /// Compares those hash codes, so two models with the same Id, Timestamp and Origin count as
        /// equal even if their content differs.
        /// </summary>
        public override bool Equals(object obj)
        {
            var msg = obj as MessageModel;
            return msg != null && (msg.GetHashCode() == GetHashCode());
        }

        /// <summary>
        /// Produces a brace-wrapped, comma-separated dump of every field except SuggestedResponses.
        /// Values are neither quoted nor escaped.
        /// </summary>
        public string AsString()
        {
            return "{" +
                   $"{Id.ToString()},{Timestamp:D},{MessageGroupId.ToString()}," + SequenceNumber + "," + Origin.ToString() +
                   "," + MessageType.ToString() + "," +
                   $"{ContentMimeType},{ContentData},{FileName},{ImageWidth},{ImageHeight}," +
                   $"{MessageStatus}" +
                   "}";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event
        private void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            // CallerMemberName supplies the calling property's name, here MessageStatus.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
