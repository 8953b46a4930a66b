/*
 * A chat message with its time, sender and either text or a picture location; each constructor
 * sets only one of the two.
 */
using System;
using System.Windows.Media.Imaging;

namespace VelmeNix
{
	// wiadomość (tekstowa lub obrazek)
	public class Wiadomosc
	{
		public Wiadomosc(DateTime kiedy, string kto, string tresc)
		{
			Kiedy = kiedy;
			Kto = kto;
			Tresc = tresc;
		}


		public Wiadomosc(DateTime kiedy, string kto, Uri obraz)
		{
			Kiedy = kiedy;
			Kto = kto;
			ObrazekSciezka = obraz;
		}

		public DateTime Kiedy {get;set;}

		public string Kto {get;set;}

		public string Tresc {get;set;}

		public Uri ObrazekSciezka;

		/// <summary>
		/// Builds a new BitmapImage from ObrazekSciezka on every read; text messages give null.
		/// </summary>
		public BitmapImage Obraz
		{
			get
			{

				if (ObrazekSciezka != null)
				{
					return new BitmapImage(ObrazekSciezka);
				}
				else
				{
					return null;
				}
			}
		}
	}
}
