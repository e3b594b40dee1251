// Stand-in for Prism.Forms services: the action sheet of the page on screen and the device's
// browser and platform name, through Xamarin.Forms.
using System;
using System.Threading.Tasks;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Services
{
    public enum RuntimePlatform
    {
        Unknown,
        Android,
        iOS
    }

    public interface IPageDialogService
    {
        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);
    }

    public interface IDeviceService
    {
        RuntimePlatform RuntimePlatform { get; }

        void OpenUri(Uri uri);
    }

    public class PageDialogService : IPageDialogService
    {
        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons)
            => PageNavigationService.CurrentPage().DisplayActionSheet(title, cancelButton, destroyButton, otherButtons);
    }

    public class DeviceService : IDeviceService
    {
        public RuntimePlatform RuntimePlatform
            => Enum.TryParse<RuntimePlatform>(Device.RuntimePlatform, out var platform) ? platform : RuntimePlatform.Unknown;

        public void OpenUri(Uri uri) => Device.OpenUri(uri);
    }
}
