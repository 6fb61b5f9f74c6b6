/*
 * Wraps one SqliteFixtureMember in observable properties for a selectable list. A change to the
 * player number or to any role flag writes the new value back to the wrapped member and then calls
 * RequestSave, so the owner can persist it. IsSelected stays local and triggers nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Syncfusion.Maui.Inputs;
using System.ComponentModel;
using Microsoft.EntityFrameworkCore;
using WelvaDor.Data.Models.Sqlite;
using CalraNex.Services;
using CalraNex.Services.Interfaces;

namespace CalraNex.ViewModels.AffiliateAdmin
{
    /// <summary>
    /// Lightweight wrapper around a fixture member that exposes IsSelected,
    /// the player number and the team roles, writing changes back to the member.
    /// </summary>
    public partial class SelectableFixtureMember : ObservableObject
    {
        [ObservableProperty]
        private bool _isSelected;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(PlayerNumberText))]
        [NotifyPropertyChangedFor(nameof(HasPlayerNumber))]
        private string? _playerNumber;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(RoleBadge))]
        [NotifyPropertyChangedFor(nameof(HasRoleBadge))]
        private bool _isCaptain;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(RoleBadge))]
        [NotifyPropertyChangedFor(nameof(HasRoleBadge))]
        private bool _isViceCaptain;

        [ObservableProperty]
        private bool _isGoalKeeper;

        public SqliteFixtureMember Member { get; }

        /// <summary>
        /// Uses name plus surname when the stored full name is null or empty. For example, Name
        /// "Ana" with a null Surname gives "Ana ", which Trim turns into "Ana".
        /// </summary>
        public string DisplayName =>
            string.IsNullOrEmpty(Member.MemberFullname)
                ? (Member.Name + " " + Member.Surname).Trim()
                : Member.MemberFullname;

        public string PlayerNumberText => "#" + PlayerNumber;

        public bool HasPlayerNumber => !string.IsNullOrWhiteSpace(PlayerNumber);

        /// <summary>
        /// Captain takes precedence, so a member flagged as both captain and vice-captain shows
        /// "C".
        /// </summary>
        public string RoleBadge => IsCaptain ? "C" : IsViceCaptain ? "VC" : string.Empty;

        public bool HasRoleBadge => IsCaptain || IsViceCaptain;

        /// <summary>
        /// The owner sets this to persist a member after an edit; while it is null, edits still
        /// update Member but nothing is saved.
        /// </summary>
        internal Action<SelectableFixtureMember>? RequestSave { get; set; }

        public SelectableFixtureMember(SqliteFixtureMember member)
        {
            Member = member;
            // Backing fields are set directly instead of through the properties, so the change
            // hooks do not run and building a wrapper neither writes to the member nor requests a
            // save.
            _playerNumber = member?.PlayerNumber;
            _isCaptain = member?.IsCaptain ?? false;
            _isViceCaptain = member?.IsViceCaptain ?? false;
            _isGoalKeeper = member?.IsGoalKeeper ?? false;
        }

        partial void OnPlayerNumberChanged(string? value)
        {
            // The member is updated before the save request, so the callback sees the new value.
            Member.PlayerNumber = value;
            RequestSave?.Invoke(this);
        }

        partial void OnIsCaptainChanged(bool value)
        {
            Member.IsCaptain = value;
            RequestSave?.Invoke(this);
        }

        partial void OnIsViceCaptainChanged(bool value)
        {
            Member.IsViceCaptain = value;
            RequestSave?.Invoke(this);
        }

        partial void OnIsGoalKeeperChanged(bool value)
        {
            Member.IsGoalKeeper = value;
            RequestSave?.Invoke(this);
        }
    }
}
