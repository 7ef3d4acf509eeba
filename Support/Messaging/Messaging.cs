/*
 * In-process publish/subscribe bus keyed by topic string. Subscribe stores each callback with the
 * dispatcher of the thread that registered it. Publish delivers to a snapshot of the topic's
 * callbacks, queuing each on its own dispatcher so handlers run on the thread that subscribed. A
 * shared lock guards the subscription table, but callbacks run outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Support.Messaging
{
  public static class Messaging
  {
    /// <summary>
    /// Per topic, each callback maps to one dispatcher, so a callback appears at most once per
    /// topic.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<Action<IMessageEvent>, Dispatcher>>
      topicToSubscribers = new Dictionary<string, Dictionary<Action<IMessageEvent>, Dispatcher>>();

    private static readonly object syncRoot = new object();

    public const string TOPIC_APPLICATION_STATE_CHANGE = "TOPIC_APPLICATION_STATE_CHANGE";
    public const string TOPIC_APPLICATION_VERSION_CHANGE = "TOPIC_APPLICATION_VERSION_CHANGE";
    public const string TOPIC_AUTH_STATE_CHANGE = "TOPIC_AUTH_STATE_CHANGED";
    public const string TOPIC_LOG_MESSAGE = "TOPIC_LOG_MESSAGE";
    public const string TOPIC_USER_STATE_CHANGE = "TOPIC_USER_STATE_CHANGE";
    public const string TOPIC_SETTINGS_UI_BEHAVIORAL_CHANGE = "TOPIC_SETTINGS_UI_BEHAVIORAL_CHANGE";
    public const string TOPIC_ABOUT_CLICKED = "TOPIC_ABOUT_CLICKED";
    public const string TOPIC_ABOUT_CLOSED = "TOPIC_ABOUT_CLOSED";
    public const string TOPIC_SETTINGS_BTN_CLICKED = "TOPIC_SETTINGS_BTN_CLICKED";
    public const string TOPIC_SETTINGS_CLOSED = "TOPIC_SETTINGS_CLOSED";

    public const string TOPIC_GET_ME_DATA_BTN_CLICKED = "TOPIC_GET_ME_DATA_BTN_CLICKED";
    public const string TOPIC_CONNECT_SF_BTN_CLICKED = "TOPIC_CONNECT_SF_BTN_CLICKED";

    /// <summary>
    /// Blank topics and topics with no subscribers are ignored silently; data may be null and is
    /// passed through unchanged.
    /// </summary>
    public static void Publish(string topic, IMessageEvent data = null)
    {
      if (string.IsNullOrWhiteSpace(topic))
        return;

      List<KeyValuePair<Action<IMessageEvent>, Dispatcher>> subscribers;
      lock (syncRoot)
      {
        if (!topicToSubscribers.ContainsKey(topic))
          return;

        // Copying under the lock lets callbacks subscribe or unsubscribe during delivery without
        // changing the collection being iterated.
        subscribers = new List<KeyValuePair<Action<IMessageEvent>, Dispatcher>>(topicToSubscribers[topic]);
      }

      foreach (var value in subscribers)
      {
        var dispatcher = value.Value;
        var callback = value.Key;
        // A dispatcher whose thread has ended can no longer run work, so the callback then runs
        // synchronously on the publisher's thread; otherwise InvokeAsync returns without waiting
        // for the handler.
        if (dispatcher.Thread.IsAlive)
          dispatcher.InvokeAsync(() => callback.Invoke(data));
        else
          callback.Invoke(data);
      }
    }

    public static void Subscribe(string topic, Action<IMessageEvent> callback)
    {
      if (string.IsNullOrWhiteSpace(topic))
        throw new ArgumentNullException(nameof(topic));

      if (callback == null)
        throw new ArgumentNullException(nameof(callback));

      lock (syncRoot)
      {
        if (!topicToSubscribers.ContainsKey(topic))
          topicToSubscribers.Add(topic, new Dictionary<Action<IMessageEvent>, Dispatcher>());

        // Subscribing the same callback again replaces its dispatcher instead of adding a second
        // entry; CurrentDispatcher creates a dispatcher for the calling thread if it has none.
        topicToSubscribers[topic][callback] = Dispatcher.CurrentDispatcher;
      }
    }

    /// <summary>
    /// Unlike Subscribe, blank or null arguments and unknown topics or callbacks are ignored
    /// without an exception, and emptied topics stay in the table.
    /// </summary>
    public static void UnSubscribe(string topic, Action<IMessageEvent> callback)
    {
      if (string.IsNullOrWhiteSpace(topic))
        return;

      if (callback == null)
        return;

      lock (syncRoot)
      {
        if (!topicToSubscribers.ContainsKey(topic))
          return;

        if (!topicToSubscribers[topic].ContainsKey(callback))
          return;

        _ = topicToSubscribers[topic].Remove(callback);
      }
    }
  }
}
