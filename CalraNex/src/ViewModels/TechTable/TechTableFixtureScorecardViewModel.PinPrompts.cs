/*
 * Checks a PIN entered for the fixture's home or away umpire and returns the name of the umpire
 * who signed. Each check tries the one-time code service first and then an ID-number fallback. On
 * success the name comes from GetMemberFullNameAsync, then from the fixture's stored full name,
 * then from a fixed label. Null means no umpire is assigned or neither check passed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using WelvaDor.Data.Services;
using WelvaDor.Data.Services.Sqlite.Interface;
using CalraNex.Services;
using CalraNex.Services.Interfaces;

using WelvaDor.Data.Models.Sqlite;
using Syncfusion.Maui.Expander;

namespace CalraNex.ViewModels.TechTable
{
	public partial class TechTableFixtureScorecardViewModel : ObservableObject, IDisposable
	{
		private async Task<string?> PromptMemberPinAndGetNameAsync(string pin)
		{
			// With no home umpire there is nothing to verify against, so this returns null before
			// either check runs.
			if (Fixture?.HomeUmpireMemberid is not int homeId)
				return null;

			var homeResult = await _memberOtpService.VerifyOtpAsync(homeId, pin);

			if (homeResult)
				return await GetMemberFullNameAsync(Fixture!.HomeUmpireMemberid!.Value)
					   ?? Fixture.HomeUmpireFullname
					   ?? "Home Umpire";

			// This is reached only when the code did not match, and the same pin is then tried as
			// an ID number.
			if (await VerifyIdNumberFallbackAsync(Fixture!.HomeUmpireMemberid!.Value, pin))
				return await GetMemberFullNameAsync(Fixture.HomeUmpireMemberid!.Value)
					   ?? Fixture.HomeUmpireFullname
					   ?? "Home Umpire";

			return null;
		}

		/// <summary>
		/// This follows the same steps as the home check, using the away umpire's id, stored name
		/// and label.
		/// </summary>
		private async Task<string?> PromptAwayUmpirePinAndGetNameAsync(string pin)
		{
			if (Fixture?.AwayUmpireMemberid is not int awayId)
				return null;

			var awayResult = await _memberOtpService.VerifyOtpAsync(awayId, pin);

			if (awayResult)
				return await GetMemberFullNameAsync(Fixture!.AwayUmpireMemberid!.Value)
					   ?? Fixture.AwayUmpireFullname
					   ?? "Away Umpire";

			if (await VerifyIdNumberFallbackAsync(Fixture!.AwayUmpireMemberid!.Value, pin))
				return await GetMemberFullNameAsync(Fixture.AwayUmpireMemberid!.Value)
					   ?? Fixture.AwayUmpireFullname
					   ?? "Away Umpire";

			return null;
		}
	}
}
