// Stand-in for the third-party TextOnAPath control, which lays its text along a path.
// This one only shows its Text, as a TextBlock does.
using System.Windows.Controls;

namespace Utilities.UI.NotMyCode.TextOnAPath
{
    public class TextOnAPath : TextBlock
    {
    }
}
