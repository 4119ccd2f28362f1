// Replacement for DOTween (DG.Tweening enums and delegates, DG.Tweening.Core, Core.Enums, Plugins.Options): written from the program's calls.
namespace DG.Tweening
{
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom
    }

    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public enum ScrambleMode { None, All, Uppercase, Lowercase, Numerals, Custom }
    public enum LogBehaviour { Default, Verbose, ErrorsOnly }
    public enum UpdateType { Normal, Late, Fixed, Manual }

    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Core.Enums
{
    public enum UpdateMode { Update, Goto, IgnoreOnUpdate, IgnoreOnComplete }
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>
    /// Empty in this stub, whereas the DOTween struct carries a snapping flag.
    /// </summary>
    public struct FloatOptions { }
}
