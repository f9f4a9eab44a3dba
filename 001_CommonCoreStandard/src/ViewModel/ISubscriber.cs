namespace Common.CoreStandard.ViewModel
{
    /// <summary>
    /// A page or view that drops its message subscriptions when it is replaced.
    /// </summary>
    public interface ISubscriber
    {
        void UnsubscribeFromMessages();
    }
}
