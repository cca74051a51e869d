/*
 * Keeps an in-memory list of discount offers for the current branch and answers which of them
 * cover a given item now. Init must run first: it clears the list and rebuilds it from an offers
 * table, keeping active rows for this branch that name at least one scope ID. TryGetOffer then
 * reads that list, filters it by the current time and matches the item's ID, supplier, department
 * and category against each offer's scope.
 */
using Privemex.Framework;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Fly
{
    /// <summary>
    /// This is the Available Offers to Customer 
    /// </summary>
    internal static class Offers
    {
        /// <summary>
        /// One loaded offer; OfferScope and DiscountType hold the enum names as text, which
        /// TryGetOffer compares as strings.
        /// </summary>
        internal class OfferClass
        {
            internal int OfferID { get; set; }
            internal string OfferName { get; set; }
            internal DateTime StartDate { get; set; }
            internal DateTime EndDate { get; set; }
            internal string OfferScope { get; set; }
            /// <summary>
            /// IDs parsed from the comma-separated ScopeID column; each is matched against the item
            /// field chosen by OfferScope.
            /// </summary>
            internal List<int> ScopeIDs { get; set; }
            internal string DiscountType { get; set; }
            internal double OfferDiscountPercent { get; set; }
            internal int OfferMinimumQuantity { get; set; }
            internal int LastPiecesCount { get; set; }
            internal bool ActiveTillStockLast { get; set; }
        }

        /// <summary>
        /// Shared by Init and TryGetOffer; Init replaces its contents on every call.
        /// </summary>
        static List<OfferClass> _Offers = new List<OfferClass>();

        internal static void Init(DataTable OffersDT)
        {
            _Offers.Clear();

            foreach (DataRow dr in OffersDT.Select("IsActive=1"))
            {
                bool IsOfferOnThisBranch = false;
                // An empty Branches column means every branch. Otherwise it is a comma list
                // compared as text with the current branch ID: "3,7," splits to 3 and 7, so branch
                // 7 matches, but "07" would not.
                if (!string.IsNullOrEmpty(dr["Branches"].ToString()))
                    IsOfferOnThisBranch = dr["Branches"].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Contains(Settings.BranchCurrent.ID.ToString());

                if (string.IsNullOrEmpty(dr["Branches"].ToString()) || IsOfferOnThisBranch)
                {
                    //OfferScope
                    OfferScopesEnum OfferScopeType = (OfferScopesEnum)Extensions.ToInt(dr["OfferScope"]);

                    DiscountTypesEnum OfferDiscType = (DiscountTypesEnum)Extensions.ToInt(dr["DiscountType"]); //discount on all items  , discount on last pieces, other
                                                                                                               //OfferScopeType == OfferScopesEnum.Item 
                                                                                                               //  In case of Items this columns "ScopeId" search to this column "ID" Of Items 
                                                                                                               //OfferScopeType == OfferScopesEnum.Category 
                                                                                                               //  In case of Category this columns "ScopeId" search to this column "CategoryID" Of Items 
                                                                                                               //OfferScopeType == OfferScopesEnum.Department 
                                                                                                               //  In case of Department this columns "ScopeId" search to this column "DepartmentID" of Items 
                                                                                                               //OfferScopeType == OfferScopesEnum.Supplier 
                                                                                                               //  In case of Supplier this columns "ScopeId" search to this column "SupplierID" of Items 

                    string[] ScopeID = dr["ScopeID"].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    // Each piece goes through Extensions.ToInt; an offer left with no IDs is not
                    // stored, whatever its scope.
                    List<int> ScopeIDs = new List<int>();
                    foreach (string str in ScopeID)
                    {
                        ScopeIDs.Add(Extensions.ToInt(str));
                    }
                    if (ScopeIDs.Count > 0)
                    {
                        // DateFrom and DateTo must be text in the exact form yyyy/MM/dd HH:mm:ss;
                        // ParseExact throws FormatException on anything else, which stops the
                        // whole Init. Scope and discount values outside the enums are stored as
                        // "Other".
                        _Offers.Add(new OfferClass()
                        {
                            OfferID = Extensions.ToInt(dr["ID"]),
                            OfferName = dr["OfferName"].ToString(),
                            StartDate = DateTime.ParseExact(dr["DateFrom"].ToString(), "yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                            EndDate = DateTime.ParseExact(dr["DateTo"].ToString(), "yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                            OfferScope = OfferScopeType == OfferScopesEnum.All ? "All" : OfferScopeType == OfferScopesEnum.Department ? "Department" : OfferScopeType == OfferScopesEnum.Category ? "Category" : OfferScopeType == OfferScopesEnum.Supplier ? "Supplier" : OfferScopeType == OfferScopesEnum.Item ? "Item" : "Other",
                            ScopeIDs = ScopeIDs,
                            DiscountType = OfferDiscType == DiscountTypesEnum.DiscountOnAll ? "DiscountOnAll" : OfferDiscType == DiscountTypesEnum.DiscountOnLast ? "DiscountOnLast" : "Other",
                            OfferDiscountPercent = Extensions.ToDouble(dr["OfferDiscountPercent"]),
                            OfferMinimumQuantity = Extensions.ToInt(dr["OfferMinimumQuantity"]),
                            LastPiecesCount = Extensions.ToInt(dr["LastPiecesCount"]),
                            ActiveTillStockLast = Extensions.ToBool(dr["ActiveTillStockLast"])
                        });
                    }
                }
            }
        }
        /// <summary>
        /// Returns true with the matching offers when the item is found and at least one offer
        /// currently covers it; otherwise false, with offers left null if the item lookup fails.
        /// The item is looked up without expiry, stock or batch checks.
        /// </summary>
        internal static bool TryGetOffer(int ItemID, out List<OfferClass> offers)
        {
            ItemClass item;
            offers = null;

            if (ItemsLoader.TryGetItem(ItemID.ToString(), false, out item, AllowExpired: false, CheckStockAvailability: false, StoreID: 0, GetBatchNumber: false, ShowBatchNumbers: false))
            {
                // Current means StartDate at or before now and EndDate at or after now, both
                // against the local clock.
                offers = _Offers.Where(x => x.StartDate <= DateTime.Now && x.EndDate >= DateTime.Now).ToList();
                List<OfferClass> currentOffers = offers;
                // we want offer for item first , then supplier , then department , then category
                // we compare first item 
                offers = offers.Where(n => n.OfferScope.Equals("Item") && n.ScopeIDs.Contains(item.ID)).ToList();
                // Supplier, department and category matches are appended after item matches in
                // that order; offers with scope All or Other are never collected here.
                offers.AddRange(currentOffers.Where(n => n.OfferScope.Equals("Supplier") && n.ScopeIDs.Contains(item.SupplierID)).ToList()); // 2
                offers.AddRange(currentOffers.Where(n => n.OfferScope.Equals("Department") && n.ScopeIDs.Contains(item.DepartmentID)).ToList()); //3
                offers.AddRange(currentOffers.Where(n => n.OfferScope.Equals("Category") && n.ScopeIDs.Contains(item.CategoryID)).ToList()); //4
                // Sorts by minimum quantity, highest first. LINQ's sort is stable, so ties keep
                // the item, supplier, department, category order: an item offer needing 1 piece
                // and a supplier offer needing 5 come out supplier first.
                offers = offers.OrderByDescending(n => n.OfferMinimumQuantity).ToList();
                if (offers != null)
                    return offers.Count > 0;
            }
            return false;
        }

        /// <summary>Offers.OfferScope as OfferData saves it: 0 the listed items, 1 one supplier's items.</summary>
        internal enum OfferScopesEnum { Item = 0, Supplier = 1, Department = 2, Category = 3, All = 4 }

        /// <summary>Offers.DiscountType as OfferData saves it: 0 on all pieces, 1 on the last pieces only.</summary>
        internal enum DiscountTypesEnum { DiscountOnAll = 0, DiscountOnLast = 1 }
    }
}
