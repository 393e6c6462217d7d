using System.ComponentModel;

namespace Ixvevo.PelnoRex.UI.Model
{
    /// <summary>
    /// An item placed on a touch canvas. Its container binds to Left and Top, so changes are
    /// reported through PropertyChanged.
    /// </summary>
    public interface ICanvasItem : INotifyPropertyChanged
    {
        double Left { get; set; }

        double Top { get; set; }
    }
}
