/*
 * Preview model that raises property changes and exposes its comparable counterpart.
 */
using System.ComponentModel;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.Client.Compare
{
    public interface IPreviewModelEx : IPreviewModel, INotifyPropertyChanged
    {
        IComparablePreviewModel Comparable { get; }
    }
}
