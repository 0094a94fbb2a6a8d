/*
 * Code-behind for the type list view; its ViewModel property casts DataContext to
 * TypeSelectorViewModel and throws if another type is set.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Controls;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Dialogs.TypeSelector
{
    public partial class TypeListViewControl : UserControl
    {
        public TypeListViewControl()
        {
            InitializeComponent();
        }

        private TypeSelectorViewModel ViewModel => (TypeSelectorViewModel)DataContext;
    }
}
