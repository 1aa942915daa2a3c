/*
 * Button subclass that adds nothing to the base WPF Button.
 */
using System.Windows;
using System.Windows.Controls;

namespace Bridge_signalhound;

class CloseButton : Button
{
    public CloseButton() : base()
    {
    }
}
