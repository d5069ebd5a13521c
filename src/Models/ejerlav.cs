/*
 * Holds address and ownership data. Value-type structs nest street, postal code, parcel and
 * ejerlav names under the adgangsadresse class, while ViewModelBase subclasses form the chain
 * ejerskab to feature to properties to ejendePerson to Person. The logic lives in read-only
 * properties that build display text: a code lookup, a share fraction, a reordered name and a
 * joined address. Only Jordstykke raises change notifications; the auto-properties notify nothing.
 */
using System;
using System.Collections.Generic;

namespace DalveRia.Models
{
    /// <summary>
    /// Only this outer type is a class, so its vejstykke, postnummer and jordstykke members are
    /// copied on assignment.
    /// </summary>
    public class adgangsadresse
    {
        public vejstykke vejstykke;
        public string husnr;

        public postnummer postnummer;

        public jordstykke jordstykke;
    }

    public struct vejstykke
    {
        public string navn;
    }
    public struct postnummer
    {
        public string nr;
        public string navn;
    }
    public struct jordstykke
    {
        public ejerlav ejerlav;
        public string matrikelnr;
    }
    public struct ejerlav
    {
        public string navn;
    }
    /// <summary>
    /// Root of the ownership chain; each feature pairs a type string with a properties object.
    /// </summary>
    public class ejerskab : Bentley.UI.Mvvm.ViewModelBase
    {
        public feature[] features { get; set; }
    }
    public class feature : Bentley.UI.Mvvm.ViewModelBase
    {
        public properties properties { get; set; }
        public string type { get; set; }
    }
    public class properties : Bentley.UI.Mvvm.ViewModelBase
    {
        public ViewModels.Jordstykke jordstykke;
        /// <summary>
        /// The setter also notifies JordstykkeLokalid, because that property has no setter and is
        /// read from jordstykke; without this, bound views would keep showing the old lokalid.
        /// </summary>
        public ViewModels.Jordstykke Jordstykke
        {
            get
            {
                return jordstykke;
            }
            set
            {
                if (jordstykke != value)
                {
                    this.jordstykke = value;
                    OnPropertyChanged("Jordstykke");
                    OnPropertyChanged("JordstykkeLokalid");
                }
            }
        }

        /// <summary>
        /// Empty string rather than null when no jordstykke is set.
        /// </summary>
        public string JordstykkeLokalid
        {
            get
            {
                if (jordstykke != null)
                    return jordstykke.lokalid;
                else
                    return "";
            }
        }

        /// <summary>
        /// Filled per instance by the constructor; its keys are compared against ejerforholdskode.
        /// </summary>
        Dictionary<string, string> Ejerforhold = new Dictionary<string, string>();

        public properties()
        {
            this.Ejerforhold.Add("10", "Privatpersoner eller interessentskab.");
            this.Ejerforhold.Add("20", "Almennyttig boligselskab.");
            this.Ejerforhold.Add("30", "Aktieselskaber, anpartsselskaber eller andet selskab(undtagen interessentskab).");
            this.Ejerforhold.Add("40", "Forening, legat eller selvejende institution.");
            this.Ejerforhold.Add("41", "Privat andelsboligforening.");
            this.Ejerforhold.Add("50", "Den kommune, hvori ejendommen er beliggende.");
            this.Ejerforhold.Add("60", "Anden primærkommune.");
            this.Ejerforhold.Add("70", "Amtskommune.");
            this.Ejerforhold.Add("80", "Staten.");
            this.Ejerforhold.Add("90", "Andet, herunder moderejendomme for bebyggelser, der er opdelt i ejerlejligheder samt ejendomme, der ejes af flere kategorier af ejere.");
            // Code 99 maps to empty text, so ejerforhold gives the same result for it as for an
            // unknown code.
            this.Ejerforhold.Add("99", "");
        }
        public int bestemtFastEjendomBFENr { get; set; }
        public string behandlingsID { get; set; }
        public string status { get; set; }
        public int faktiskEjerandel_naevner { get; set; }
        public int faktiskEjerandel_taeller { get; set; }
        public bool primaerKontakt { get; set; }
        public DateTime virkningFra { get; set; }
        public string ejerforholdskode { get; set; }
        /// <summary>
        /// The null check comes first because Dictionary.ContainsKey throws on a null key; code
        /// "41" yields "Privat andelsboligforening.", while null or "15" yields empty text.
        /// </summary>
        public string ejerforhold
        {
            get
            {
                if (ejerforholdskode != null && this.Ejerforhold.ContainsKey(ejerforholdskode))
                    return this.Ejerforhold[ejerforholdskode];
                return "";
            }
        }
        /// <summary>
        /// Shows numerator over denominator without reducing: taeller 2 and naevner 4 give "2/4",
        /// and unset values give "0/0".
        /// </summary>
        public string ejerandel
        {
            get
            {
                return faktiskEjerandel_taeller.ToString() + "/" + faktiskEjerandel_naevner.ToString();
            }
        }
        public ejendePerson ejendePerson { get; set; }

    }
    public class ejendeVirksomhed : Bentley.UI.Mvvm.ViewModelBase
    {
        public attributes attributes { get; set; }
    }

    public class attributes : Bentley.UI.Mvvm.ViewModelBase
    {
        public string CVRNummer { get; set; }

        public beliggenhedsadresse beliggenhedsadresse { get; set; }
    }

    public class beliggenhedsadresse : Bentley.UI.Mvvm.ViewModelBase
    {
        public string CVRNummer { get; set; }
    }

    public class ejendePerson : Bentley.UI.Mvvm.ViewModelBase
    {
        public Person Person { get; set; }
    }

    public class Person : Bentley.UI.Mvvm.ViewModelBase
    {
        public CprAdresse CprAdresse { get; set; }

        public Navn Navn { get; set; }

        /// <summary>
        /// Splits adresseringsnavn at commas and puts the second part first, so "Last,First"
        /// becomes "First Last"; a space after the comma is kept as a leading space.
        /// </summary>
        public string Name
        {
            get
            {
                if (Navn != null)
                {
                    string[] navne = this.Navn.adresseringsnavn.Split(',');
                    return navne[1] + " " + navne[0];
                }
                return "";
            }
        }

        public string Standardadresse { get; set; }

        /// <summary>
        /// Joins the separately set Standardadresse with CprAdresse's postal code and district, for
        /// example "Vej 1, 1234 By"; empty whenever CprAdresse is null, even if Standardadresse is
        /// set.
        /// </summary>
        public string adresse { get
            {
                if (CprAdresse != null)
                {
                    return this.Standardadresse + ", " + this.CprAdresse.postnummer + " " + this.CprAdresse.postdistrikt;
                }
                return "";
            } }

        public DateTime foedselsdato { get; set; }
        public bool foedselsdatoUsikkerhedsmarkering { get; set; }

        public string koen { get; set; }

        public string status { get; set; }
        public string id { get; set; }
        public DateTime statusdato { get; set; }
        public bool statusdatoUsikkerhedsmarkering { get; set; }
    }

    public class CprAdresse : Bentley.UI.Mvvm.ViewModelBase
    {
        public string cprKommunekode { get; set; }
        public string cprKommunenavn { get; set; }
        public string cprVejkode { get; set; }
        public string etage { get; set; }
        public string husnummer { get; set; }
        public string postdistrikt { get; set; }
        public string postnummer { get; set; }
        public string sidedoer { get; set; }
        public string vejadresseringsnavn { get; set; }
    }

    public class Navn : Bentley.UI.Mvvm.ViewModelBase
    {
        public string adresseringsnavn { get; set; }
    }
}
