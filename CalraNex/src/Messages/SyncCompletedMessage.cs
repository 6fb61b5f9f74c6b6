namespace CalraNex.Messages;

/// <summary>
/// Message broadcast when a sync has completed.
/// </summary>
public record SyncCompletedMessage;
