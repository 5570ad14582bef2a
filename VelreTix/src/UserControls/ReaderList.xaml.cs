/*
 * Shows the PKCS#11 slots that hold a known card or token as a list of entries. It raises
 * ReaderSelected with the slot, its cryptoki library and key size when an entry is clicked, or at
 * once when the list holds a single entry. The Readers collection is the list's ItemsSource. It
 * fills itself by walking each library's active slots, matching each slot's ATR against a card
 * table, and collecting blacklisted ATRs so one unsupported-card message can be shown.
 * RefreshTokens runs off the UI thread and sends its UI work through the Dispatcher, while
 * RefreshBit4id compares the Bit4id entries by token serial number and routes additions and
 * removals through MainWindow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NorsaVex.Pkcs11;
using NorsaVex.Pkcs11.Properties;
using Cryptware.NCryptoki;
using Pkcs11 = NorsaVex.Pkcs11.Pkcs11;


namespace VelreTix.UserControls
{
	/// <summary>
	/// Interaction logic for ReaderList.xaml
	/// </summary>

	public partial class ReaderList : UserControl
	{
		private const int TokenNotRecognized = 0xE1;

		public delegate void ReaderSelectedEventHandler(object sender, ReaderSelectedEventArgs e);
		public event ReaderSelectedEventHandler ReaderSelected;
		public string ReaderName { get; set; }
		/// <summary>
		/// Created with the control and bound as ItemsSource on load; AddSlot, RemoveSlot and
		/// RefreshBit4id change it directly, and RefreshBit4id also locks on it.
		/// </summary>
		private readonly Readers _readers = new Readers();

		public ReaderList()
		{
			InitializeComponent();
			// Both resource sets follow the creating thread's culture, so message texts match it.
			ResourcesCommon.Culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			VelreTix.Properties.Resources.Culture = System.Threading.Thread.CurrentThread.CurrentCulture;
		}

		/// <summary>
		/// Raises ReaderSelected as a click would, but only when the list holds exactly one entry;
		/// with zero or several entries nothing happens.
		/// </summary>
		public void CheckIfOne(MainWindow mainWindow)
		{
			if (ReaderListBox.Items.Count == 1)
			{
				var reader = (Reader) ReaderListBox.Items[0];
				Selected(reader.Slot, reader.Cryptoki, reader.KeySize);
			}
		}

		public void RefreshTokens()
		{
			RefreshTokens(null);
		}

		/// <summary>
		/// Started on a worker thread by RefreshButton_Click, so every UI touch goes through
		/// Dispatcher.Invoke. A null cryptoki rebuilds the whole list; a non-null one refreshes
		/// only that library's entries. Exceptions are swallowed, and the finally block restores
		/// the arrow cursor.
		/// </summary>
		public void RefreshTokens(CryptokiFile cryptoki)
		{
			try
			{
				Dispatcher.Invoke(new Action(() => MainWindow.Instance.Cursor = Cursors.Wait));
				Dispatcher.Invoke(new Action(() =>
				{
					// ItemsSource stays null until ReaderList_OnLoaded binds _readers, so a
					// refresh before load does nothing.
					if (ReaderListBox.ItemsSource != null)
						((Readers) ReaderListBox.ItemsSource).RefreshReaders(cryptoki);
				}));
				// Keeps the wait cursor up for 200 ms after the refresh before the finally block
				// resets it.
				Thread.Sleep(200);
			}
			catch (Exception)
			{
			}
			finally {
				Dispatcher.Invoke(new Action(() => {
					// Errors while setting the cursor are ignored so the finally block itself
					// cannot throw.
					try {
						MainWindow.Instance.Cursor = Cursors.Arrow;
					} catch (Exception) {
						
					}
				}));
			}
		}


		private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
		{
			try {
				var button = sender as Button;
				if (button != null)
				{
					// Tag must be an object[] of Slot, CryptokiFile and int in the order
					// Reader.SlotAndCryptoki builds it; a null or non-int third element makes the
					// unboxing cast below throw.
					var tagObject = ((object[]) button.Tag);
					var slot = tagObject[0] as Slot;
					var cryptoki = tagObject[1] as CryptokiFile;
					var keySize = (int) tagObject[2];
					Selected(slot, cryptoki, keySize);
				}
			} catch (CryptokiException ex) {
				// Reading the token info of an unrecognized card throws with this code; any other
				// CryptokiException goes to the error handler.
				if (ex.ErrorCode == TokenNotRecognized)
					MessageBox.Show("Unsupported card", ResourcesCommon.Error, MessageBoxButton.OK, MessageBoxImage.Error);
				else
					Helpers.ErrorHandler.HandleError(ex);
			}
		}

		/// <summary>
		/// Reads slot.Token.Info before raising the event, so a token that cannot be read throws
		/// here and the click handler catches it. Nothing is raised when there is no listener or
		/// the slot is null. The slot description is passed as the reader name.
		/// </summary>
		private void Selected(Slot slot, CryptokiFile cryptoki, int keySize)
		{
			if (ReaderSelected != null)
			{
				if (slot != null)
				{
					var readerName = slot.Token.Info.Model;
					ReaderSelected(this, new ReaderSelectedEventArgs(slot.Info.Description, slot, cryptoki, keySize));
				}
			}
		}

		private void RefreshButton_Click(object sender, RoutedEventArgs e)
		{
			try {
				// Only the Bit4id library is finalized and re-initialized before the refresh; the
				// other libraries are left as they are.
				var bit4Id = Pkcs11.CryptokiFileList.Find(cr => cr.Manufacturer.Equals(Manufacturer.Bit4Id));
				if (bit4Id != null) {
					bit4Id.Cryptoki.Finalize();
					bit4Id.Cryptoki.Initialize(true);
				}
				// The method group binds to the parameterless overload, so the worker rebuilds
				// every entry.
				new Thread(RefreshTokens).Start();
			} catch (Exception ex) {
				Tools.AddToErrorLog(ex);
			}
		}

		internal void AddSlot(Slot slot, CryptokiFile cryptoki)
		{
			try {
				// Fresh local ATR lists mean AddSlot never shows the unsupported-card message; a
				// blacklisted ATR here is only logged.
				var unsupportedAtrList = new Dictionary<string, string>();
				var supportedAtrList = new List<string>();
				_readers.AddReader(slot, cryptoki, ref unsupportedAtrList, ref supportedAtrList);
			} catch (Exception ex) {
				Tools.AddToErrorLog(ex);
			}
		}

		internal void RemoveSlot(Slot slot)
		{
			try {
				// FirstOrDefault gives null when no entry has that SlotID, and
				// Collection.Remove(null) just returns false.
				_readers.Remove(_readers.FirstOrDefault(x => x.Slot.SlotID == slot.SlotID));
			} catch (Exception ex) {
				Tools.AddToErrorLog(ex);
			}
		}

		/// <summary>
		/// Binding is deferred to Loaded, after which MainWindow is asked to pick the single reader
		/// if there is one.
		/// </summary>
		private void ReaderList_OnLoaded(object sender, RoutedEventArgs e)
		{
			if (ReaderListBox != null)
				ReaderListBox.ItemsSource = _readers;
			if (MainWindow.Instance != null)
				MainWindow.Instance.ChooseIfOne();
		}


		/// <summary>
		/// Brings the Bit4id entries in line with the library's active slots, matching by token
		/// serial number rather than slot ID. Slots whose description starts with "Windows Hello"
		/// are skipped. A slot qualifies when its manufacturer ID or label contains bit4id, or its
		/// label contains tokenme, ignoring case; slots whose token info throws are skipped.
		/// Example: old serials A and B, active serials B and C: C is added, A is removed, B is
		/// left alone.
		/// </summary>
		public void RefreshBit4id(CryptokiFile cryptoki)
		{
			lock (_readers) {
				var oldBit4IdReaders = _readers.Where(reader => reader.Cryptoki.Manufacturer.Equals(Manufacturer.Bit4Id)).ToList();
				var bit4IdActiveSlots = new List<Slot>();
				foreach (
					var x in
						cryptoki.Cryptoki.ActiveSlots.Where(
							x => !x.Info.Description.StartsWith("Windows Hello")))
				{
					try {
						if (x.Token.Info.ManufacturerID.ToLower().Contains("bit4id") ||
							x.Token.Info.Label.ToLower().Contains("bit4id") || x.Token.Info.Label.ToLower().Contains("tokenme"))
							bit4IdActiveSlots.Add(x);
					} catch (Exception) {
						
					}
				}
				var newReaders = new List<Slot>();
				foreach (var newSlot in bit4IdActiveSlots) {
					var isPresent = false;
					foreach (var reader in oldBit4IdReaders) {
						if (reader.Slot.IsTokenPresent && reader.Slot.Token.Info.SerialNumber.Equals(newSlot.Token.Info.SerialNumber)) {
							isPresent = true;
							break;
						}
					}
					if (!isPresent) {
						// Added to the list here; MainWindow is told in a separate loop once every
						// new slot is known.
						AddSlot(newSlot, cryptoki);
						newReaders.Add(newSlot);
					}
				}
				foreach (var slot in newReaders) {
					MainWindow.Instance.AddSlot(slot, cryptoki);
				}
				var removedReaders = new List<Slot>();
				foreach (var slot in oldBit4IdReaders.Select(reader => reader.Slot)) {
					// The short-circuit skips reading token info when the token is gone; otherwise
					// the entry is dropped if no active Bit4id slot carries its serial.
					if (!slot.IsTokenPresent || !bit4IdActiveSlots.Any(activeSlot => activeSlot.Token.Info.SerialNumber.Equals(slot.Token.Info.SerialNumber)))
						removedReaders.Add(slot);
				}
				foreach (var slot in removedReaders) {
					MainWindow.Instance.RemoveSlot(slot);
				}
			}
		}
	}

	/// <summary>
	/// One list entry. SlotAndCryptoki builds a new array on every read, in the order
	/// ButtonBase_OnClick unpacks from a button's Tag.
	/// </summary>
	public class Reader
	{
		public string Name { get; set; }
		public Slot Slot { get; set; }
		public CryptokiFile Cryptoki { get; set; }
		public ImageSource ImageSource { get; set; }
		public object[] SlotAndCryptoki { get { return new object[] { Slot, Cryptoki, KeySize }; } }
		public int Height { get; set; }
		public int KeySize { get; set; }
	}

	/// <summary>
	/// Fills itself in its constructor; errors there go to the error handler instead of
	/// propagating, which can leave a partial list.
	/// </summary>
	public class Readers : System.Collections.ObjectModel.ObservableCollection<Reader>
	{
		private const int TokenNotPresent = 0xE0;
		private const int TokenNotRecognized = 0xE1;

		public Readers()
		{
			try {
				FillHeaders();
			} catch (Exception ex) {
				Helpers.ErrorHandler.HandleError(ex, true);
			}
		}

		/// <summary>
		/// With no library, clears and rebuilds from every library. With one, it probes
		/// IsTokenPresent on entries of the same manufacturer and deletes those that throw and
		/// whose Name contains usb, then re-adds that library's slots. If probing
		/// MainWindow.CurrentSlot then throws, the device chooser is shown.
		/// </summary>
		public void RefreshReaders(CryptokiFile cryptoki = null)
		{
			try {
				if (cryptoki == null) {
					ClearItems();
					FillHeaders();
				} else {
					var toDelete = new List<Reader>();
					foreach (var item in Items) {
						if (item.Cryptoki.Manufacturer == cryptoki.Manufacturer) {
							try {
								var z = item.Slot.IsTokenPresent;
							} catch (Exception) {
								if (item.Name.ToLower().Contains("usb"))
									toDelete.Add(item);
							}
						}
					}
					foreach (var todel in toDelete)
						Items.Remove(todel);
					FillHeaders(cryptoki);
					try {
						var x = MainWindow.CurrentSlot.IsTokenPresent;
					} catch (Exception) {
						MainWindow.Instance	.ShowChooseDevice();
					}
				}
			} catch (Exception ex) {
				Helpers.ErrorHandler.HandleError(ex, true);
			}
		}

		/// <summary>
		/// Design mode gets one placeholder entry with no slot. Otherwise the two ATR lists are
		/// shared across every library scanned under SlotEvents.Lock, so one message at most is
		/// shown per call and stored in MainWindow.UnsupportedMessage, which is set to null when
		/// nothing is unsupported.
		/// </summary>
		private void FillHeaders(CryptokiFile cryptokiFile = null)
		{
			if (Helpers.DesignTimeHelper.IsInDesignMode) {
				Add(new Reader {Name = "Dummy", Slot = null});
				return;
			}
			lock (SlotEvents.Lock) {
				var unsupportedAtrList = new Dictionary<string, string>();
				var supportedAtrList = new List<string>();
				if (cryptokiFile == null) {
					foreach (var cr in Pkcs11.CryptokiFileList) {
						unsupportedAtrList = GetSlotsFromCryptoki(cr, unsupportedAtrList, ref supportedAtrList);
					}
				}
				else
					unsupportedAtrList = GetSlotsFromCryptoki(cryptokiFile, unsupportedAtrList, ref supportedAtrList);
				if (unsupportedAtrList.Count > 0) {
					MainWindow.UnsupportedMessage = string.Format(VelreTix.Properties.Resources.CardNotSupported);
					MessageBox.Show(MainWindow.UnsupportedMessage, VelreTix.Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Information);
				}
				else
					MainWindow.UnsupportedMessage = null;
			}

		}

		/// <summary>
		/// Failures are contained per slot: a TokenNotPresent CryptokiException is ignored, any
		/// other error is logged, and the scan goes on. Returns the same dictionary it was given,
		/// updated in place.
		/// </summary>
		private Dictionary<string, string> GetSlotsFromCryptoki(CryptokiFile cryptokiFile, Dictionary<string, string> unsupportedAtrList, ref List<string> supportedAtrList)
		{
			var activeSlots = cryptokiFile.Cryptoki.ActiveSlots;
			foreach (var slot in activeSlots) {
				try {
					AddReader(slot, cryptokiFile, ref unsupportedAtrList, ref supportedAtrList);
				} catch (CryptokiException ex) {
					if (ex.ErrorCode != TokenNotPresent)
						Tools.AddToErrorLog(ex);
				} catch (Exception ex) {
					Tools.AddToErrorLog(ex);
				}
			}
			return unsupportedAtrList;
		}

		public void AddReader(Slot slot, CryptokiFile cryptoki, ref Dictionary<string, string> unsupportedAtrList, ref List<string> supportedAtrList)
		{
			// Entries whose token was pulled, or whose reader throws when queried as an unplugged
			// one does, are pruned on every add, so the list never keeps a button for an empty slot.
			foreach (var r in this.Where(x => { try { return !x.Slot.IsTokenPresent; } catch (Exception) { return true; } }).ToList())
				this.Remove(r);
			var allReaderNames = WinSCard.ListReaders();
			var slotDescription = slot.Info.Description.Trim();
			// Skipped when the description extends a different PC/SC reader name and contains
			// "(dig" ignoring case; e.g. listed "Reader A" and slot "Reader A (Dig 2)".
			var moreThanOneActiveSlotDeviceIfThisIsPartOfAnother = allReaderNames.Any(x => x != slotDescription && slotDescription.StartsWith(x) && slotDescription.ToLower().Contains("(dig"));
			if (moreThanOneActiveSlotDeviceIfThisIsPartOfAnother)
				return;
			var atr = NorsaVex.Pkcs11.WinSCard.GetAtr(slot.Info.Description.Trim());

			var allCards = new List<CardInfo>
			{
				new CardInfo {Name = "bit4id SmartCard", Atr = "3BFF1800FF8131FE55006B42495434494420312E3000900091", KeySize = 2048},
				new CardInfo {Name = "bit4id USB Token", Atr = "3B9F11108062697434696420312E303020202020", KeySize = 2048},
				new CardInfo {Name = "Bit4id tokenMe CC v2 0", Atr = "3BFF1800008131FE45006B11050700012101434E531031804A", KeySize = 2048}
			};
			// An ATR matching none of these returns below without adding or logging anything.
			allCards.AddRange(CardInfo.Gemalto);

			var card = allCards.FirstOrDefault(x => x.AtrEqual(atr));
			if (card == null)
				return;
			// A blacklisted ATR is stored lowercased with the card name unless already known as
			// supported; the log line is written every time.
			if (card.BlackListed) {
				if (!string.IsNullOrEmpty(atr) && !unsupportedAtrList.ContainsKey(atr.ToLower()) && !supportedAtrList.Contains(atr.ToLower()))
					unsupportedAtrList.Add(atr.ToLower(), card.Name);
				Tools.AddToLog(string.Format("ATR {0} not supported in {1} (Reader: {2})", atr, cryptoki.Manufacturer, slot.Info.Description));
			} else {
				try {
					// Reading Token.Info.Label comes first inside the try, so a token that fails
					// to read throws here; TokenNotRecognized is swallowed and any other
					// CryptokiException is rethrown. An entry is skipped when the same library
					// instance already lists this SlotID.
					if (slot.Token.Info.Label != "dummy to get an error" && !this.Any(x => x.Cryptoki == cryptoki && x.Slot.SlotID == slot.SlotID)) {
						var src = cryptoki.Manufacturer == Manufacturer.Gemalto
					          ? new BitmapImage(new Uri(string.Format("pack://application:,,,/Resources/UsbToken.png"), UriKind.Absolute))
							  : new BitmapImage(new Uri(string.Format("pack://application:,,,/Resources/UsbToken.png"), UriKind.Absolute));
						// Frozen, so the image is read-only and usable from threads other than the
						// one that created it.
						src.Freeze();
						// Gemalto entries get height 50 and the others 100; KeySize is fixed at
						// 2048 here.
						Add(new Reader {
							Cryptoki = cryptoki,
							Name = cryptoki.Manufacturer == Manufacturer.Gemalto ? "USB key" : "Pametna kartica",
							ImageSource = src,
							Height = cryptoki.Manufacturer == Manufacturer.Gemalto ? 50 : 100,
							Slot = slot,
							KeySize = 2048
						});
					}
					// Runs even when the slot was already listed, marking the ATR supported and
					// clearing it from the unsupported list.
					if (!string.IsNullOrEmpty(atr)) {
						if (unsupportedAtrList.ContainsKey(atr.ToLower()))
							unsupportedAtrList.Remove(atr.ToLower());
						if (!supportedAtrList.Contains(atr.ToLower()))
							supportedAtrList.Add(atr.ToLower());
					}
				} catch (CryptokiException ex) {
					if (ex.ErrorCode == TokenNotRecognized)
						return;
					throw;
				}
			}
		}

		internal void RemoveReader(Slot slot)
		{
			// Matches on SlotID alone, whichever library the entry came from.
			Remove(this.FirstOrDefault(x => x.Slot.SlotID == slot.SlotID));
		}
	}


	/// <summary>
	/// ReaderName is set once by the constructor; the other properties stay settable.
	/// </summary>
	public class ReaderSelectedEventArgs : EventArgs
	{
		public string ReaderName { get; private set; }
		public int KeySize { get; set; }
		public Slot Slot { get; set; }
		public CryptokiFile Cryptoki { get; set; }

		public ReaderSelectedEventArgs(string readerName, Slot slot, CryptokiFile cryptoki, int keySize)
		{
			ReaderName = readerName;
			Slot = slot;
			Cryptoki = cryptoki;
			KeySize = keySize;
		}
	}

}
