/*
 * Loads the reference bearing list once when the screen starts and keeps a filtered copy in
 * Bearings that follows SearchText. Selecting a bearing opens its detail screen and closes this
 * one.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BearingChecker.Core.FileManagment;
using BearingChecker.Core.Models;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace BearingChecker.Core.ViewModels
{
	/// <summary>
	/// Searches the reference bearings of the bundled CSV by name.
	/// </summary>
	public class BearingRefSearchViewModel : MvxViewModel
	{
		private const string CSV_FILENAME = "bearing_references";
		private const string CSV_EXTENSION = "csv";

		private List<BearingReference> _allBearings = new List<BearingReference>();

		private List<BearingReference> _bearings = new List<BearingReference>();
		public List<BearingReference> Bearings
		{
			get { return _bearings; }
			set { SetProperty(ref _bearings, value); }
		}

		private string _searchText = "";
		public string SearchText
		{
			get { return _searchText; }
			set
			{
				SetProperty(ref _searchText, value);
				// Filtering runs after the new text is stored, because Filter reads _searchText.
				Filter();
			}
		}

		public IMvxCommand SelectBearingCommand
		{
			get
			{
				return new MvxCommand<BearingReference>(async bearing =>
				{
					await Mvx.Resolve<IMvxNavigationService>().Navigate<BearingRefDetailViewModel, BearingReference>(bearing);
					Close(this);
				});
			}
		}

		public override void Start()
		{
			base.Start();
			// Read off the UI thread; until it finishes the full list is empty, so any filtering
			// matches nothing.
			Task.Run(async () =>
			{
				_allBearings = await LoadBearingReferenceFromCSV();
				Filter();
			});
		}

		private void Filter()
		{
			// Case-insensitive substring match; an empty or null search matches every name, since
			// IndexOf of an empty string is 0.
			Bearings = _allBearings.Where(b => b.ShowableName.IndexOf(_searchText ?? "", System.StringComparison.OrdinalIgnoreCase) >= 0).ToList();
		}

		/// <summary>
		/// Reads name;BPFI;BPFO;FTF;BSF rows after a header line; a row without a name and four
		/// numbers is skipped.
		/// </summary>
		public static async Task<List<BearingReference>> LoadBearingReferenceFromCSV()
		{
			var content = await Mvx.Resolve<IFileManagment>().GetContentOfResource(CSV_EXTENSION, CSV_FILENAME);
			var references = new List<BearingReference>();
			// Splits on '\n' only; Trim then drops the '\r' of CRLF lines, and a trailing empty
			// line has one cell and is skipped.
			foreach (var line in content.Split('\n').Skip(1))
			{
				var cells = line.Trim().Split(';');
				var factors = new float[4];
				bool valid = cells.Length == 5 && cells[0] != "";
				for (int i = 0; valid && i < 4; i++)
					valid = float.TryParse(cells[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out factors[i]);
				if (valid)
					references.Add(new BearingReference { ShowableName = cells[0], BPFI = factors[0], BPFO = factors[1], FTF = factors[2], BSF = factors[3] });
			}
			return references;
		}
	}
}
