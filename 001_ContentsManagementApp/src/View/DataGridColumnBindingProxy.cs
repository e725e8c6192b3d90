/*
 * Holds a single bindable Data value in a Freezable. Declared as a resource, it lets elements
 * outside the visual tree, such as DataGrid columns, reach a bound value through Data.
 */
using System.Windows;

namespace ContentsManagementApp.View
{
    public class DataGridColumnBindingProxy : Freezable
    {
        #region Freezable のオーバーライド
        /// <summary>
        /// Freezable requires this override to create new instances when cloning.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new DataGridColumnBindingProxy();
        }
        #endregion

        #region バインドプロパティ
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
            "Data",
            typeof(object),
            typeof(DataGridColumnBindingProxy),
            new UIPropertyMetadata(null)
        );

        public object Data
        {
            get
            {
                return GetValue(DataProperty);
            }
            set
            {
                SetValue(DataProperty, value);
            }
        }

        #endregion
    }
}
