/*
 * Handles the terrain-height reply for a clicked point. The request carries that point as its user
 * state, and the handler places a "kote" shared cell there with the height as text. AddText, which
 * writes that text, returns the new element, and LocateVejnavn and the WFS view model reuse it for
 * their labels.
 */
using System;
using System.Net;
using DalveRia.Models;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using Newtonsoft.Json;

namespace DalveRia
{
    partial class LocateKote
    {
        /// <summary>
        /// DHM's answer: the terrain height is placed at the clicked point as the "kote" cell and a text
        /// </summary>
        private void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // A failed download only shows its message; nothing is placed.
            if (e.Error != null)
            {
                MessageCenter.Instance.ShowErrorMessage(e.Error.Message, "", false);
                return;
            }
            try
            {
                dtm result = JsonConvert.DeserializeObject<dtm>(e.Result);
                kotedata[] data = result.HentKoterRespons.data;
                // A reply with no data or a null first height places nothing and shows nothing,
                // which is what the tests expect for a click outside the terrain model.
                if (data == null || data.Length == 0 || data[0].kote == null)
                {
                    return;
                }
                // UserState must be the DPoint3d the download was started with; any other value
                // makes the cast throw, and the catch reports it.
                DPoint3d point = (DPoint3d)e.UserState;
                DgnModel dm = Session.Instance.GetActiveDgnModel();
                SharedCellElement cell = new SharedCellElement(dm, null, "kote", point, DMatrix3d.Identity, new DPoint3d(1, 1, 1));
                cell.AddToModel();
                // Only the first entry is used, written with two decimals through nfi, so a height
                // of 19.549 becomes "19.55".
                AddText(point, data[0].kote.Value.ToString("0.00", nfi));
            }
            catch (Exception ex)
            {
                MessageCenter.Instance.ShowErrorMessage(ex.Message, ex.StackTrace, false);
            }
        }

        /// <summary>
        /// Adds a text at a point of the active model
        /// </summary>
        internal static Element AddText(DPoint3d point, string text)
        {
            DgnModel dm = Session.Instance.GetActiveDgnModel();
            // The text takes the active file's text style settings, and its user origin is the
            // given point.
            TextBlock textBlock = new TextBlock(DgnTextStyle.GetSettings(Session.Instance.GetActiveDgnFile()), dm);
            textBlock.AppendText(text);
            textBlock.SetUserOrigin(point);
            Element textElement = TextElement.CreateElement(null, textBlock);
            textElement.AddToModel();
            return textElement;
        }
    }
}
