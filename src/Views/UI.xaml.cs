using System.Windows.Controls;

namespace DalveRia.Views
{
    /// <summary>
    /// Ejendomsinformation: the panel that DockWindow, Locate and ToolSettings show with a UIViewModel
    /// </summary>
    public partial class UI : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the controls declared in UI.xaml; without it the panel is
        /// empty.
        /// </summary>
        public UI()
        {
            InitializeComponent();
        }
    }
}
