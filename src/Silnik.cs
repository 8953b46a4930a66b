using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Windows;

namespace VelmeNix
{
	public class Silnik : INotifyPropertyChanged
	{
		// katalog z wiadomościami
		private string nazwaKatalogu;
		// wątek sprawdzający katalog
		BackgroundWorker sprawdzacz = new BackgroundWorker();

		public Silnik()
		{
			// A relative path, so the shared folder is resolved against the current working
			// directory.
			nazwaKatalogu = "komunikacja";
			if (!Directory.Exists(nazwaKatalogu)) Directory.CreateDirectory(nazwaKatalogu);
			OknoCzatu = new ObservableCollection<Wiadomosc>();
			OknoTekstu = "";
			sprawdzacz.WorkerReportsProgress = true;
			sprawdzacz.WorkerSupportsCancellation = true;
			sprawdzacz.DoWork += new DoWorkEventHandler(sprawdzacz_DoWork);
			sprawdzacz.ProgressChanged += new ProgressChangedEventHandler(sprawdzacz_ProgressChanged);
			sprawdzacz.RunWorkerAsync();
		}

		void sprawdzacz_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Runs on the UI thread, so the bound collection may be changed here.
			OknoCzatu.Add((Wiadomosc)e.UserState);
			// przerzucić czat na sam koniec:
			OnPropertyChanged("scroll");
		}

		void sprawdzacz_DoWork(object sender, DoWorkEventArgs e)
		{
			// Paths already shown; a file is listed only once per run, even if its contents change
			// later.
			List<string> znanePliki = new List<string>();
			// sprawdzanie w nieskończoność
			while (true)
			{
				// Any failure, such as a file locked by its writer, abandons the rest of this
				// pass; the next pass retries after one second.
				try
				{
					// iteracja pliki katalogu komunikacja:
					foreach (string plik in Directory.EnumerateFiles(nazwaKatalogu))
					{
						// jeżeli jeszcze nie wiem o pliku - dodajemy:
						if (!znanePliki.Contains(plik))
						{
							// otwarcie do odczytu (zamykany przez using - czyli automatycznie) - odczytujemy bajty pliku:
							using (FileStream fs = File.OpenRead(plik))
							{
								// The whole file is read at once; a file still being written by
								// the sender may be read short and, once recorded as known, is
								// never read again.
								byte[] fb = new byte[fs.Length];
								fs.Read(fb, 0, (int)fs.Length);
								// plik odczytany - zapamiętujemy, że już go znamy
								znanePliki.Add(plik);

								// Only the last four characters decide the type. A name too short for
								// the time stamp (and, for a picture, its ending) throws below, after
								// it is recorded as known, so the catch skips it for good.
								if (plik.Substring(plik.Length - 4) == ".bmp" || plik.Substring(plik.Length - 4) == ".bki")
								{
									// JESLI ZDJECIE

									FileInfo fileInfo = new FileInfo(plik);
									// budowa Uri z pełnej ścieżki obrazka
									UriBuilder uriBuilder = new UriBuilder(fileInfo.FullName);

									// wyciąg nazwy użytkownika
									string user = plik.Substring((nazwaKatalogu + "\\yyyyMMddHHmmssffff").Length);
									//usunięcie ".bmp"
									user = user.Substring(0, user.Length - 4);

									// The date shown is the local file creation time, not the UTC
									// stamp in the name.
									Wiadomosc ta = new Wiadomosc(fileInfo.CreationTime, user, uriBuilder.Uri);

									// wysłanie z wątka obsługi na wątek wizualny tego co właśnie powstało 
									sprawdzacz.ReportProgress(0, ta);
								}
								else
								{
									// JESLI TEKST

									// tworzę wiadomość na wątku roboczym
									// data utworzenia pliku to data wiadomości
									// wyciągam z nazwy pliku nazwę komputera
									Wiadomosc w = new Wiadomosc(
										new FileInfo(plik).CreationTime,
										plik.Substring((nazwaKatalogu + "\\yyyyMMddHHmmssffff").Length),
										Encoding.UTF8.GetString(fb)
										);

									// wysłanie z wątka obsługi na wątek wizualny tego co właśnie powstało i co pojawi się na ekranie
									sprawdzacz.ReportProgress(0, w);
								}


							}
						}
					}
				}
				catch (Exception)
				{
				}
				// czekanie na nowe wiadomości - 1 sekunda
				System.Threading.Thread.Sleep(1000);
			}

		}

		// kolekcja wiadomości
		public ObservableCollection<Wiadomosc> OknoCzatu { get; set; }
		// to co jest w okienku pod czatem
		public string OknoTekstu { get; set; }

		// funkcja wysyłająca wiadomość - zbiera nazwę komputera i datę i zapisuje plik (uruchamiana klawiszem Enter)
		public void Wyslij()
		{
			if (OknoTekstu.Length > 0)
			{
				// The name is the UTC time to ten-thousandths of a second followed by the machine
				// name, for example "201501021530450123PC1"; the reader relies on this exact
				// layout.
				string plik = nazwaKatalogu + "\\" + DateTime.UtcNow.ToString("yyyyMMddHHmmssffff") + Environment.MachineName;
				using (FileStream fs = File.OpenWrite(plik))
				{
					byte[] bajty = Encoding.UTF8.GetBytes(OknoTekstu);
					fs.Write(bajty, 0, bajty.Count());
				}
			}
			// wyczyszczenie okna
			OknoTekstu = "";
			// zgłoszenie właściwości jako zmiany (prezentacja)
			OnPropertyChanged("OknoTekstu");
		}


		public void WyslijObrazek(string obrazekSciezka)
		{


			// The ".bmp" ending marks the file as a picture for the reader, whatever format the
			// dropped file has.
			string plik = nazwaKatalogu + "\\" + DateTime.UtcNow.ToString("yyyyMMddHHmmssffff") + Environment.MachineName + ".bmp";
			using (FileStream pic = File.OpenRead(obrazekSciezka))
			{
				using (FileStream fs = File.OpenWrite(plik))
				{
					pic.CopyTo(fs);
				}
			}
		}







		#region PropertyChanged
		// można tego nie wnikać: zgłaszanie o zmianie do GUI

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
		#endregion
	}
}
