/*
 * Refresh synchronously runs an empty delegate at Loaded priority, pumping pending layout and
 * render work first.
 */
using System;

namespace GalleLix
{
    public static class uiElementExtension
    {
        public static void Refresh(this System.Windows.UIElement uiElement)
        {
            uiElement.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Loaded, EmptyDelegate);
        }
        private static Action EmptyDelegate = () => { };
    }
}
