/*
 * A combo box whose entries are check boxes, with a leading "check all" box that ticks or clears
 * every other entry, and whose text summarises the checked ones. Entries are added through
 * _AddItem, which stores "Id|short text" in each box's Tag, and _GetCheckedItems parses those tags
 * back. Per-item check handlers set checkedItemsChanged and keep the check-all box in step through
 * checkAllMeasure. disableCheckEvent mutes those handlers while one box changes the others. When
 * the drop-down closes, _OnAcceptedCheckChanges fires if anything changed, and the summary text is
 * rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace Privemex.Framework {

    public class IdeaCheckedComboBox : ComboBox {

        bool hideCheckAllItem;
        /// <summary>
        /// Setting this to true removes the check-all box from Items, and checkAllMeasure then
        /// returns at once. The constructor reads the flag before any caller can set it, so the box
        /// is still created first.
        /// </summary>
        public bool _HideCheckAllItem { get { return hideCheckAllItem; } set { hideCheckAllItem = value; if (value) Items.Remove(checkAll); } }
        CheckBox checkAll { get; }
        /// <summary>
        /// Guard raised while code sets check states itself, so the Checked/Unchecked handlers skip
        /// their work and do not feed back into each other.
        /// </summary>
        bool disableCheckEvent = false;
        /// <summary>
        /// Set by any user-driven check change and cleared on DropDownClosed. The accepted-changes
        /// event therefore fires at most once per close, not once per click.
        /// </summary>
        bool checkedItemsChanged = false;
        public delegate void AcceptedCheckChanges();
        public event AcceptedCheckChanges _OnAcceptedCheckChanges;

        public List<checkedListReturnClass> _GetCheckedItems {
            get {
                List<checkedListReturnClass> retLst = new List<checkedListReturnClass>();
                foreach (object item in Items) {
                    if (item != checkAll) {
                        CheckBox check = item as CheckBox;
                        if (check.IsChecked == true) {
                            // A Tag of "5|Ap" gives Id 5 from contents[0] and ShortContent "Ap"
                            // from contents[1]; Content comes from the box's translated text.
                            string[] contents = check.Tag.ToString().Split('|');
                            retLst.Add(new checkedListReturnClass { Id = Extensions.ToInt(contents[0]), Content = check.Content.ToString(), ShortContent = contents[1] });
                        }
                    }
                }
                return retLst;
            }
        }

        public string _GetCheckedItemsString {
            get {
                string retVal = "";
                List<checkedListReturnClass> tmpLst = _GetCheckedItems;
                if (tmpLst.Count > 0) {
                    foreach (checkedListReturnClass item in tmpLst) {
                        retVal += string.Format("{0}, ", item.Id);
                    }
                    // Drops the trailing ", ", so ids 3 and 7 give "3, 7"; with nothing checked
                    // the result stays "".
                    retVal = retVal.Substring(0, retVal.Length - 2);
                }
                return retVal;
            }
        }

        public bool _IsAllChecked {
            get {
                if (checkAll.IsChecked == true) return true;
                return false;
            }
        }

        public IdeaCheckedComboBox() : base() {
            // Editable plus read-only lets the control show the summary Text assigned below while
            // the user cannot type into it.
            IsEditable = true; IsReadOnly = true;
            if (!_HideCheckAllItem) {
                // Added unchecked, with no per-item handlers and zero margin, so it sits first and
                // unindented while other entries default to a 15 margin.
                checkAll = _AddItem(-999, "checkAll", "", 0, false, false);
                checkAll.Checked += (s2, e2) => {
                    if (disableCheckEvent == false) {
                        checkedItemsChanged = true;
                        // Raised before the loop so each box's own handler skips checkAllMeasure
                        // and cannot flip the check-all box back mid-loop.
                        disableCheckEvent = true;
                        foreach (object item in Items) {
                            if ((item as CheckBox) != checkAll) {
                                (item as CheckBox).IsChecked = true;
                            }
                        }
                        disableCheckEvent = false;
                    }
                };
                checkAll.Unchecked += (s2, e2) => {
                    if (disableCheckEvent == false) {
                        checkedItemsChanged = true;
                        disableCheckEvent = true;
                        foreach (object item in Items) {
                            if ((item as CheckBox) != checkAll) {
                                (item as CheckBox).IsChecked = false;
                            }
                        }
                        disableCheckEvent = false;
                    }
                };
            }
            // Builds the initial summary. If nothing is checked, Text is left untouched here,
            // unlike in DropDownClosed.
            Loaded += (s1, e1) => {
                string str = "";
                if (checkAll.IsChecked == true) {
                    Text = " -- " + "allItemsChecked".Translate() + " -- ";
                } else {
                    foreach (checkedListReturnClass item in _GetCheckedItems) {
                        str += (item.ShortContent.Length > 0 ? item.ShortContent : item.Content) + ", ";
                    }
                    if (str.Length > 0) {
                        str = str.Substring(0, str.Length - 2);
                        Text = str;
                    }
                }
            };
            DropDownClosed += (s1, e1) => {
                if (checkedItemsChanged) _OnAcceptedCheckChanges?.Invoke();
                checkedItemsChanged = false;
                string str = "";
                // Cleared first so an empty selection shows blank text instead of the previous
                // summary.
                Text = str;
                if (checkAll.IsChecked == true) {
                    Text = " -- " + "allItemsChecked".Translate() + " -- ";
                } else {
                    foreach (checkedListReturnClass item in _GetCheckedItems) {
                        str += (item.ShortContent.Length > 0 ? item.ShortContent : item.Content) + ", ";
                    }
                    if (str.Length > 0) {
                        str = str.Substring(0, str.Length - 2);
                        Text = str;
                    }
                }
            };
        }

        /// <summary>
        /// Sets the check-all box to reflect whether every other entry is checked.
        /// </summary>
        void checkAllMeasure() {
            int cnt = 0;
            if (_HideCheckAllItem) return;
            foreach (object item in Items) {
                if ((item as CheckBox) != checkAll) {
                    if ((item as CheckBox).IsChecked == true) cnt++;
                }
            }
            // Count excludes the check-all box itself. With 4 items including check-all and 3
            // checked, 3 == 4 - 1 and check-all becomes checked.
            if (cnt == Items.Count - 1) {
                // Guard prevents the check-all handlers from running and rewriting every entry
                // just because its state was synchronised.
                disableCheckEvent = true;
                checkAll.IsChecked = true;
                disableCheckEvent = false;
            } else {
                disableCheckEvent = true;
                checkAll.IsChecked = false;
                disableCheckEvent = false;
            }
        }

        public CheckBox _AddItem(int Id, string TextLocalizable, string ShortTextLocalizable = "", int LeftMargin = 15, bool IsChecked = true, bool EnableCheckEvents = true) {
            CheckBox newChk = new CheckBox { Tag = string.Format("{0}|{1}", Id, ShortTextLocalizable.Translate()), Content = TextLocalizable.Translate(), IsChecked = IsChecked, Margin = new Thickness(LeftMargin, 0, 0, 0) };
            if (EnableCheckEvents) {
                newChk.Checked += (s1, e1) => {
                    if (disableCheckEvent == false) {
                        checkedItemsChanged = true;
                        checkAllMeasure();
                    }
                };
                newChk.Unchecked += (s1, e1) => {
                    if (disableCheckEvent == false) {
                        checkedItemsChanged = true;
                        checkAllMeasure();
                    }
                };
            }
            Items.Add(newChk);
            // Runs after Items.Add so the new box is counted. A box added unchecked therefore
            // clears check-all.
            if (EnableCheckEvents) checkAllMeasure();
            return newChk;
        }

    }

}
