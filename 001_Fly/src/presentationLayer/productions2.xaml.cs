/*
 * Lists active products from the cached item dictionary in ItemsLoader, filtered by a name prefix
 * typed straight into the window, and joins each product with the cached stock rows to show its
 * pack and unit totals. Typed characters and Backspace or Delete edit searchLabel, then reach Load
 * through searchDataGrid. Load fills the grid only once the search text reaches
 * Settings.ProductsSearchCharactersCount. Function keys raise the Click events of the add, edit,
 * search, stock-count and branch-stock buttons. Deleting and stock lookups queue statements on
 * IdeaBulkSql and handle the outcome in its Results callback.
 */
using Privemex.Framework;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Printing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Fly
{
	/// <summary>
	/// Interaction logic for products2.xaml
	/// </summary>
	public partial class Products2 : IdeaMdiChild
	{
		/// <summary>
		/// Shared by the delete handler for its permission message, its confirmation prompt and its
		/// failure message.
		/// </summary>
		IdeaMessage msg = new IdeaMessage();

		public Products2()
		{
			InitializeComponent();
			Title = TranslateExtension.Translate("products"); // MainWindow and the cache loaders refresh this window, finding it by this title
			// The F5 handler below also returns early in this case, so the branch shortcut is
			// blocked as well as the button.
			if (Settings.CloudUserClaims.Independent== true)
				BracnhCount.Visibility = Visibility.Collapsed;


			// The preview handlers are attached to the window itself, so typing anywhere in it
			// feeds the search text.
			this.Loaded += new RoutedEventHandler(Products2_Loaded);
			this.PreviewTextInput += new TextCompositionEventHandler(Products2_PreviewTextInput);
			this.PreviewKeyDown += new KeyEventHandler(Products2_PreviewKeyDown);
			string label = "Name";
			label = label.Translate();
			SearchCaption.Content = String.Format("searchCaption".Translate(), label);

			// Column order matters: cell 0 is the ID that the edit, delete and stock handlers
			// parse, and cell 1 is the name used in the delete prompt and the branch window.
			ItemsGrid._AddColumn("id", "ID", 80, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
			ItemsGrid._AddColumn("name", "Name", 300, ColumnDataTypesEnum.String, TextAlignment.Left, false, false,
				null, TextWrapping.NoWrap, null, null);
			ItemsGrid._AddColumn("salesPrice", "SalesPrice", 90, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null,
				null);
			// Typed as a string because Load writes text such as "3 : 7" here, not a number.
			ItemsGrid._AddColumn("qnt", "Qnt", 80, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
			ItemsGrid.CanUserSortColumns = true;
		}
		void Products2_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				// Clears the whole search text. Load then empties the grid, unless
				// ProductsSearchCharactersCount is zero, in which case every active product is
				// listed.
				case Key.Delete:
					searchLabel.Content = ""; searchDataGrid("Name");
					break;
				// Insert falls through to F3, so both keys open a new product.
				case Key.Insert:
				case Key.F3: AddButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); e.Handled = true; break;
				case Key.F4: EditButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); e.Handled = true; break;

				// Removes the last character only when there is one, but reloads in either case.
				case Key.Back: if (searchLabel.Content.ToString().Length > 0) searchLabel.Content = searchLabel.Content.ToString().Substring(0, searchLabel.Content.ToString().Length - 1);
					searchDataGrid("Name");
					break;
				case Key.F2: Searchbtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); e.Handled = true; break;
				case Key.F6:
					e.Handled = true;
					StockCount.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

					break;
				// e.Handled is set before the early return, so F5 is still consumed when it does
				// nothing.
				case Key.F5: //Branches stocks
					e.Handled = true;
					if (Settings.CloudUserClaims.Independent == true) return;
					BracnhCount.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
					break;
			}

		}

		void Products2_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Backspace arrives here as this control character, and PreviewKeyDown already handles
			// it, so it must not be appended.
			if (e.Text != "\u0008")
			{
				searchLabel.Content = searchLabel.Content + e.Text;
				searchDataGrid("Name");
			}
		}

		void Products2_Loaded(object sender, RoutedEventArgs e)
		{
			Load();

			_RefreshData = () =>
			{
				Load();
			};
		}

		public void Load()
		{
			// With a minimum of 2, for example, typing "a" shows an empty grid and "ab" lists the
			// matches.
			if (searchLabel.Content.ToString().Length < Settings.ProductsSearchCharactersCount)
			{
				ItemsGrid._ResetDataValues();
				return;
			}
			var old_index = ItemsGrid._SelectedRow;

			// If the cache is not filled yet, this starts filling it, clears the search and leaves
			// the grid as it was.
			if (ItemsLoader.items == null)
			{
				ItemsLoader.FillItems();
				searchLabel.Content = "";
				return;
			}
			// This unfiltered list of active items is kept only when the search text is empty.
			List<ItemClass> products = ItemsLoader.items.Values.Where(p => p.IsActive == true).ToList();
			var matchingWord = Regex.Escape(searchLabel.Content.ToString());
			// The pattern is anchored at the start, so matching is by prefix on the lower-cased
			// name. Regex.Escape leaves "%" untouched, so a typed "%" becomes a wildcard: "ab%c"
			// gives "^ab.+c", which matches "abxc" but not "abc".
			string regexPattern = string.Format("^{0}", matchingWord.ToLower());
			regexPattern = regexPattern.Replace("%", ".+");
			if (!string.IsNullOrEmpty(searchLabel.Content.ToString()))
			{
				products = ItemsLoader.items.Values.Where(p => p.IsActive == true && p.Name != null && System.Text.RegularExpressions.Regex.IsMatch(p.Name.ToLower(), regexPattern)).ToList();
			}

			IEnumerable<DataRow> work;

			// The DataTable filter drops rows in hidden stores but keeps rows whose StoreID is
			// null.
			if (Settings.HiddenStoreSql.Length > 0)
				work = ItemsLoader.work.Select("StoreID Not In " + Settings.HiddenStoreSql + " Or StoreID Is Null")
						.AsEnumerable();
			else
				work = ItemsLoader.work.AsEnumerable();

			// The left join keeps products that have no stock row, pairing them with a null row.
			var productsWithStock = products.AsEnumerable().LeftOuterJoin(work, i => i.ID, w => w.Field<int>("item_id"), (item, stockRow) => new { item, work = stockRow });

			// The join yields one row per stock row, so the rows are grouped back per item.
			// Summing nullable ints skips nulls, so a product without stock shows 0. Rows of (2
			// packs, 3 units) and (1, 4) give Packs 3 and Units 7, and units are not converted
			// into packs.
			var quantities = productsWithStock.GroupBy(p => p.item.ID).Select(p => new { Packs = p.Sum(s => s.work?.Field<int>("Packs")), Units = p.Sum(s => s.work?.Field<int>("units")), Name = p.FirstOrDefault().item.Name, SalesPrice = p.FirstOrDefault().item.SalesPrice, Parts = p.FirstOrDefault().item.Parts, ID = p.FirstOrDefault().item.ID }).OrderBy(p => p.Name).ToList();

			if (quantities.Count > 0)
			{
				// The user's column sort is saved before the reset and put back afterwards, so a
				// reload does not lose it.
				var sort = ItemsGrid._DataSource.DefaultView.Sort;
				ItemsGrid._ResetDataValues();
				foreach (var v in quantities)
				{
					// Items with Parts of 1 or less show packs only. Others show "packs : units".
					ItemsGrid.AddDataWithNewRow(v.ID, v.Name, v.SalesPrice,
						v.Packs + (v.Parts > 1 ? " : " + v.Units : ""));
				}
				ItemsGrid._DataSource.DefaultView.Sort = sort;
			}
			else
			{
				// With no match, the last typed character is dropped and the grid keeps its
				// previous rows. Load is not run again.
				if (searchLabel.Content.ToString().Length > 0)
					searchLabel.Content = searchLabel.Content.ToString().Substring(0,
						searchLabel.Content.ToString().Length - 1);
			}

			if (Application.Current.MainWindow != null && (Application.Current.MainWindow as IdeaMdiParent)._FrontChild == this)
			{
				// The old selection is clamped to the last row. For example, an old index of 10
				// with 4 rows now selects row 3.
				ItemsGrid._SelectedRow = (old_index > ItemsGrid._Rows - 1 ? ItemsGrid._Rows - 1 : old_index);
				ItemsGrid.Focus();
			}
		}

		private void ExitButton_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void Searchbtn_Click(object sender, RoutedEventArgs e)
		{
			var search = new IdeaSearchControle();
			search.Owner = Application.Current.MainWindow;
			search.ShowDialog();
			// A zero ID means nothing was picked. Otherwise the item's full name becomes the
			// search prefix.
			if (search._SelectedID != 0)
			{
				ItemClass item;
				if (ItemsLoader.TryGetItem(search._SelectedID.ToString(), false, out item))
				{
					searchLabel.Content = item.Name;
					searchDataGrid("Name");
				}
			}
		}

		private void NewButton_CLick(object sender, RoutedEventArgs e)
		{
			ProductData productData = new ProductData();
			// The window title serves as the key, so a second new-product window is not opened.
			if ((Application.Current.MainWindow as IdeaMdiParent).IsLoadedAlready(productData.Title)) return;
			(Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(productData);
			productData.Focus();
		}

		private void EditButton_CLick(object sender, RoutedEventArgs e)
		{
			if (ItemsGrid._DataSource.Rows.Count == 0) return;
			int product_id;
			if (Int32.TryParse(ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, 0), out product_id))
			{
				List<IdeaMdiChild> children;
				// Any existing product editor is removed and replaced by a fresh one loaded with
				// the selected ID, so at most one editor from here stays open.
				if (!(Application.Current.MainWindow as IdeaMdiParent).IsLoadedAlready(typeof(ProductData), out children, true))
				{
					ProductData productData = new ProductData();
					productData.ProductDataControl.Load((ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, 0)).ToInt());
					(Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(productData);
					productData.Focus();
				}
				else
				{
					if (children.Count > 0)
					{
						(Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Remove(children[0]);
					}
					ProductData productData = new ProductData();
					productData.ProductDataControl.Load((ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, 0)).ToInt());
					(Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(productData);
					productData.Focus();
				}
			}
		}

		private void DelteButton_CLick(object sender, RoutedEventArgs e)
		{
			if (ItemsGrid._DataSource.Rows.Count == 0) return;
			if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanChangeItem)
			{
				msg.MessageBox("permissionNeeded".Translate(), 10);
				return;
			}
			int id;
			if (Int32.TryParse(ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, 0), out id))
			{
				if (!msg.Confirm("deleteConfirm".Translate() + "\n" +
						ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, 1), false)) return;
				var sqlEngine = new IdeaBulkSql(true, false, false);
				if (sqlEngine.OpenConnection(false))
				{
					// The two deletes are queued behind this ItemCards lookup, cross references
					// first and then the item. If the lookup returns a row, the handler below
					// reports that the product could not be deleted.
					sqlEngine.Get("Select top 1 Id From ItemCards Where ItemID=" + id);
					sqlEngine.WhenAllFailedThen("Delete From CrossRefrences Where ItemID=" + id);
					sqlEngine.WhenAllFailedThen("Delete From Items Where ID=" + id);
					sqlEngine.Results += new ResultsEventHandler((s1, e1) =>
					{
						if (e1.Result.Gets[0].HasRecords)
						{
							// The message is shown through the Dispatcher rather than directly
							// from the results callback.
							Dispatcher.BeginInvoke(new Action(() =>
							{
								msg.MessageBox("failedToDeleteProduct".Translate(), 10);
							}), null);
							return;
						}
					});
					sqlEngine.Execute("", "itemsLoader|internationalBarcodeLoader");
					Load();
				}
			}
		}
		private void searchDataGrid(string ColumnName)
		{
			ItemsGrid.Focus();
			try
			{ Load(); }
			catch (Exception e)
			{
				// On failure, the character that triggered the search is dropped before the error
				// is shown.
				searchLabel.Content = searchLabel.Content.ToString().Substring(0, searchLabel.Content.ToString().Length - 1);
				MessageBox.Show("Error in IdeaBrowser.searchDatagrid: \n" + e.Message);
			}
		}

		private void StockCount_Click(object sender, RoutedEventArgs e)
		{
			if (ItemsGrid._Rows == 0) return;
			var sqlEngine = new IdeaBulkSql(true, false, true);
			if (sqlEngine.OpenConnection(false))
			{
				// exp_date stays SQL Null unless the selected item is expirable.
				string exp_date = "Null";
				ItemClass item;
				ItemsLoader.TryGetItem(ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, 0), false, out item);
				if (item != null && item.Expirable) exp_date = "'2099/12/28'";
				sqlEngine.Get("Select Id From Work Where Item_ID=" + ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, 0));
				// The insert creates a zero-quantity Work row for the item in the default store,
				// and is queued as the alternative to the lookup above.
				sqlEngine.Else(string.Format("INSERT INTO Work (exp_date, item_id, packs, StoreID, units) VALUES ({0}, {1}, 0, {2}, 0)", exp_date, ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, 0), Settings.DefaultStore));
				// The result is grouped per store, so the summary holds one row per store for the
				// item.
				sqlEngine.Get("Select items.id, Items.Name, SalesPrice, sum(Packs), sum(Units), Tax, Trade_Discount, ExtraDiscount, Parts, Expiry, BarCode, StoreID, Stores.Name, itemswork.LastCounted " +
					"From Stores " + 
					"Right Join (Work inner join items With (NOLOCK) on [work].item_id=items.id Inner Join itemswork on itemswork.ItemID = Items.ID) " +
					"On Stores.ID=[Work].StoreID " +
					"Where Items.ID =" + (ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, 0)) +
					" Group by items.id, Items.Name, SalesPrice, Tax, " +
					"    Trade_Discount, ExtraDiscount, Parts, Expiry, BarCode, StoreID, Stores.Name, itemswork.LastCounted Order by Items.Name");
				sqlEngine.Results += new ResultsEventHandler((s1, e1) =>
				{
					if (e1.Result.IsSuccessful)
					{
						// Index 1 is the per-store summary, the second Get queued, because the
						// Work lookup is index 0.
						Dispatcher.BeginInvoke(new Action(() => { StockCountResult r = new StockCountResult(); r.Fill(e1.Result.Gets[1].Table); }), null);
					}
				});
				sqlEngine.Execute();
			}
		}

		private void BracnhCount_Click(object sender, RoutedEventArgs e)
		{
			if (ItemsGrid._Rows == 0) return;
			var queryBuilder = new StringBuilder();
			foreach (var branch in Settings.Branches)
			{
				if (queryBuilder.Length > 0) queryBuilder.Append(" UNION ALL ");
				// Each branch is queried in its own database and its hidden stores are excluded.
				// Loose units are folded into packs: with Parts 12, 5 packs and 30 units give 7
				// TotalPacks and 6 TotalUnits. Quotes in the branch name are doubled so that it
				// stays a valid SQL literal.
				queryBuilder.Append($@"SELECT Isnull(Sum(Packs), 0)+Floor(Isnull(Sum(Units), 0)/Parts) TotalPacks, Isnull(Sum(Units), 0)-(Floor(Isnull(Sum(Units), 0)/Parts)*Parts) TotalUnits, '{branch.BranchName?.Replace("'", "''")}' BranchName " +
					$"FROM {branch.Database}..Work With (NOLOCK) Inner Join Items With (NOLOCK) On Work.Item_Id=Items.ID " +
					$"WHERE item_id={ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, 0)} AND StoreId NOT IN (" +
					$"SELECT id FROM {branch.Database}..Stores With (NOLOCK) WHERE Hidden=1) " +
					$"Group By Parts");
			}
			var sqlEngine = new IdeaBulkSql(false, false, false);
			if (sqlEngine.OpenConnection(false))
			{
				// The per-branch SELECTs joined by UNION ALL are wrapped as one derived table, so
				// they run as a single query.
				sqlEngine.Get(string.Format("Select Z.* From ({0}) As Z", queryBuilder));
				sqlEngine.Results += new ResultsEventHandler((s1, e1) =>
				{
					if (e1.Result.IsSuccessful)
					{
						Engines.InvokeIfRequired(Dispatcher, () =>
						{
							if (e1.Result.Gets.Count == 0)
							{
								return;
							}
							var result = new BranchesStockWindow();
							// The item name comes from cell 1 of the row still selected when the
							// results arrive.
							result.itemNameText._Text = ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, 1);
							result.stocksGrid._DataSource = e1.Result.Gets[0].Table;
							result.ShowDialog();
							result.stocksGrid.Focus();
							Keyboard.Focus(result.stocksGrid);
						});
					}
				});
				sqlEngine.Execute("", "", false, true);
			}
		}

	}
}
