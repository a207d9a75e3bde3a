/*
 * Callbacks that receive a new horizontal or vertical offset as a double.
 */
using System.Windows;
using System.Windows.Controls;


namespace UIExtensionMethods
{
    public interface ISupportOffsetChanges
    {
        void HorizontalOffsetChanged(double offset);
        void VerticalOffsetChanged(double offset);
    }
}
