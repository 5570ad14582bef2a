using System.ComponentModel;
using System.Windows;

namespace VelreTix.Helpers
{
    static class DesignTimeHelper
    {
        /// <summary>
        /// True inside the XAML designer, where no card can be read.
        /// </summary>
        public static bool IsInDesignMode
        {
            get { return (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue; }
        }
    }
}
