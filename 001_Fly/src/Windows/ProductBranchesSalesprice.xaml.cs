/*
 * Lets the user set one item's sales price separately for each configured branch. On load, the
 * code adds a BranchSalesprice column to every branch's ItemsWork table, then reads all branches
 * in one UNION ALL query into the grid. The row-change handler resets or accepts each edit and
 * flags it in a hidden Modified column. Save checks the flagged rows again, writes them under a
 * please-wait dialog and then closes the window. The caller must set _ID and _Salesprice before
 * the window loads, because both the queries and the range check read them.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Windows.Threading;
using Privemex.Framework;

namespace Fly
{
	public partial class ProductBranchesSalesprice : IdeaWindow
	{
		public int _ID { private get; set; }
		public double _Salesprice { private get; set; }
		/// <summary>
		/// Allowed deviation from _Salesprice, in percent, used both while editing and on save.
		/// </summary>
		double acceptedRange = 50;
		IdeaMessage msg = new IdeaMessage();
		public ProductBranchesSalesprice()
		{
			this.InitializeComponent();
			BranchesGrid._DontAllowNewRow = true;
			BranchesGrid._AddColumn("branchName", "Branch", 260, ColumnDataTypesEnum.String, ColumnType.NORMAL, TextAlignment.Left, null, null, false, true, false, false, null);
			BranchesGrid._AddColumn("salesprice", "Salesprice", 80, ColumnDataTypesEnum.doubleNumber, ColumnType.NORMAL, TextAlignment.Center, null, null, true, true, false, false, _Salesprice);

			// Zero-width columns hold per-row data the user does not edit: the branch login used
			// to route the save, the change flag, and the price to compare edits against.
			BranchesGrid._AddColumn("", "BranchLogin", 0, ColumnDataTypesEnum.String, ColumnType.NORMAL, TextAlignment.Left, null, null, false, true, false, false, null);
			BranchesGrid._AddColumn("", "Modified", 0, ColumnDataTypesEnum.bit, ColumnType.NORMAL, TextAlignment.Left, null, null, false, false, false, false, false);
			BranchesGrid._AddColumn("", "LoadedSalesprice", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.NORMAL, TextAlignment.Center, null, null, false, true, false, false, null);

			// Runs after each cell edit. The flag is cleared first, so only the paths below that
			// set it again mark the row for saving.
			BranchesGrid.OnRowValueChanged += (rowID) =>
			{
				double enteredSalesprice = BranchesGrid._GetCellValue(rowID, "SalesPrice").ToDouble();
				BranchesGrid._SetCellValue(rowID, "Modified", "false");
				// An empty or zero entry is replaced by the base price and still counts as a
				// change.
				if(enteredSalesprice == 0)
				{
					BranchesGrid._SetCellValue(rowID, "Salesprice", _Salesprice.ToString()); BranchesGrid._SetCellValue(rowID, "Modified", "true");
					return;
				}

				// For example, with a base of 100, an entry of 160 deviates 60% and is rejected
				// with the range [50 - 150]. An entry of 140 deviates 40% and passes.
				if (Math.Abs(enteredSalesprice - _Salesprice)/_Salesprice*100 > acceptedRange)
				{
					msg.MessageBox(TranslateExtension.Translate("branchSalespriceLimitViolation") + "\n[ " +
										(_Salesprice * (acceptedRange/100)).ToString("0") + " - " +
										(_Salesprice + (_Salesprice * (acceptedRange / 100))).ToString("0") + " ]", 10);
					BranchesGrid._SetCellValue(rowID, "Salesprice", _Salesprice.ToString()); BranchesGrid._SetCellValue(rowID, "Modified", "true");
					BranchesGrid._MoveTextBox(rowID, 1);
					return;
				}

				// Re-entering the loaded value leaves the row unflagged, so Save skips it.
				if (enteredSalesprice == BranchesGrid._GetCellValue(rowID, "LoadedSalesprice").ToDouble()) return;

				BranchesGrid._SetCellValue(rowID, "Modified", "true");
				return;

			};
			BranchesGrid.OnUserPressEnter += FocusSaveOnEnter;
		}
		private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
		{

			// Adds the column to each branch database before the select below reads
			// BranchSalesprice.
			IdeaBulkSql sql = new IdeaBulkSql(true, false, true, "", null);
			if (sql.OpenConnection())
			{
				foreach (BranchesClass branch in Settings.Branches)
				{
					sql.Exec(UpgradeDB.AlterTableAddCol(branch.Database + "..ItemsWork", "BranchSalesprice", "Float"));
				}
				sql.Results += (s1, e1) =>
				{
					if (!e1.Result.IsSuccessful) return;
				};
				sql.Execute();
			}

			StringBuilder globSql = new StringBuilder();
			foreach (BranchesClass branch in Settings.Branches)
			{
				if (globSql.Length > 0) globSql.Append(" UNION ALL ");
				// The right join on Items keeps a row for each branch even with no ItemsWork
				// record. Isnull then shows the item's base Salesprice where no branch price is
				// stored. Single quotes are doubled so names stay valid SQL literals.
				globSql.Append(string.Format("Select '{0}' Branch, Isnull(BranchSalesprice, Salesprice) Salesprice, '{1}' BranchLogin From {2}..ItemsWork Right Join Items On ItemsWork.ItemID=Items.ID Where Items.ID={3}", (branch.BranchName ?? "").Replace("'", "''"), (branch.LoginName ?? "").Replace("'", "''"), branch.Database, _ID));
			}
			string sqlProcess = string.Format("Select Z.* From ({0}) As Z", globSql);

			IdeaBulkSql db = new IdeaBulkSql(true, false, false, "", null);
			if (db.OpenConnection())
			{
				db.Get(sqlProcess);
				db.Results += (s1, e1) =>
				{
					if (!e1.Result.IsSuccessful)
					{
						msg.MessageBox(TranslateExtension.Translate("errorLoading")); return;
					}

					// Results may arrive off the UI thread, so the grid is filled through the
					// Dispatcher.
					Engines.InvokeIfRequired(Dispatcher, () =>
					{
						BranchesGrid._InitializeEdit(e1.Result.Gets[0].Table);
					});
				};
				db.Execute();
			}
		}

		private void SaveButton_Click(object sender, RoutedEventArgs e)
		{
			// Checks every flagged row first, so nothing is written if any price is out of range.
			for (int row = 0; row < BranchesGrid._Rows; row++)
			{
				if (BranchesGrid._GetCellValue(row, "Modified").ToBool())
				{
					if (Math.Abs(BranchesGrid._GetCellValue(row, "SalesPrice").ToDouble() - _Salesprice) / _Salesprice * 100 > acceptedRange)
					{
						msg.MessageBox(TranslateExtension.Translate("branchSalespriceLimitViolation") + "\n[ " +
										(_Salesprice * (acceptedRange / 100)).ToString("0") + " - " +
										(_Salesprice + (_Salesprice * (acceptedRange / 100))).ToString("0") + " ]", 10);
						BranchesGrid._MoveTextBox(row, 1);
						return;
					}
				}
			}

			msg.PleasewaitShow((q) =>
			{
				for (int row = 0; row < BranchesGrid._Rows; row++)
				{
					if (BranchesGrid._GetCellValue(row, "Modified").ToBool())
					{
						IdeaBulkSql db = new IdeaBulkSql(true, false, true, "", null);
						if (db.OpenConnection())
						{
							if (ItemsLoader.TryGetItem(_ID.ToString(), false, out ItemClass ic))
							{
								// A price equal to the base is stored as Null, so loading falls
								// back to Items.Salesprice.
								if (BranchesGrid._GetCellValue(row, "Salesprice").ToDouble() == _Salesprice)
								{
									db.Exec(string.Format("Update ItemsWork Set BranchSalesprice=Null Where ItemID={0}", _ID));
								}
								else
								{
									db.Exec(string.Format("Update ItemsWork Set BranchSalesprice={0} Where ItemID={1}", BranchesGrid._GetCellValue(row, "Salesprice").ToDouble().ToString(CultureInfo.InvariantCulture), _ID));
								}

								// Records the price change as an item operation with zero
								// quantities, using the item's average cost and parts.
								Functions.ItemWork(db, Functions.StockInOrOut.Out, Settings.DefaultStore, _ID, 0, 0, BranchesGrid._GetCellValue(row, "Salesprice").ToDouble(), ic.AverageCost, ItemOperations.itemChangeSalesPriceByChain, ic.Parts);
								// Only the current branch's row is committed here and has its item
								// cache refreshed.
								if (BranchesGrid._GetCellValue(row, "BranchLogin") == Settings.BranchCurrent.LoginName)
								{
									db.Commit();
									CacheHandler.RefreshCache(db, new string[] { "itemsLoader" }, false, true);
								}
								// The batch is executed against the login stored for that row's
								// branch.
								db.Execute(out int loginResult, out string loginMsg, "", "itemsLoader", false, 0, false, false, BranchesGrid._GetCellValue(row, "BranchLogin"), "", false, false, null, true);
							}
						}
					}
				}
			}, (q) => { }, null);

			Close();
		}

		private void ExitButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		/// <summary>
		/// Pressing Enter in the grid moves focus to Save instead of to another cell.
		/// </summary>
		void FocusSaveOnEnter(int rowID, int ColumnID, string text, ref bool cancel)
		{
			SaveButton.Focus();
		}
	}
}
