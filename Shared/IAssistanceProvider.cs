using Shared.Assistant;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Shared
{
    /// <summary>
    /// Computation of assistance hints.
    /// </summary>
    public interface IAssistanceProvider
    {
        /// <summary>
        /// Gets the assistance for a message model.
        /// </summary>
        /// <param name="message">message model with scoped message.</param>
        /// <returns>list of assistance message models.</returns>
        Task<List<MessageModel>> GetAssistanceAsync(MessageModel message);

        /// <summary>
        /// Gets assistance based on an intent and contextual args.
        /// </summary>
        /// <param name="intent">intent name.</param>
        /// <param name="args">context args.</param>
        /// <returns>list of assistance message models.</returns>
        Task<List<MessageModel>> GetAssistanceAsync(string intent, JObject args);

        /// <summary>
        /// Saves a message to the database provider.
        /// </summary>
        /// <param name="newMessage">new message being persisted.</param>
        /// <returns>task.</returns>
        Task SaveMessageAsync(MessageModel newMessage);

        /// <summary>
        /// Loads messages from the database.
        /// </summary>
        /// <returns>all message models in descending order.</returns>
        Task<List<MessageModel>> LoadMessagesAsync();
    }
}
