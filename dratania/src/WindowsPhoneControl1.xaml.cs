/*
 * Code-behind for a user control that only loads its XAML layout and adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace dratania
{
    public partial class WindowsPhoneControl1 : UserControl
    {
        public WindowsPhoneControl1()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
