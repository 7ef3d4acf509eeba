/*
 * Checks that a Messaging callback may subscribe to its own topic while that topic is being
 * published, and that the new subscriber is not called during the same publish.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using global::Support.Messaging;
using Xunit;

namespace SelreRia.Tests.Support
{
    public class MessagingTests
    {
        [Fact]
        public void CallbackMaySubscribeWhileItIsPublished()
        {
            // A topic of its own keeps this test apart from any other subscribers of the static
            // Messaging calls.
            const string topic = "TOPIC_MESSAGING_TEST";
            var heard = new List<string>();
            Action<IMessageEvent> late = e => heard.Add("late");
            Action<IMessageEvent> early = e =>
            {
                heard.Add("early");
                Messaging.Subscribe(topic, late);
            };

            // Subscribed from a thread that has ended: Publish calls the callback in place.
            var subscriber = new Thread(() => Messaging.Subscribe(topic, early));
            subscriber.Start();
            subscriber.Join();

            // Messaging is shared across tests, so both callbacks are removed even when the
            // assertion fails.
            try
            {
                Messaging.Publish(topic);

                Assert.Equal(new[] { "early" }, heard);
            }
            finally
            {
                Messaging.UnSubscribe(topic, early);
                Messaging.UnSubscribe(topic, late);
            }
        }
    }
}
