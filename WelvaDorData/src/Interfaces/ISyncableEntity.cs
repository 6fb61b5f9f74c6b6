namespace WelvaDor.Data.Interfaces
{
    /// <summary>
    /// Both flags are nullable, so null means the state is unknown, not false.
    /// </summary>
    public interface ISyncableEntity
    {
        /// <summary>
        /// Indicates whether the entity needs to be synchronized to SqlServer.
        /// </summary>
        bool? SyncRequired { get; set; }

        /// <summary>
        /// Indicates whether the last sync to SqlServer was successful.
        /// </summary>
        bool? IsSyncToSqlServerSuccess { get; set; }
    }
}
