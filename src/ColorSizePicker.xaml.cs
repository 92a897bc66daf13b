/*
 * Initializes the user control from its XAML markup and adds no logic of its own in code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Coding4Fun.Phone.Controls;

namespace Draw2Me
{
    public partial class ColorSizePicker : UserControl
    {
        public ColorSizePicker()
        {
            InitializeComponent();
        }
    }
}
