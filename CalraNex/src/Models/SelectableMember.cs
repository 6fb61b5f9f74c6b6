using CommunityToolkit.Mvvm.ComponentModel;

namespace CalraNex.Models;

public partial class SelectableMember : ObservableObject
{
    /// <summary>
    /// Changing IsSelected also raises change notifications for all three colour properties, so the
    /// row and checkbox visuals refresh together.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(RowBackground))]
    [NotifyPropertyChangedFor(nameof(CheckBoxBackground))]
    [NotifyPropertyChangedFor(nameof(CheckBoxStroke))]
    private bool _isSelected;

    public WelvaDor.Data.Models.Sqlite.SqliteAffiliateLeagueMember Member { get; }

    /// <summary>Row highlight: transparent when deselected, dark blue tint when selected.</summary>
    public string RowBackground => IsSelected ? "#1E3A5F" : "Transparent";

    /// <summary>CheckBox fill: transparent when deselected, brand indigo when selected.</summary>
    public string CheckBoxBackground => IsSelected ? "#512BD4" : "Transparent";

    /// <summary>CheckBox border: grey outline when deselected, indigo when selected.</summary>
    public string CheckBoxStroke => IsSelected ? "#512BD4" : "#6B7280";

    public SelectableMember(WelvaDor.Data.Models.Sqlite.SqliteAffiliateLeagueMember member, bool isSelected = false)
    {
        Member = member;
        // Sets the backing field directly, so construction raises no PropertyChanged event.
        _isSelected = isSelected;
    }
}
