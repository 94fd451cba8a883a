namespace DorreRel {
    /// <summary>
    /// Strength of a tap's haptic feedback; TapticManager.Impact passes the value on as an int, so
    /// the order is the native one.
    /// </summary>
    public enum ImpactFeedback {
        Light,
        Medium,
        Heavy
    }
}
