// Stand-in for CommunityToolkit.Maui.Core.IPopupService: only named as a constructor parameter type by the app.
namespace CommunityToolkit.Maui.Core;

public interface IPopupService
{
}
