/*
 * Code-behind for a XAML resource dictionary whose constructor adds no setup of its own.
 */
using System.Collections.Generic;

namespace zalbenix
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    /// <summary>
    /// Interação lógica para Dictionary.xaml
    /// </summary>
    public partial class Dictionary : ResourceDictionary
    {
        public Dictionary()
        {
        }
    }
}
