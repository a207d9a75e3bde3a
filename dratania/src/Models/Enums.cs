/*
 * Holds string constants spelling the two Visibility member names, for code that sets visibility
 * by name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace dratania.Models
{
    public class Enums
    {
        public const String UISHOW = "Visible";
        public const String UIDISAPPEAR = "Collapsed";
    }
}
