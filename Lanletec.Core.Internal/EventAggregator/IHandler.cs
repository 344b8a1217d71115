namespace Lanletec.Core.Internal.EventAggregator
{
    #region Usings

    #endregion

    /// <summary>
    ///     A marker for the instances that handle messages.
    /// </summary>
    public interface IHandler
    {
    }

    /// <summary>
    ///     Denotes a class which can handle a particular type of message.
    /// </summary>
    /// <typeparam name="TMessage">The type of message to handle.</typeparam>
    public interface IHandler<TMessage> : IHandler
    {
        /// <summary>
        ///     Handles the message.
        /// </summary>
        /// <param name="message">The message.</param>
        void Handle(TMessage message);
    }
}
