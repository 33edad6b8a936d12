/*
 * Once the control is loaded, reads the display's device transform and applies its inverse as a
 * layout transform, so the children are laid out in physical pixels whatever the system DPI
 * scaling.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ScreensServer.Presentation {
    public class DisableHighDpiDecorator : Decorator {
        public DisableHighDpiDecorator() {
            Loaded += delegate {
                Matrix matrix = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
                ScaleTransform scale = new ScaleTransform(1 / matrix.M11, 1 / matrix.M22);
                if (scale.CanFreeze)
                    scale.Freeze();
                
                LayoutTransform = scale;
            };
        }
    }
}
