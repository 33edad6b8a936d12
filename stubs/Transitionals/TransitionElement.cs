// Stand-in for the Transitionals library's TransitionElement: a content host that shows its new
// content at once, without a transition animation.
using System.Windows.Controls;

namespace Transitionals.Controls
{
    public class TransitionElement : ContentControl
    {
    }
}
