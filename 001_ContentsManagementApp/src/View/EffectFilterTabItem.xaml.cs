/*
 * User control whose code-behind only loads its XAML layout in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Prism.Commands;

namespace ContentsManagementApp.View
{
    public partial class EffectFilterTabItem : UserControl
    {
        public EffectFilterTabItem()
        {
            InitializeComponent();
        }
    }
}
