/*
 * Branch picker that lists the configured branches, leaves out those whose login name appears in
 * the cloud user's exclusion list, and preselects the current branch. Two aggregate entries,
 * AllBranchesItem and AllBranchesExceptThisItem, come from the markup, and the hide properties can
 * remove them or the current branch's item. _SelectedBranches turns the selection into a list of
 * BranchesClass. _OnAfterSelect fires once when the drop-down closes after a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Fly
{
    /// <summary>
    /// Interaction logic for IdeaBranchesCombo.xaml
    /// </summary>
    public partial class IdeaBranchesCombo : UserControl
    {
        public delegate void AfterSelect();

        /// <summary>
        /// Raised only when the drop-down closes after at least one selection change, not on every
        /// SelectionChanged.
        /// </summary>
        public event AfterSelect _OnAfterSelect;

        /// <summary>
        /// Stays null when the current branch is excluded or absent from Settings.Branches.
        /// </summary>
        private ComboBoxItem SelfBranchItem = null;

        private bool hideAllBranchesItem = false;
        public bool _HideAllBranchesItem
        {
            get { return hideAllBranchesItem; }
            set
            {
                hideAllBranchesItem = value;

                if (hideAllBranchesItem)
                {
                    BranchesCombo.Items.Remove(AllBranchesItem);
                    BranchesCombo.Items.Remove(AllBranchesExceptThisItem);
                }

                // Re-running the self-branch setter recomputes the selection for the shortened
                // item list.
                _HideSelfBranchesItem = hideSelfBranchesItem;
            }
        }
        private bool hideSelfBranchesItem = false;
        public bool _HideSelfBranchesItem
        {
            get { return hideSelfBranchesItem; }
            set
            {
                hideSelfBranchesItem = value;

                // Selects the first remaining branch: index 0 without the aggregate entries, index
                // 2 (just after them) with them. Example: with items All, AllExcept, A (current),
                // B and C, removing A makes index 2 point to B. With a single branch the selection
                // is left alone.
                if (hideSelfBranchesItem)
                {
                    BranchesCombo.Items.Remove(SelfBranchItem);

                    if (_HideAllBranchesItem)
                    {
                        if (Settings.Branches.Count > 1)
                            BranchesCombo.SelectedIndex = 0;
                    }
                    else
                    {
                        if (Settings.Branches.Count > 1)
                            BranchesCombo.SelectedIndex = 2;
                    }
                }
                else
                {
                    // Showing the current branch again reselects its item.
                    BranchesCombo.SelectedItem = SelfBranchItem;
                }
            }
        }

        public IdeaBranchesCombo()
        {
            InitializeComponent();

            // Both arms add items the same way. The second also skips branches whose LoginName is
            // in ExcludedBranches.
            foreach (BranchesClass b in Settings.Branches)
            {
                if (Privemex.Framework.IdeaSettings.CloudUser.ExcludedBranches == null)
                {
                    ComboBoxItem item = new ComboBoxItem
                    {
                        Content = b.BranchName,
                        Tag = b.ID,
                    };
                    // The current branch is matched by GUID. IsSelected makes it the initial
                    // selection.
                    if (b.BranchGUID == Settings.BranchCurrent.BranchGUID)
                    {
                        SelfBranchItem = item;
                        SelfBranchItem.IsSelected = true;
                        BranchesCombo.Items.Add(SelfBranchItem);
                    }
                    else
                    {
                        BranchesCombo.Items.Add(item);
                    }
                }
                else
                {
                    if (Array.IndexOf(Privemex.Framework.IdeaSettings.CloudUser.ExcludedBranches, b.LoginName) == -1)
                    {
                        ComboBoxItem item = new ComboBoxItem
                        {
                            Content = b.BranchName,
                            Tag = b.ID
                        };
                        if (b.BranchGUID == Settings.BranchCurrent.BranchGUID)
                        {
                            SelfBranchItem = item;
                            SelfBranchItem.IsSelected = true;
                            BranchesCombo.Items.Add(SelfBranchItem);
                        }
                        else
                        {
                            BranchesCombo.Items.Add(item);
                        }
                    }
                }
            }

            Loaded += (s1, e1) =>
            {
            };

            if ((Settings.Branches.Count == 1) && (hideSelfBranchesItem))
            {
                MessageBox.Show("IdeaBranchesCombo Error: BranchesCount==1 && hideSelfBranchesItem==true");
            }
            else
            {
                // Only a chain master with more than one branch gets the container's visibility
                // and margins changed. The container takes this control's own Visibility value.
                if (Privemex.Framework.IdeaSettings.CloudUser.IsChainMaster)
                {
                    if (Settings.Branches.Count > 1)
                    {
                        BranchesContainer.Visibility = Visibility;
                        TitleLabel.Margin = new Thickness(0, 0, 0, 3);
                        BranchesContainer.Margin = new Thickness(0, 0, 0, 15);
                    }
                }
            }
        }

        public List<BranchesClass> _SelectedBranches
        {
            get
            {
                // With nothing selected, the result falls back to the current branch.
                if (BranchesCombo.SelectedIndex == -1)
                {
                    return new List<BranchesClass>() { Settings.BranchCurrent };
                }
                else
                {
                    // With a single configured branch, every selection yields the current branch.
                    if (Settings.Branches.Count > 1)
                    {
                        if (BranchesCombo.SelectedItem == AllBranchesItem)
                        {
                            return Settings.Branches.Where(o => !IsExcludedBranch(o)).ToList();
                        }
                        else if (BranchesCombo.SelectedItem == AllBranchesExceptThisItem)
                        {
                            // The current branch is identified by ID here, and excluded branches
                            // are dropped as well.
                            List<BranchesClass> otherBranches = new List<BranchesClass>();
                            foreach (BranchesClass b in Settings.Branches)
                            {
                                if (b.ID != Settings.BranchCurrent.ID && !IsExcludedBranch(b))
                                {
                                    otherBranches.Add(b);
                                }
                            }
                            return otherBranches;
                        }
                        else
                        {
                            ComboBoxItem cItem = BranchesCombo.SelectedItem as ComboBoxItem;

                            // The item's Tag holds the branch ID. If no branch has that ID,
                            // FirstOrDefault puts a null element in the list.
                            return new List<BranchesClass>() { Settings.Branches.Where(o => o.ID.Equals(cItem.Tag)).FirstOrDefault() };
                        }
                    }
                    else
                    {
                        return new List<BranchesClass>() { Settings.BranchCurrent };
                    }
                }
            }
        }

        /// <summary>
        /// True only when an exclusion list exists and contains the branch's login name.
        /// </summary>
        private static bool IsExcludedBranch(BranchesClass b)
        {
            return Privemex.Framework.IdeaSettings.CloudUser.ExcludedBranches != null
                && Array.IndexOf(Privemex.Framework.IdeaSettings.CloudUser.ExcludedBranches, b.LoginName) != -1;
        }

        /// <summary>
        /// Set by every selection change and cleared when the drop-down closes, so changes made
        /// while the list is closed raise the event at the next close.
        /// </summary>
        bool RaiseSelectionChanges;
        private void BranchesCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RaiseSelectionChanges = true;
        }

        private void BranchesCombo_DropDownClosed(object sender, EventArgs e)
        {
            if (RaiseSelectionChanges)
            {
                RaiseSelectionChanges = false;
                _OnAfterSelect?.Invoke();
            }
        }
    }
}
