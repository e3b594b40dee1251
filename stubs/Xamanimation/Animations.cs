// Stand-in for Xamanimation: animations declared in XAML resources whose Begin() runs the
// matching Xamarin.Forms view animation (FadeTo, ScaleTo, TranslateTo) on Target and completes
// when it ends.
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamanimation
{
    public enum EasingType
    {
        Linear,
        CubicIn,
        CubicOut
    }

    public abstract class AnimationBase
    {
        public VisualElement Target { get; set; }

        /// <summary>
        /// Milliseconds, as text.
        /// </summary>
        public string Duration { get; set; } = "1000";

        public EasingType Easing { get; set; }

        protected uint Length => uint.Parse(Duration, CultureInfo.InvariantCulture);

        protected Easing EasingFunction
            => Easing == EasingType.CubicIn ? Xamarin.Forms.Easing.CubicIn
             : Easing == EasingType.CubicOut ? Xamarin.Forms.Easing.CubicOut
             : Xamarin.Forms.Easing.Linear;

        public abstract Task Begin();
    }

    /// <summary>
    /// A fade that also slides the target a little in its Direction.
    /// </summary>
    public abstract class FadeAnimationBase : AnimationBase
    {
        public enum FadeDirection
        {
            None,
            Up,
            Down
        }

        public FadeDirection Direction { get; set; }

        protected double Distance => Direction == FadeDirection.Up ? -25 : Direction == FadeDirection.Down ? 25 : 0;
    }

    public class FadeInAnimation : FadeAnimationBase
    {
        public override Task Begin()
        {
            Target.Opacity = 0;
            Target.TranslationY = -Distance;
            return Task.WhenAll(
                Target.FadeTo(1, Length, EasingFunction),
                Target.TranslateTo(Target.TranslationX, 0, Length, EasingFunction));
        }
    }

    public class FadeOutAnimation : FadeAnimationBase
    {
        public override Task Begin()
            => Task.WhenAll(
                Target.FadeTo(0, Length, EasingFunction),
                Target.TranslateTo(Target.TranslationX, Target.TranslationY + Distance, Length, EasingFunction));
    }

    public class FadeToAnimation : AnimationBase
    {
        public double Opacity { get; set; }

        public override Task Begin() => Target.FadeTo(Opacity, Length, EasingFunction);
    }

    public class ScaleToAnimation : AnimationBase
    {
        public double Scale { get; set; } = 1;

        public override Task Begin() => Target.ScaleTo(Scale, Length, EasingFunction);
    }

    public class TranslateToAnimation : AnimationBase
    {
        public double TranslateY { get; set; }

        public override Task Begin() => Target.TranslateTo(Target.TranslationX, TranslateY, Length, EasingFunction);
    }

    /// <summary>
    /// Runs its animations one after another, each on the story board's Target unless it has its
    /// own.
    /// </summary>
    [ContentProperty(nameof(Animations))]
    public class StoryBoard : AnimationBase
    {
        public List<AnimationBase> Animations { get; } = new List<AnimationBase>();

        public override async Task Begin()
        {
            foreach (var animation in Animations)
            {
                animation.Target = animation.Target ?? Target;
                await animation.Begin();
            }
        }
    }
}
