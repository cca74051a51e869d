/*
 * A DataGrid that moves the current cell itself on Enter, Tab and the arrow keys, wrapping across
 * row ends. A letter or digit starts an edit, and a text editor's content is selected so typing
 * replaces it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Privemex.Framework
{
	public class IdeaGridEditable2 : DataGrid
	{
		public IdeaGridEditable2()
		{
			this.EnableColumnVirtualization = true;
			this.EnableRowVirtualization = true;

			this.PreviewKeyDown += new KeyEventHandler(IdeaGridEditable2_PreviewKeyDown);
		}

		private void IdeaGridEditable2_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key==Key.Return ||
				e.Key == Key.Tab ||
				e.Key == Key.Right ||
				e.Key == Key.Left ||
				e.Key == Key.Up ||
				e.Key == Key.Down)
			{
				// Marking the key handled stops the DataGrid's own navigation, so only the moves
				// below happen.
				e.Handled = true;
				HandleNavigation(e.Key);
				return;
			}

			if (IsAlphaNumericKey(e.Key))
			{
				// Only letters and digits begin an edit; other keys keep the grid's default
				// handling.
				BeginEdit();
			}
		}

		private bool IsAlphaNumericKey(Key key)
		{
			// Check if key is either a number (0-9) or a letter (A-Z)
			if ((key >= Key.D0 && key <= Key.D9) ||	// Numbers
				(key >= Key.NumPad0 && key <= Key.NumPad9) ||	// Numpad numbers
				(key >= Key.A && key <= Key.Z)) // Letters
			{
				return true;
			}
			return false;
		}

		private void HandleNavigation(Key key)
		{
			var currentCell = this.CurrentCell;

			switch (key)
			{
				case Key.Tab:
				case Key.Right:
					MoveToNextCell(currentCell);
					break;

				case Key.Left:
					MoveToPreviousCell(currentCell);
					break;

				case Key.Return:
				case Key.Down:
					MoveToNextRowCell(currentCell);
					break;

				case Key.Up:
					MoveToPreviousRowCell(currentCell);
					break;
			}
		}

		private void MoveToNextCell(DataGridCellInfo currentCell)
		{
			if (currentCell.Column == null)
			{
				return;
			}
			// Moves by display order, so reordered columns are followed as the user sees them.
			// Past the last one, the move goes to Columns[0] of the next row.
			int nextColumnIndex = currentCell.Column.DisplayIndex + 1;
			if (nextColumnIndex < this.Columns.Count)
			{
				this.CurrentCell = new DataGridCellInfo(this.CurrentItem, this.ColumnFromDisplayIndex(nextColumnIndex));
			}
			else
			{
				MoveToNextRowCell(currentCell);
			}
		}

		private void MoveToPreviousCell(DataGridCellInfo currentCell)
		{
			if (currentCell.Column == null)
			{
				return;
			}
			int previousColumnIndex = currentCell.Column.DisplayIndex - 1;
			if (previousColumnIndex >= 0)
			{
				this.CurrentCell = new DataGridCellInfo(this.CurrentItem, this.ColumnFromDisplayIndex(previousColumnIndex));
			}
			else
			{
				MoveToPreviousRowCell(currentCell);
			}
		}

		private void MoveToNextRowCell(DataGridCellInfo currentCell)
		{
			// IndexOf gives −1 when the current item is not in Items, so Down then lands on the
			// first row, while Up does nothing.
			int rowIndex = this.Items.IndexOf(currentCell.Item) + 1;
			if (rowIndex < this.Items.Count)
			{
				this.CurrentCell = new DataGridCellInfo(this.Items[rowIndex], this.Columns[0]); // Move to the first column in the next row
				this.ScrollIntoView(this.CurrentItem);
			}
		}
		private void MoveToPreviousRowCell(DataGridCellInfo currentCell)
		{
			int rowIndex = this.Items.IndexOf(currentCell.Item) - 1;
			if (rowIndex >= 0)
			{
				// Up, and Left from display index 0, go to the last column, by collection order,
				// of the row above.
				this.CurrentCell = new DataGridCellInfo(this.Items[rowIndex], this.Columns[this.Columns.Count - 1]); // Move to the last column in the previous row
				this.ScrollIntoView(this.CurrentItem);
			}
		}

		protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
		{
			base.OnBeginningEdit(e);

			// Selecting all lets the first typed character replace the old value.
			if (e.Column.GetCellContent(e.Row) is TextBox t)
			{
				t.SelectAll();
			}
		}
	}
}
