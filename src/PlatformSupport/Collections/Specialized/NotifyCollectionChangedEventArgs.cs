namespace PlatformSupport.Collections.Specialized
{
    /// <summary>
    /// What changed in a watched collection, as NotifyCollectionChangedEventHandler hands it to listeners.
    /// </summary>
    public class NotifyCollectionChangedEventArgs
    {
        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action)
        {
            Action = action;
        }

        public NotifyCollectionChangedAction Action { get; private set; }
    }
}
