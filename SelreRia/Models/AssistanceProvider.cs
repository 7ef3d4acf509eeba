/*
 * Turns requests to the assistant server into chat message models and stores them. Each
 * GetAssistanceAsync overload sends either a message's content or an intent with arguments through
 * one AssistantServer. It numbers the reply messages within a new group id and writes any image
 * payload to its own folder on disk. SaveMessageAsync and LoadMessagesAsync map between
 * MessageModel and ChatMessageEntity rows in AssistantDbContext, storing enum fields as bytes. The
 * constructor builds the server only when a current user exists, so both request methods need that
 * user to exist before the provider is created.
 */
using Newtonsoft.Json.Linq;
using Shared.Assistant;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Shared;
using SelreRia.Db.Contexts;
using SelreRia.Db.Entities;

namespace SelreRia.Models
{
    using SelreRia.Utilities;
    using System.Runtime.CompilerServices;

    public class AssistanceProvider : IAssistanceProvider
    {
        /// <summary>
        /// Null when no user was present at construction; both GetAssistanceAsync overloads check
        /// it before doing anything else.
        /// </summary>
        private readonly AssistantServer _server;
        private readonly Logger _logger;

        public AssistanceProvider()
        {
            _logger = Logger.Create<AssistanceProvider>(this);
            var user = ServiceContext.Instance.User;
            if (user != null)
            {
                // The server is bound to the device id of the user current at construction time; a
                // later change of user does not rebuild it.
                _server = new AssistantServer(user.DeviceId);
            }
        }

        public async Task<List<MessageModel>> GetAssistanceAsync(MessageModel message)
        {
            // This check sits outside the try, so the exception reaches the caller instead of
            // being logged and turned into a null result.
            if (_server == null)
                throw new Exception("User not initialized");

            // Stays null when the request itself fails, so callers get null rather than an empty
            // list on a network or server error; a failure part way through the loop returns the
            // messages built so far.
            List<MessageModel> responseMessages = null;

            try
            {
                ChatResponse chatResponse = await _server.GetAssistance(message.ContentData);

                // One group id is shared by every reply to this request, and the loop index
                // becomes each message's sequence number, so a three-message reply gets 0, 1 and 2
                // in one group.
                Guid messageGroup = Guid.NewGuid();
                responseMessages = new List<MessageModel>();
                for (int i = 0; i < chatResponse.Messages.Length; i++)
                {
                    MessageModel newMessage = new MessageModel(chatResponse.Messages[i], messageGroup, i);
                    if (newMessage.MessageType == MessageContext.Type.Image)
                    {
                        // Image replies carry base64 data; the write also rewrites
                        // newMessage.FileName to a cleaned name, and a bad payload throws into the
                        // catch below.
                        await SaveBase64AsAssistantFileAsync(chatResponse.Messages[i].Content.Data, newMessage);
                    }

                    responseMessages.Add(newMessage);
                }
            }
            catch (HttpRequestException)
            {
                _logger.Debug("HttpRequestException (no connection?) when trying to send \"" + message.ContentData + "\"");
            }
            catch (Exception ex)
            {
                _logger.Error($"Unknown exception when trying to send {message.ContentData}", ex);
            }

            return responseMessages;
        }

        /// <summary>
        /// Same flow as the message overload, but the request is an intent name with JSON
        /// arguments; the same null-on-failure and partial-list rules apply.
        /// </summary>
        public async Task<List<MessageModel>> GetAssistanceAsync(string intent, JObject args)
        {
            if (_server == null)
                throw new Exception("User not initialized");

            List<MessageModel> responseMessages = null;

            try
            {
                ChatResponse chatResponse = await _server.GetAssistance(intent, args);

                Guid messageGroup = Guid.NewGuid();
                responseMessages = new List<MessageModel>();
                for (int i = 0; i < chatResponse.Messages.Length; i++)
                {
                    MessageModel newMessage = new MessageModel(chatResponse.Messages[i], messageGroup, i);
                    if (newMessage.MessageType == MessageContext.Type.Image)
                    {
                        await SaveBase64AsAssistantFileAsync(chatResponse.Messages[i].Content.Data, newMessage);
                    }

                    responseMessages.Add(newMessage);
                }
            }
            catch (HttpRequestException)
            {
                _logger.Debug("HttpRequestException (no connection?) when querying " + intent + " intent");
            }
            catch (Exception ex)
            {
                _logger.Error($"Unknown exception when trying to querying " + intent, ex);
            }

            return responseMessages;
        }

        public async Task SaveMessageAsync(MessageModel newMessage)
        {
            // Takes the named lock before opening the context, so saves that hold this lock name
            // run one at a time; the using blocks release the context and then the lock.
            using (var locker = await AssistantDbContext.Lock("AssistanceProvider"))
            using (var ctxMessages = new AssistantDbContext())
            {
                // Insert a new message.
                try
                {
                    // Enum fields are narrowed to bytes here and widened back in EntityToModel, so
                    // each enum value has to fit in a byte to round-trip.
                    ctxMessages.ChatMessages.Add(new ChatMessageEntity()
                    {
                        Id = newMessage.Id,
                        MessageGroupId = newMessage.MessageGroupId,
                        SequenceNumber = newMessage.SequenceNumber,
                        Timestamp = newMessage.Timestamp,
                        Origin = (byte)newMessage.Origin,
                        ContentData = newMessage.ContentData,
                        ContentMimeType = newMessage.ContentMimeType,
                        Filename = newMessage.FileName,
                        MessageType = (byte)newMessage.MessageType,
                        ImageWidth = newMessage.ImageWidth,
                        ImageHeight = newMessage.ImageHeight,
                        Status = (byte)newMessage.MessageStatus
                    });

                    await ctxMessages.SaveChangesAsync();
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed, so the caller cannot tell a failed save
                    // from a successful one.
                    _logger.Error("Error in Save Message ", ex);
                }
            }
        }

        public async Task<List<MessageModel>> LoadMessagesAsync()
        {
            // Reads without taking the lock that SaveMessageAsync uses.
            using (var ctxMessages = new AssistantDbContext())
            {
                try
                {
                    // Loads every row with no OrderBy, so the row order is whatever the query
                    // returns.
                    var messages = await ctxMessages.ChatMessages.ToListAsync();

                    return messages.Select(EntityToModel).ToList();
                }
                catch (Exception ex)
                {
                    _logger.Error("Unknown exception when loading chat messages", ex);
                }
            }

            // Reached only after an error; an empty table already returns an empty list from
            // inside the try.
            return new List<MessageModel>();
        }

        /// <summary>
        /// Inverse of the mapping in SaveMessageAsync, turning the stored bytes back into enums
        /// through the MessageContext converters.
        /// </summary>
        private static MessageModel EntityToModel(ChatMessageEntity entity)
        {
            return new MessageModel()
            {
                Id = entity.Id,
                MessageGroupId = entity.MessageGroupId,
                SequenceNumber = entity.SequenceNumber,
                Timestamp = entity.Timestamp,
                Origin = MessageContext.OriginFromByte(entity.Origin),
                ContentData = entity.ContentData,
                ContentMimeType = entity.ContentMimeType,
                FileName = entity.Filename,
                MessageType = MessageContext.TypeFromByte(entity.MessageType),
                ImageWidth = entity.ImageWidth,
                ImageHeight = entity.ImageHeight,
                MessageStatus = MessageContext.StatusFromByte(entity.Status)
            };
        }

        private async Task SaveBase64AsAssistantFileAsync(string base64Data, MessageModel message)
        {
            // Strips hyphens and whitespace from the id, e.g. aaaaaaaa-bbbb-cccc-dddd-eeeeeeeeeeee
            // becomes aaaaaaaabbbbccccddddeeeeeeeeeeee; the empty alternative in the pattern
            // removes nothing.
            string uuid = Regex.Replace(message.Id.ToString(), @"(\s+|-|)", "");
            // Replaces each character that is invalid in file names with an underscore, so
            // a:b?.png becomes a_b_.png; the model keeps the cleaned name, and a null FileName
            // throws here.
            message.FileName = string.Join("_", message.FileName.Split(Path.GetInvalidFileNameChars()));

            // Each message gets its own folder, the user's assistant folder then Files then the
            // id, so same-named files from different messages do not collide.
            string folderPath = Path.Combine(ServiceContext.Instance.User.AssistantFolder, "Files", uuid);
            Directory.CreateDirectory(folderPath);
            string filePath = Path.Combine(folderPath, message.FileName);

            // Invalid base64 throws FormatException, which the calling GetAssistanceAsync catches
            // and logs.
            byte[] bytes = Convert.FromBase64String(base64Data);
            // File.Create replaces any existing file of the same name in this message's folder.
            using (FileStream fs = File.Create(filePath))
            {
                await fs.WriteAsync(bytes, 0, bytes.Length);
            }

            _logger.Trace("Assistant file " + message.FileName + " saved at " + filePath);
        }
    }
}
