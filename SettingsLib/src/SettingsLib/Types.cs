namespace SettingsLib {
    /// <summary>
    /// Parsed from and saved as member names, so renaming a member stops stored values from
    /// parsing.
    /// </summary>
    public enum BlockInputCondition {
        Never,
        WhenConnected,
        Always
    }

    /// <summary>
    /// Saved by member name; the getter parses case-insensitively.
    /// </summary>
    public enum ConnectionType {
        Tcp,
        Usb
    }
}
