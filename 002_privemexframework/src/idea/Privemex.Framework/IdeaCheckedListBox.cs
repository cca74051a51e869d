/*
 * Shows a WPF list of CheckBox items, each tagged with an integer id, with an optional check-all
 * box added on Loaded. The disableCheckEvent flag stops bulk changes from the check-all handlers
 * from re-running checkAllMeasure for every item, and checkAllMeasure keeps the check-all box in
 * step with the items. With _AllowOnlyOnChecked, checking one box unchecks all the others.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Privemex.Framework
{
	public class IdeaCheckedListBox : ListBox
	{
		public bool _HideCheckAllItem { get; set; }

		public bool _AllowOnlyOnChecked { get; set; }

		private CheckBox checkAll;
		private bool disableCheckEvent;

		public bool _SetItemChecked(int ID)
		{
			foreach (object o in this.Items)
			{
				if (!(o == checkAll))
				{
					CheckBox cb = o as CheckBox;
					// The id passed to _AddItem is stored in Tag and read back here.
					if (cb.Tag.ToInt() == ID)
					{ cb.IsChecked = true; return true; }
				}
			}
			return false;
		}

		public List<checkedListReturnClass> _GetCheckedItems
		{
			get
			{
				List<checkedListReturnClass> checkedItems = new List<checkedListReturnClass>();
				foreach (object o in this.Items)
				{
					if (!(o == checkAll))
					{
						CheckBox cb = o as CheckBox;
						if (cb.IsChecked == true)
						{
							checkedItems.Add(new checkedListReturnClass { Id = cb.Tag.ToInt(), Content = cb.Content.ToString() });
						}
					}
				}
				return checkedItems;
			}
		}

		public bool _IsAllChecked { get { return checkAll != null && checkAll.IsChecked == true; } }

		public IdeaCheckedListBox()
		{
			this.Loaded += (s1, e1) =>
			{
				// The null check stops a second check-all box from being added if Loaded is raised
				// again.
				if (!_HideCheckAllItem && checkAll == null)
				{
					checkAll = _AddItem(-999, "checkAll", 0);
					checkAll.Checked += (s2, e2) =>
					{
						if (!this.disableCheckEvent)
						{
							// While the flag is set, each item's Checked handler skips
							// checkAllMeasure, so the state is not measured once per item.
							this.disableCheckEvent = true;
							foreach (object o in this.Items)
							{ (o as CheckBox).IsChecked = true; }
							this.disableCheckEvent = false;
						}
					};
					checkAll.Unchecked += (s2, e2) =>
					{
						if (!this.disableCheckEvent)
						{
							this.disableCheckEvent = true;
							foreach (object o in this.Items)
							{ (o as CheckBox).IsChecked = false; }
							this.disableCheckEvent = false;
						}
					};
				}
				// Measuring after load makes the check-all box match items that were added already
				// checked.
				this.checkAllMeasure();
			};
		}

		private void checkAllMeasure()
		{
			int CheckCount = 0;
			if (this._HideCheckAllItem) { return; } //Don't measure
			foreach (object o in this.Items)
			{
				if ((o as CheckBox) != checkAll)
				{
					if ((o as CheckBox).IsChecked == true)
					{ CheckCount++; }
				}
			}
			if(this.checkAll != null)
			{
				// With three items plus check-all, Items.Count is 4, so three checked items set
				// check-all.
				if (CheckCount == this.Items.Count - 1)//minus 1 for checkAll
				{ this.disableCheckEvent = true; this.checkAll.IsChecked = true; this.disableCheckEvent = false; }
				else
				{ this.disableCheckEvent = true; this.checkAll.IsChecked = false; this.disableCheckEvent = false; }
			}
		}

		public CheckBox _AddItem(int Id, string Text, int LeftMargin = 5, bool IsChecked = false)
		{
			CheckBox cb = new CheckBox { Tag = Id, Content = Text, IsChecked = IsChecked, Margin = new Thickness(LeftMargin, 0, 0, 0) };
			// Unchecking the other boxes raises their Unchecked handlers, which measure again
			// unless the flag is set.
			cb.Checked += (s1, e1) => { if (_AllowOnlyOnChecked) { foreach (object o in this.Items) { if (o as CheckBox != cb) { (o as CheckBox).IsChecked = false; } } } if (!this.disableCheckEvent) { checkAllMeasure(); } };
			cb.Unchecked += (s1, e1) => { if (!this.disableCheckEvent) { checkAllMeasure(); } };
			this.Items.Add(cb);
			return cb;
		}
	}

	/// <summary>
	/// One entry is created per checked item, with the id taken from Tag and the text from Content.
	/// </summary>
	public class checkedListReturnClass
	{
		public int Id { get; internal set; }
		public string Content { get; internal set; }
		internal string ShortContent { get; set; }
	}
}
