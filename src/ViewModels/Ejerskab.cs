/*
 * Builds a view model for one ownership record of a property from a dynamic JSON object, filling
 * owner name, owner address, ownership share and ownership category in the constructor. It then
 * starts an asynchronous download from the Datafordeler EBR REST service. When that download
 * completes, the handler fills BFEAdresse and raises a change notification. Every other property
 * is fixed once the constructor returns, but BFEAdresse stays unset until the download succeeds.
 */
using Bentley.UI.Mvvm;
using System;
using Os = System.Net.NetworkInformation.OperationalStatus;
using System.Net.NetworkInformation;
using System.Net;
using System.Windows;
using System.Text;
using Bentley.DgnPlatformNET;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Message = System.Windows.MessageBox;
using Bentley.GeometryNET;
using System.IO;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Media.Media3D;
using Newtonsoft.Json;
using Path = System.IO.Path;

namespace DalveRia.ViewModels
{
    public class Ejerskab : Bentley.UI.Mvvm.ViewModelBase
    {
        /// <summary>
        /// Maps ownership code strings to descriptive texts and is filled again for each instance;
        /// a code missing from the table leaves Ejerforhold null.
        /// </summary>
        private Dictionary<string, string> EjerforholdK = new Dictionary<string, string>();
        
        public Ejerskab(dynamic data, Jordstykke jordstykke)
        {
            this.Jordstykke = jordstykke;
            
            EjerforholdK.Add("10","Privatpersoner eller interessentskab.");
            EjerforholdK.Add("20","Almennyttig boligselskab.");
            EjerforholdK.Add("30","Aktieselskaber, anpartsselskaber eller andet selskab(undtagen interessentskab).");
            EjerforholdK.Add("40","Forening, legat eller selvejende institution.");
            EjerforholdK.Add("41","Privat andelsboligforening.");
            EjerforholdK.Add("50","Den kommune, hvori ejendommen er beliggende.");
            EjerforholdK.Add("60","Anden primærkommune.");
            EjerforholdK.Add("70","Amtskommune.");
            EjerforholdK.Add("80","Staten.");
            EjerforholdK.Add("90","Andet, herunder moderejendomme for bebyggelser, der er opdelt i ejerlejligheder samt ejendomme, der ejes af flere kategorier af ejere.");
            EjerforholdK.Add("99","");

            properties = data.properties;
            BFEnummer = (string) properties.bestemtFastEjendomBFENr;
            // The owner source is picked in order: company, then person, then the list of owner
            // entries.
            if (properties.ejendeVirksomhed != null){
                Navn = (string) properties.ejendeVirksomhed.attributes.navn;
                dynamic adresse = properties.ejendeVirksomhed.attributes.beliggenhedsadresse;
                // Keys containing dots are read through the indexer, because they cannot be
                // written as member names.
                EjerAdresse = adresse["CVRAdresse.vejnavn"] + " "
                    + adresse["CVRAdresse.husnummerFra"] + ", "
                    + adresse["CVRAdresse.postnummer"] + " "
                    + adresse["CVRAdresse.postdistrikt"];
            }
            else if (properties.ejendePerson != null) {
                if (properties.ejendePerson.Person.Navn.adresseringsnavn != null) {
                    // The name is split on commas and its first two parts are swapped, so
                    // "Doe,Jane" becomes "Jane Doe"; this expects at least one comma.
                    string[] s = properties.ejendePerson.Person.Navn.adresseringsnavn.ToString().Split(',');
                    Navn = s[1] + " " + s[0];
                }
                // The person's address is built even when no addressing name was present.
                dynamic person = properties.ejendePerson.Person;
                EjerAdresse = person.Standardadresse + ", "
                            + person.CprAdresse.postnummer + " "
                            + person.CprAdresse.postdistrikt;
            } 
            else if (properties.ejeroplysninger.features.Count > 0)
            {
                // Every entry with status "gældende" overwrites Navn, so the last matching entry
                // wins.
                foreach (var eje in properties.ejeroplysninger.features)
                {
                    if (eje.properties.status.ToString() == "gældende")
                    {
                        Navn = (string) eje.properties.navn;
                    }
                }
            }
            if (EjerforholdK.ContainsKey(properties.ejerforholdskode.ToString()))
                Ejerforhold = EjerforholdK[properties.ejerforholdskode.ToString()];
            
            // Joins numerator and denominator as text, so 1 and 2 give "1/2".
            Ejerandel = properties.faktiskEjerandel_taeller + "/" + properties.faktiskEjerandel_naevner;
            
            // Download dynamisk addresse
            WebClient Ebr = new WebClient();
            // UTF-8 decoding keeps Danish letters in the JSON intact.
            Ebr.Encoding = Encoding.UTF8;
            Ebr.DownloadStringCompleted += new DownloadStringCompletedEventHandler(Ebr_DownloadStringCompleted);
            string url = string.Format("https://services.datafordeler.dk/EBR/Ejendomsbeliggenhed/1/REST/Ejendomsbeliggenhed?username={0}&password={1}&BFEnr={2}&format=JSON",DalveRia.AddIn.DFUsername,DalveRia.AddIn.DFPassword,properties.bestemtFastEjendomBFENr);
            // The parcel is passed as the user token, which the handler does not read.
            Ebr.DownloadStringAsync(new Uri(url), jordstykke);
        }
        
        void Ebr_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // On error or cancellation BFEAdresse simply stays unset.
            if (e.Error != null || e.Cancelled)
                return;

            dynamic entry = JsonConvert.DeserializeObject<dynamic>(e.Result);

            foreach (var r in entry.features)
            {
                foreach (var s in r.properties.adresse)
                {
                    // Each address overwrites the previous one, and house-number entries come
                    // after addresses within a feature, so the last value seen is kept.
                    BFEAdresse = (string) s.adressebetegnelse;
                    // The auto-property raises no notification itself, so bindings would not see
                    // the late value without this call.
                    OnPropertyChanged("BFEAdresse");
                }
                foreach (var h in r.properties.husnummer)
                {
                    BFEAdresse = (string) h.adgangsadressebetegnelse;
                    OnPropertyChanged("BFEAdresse");
                }
            }
        }

        /// <summary>
        /// Holds the raw dynamic record that the constructor reads from.
        /// </summary>
        public dynamic properties { get; set; }
        public Jordstykke Jordstykke { get; set; }

        public string JordstykkeLokalid
        {
            get { return this.Jordstykke.lokalid; }
        }
        
        public string Navn { get; set; }
        
        /// <summary>
        /// Only the download handler sets this value.
        /// </summary>
        public string BFEAdresse { get; set; }

        public string EjerAdresse { get; set; }

        public string Ejerandel { get; set; }
        public string Ejerforhold { get; set; }

        public string BFEnummer { get; set; }
    }
}
