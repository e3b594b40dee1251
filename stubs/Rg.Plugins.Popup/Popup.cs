// Stand-in for Rg.Plugins.Popup: popup pages pushed onto and popped from a stack that the host
// shows above the current page, scaled in and out through their ScaleAnimation.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center
    }
}

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>
    /// Scales the popup's content from ScaleIn to 1 when shown and to ScaleOut when closed. The
    /// host draws no background or slide, so PositionIn, PositionOut and HasBackgroundAnimation
    /// are only kept.
    /// </summary>
    public class ScaleAnimation
    {
        public Enums.MoveAnimationOptions PositionIn { get; set; }

        public Enums.MoveAnimationOptions PositionOut { get; set; }

        public double ScaleIn { get; set; } = 0.8;

        public double ScaleOut { get; set; } = 0.8;

        public uint DurationIn { get; set; } = 200;

        public uint DurationOut { get; set; } = 200;

        public Easing EasingIn { get; set; } = Easing.Linear;

        public Easing EasingOut { get; set; } = Easing.Linear;

        public bool HasBackgroundAnimation { get; set; }

        internal Task Appearing(View content)
        {
            content.Scale = ScaleIn;
            return content.ScaleTo(1, DurationIn, EasingIn);
        }

        internal Task Disappearing(View content) => content.ScaleTo(ScaleOut, DurationOut, EasingOut);
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        public ScaleAnimation Animation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        /// <summary>
        /// The popups on screen, the top one last.
        /// </summary>
        public IReadOnlyList<PopupPage> PopupStack => stack;

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            page.Parent = Application.Current;
            stack.Add(page);
            if (animate && page.Animation != null && page.Content != null)
                await page.Animation.Appearing(page.Content);
        }

        /// <summary>
        /// Takes the top popup off the stack, then plays its closing animation.
        /// </summary>
        public async Task PopAsync(bool animate = true)
        {
            if (stack.Count == 0)
                throw new System.InvalidOperationException("There is no popup to pop.");
            var page = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            if (animate && page.Animation != null && page.Content != null)
                await page.Animation.Disappearing(page.Content);
            page.Parent = null;
        }
    }
}
