/*
 * Keeps a Popup placed next to its target while the window that holds the target is dragged. When
 * the popup loads, it walks up from PlacementTarget to the root element. If that root is a Window
 * with an HwndSource, it hooks that window's message loop. Each WM_MOVING message then calls
 * Update, which resets Placement so WPF computes the popup's position again. The hooked source is
 * kept in a field so a later Loaded event, or detaching, can remove the hook.
 */
using System;

using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using Microsoft.Xaml.Behaviors;

namespace evritra.mivenor.service.evrirex.rescue
{
    public class AutoRepositionPopupBehavior : Behavior<Popup>
    {
        /// <summary>
        /// Windows message that a window receives again and again while the user drags it.
        /// </summary>
        const int WM_MOVING = 0x0216;

        /// <summary>
        /// Climbs parent links until none is left and returns the last element that had a value. It
        /// uses the visual tree for Visual and Visual3D and the logical tree otherwise, because
        /// VisualTreeHelper.GetParent rejects non-visual elements.
        /// </summary>
        private DependencyObject GetTopmostParent(DependencyObject element)
        {
            // Starting from the input means a null element gives back null.
            var topmost = element;
            while (element != null)
            {
                topmost = element;
                element = element is Visual || element is Visual3D
                    ? VisualTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
            }

            return topmost;
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            // wait till Popup is initialized
            AssociatedObject.Loaded += AssociatedObject_Loaded;
        }

        private void AssociatedObject_Loaded(object s, RoutedEventArgs e)
        {
            // With no PlacementTarget this yields null and no hook is added. Loaded can fire
            // more than once, so the hook added before is removed first.
            var window = GetTopmostParent(AssociatedObject.PlacementTarget) as Window;
            if (window != null)
            {
                var helper = new WindowInteropHelper(window);
                // If the window has no HwndSource yet, FromHwnd yields null and no hook is added.
                var source = HwndSource.FromHwnd(helper.Handle);
                if (source != null)
                {
                    hookedSource?.RemoveHook(HwndMessageHook);
                    source.AddHook(HwndMessageHook);
                    hookedSource = source;
                }
            }
        }

        /// <summary>
        /// The window the hook was added to, so it can be removed.
        /// </summary>
        private HwndSource hookedSource;

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
            hookedSource?.RemoveHook(HwndMessageHook);
            hookedSource = null;
            base.OnDetaching();
        }

        /// <summary>
        /// Returns zero and leaves bHandled false, so the window still handles the move itself.
        /// </summary>
        private IntPtr HwndMessageHook(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool bHandled)
        {
            if (msg == WM_MOVING)
                Update();

            return IntPtr.Zero;
        }

        /// <summary>
        /// Writing a different Placement and then the saved one makes the popup recalculate its
        /// position without changing the final setting.
        /// </summary>
        public void Update()
        {
            var placement = AssociatedObject.Placement;
            AssociatedObject.Placement = PlacementMode.Relative;
            AssociatedObject.Placement = placement;
        }
    }
}
