/*
 * Holds one land parcel's identifiers, geometry and colour for view binding, with address and
 * ownership lists created in the constructor so readers need no null checks. Only the Ejerlavnavn
 * setter raises change notifications.
 */
using DalveRia.Models;
using Bentley.DgnPlatformNET.Elements;
using Bentley.UI.Mvvm;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace DalveRia.ViewModels
{
	public class Jordstykke :ViewModelBase
	{
		public int sfeejdnr { get; set; }
		public string ejerlavkode { get; set; }
		public string lokalid { get; set; }
		public string bfenummer { get; set; }

		private string ejerlavnavn = "";
		public string Ejerlavnavn
		{
			get
			{
				return ejerlavnavn;
			}
			set
			{
				if (ejerlavnavn != value)
				{
					ejerlavnavn = value;
					OnPropertyChanged("Ejerlavnavn");
					// MatrikelString is built from Ejerlavnavn, so it is notified too, and bound
					// labels refresh when the name changes.
					OnPropertyChanged("MatrikelString");
				}
			}
		}
		public string MatrikelString
		{
			get
			{
				return $"Matr.nr. {matrikelnr} {Ejerlavnavn}";
			}
		}
		public string matrikelnr { get; set; }

		public Element geometry { get; set; }
		public Color color { get; set; }

		public ObservableCollection<Adresse> Adresser { get; set; }
		public Adresse Adresse
		{
			get
			{
				// With an empty list, each read returns a new blank Adresse rather than null.
				if (Adresser.Count > 0)
				{
					return Adresser[0];
				}
				else
				{
					return new Adresse();
				}
			}
		}
		public ObservableCollection<properties> ejerskab { get; set; }

		public string Fill
		{
			get
			{
				// WPF Color.ToString gives hex text such as "#AARRGGBB", usable as a brush value.
				return color.ToString();
			}
		}
		public string Matrikel
		{
			get
			{
				return $"Matr.nr. {matrikelnr} {Ejerlavnavn}";
			}
			set
			{

			}
		}
		public Jordstykke()
		{
			Adresser = new ObservableCollection<Adresse>();
			ejerskab = new ObservableCollection<properties>();


		}

	}
}
