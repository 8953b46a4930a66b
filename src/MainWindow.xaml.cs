using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelmeNix
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		private Silnik silnik;

		public MainWindow()
		{
			InitializeComponent();

			silnik = new Silnik();
			// zwiazanie kontekstu okna głównego z obiektem silnika - dzięki temu działa nam databinding
			this.DataContext = silnik;
			// rejestruje zmianę właściwości (silnik is INotifyPropertyChanged):
			silnik.PropertyChanged += silnik_PropertyChanged;
		}

		private void silnik_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "scroll")
			{

				// The current item is moved to the last one first so that ScrollIntoView below
				// targets the newest message.
				OknoCzatuListBox.Items.MoveCurrentToLast();
				if (OknoCzatuListBox.Items.Count > 0) OknoCzatuListBox.ScrollIntoView(OknoCzatuListBox.Items.CurrentItem);
			}
		}

		private void TextBox_KeyUp(object sender, KeyEventArgs e)
		{
			// Enter sends on key release; Wyslij also clears the box and notifies the binding.
			if (e.Key == Key.Enter)
			{
				silnik.Wyslij();		
			}
		}

		private void TextBox_DragEnter(object sender, DragEventArgs e)
		{
		}

		private void OknoCzatuListBox_DragEnter(object sender, System.Windows.DragEventArgs e)
		{
				// jak jest wszystko okej - wyślij jako kopiowane na list Box-a
				if (e.Data.GetDataPresent("DragImageBits"))
				{
					e.Effects = DragDropEffects.Copy;
				}
				else
				{
					// jest nieokej - nie pozwól upuścić na czat - musi to być obrazek!
					e.Effects = DragDropEffects.None;
				}
			
		}

		private void OknoCzatuListBox_Drop(object sender, System.Windows.DragEventArgs e)
		{

			// przerzucanie lista plików:
			if (e.Data.GetFormats().Contains(DataFormats.FileDrop))
			{
				// Every dropped file is sent as a picture, without checking its type.
				string[] plikiSciezki = (string[])e.Data.GetData(DataFormats.FileDrop); // IDataObject.GetData(DataFormat)
				foreach (string plikSciezka in plikiSciezki)
				{
					try
					{
						silnik.WyslijObrazek(plikSciezka);
					}
					catch (Exception blad)
					{
						// folder albo plik, którego nie da się przeczytać - nie wysłano, pokaż dlaczego
						MessageBox.Show(blad.Message);
					}
				}
			}
		}

	}
}
