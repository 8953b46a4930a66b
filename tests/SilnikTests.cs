/*
 * Tests for Silnik. Each test gets its own temporary directory, made the current directory,
 * because the engine uses the komunikacja folder relative to it. Sending text or an image writes
 * one file named with a UTC timestamp followed by the machine name. A background checker turns
 * files others drop into that folder into OknoCzatu entries. Tests poll with a deadline, or sleep,
 * so that the checker gets extra passes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace VelmeNix.Tests
{
	// Silnik czyta komunikacja/ względem bieżącego katalogu procesu, więc wszystkie testy są w jednej klasie
	// (xunit nie uruchamia ich wtedy równolegle), a każdy dostaje świeży katalog tymczasowy.
	public class SilnikTests
	{
		/// <summary>
		/// Names of properties raised by PropertyChanged. The lock is needed because the checker
		/// can raise them from its own thread.
		/// </summary>
		private readonly List<string> zgloszenia = new List<string>();

		private Silnik NowySilnik()
		{
			string katalog = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(katalog);
			// This must happen before the constructor so that the new engine resolves komunikacja
			// inside the fresh directory.
			Directory.SetCurrentDirectory(katalog);
			// BackgroundWorker nigdy nie kończy pracy; kontekst xunit czekałby na niego bez końca.
			SynchronizationContext.SetSynchronizationContext(null);
			Silnik silnik = new Silnik();
			silnik.PropertyChanged += (s, e) => { lock (zgloszenia) zgloszenia.Add(e.PropertyName); };
			return silnik;
		}

		private static void CzekajNa(Func<bool> warunek)
		{
			// Polls every 100 ms for up to 10 s and returns quietly on timeout, leaving the
			// following assertions to fail.
			DateTime koniec = DateTime.UtcNow.AddSeconds(10);
			while (!warunek() && DateTime.UtcNow < koniec) Thread.Sleep(100);
		}

		private static void SprawdzNazwe(string nazwa, string koncowka, DateTime przed, DateTime po)
		{
			// The format's 18-character length splits a name: "201501021530450123PC2" gives the
			// stamp "201501021530450123" and the remainder "PC2".
			string stempel = "yyyyMMddHHmmssffff";
			Assert.Equal(Environment.MachineName + koncowka, nazwa.Substring(stempel.Length));
			DateTime kiedy = DateTime.ParseExact(nazwa.Substring(0, stempel.Length), stempel, CultureInfo.InvariantCulture);
			// The ffff stamp is cut to 0.1 ms, so the parsed time can fall just before przed; the
			// 1 ms margin covers that.
			Assert.InRange(kiedy, przed.AddMilliseconds(-1), po);
		}

		[Fact]
		public void Wyslij_ZapisujePlikTekstowyICzysciOkno()
		{
			Silnik silnik = NowySilnik();
			// An empty window sends nothing.
			silnik.Wyslij();
			Assert.Empty(Directory.GetFiles("komunikacja"));

			silnik.OknoTekstu = "Cześć, świecie";
			DateTime przed = DateTime.UtcNow;
			silnik.Wyslij();
			DateTime po = DateTime.UtcNow;

			string plik = Assert.Single(Directory.GetFiles("komunikacja"));
			SprawdzNazwe(Path.GetFileName(plik), "", przed, po);
			// Comparing bytes shows the text is stored as UTF-8 with no preamble.
			Assert.Equal(Encoding.UTF8.GetBytes("Cześć, świecie"), File.ReadAllBytes(plik));
			Assert.Equal("", silnik.OknoTekstu);
			lock (zgloszenia) Assert.Contains("OknoTekstu", zgloszenia);
		}

		[Fact]
		public void Sprawdzacz_PokazujeKazdyNowyPlikRazDoKonca()
		{
			Silnik silnik = NowySilnik();
			// A name with no extension is read as text, and the sender is whatever follows the
			// stamp.
			File.WriteAllBytes(Path.Combine("komunikacja", "201501021530450123PC2"), Encoding.UTF8.GetBytes("Witaj ąę"));
			string obrazek = Path.GetFullPath(Path.Combine("komunikacja", "201501021530450124PC3.bmp"));
			File.WriteAllBytes(obrazek, new byte[] { 66, 77 });

			// obrazek otwarty tylko do odczytu przez inny program (np. przeglądarkę zdjęć)
			using (new FileStream(obrazek, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				CzekajNa(() => silnik.OknoCzatu.Count >= 2);
				// jeszcze dwa przebiegi - żaden plik nie może się pojawić drugi raz
				Thread.Sleep(2500);
			}

			// Two entries after the extra passes mean that no file was added twice, including the
			// image held open by a reader.
			Assert.Equal(2, silnik.OknoCzatu.Count);
			Wiadomosc tekst = silnik.OknoCzatu.Single(w => w.ObrazekSciezka == null);
			Assert.Equal("PC2", tekst.Kto);
			Assert.Equal("Witaj ąę", tekst.Tresc);
			Wiadomosc obraz = silnik.OknoCzatu.Single(w => w.ObrazekSciezka != null);
			Assert.Equal("PC3", obraz.Kto);
			Assert.Null(obraz.Tresc);
			Assert.Equal(obrazek, obraz.ObrazekSciezka.LocalPath);
			lock (zgloszenia) Assert.Contains("scroll", zgloszenia);
		}

		[Fact]
		public void Sprawdzacz_PlikZajetyPrzezNadawcePokazujePoZwolnieniu()
		{
			Silnik silnik = NowySilnik();
			using (FileStream fs = File.OpenWrite(Path.Combine("komunikacja", "201501021530450125PC4")))
			{
				fs.WriteByte(65);
				// przebieg trafia na plik zablokowany przez piszącego
				Thread.Sleep(1500);
				// While the writer keeps the file open, the checker adds nothing. The file appears
				// only after release.
				Assert.Empty(silnik.OknoCzatu);
			}

			CzekajNa(() => silnik.OknoCzatu.Count >= 1);
			Assert.Equal("A", Assert.Single(silnik.OknoCzatu).Tresc);
		}

		[Fact]
		public void WyslijObrazek_KopiujeBajtyPlikuJakoBmp()
		{
			Silnik silnik = NowySilnik();
			byte[] bajty = { 137, 80, 78, 71, 0, 255 };
			File.WriteAllBytes("upuszczony.png", bajty);

			DateTime przed = DateTime.UtcNow;
			// upuszczony plik jest otwarty tylko do odczytu przez inny program
			using (new FileStream("upuszczony.png", FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				silnik.WyslijObrazek("upuszczony.png");
			}
			DateTime po = DateTime.UtcNow;

			string plik = Assert.Single(Directory.GetFiles("komunikacja"));
			// The copy gets the .bmp suffix even though the source is .png, and its bytes are
			// unchanged.
			SprawdzNazwe(Path.GetFileName(plik), ".bmp", przed, po);
			Assert.Equal(bajty, File.ReadAllBytes(plik));
		}
	}
}
