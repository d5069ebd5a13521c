/*
 * Wraps one address record from the JSON model for display, formatting it as a street-and-postcode
 * line and a plot line. TingbogCommand lazily creates a RelayCommand that starts an asynchronous
 * download querying a search endpoint with street, house number and postcode. When the download
 * completes, the JSON reply is parsed and the first item's uuid is opened in the default browser.
 * Download and parse failures are swallowed, so the command gives no feedback on error.
 */
using DalveRia.Models;
using Bentley.UI.Mvvm;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Windows.Input;

namespace DalveRia.ViewModels
{
    public class Adresse : ViewModelBase
    {
        RelayCommand tingbogCommand;

        WebClient wc = new WebClient();
        public Adresse(adgangsadresse data)
        {
            Adgangsadresse = data;
            // UTF-8 is set so that non-ASCII letters in the reply decode correctly.
            wc.Encoding = Encoding.UTF8;
            wc.DownloadStringCompleted += wc_DownloadStringCompleted;   
        }
        public Adresse()
        {
        }

        void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                if (e.Error == null)
                {
                    tingbogResponse r = JsonConvert.DeserializeObject<tingbogResponse>(e.Result);
                    // Zero items means no match, and nothing is opened.
                    if (r.items.Length > 0)
                    {
                        Process.Start("https://www.tinglysning.dk/m/ejendom/" + r.items[0].uuid);
                    }
                }
            
            }
            catch (Exception)
            {
            
            }

        }

        public string AdresseString
        {
            get { 
                // A null Adgangsadresse, as left by the parameterless constructor, yields an empty
                // string; the setter discards any value.
                if (Adgangsadresse != null)
                {
                    return Adgangsadresse.vejstykke.navn + " " + Adgangsadresse.husnr + ", " + Adgangsadresse.postnummer.nr + " " + Adgangsadresse.postnummer.navn;
                }
                else
	            {
                    return "";
	            }
            
            }
            set { }
        }

        public string Matrikel
        {
            get { return "Matr.: " + Adgangsadresse.jordstykke.matrikelnr + ", " + Adgangsadresse.jordstykke.ejerlav.navn; }
        }
        

        public adgangsadresse Adgangsadresse
        {
            get;
            set;
        }

        public ICommand TingbogCommand
        {
            get
            {
                if (tingbogCommand == null)
                {
                    tingbogCommand = new RelayCommand(Tingbog);
                }
                return tingbogCommand;
            }
        }

        private void Tingbog()
        {
           // The query repeats AdresseString's street, house number and postcode but leaves out
           // the town name.
           wc.DownloadStringAsync(new Uri("https://www.tinglysning.dk/rest/soeg/" + Adgangsadresse.vejstykke.navn + " " + Adgangsadresse.husnr + ", " + Adgangsadresse.postnummer.nr));
        }
    }
}
