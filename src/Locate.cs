/*
 * Implements a MicroStation primitive tool that passes each data click to a UIViewModel, whose WPF
 * view is shown in a tool settings panel. The constructor links the view model to the settings
 * host and builds the panel only when the view model reports a GCS, and OnInstall refuses
 * installation otherwise. OnPostInstall attaches the panel. Clicks are forwarded only while the
 * add-in licence is valid. Reset and cleanup clear the view model, and cleanup also detaches and
 * disposes the panel.
 */
using DalveRia.ViewModels;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.WPF;
using Bentley.Windowing;
using Bentley.UI.Mvvm;
using System.Windows;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;

namespace DalveRia
{
    class Locate : Bentley.DgnPlatformNET.DgnPrimitiveTool
    {
        UIViewModel ui = new UIViewModel();
        ToolSettingsHost toolSettings = new ToolSettingsHost();

        public Locate(int toolId, int prompt) : base(toolId, prompt)
        {
            ui.ToolSetings = toolSettings;
            // Without a GCS the error is shown and the panel gets no title or content, so
            // OnInstall returns false for this instance.
            if (ui.GCS == null)
            {
                MessageCenter.Instance.ShowErrorMessage("Filen er ikke stemplet med et koordinatsystem. \nProgrammet kan kun bruges på filer som er stemplet med et koordinatsystem.", "", false);
                return;
            }

            Views.UI settings = new Views.UI();
            settings.DataContext = ui;
            toolSettings.Title = "Ejendomsinformation";
            toolSettings.Content = settings;
        }

        protected override string GetToolName()
        {
            return "Klik i kortet for at se ejendomsinformation";
        }


        protected override void OnPostInstall()
        {
            toolSettings.Attach(AddIn.Instance);
        }
        protected override bool OnInstall()
        {
            return ui.GCS != null;
        }
        protected override bool OnDataButton(DgnButtonEvent ev)
        {
            if (AddIn.LicenseIsValid)
            {
                ui.DataPoint(ev);
            }
            else
            {
                MessageCenter.Instance.ShowErrorMessage("License is not valid for Ejendomsinformation", "", true);
            }
            return true;
        }
        protected override void OnCleanup()
        {
            ui.Reset();
            toolSettings.Detach();
            toolSettings.Dispose();
        }
        protected override bool OnResetButton(DgnButtonEvent ev)
        {
            ui.Reset();
            this.ExitTool();
            return true;
        }
        protected override void OnRestartTool()
        {
            // Restarting installs a fresh instance, which creates a new view model and settings
            // host and runs the GCS check again.
            new Locate(0, 0).InstallTool();
        }
    }
}
