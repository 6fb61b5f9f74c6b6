/*
 * Stores an affiliate admin locally: affiliate, season and member ids, plus the member's name and
 * contact text. As an ISyncableEntity it also carries sync-state flags. A RowVersion timestamp
 * lets EF Core detect changes made at the same time by another writer. Only
 * AssociationFederationAffiliateId raises PropertyChanged. Its setter compares the value first, so
 * the event fires only on a real change. All other properties are plain auto-properties that raise
 * nothing.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;
using System.Text.Json;
using WelvaDor.Data.Interfaces;

namespace WelvaDor.Data.Models.Sqlite
{
    [Table("SqliteAffiliateAdmins")]
    public class SqliteAffiliateAdmin : ISyncableEntity
    {
        [Key]
        public int AffiliateAdminId { get; set; }
        /// <summary>
        /// This backing field lets the setter compare the old and new values before raising the
        /// event.
        /// </summary>
        private int _associationFederationAffiliateId;
        public int AssociationFederationAffiliateId
        {
            get => _associationFederationAffiliateId;
            set
            {
                // Setting the same value raises no event. Setting 3 when the value is 5 stores 3
                // and raises one PropertyChanged with the property's name.
                if (_associationFederationAffiliateId != value)
                {
                    _associationFederationAffiliateId = value;
                    OnPropertyChanged();
                }
            }
        }
        public int AffiliateMemberV1Id { get; set; }
        public int CalendarSeasonId { get; set; } 

        public int MemberId { get; set; }
        public string AdminAffiliateName { get; set; } = string.Empty;
        public string MemberCode { get; set; } = string.Empty;
        public string MemberName { get; set; } = string.Empty;
        public string MemberSurname { get; set; } = string.Empty;
        public string MemberEmail { get; set; } = string.Empty;
        public string MemberFullname { get; set; } = string.Empty;

        // Flag indicating whether this record has been synced/updated to SQL Server (new optional column)
        [Column("IsSyncToSqlServerSuccess")]
        public bool? IsSyncToSqlServerSuccess { get; set; }
        /// <summary>
        /// [Timestamp] makes EF Core use this as a concurrency token. If the stored value differs
        /// from the one loaded, SaveChanges throws DbUpdateConcurrencyException instead of
        /// overwriting. It starts as an empty array.
        /// </summary>
        [Timestamp]
        public byte[] RowVersion { get; set; } = [];

        /// <summary>
        /// SyncRequired starts as false, not null, unlike the same flag in the other synced
        /// entities.
        /// </summary>
        [Column("SyncRequired")]
        public bool? SyncRequired { get; set; } = false;

        /// <summary>
        /// Set by FlagDeleteAsync while the server delete is pending (column added by the app's
        /// migration in DataSyncDownService).
        /// </summary>
        public bool IsDelete { get; set; }

        /// <summary>
        /// The class raises this event but does not list INotifyPropertyChanged among its
        /// interfaces, so only code that subscribes to it by name receives notifications.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setter can call
        /// OnPropertyChanged() with no argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
