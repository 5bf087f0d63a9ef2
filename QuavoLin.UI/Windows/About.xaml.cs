using IXDENIA;
using QuavoLin.UI.CustomControls;
using QuavoLin.UI.Helpers;

namespace QuavoLin.UI.Windows
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : TGWindow
    {
        public About()
        {
            InitializeComponent();
            txtVersion.Text = "v" + UIHelper.Version;
            imgDiscord.MouseLeftButtonDown += (s, e) => IOHelper.VisitUrl(Branding.Discord);
        }
    }
}
