/*
 * Pairs an icon with a brush that defaults to the otherActionValueColorKey application resource,
 * or to null when that resource isn't a Brush.
 */
using System.Windows;
using System.Windows.Media;

namespace QuavoLin.UI.Models
{
    public class TemplateDataModel
    {
        public string Icon { get; set; }
        public Brush Color { get; set; } = Application.Current.Resources["otherActionValueColorKey"] as Brush;
    }
}
