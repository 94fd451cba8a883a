namespace DorreRel {
    /// <summary>
    /// Kind of a notification's haptic feedback; TapticManager.Notification passes the value on as
    /// an int, so the order is the native one.
    /// </summary>
    public enum NotificationFeedback {
        Success,
        Warning,
        Error
    }
}
