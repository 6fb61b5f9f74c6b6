namespace CalraNex.Services;

/// <summary>
/// Contract for showing global sync-pending banners.
/// </summary>
public interface ISyncBannerService
{
    /// <summary>
    /// Shows a banner with a sync action button and a later option.
    /// </summary>
    Task<bool> ShowSyncPendingBannerAsync(string message, string syncUpPendingText = "Sync Up Pending", string laterText = "Later");
}
