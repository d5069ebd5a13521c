/*
 * Hosts the UI view in a dockable window with its own UIViewModel, keeping at most one instance in
 * a static field. OpenWindow creates and shows a window only when none is open, and CloseWindow
 * closes the current one. OnClosed resets the view model, detaches the window and clears the
 * static field, so a later OpenWindow builds a new window.
 */
using System.Windows.Controls;
using DalveRia.ViewModels;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.WPF;
using Bentley.Windowing;
using System;

namespace DalveRia.Views
{
    class DockWindow : DockableWindow
    {
        static DockWindow s_Window;
        UIViewModel ui = new UIViewModel();
        public DockWindow()
        {
            UI settings = new UI();
            settings.DataContext = ui;
            Content = settings;

            Title = "DalveRia";

            Attach(AddIn.Instance, "DalveRia", new System.Drawing.Size(100, 100));
        }

        protected override void OnClosed(EventArgs e)
        {
            ui.Reset();
            base.OnClosed(e);

            Detach();
            s_Window = null;
        }

        private void DockWindow_ContentCloseQuery(object sender, ContentCloseEventArgs e)
        {
           
        }

        public static void OpenWindow(string unparsed)
        {
            if (s_Window == null)
            {
                s_Window = new DockWindow();
                s_Window.Show();
            }
        }

        public static void CloseWindow(string unparsed)
        {
            if (s_Window != null)
            {
                s_Window.Close();
            }
        }
    }
}
