using Peldera.MessageAccessInfra.Abstractions;
using Peldera.MessageAccessInfra.Core;
using Peldera.MessageAccessInfra.Exceptions;

namespace Peldera.MessageAccessInfra.Extensions
{
    /// <summary>
    /// Fluent entry points over MessageBuilder: each method mutates the builder it receives and
    /// returns that same instance, so calls can be chained before a send.
    /// </summary>
    public static class ProducerExtensions
    {
        /// <summary>
        /// Creates a MessageBuilder instance with the specified item.
        /// </summary>
        /// <param name="producer">The message producer.</param>
        /// <param name="item">The item to be added to the message.</param>
        /// <returns>A MessageBuilder instance.</returns>
        public static MessageBuilder BuildMessage(this IMessageProducer producer, object item)
        {
            var messageBuilder = new MessageBuilder(producer);
            messageBuilder.SetItem(item);
            return messageBuilder;
        }

        /// <summary>
        /// Creates a MessageBuilder instance for the specified file path.
        /// </summary>
        /// <param name="producer">The message producer.</param>
        /// <param name="path">The file path.</param>
        /// <returns>A MessageBuilder instance.</returns>
        public static MessageBuilder BuildMessage(this IMessageProducer producer, string path)
        {
            // The string overload wins over the object overload for any string argument, so a
            // plain text payload is also treated as a path here.
            var messageBuilder = new MessageBuilder(producer);
            messageBuilder.SetItem(path);
            return messageBuilder;
        }

        /// <summary>
        /// Sets the correlation information for the message builder based on the correlation item.
        /// </summary>
        /// <param name="builder">The message builder.</param>
        /// <param name="correlationItem">The correlation item.</param>
        /// <returns>The updated message builder.</returns>
        public static MessageBuilder SetCorrelationFrom(this MessageBuilder builder,object correlationItem)
        {
            builder.SetCorrelationInfo(correlationItem);
            return builder;
        }

        /// <summary>
        /// Sets the target topic for the message builder.
        /// </summary>
        /// <param name="builder">The message builder.</param>
        /// <param name="topic">The target topic.</param>
        /// <returns>The updated message builder.</returns>
        public static MessageBuilder SetTopic(this MessageBuilder builder, string topic)
        {
            builder.SetCustomTopic(topic);
            return builder;
        }

        /// <summary>
        /// Sets the message target for the message builder.
        /// </summary>
        /// <param name="builder">The message builder.</param>
        /// <param name="target">The message target.</param>
        /// <returns>The updated message builder.</returns>
        public static MessageBuilder SetMessageTarget(this MessageBuilder builder, string target)
        {
            builder.SetTarget(target);
            return builder;
        }

        /// <summary>
        /// Sends the message to a bucket asynchronously.
        /// </summary>
        /// <param name="builder">The message builder.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <exception cref="MessageAccessException">Thrown when an error occurs while sending the message or if the provided item is not a string.</exception>
        public static async Task SendToBucketAsync(this MessageBuilder builder, CancellationToken cancellationToken)
        {
            // Bucket sends require the item to be a path; this check runs before any building so
            // nothing is sent for a non-path item.
            if (!builder.IsPath())
            {
                throw new MessageAccessException(MessageAccessError.InvalidPath,
                    "An error occurred while sending the message to the bucket. The provided item is not a string.");
            }

            await builder.BuildAndSendToBucketAsync(cancellationToken);

        }
        
        /// <summary>
        /// Sends the message to the producer asynchronously.
        /// </summary>
        /// <param name="builder">The message builder.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <exception cref="MessageAccessException">Thrown when an error occurs while sending the message or if the provided item is not a string.</exception>
        public static async Task SendAsync(this MessageBuilder builder, CancellationToken cancellationToken)
        {
            // Unlike SendToBucketAsync, no path check is made, so both object and path items are
            // sent through the producer.
            await builder.BuildAndSendAsync(cancellationToken);
        }
    }
}
