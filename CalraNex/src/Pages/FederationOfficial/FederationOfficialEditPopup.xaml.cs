/*
 * Edits one federation official in a popup. The constructor copies the item's fields into the
 * entry and switch controls. Cancel closes with null, and Save validates the input and closes with
 * a new item. Identity and affiliation fields are carried over from the item passed in, which is
 * never modified here, so the caller must apply the returned copy itself.
 */
using CalraNex.PageModels.FederationOfficial;
using CommunityToolkit.Maui.Views;

namespace CalraNex.Pages.FederationOfficial;

public partial class FederationOfficialEditPopup : Popup
{
    /// <summary>
    /// Source item, read only for the fields the popup does not edit when it builds the result.
    /// </summary>
    private readonly FederationOfficialItem _official;

    public FederationOfficialEditPopup(FederationOfficialItem official)
    {
        InitializeComponent();
        _official = official;

        NameEntry.Text = official.Name;
        SurnameEntry.Text = official.Surname;
        EmailEntry.Text = official.MemberEmail;
        // Null ID and cellphone show as empty text, so the Save checks treat them as blank rather
        // than null.
        IdNumberEntry.Text = official.IdNumber ?? string.Empty;
        CellphoneEntry.Text = official.Cellphone ?? string.Empty;
        IsUmpireSwitch.IsToggled = official.IsUmpire;
        IsTechTableSwitch.IsToggled = official.IsTechTable;
    }

    private void OnCancelClicked(object sender, EventArgs e)
    {
        // A null result tells the awaiting caller that nothing was saved.
        Close(null);
    }

    private void OnSaveClicked(object sender, EventArgs e)
    {
        var name = NameEntry.Text?.Trim() ?? string.Empty;
        var surname = SurnameEntry.Text?.Trim() ?? string.Empty;

        // The check runs on trimmed text, so a name of only spaces is rejected. Each failed check
        // queues an alert and returns, which leaves the popup open for correction.
        if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(surname))
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current!.MainPage!.DisplayAlert("Validation", "Name and Surname are required.", "OK");
            });
            return;
        }

        // A blank ID is allowed. Otherwise the untrimmed text must be exactly 13 characters, all
        // digits, so a 12-digit value fails.
        if (!string.IsNullOrWhiteSpace(IdNumberEntry.Text as string ?? string.Empty)
            && (IdNumberEntry.Text?.Length != 13 || !IdNumberEntry.Text.All(char.IsDigit)))
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current!.MainPage!.DisplayAlert("Validation", "ID number must be 13 digits.", "OK");
            });
            return;
        }

        // Same rule with 10 digits: a blank number passes, and a 9-digit value fails.
        if (!string.IsNullOrWhiteSpace(CellphoneEntry.Text as string ?? string.Empty)
            && (CellphoneEntry.Text?.Length != 10 || !CellphoneEntry.Text.All(char.IsDigit)))
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current!.MainPage!.DisplayAlert("Validation", "Contact number must be 10 digits.", "OK");
            });
            return;
        }

        // FullName is rebuilt from the trimmed parts, so "Jo" and "Smit" give "Jo Smit".
        var result = new FederationOfficialItem
        {
            FederationOfficialId = _official.FederationOfficialId,
            FederationMemberV1Id = _official.FederationMemberV1Id,
            MemberId = _official.MemberId,
            Name = name,
            Surname = surname,
            MemberEmail = EmailEntry.Text?.Trim() ?? string.Empty,
            FullName = $"{name} {surname}",
            MemberCode = _official.MemberCode,
            AffiliateName = _official.AffiliateName,
            IsUmpire = IsUmpireSwitch.IsToggled,
            IsTechTable = IsTechTableSwitch.IsToggled,
            OfficialTypeId = _official.OfficialTypeId,
            Index = _official.Index,
            IdNumber = IdNumberEntry.Text?.Trim() ?? string.Empty,
            Cellphone = CellphoneEntry.Text?.Trim() ?? string.Empty
        };

        Close(result);
    }
}
