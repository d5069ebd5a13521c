/*
 * Builds a tool settings panel that hosts the UI view over its own new UIViewModel, titles it and
 * attaches it to the add-in during construction; the Locate reference is only stored.
 */
using DalveRia.ViewModels;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.WPF;
using System.Windows.Controls;
using Bentley.DgnPlatformNET;

namespace DalveRia
{
    class ToolSettings : ToolSettingsHost
    {
        private Locate command;

        public ToolSettings(Locate command)
        {
            this.command = command;

           
            Views.UI settings = new Views.UI();
            settings.DataContext = new UIViewModel();
            Content = settings;

            Title = "Ejendomsinformation";
            Attach(AddIn.Instance);
        }
    }
}
