/*
 * Handles the nearest-road reply by reading the road name from the feature's properties and
 * writing it as text at the clicked point through LocateKote.AddText.
 */
using System;
using System.Net;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using Newtonsoft.Json;

namespace DalveRia
{
    partial class LocateVejnavn
    {
        /// <summary>
        /// DAWA's nearest road segment (a GeoJSON Feature): its name is placed at the clicked point
        /// </summary>
        private void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageCenter.Instance.ShowErrorMessage(e.Error.Message, "", false);
                return;
            }
            try
            {
                dynamic feature = JsonConvert.DeserializeObject(e.Result);
                string navn = feature.properties.navn;
                // The point returns through UserState, so each reply lands at its own click even
                // when a second click is made before the first reply arrives.
                LocateKote.AddText((DPoint3d)e.UserState, navn);
            }
            catch (Exception ex)
            {
                MessageCenter.Instance.ShowErrorMessage(ex.Message, ex.StackTrace, false);
            }
        }
    }
}
