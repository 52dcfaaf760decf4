using System.Collections;

namespace DragonPop
{
    /// <summary>
    /// Something a RootView animates in and out, such as a modal or its overlay.
    /// </summary>
    public interface IAnimatedView
    {
        IEnumerator AnimateIn();
        IEnumerator AnimateOut();
    }

    /// <summary>
    /// A modal that RootView shows until it is closed.
    /// </summary>
    public interface IModalView : IAnimatedView
    {
        bool Closed { get; }
        ModalResult Result { get; }
    }
}
