/*
 * Keeps an in-memory list of recipe lines, each linking a master item to one ingredient with that
 * ingredient's prices, parts and expiry flag. LoadFromDBAsync refreshes the "Recipes" cache on a
 * worker thread and hands the first result table to Init. Init rebuilds the list by resolving each
 * ingredient through ItemsLoader. Because an unresolved ingredient makes Init queue a delete of
 * that recipe row, ItemsLoader must already hold the items before Init runs. After that, the
 * lookup, delete and add methods all work on the same shared static list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Threading.Tasks;
using Privemex.Framework;

namespace Fly
{
    /// <summary>
    /// One ingredient line of a master item's recipe; prices, parts and the expiry flag are copied
    /// from the ingredient item when Init runs.
    /// </summary>
    class RecipesClass
    {
        public int MasterItemID;
        public int RecipeItemID;
        public int Packs;
        public int Units;
        public double SalesPrice;
        public double CostPrice;
        public int Parts;
        public bool IsExpirable;
    }
    static class Recipes
    {
        /// <summary>
        /// Shared by every member; GetAllRecipes hands out this same instance.
        /// </summary>
        static List<RecipesClass> allRecipes = new List<RecipesClass>();
        internal static async Task LoadFromDBAsync()
        {
            await Task.Run(() =>
            {
                IdeaBulkSql getValues = new IdeaBulkSql();
                if (getValues.OpenConnection())
                {
                    CacheHandler.RefreshCache(getValues, new string[] { "Recipes" }, false, true);
                    getValues.Results += delegate (object s, ResultsEventArgs e)
                    {
                        // The first result table holds the recipe rows that Init turns into list
                        // entries.
                        Init(e.Result.Gets[0].Table);
                    };
                    getValues.Execute();
                }
            });
        }
        internal static void Init(DataTable dt)
        {
            // Cleared first so a reload replaces the list instead of appending duplicates.
            allRecipes.Clear();
            foreach (DataRow iterator in dt.Rows)
            {
                if (ItemsLoader.TryGetItem(iterator["IngredientItemID"].ToString(), false, out ItemClass item))
                {
                    double? itemCost = item.AverageCost;
                    //If Average Cost value is not found then use CostPrice or discounted SalesPrice
                    if (!itemCost.HasValue)
                    {
                        // For example, with no cost recorded, a sales price of 50 and a trade
                        // discount of 10 give 50 × 90 / 100 = 45.
                        itemCost = item.CostPrice.HasValue
                            ? item.CostPrice
                            : item.SalesPrice * (100 - item.TradeDiscount) / 100;
                    }

                    // int.Parse throws on any ID, Packs or Units value whose text is not an
                    // integer, which stops the rebuild partway.
                    RecipesClass RecipeItemModel = new RecipesClass()
                    {
                        MasterItemID = int.Parse(iterator["MasterItemID"].ToString()),
                        RecipeItemID = int.Parse(iterator["IngredientItemID"].ToString()),
                        Packs = int.Parse(iterator["Packs"].ToString()),
                        Units = int.Parse(iterator["Units"].ToString()),
                        SalesPrice = item.SalesPrice,
                        CostPrice = itemCost.ToDouble(),
                        Parts = item.Parts,
                        IsExpirable = item.Expirable
                    };
                    allRecipes.Add(RecipeItemModel);
                }
                else
                {
                    //Missing Recipe Item Cleanup
                    IdeaBulkSql deleteRecipe = new IdeaBulkSql(true, true, true, "Recipe Delete Item Which Was Missing");
                    if (deleteRecipe.OpenConnection())
                    {
                        // The row is not deleted outright: the delete is attached with Else to a
                        // lookup of the ingredient in Items.
                        deleteRecipe.Get($"Select ID From Items Where ID={iterator["IngredientItemID"]}");
                        deleteRecipe.Else($"Delete From Recipes Where ID={iterator["ID"]}");
                        deleteRecipe.Results += delegate (object s1, ResultsEventArgs e1)
                        {
                        };
                        deleteRecipe.Execute();
                    }
                }

            }
        }
        /// <summary>
        /// Returns a new list holding the matching entries, so adding to or removing from it leaves
        /// the cache unchanged; with no match, recipe is an empty list and the result is false.
        /// </summary>
        internal static bool TryGetRecipe(int masterItemId, out List<RecipesClass> recipe)
        {
            List<RecipesClass> result = new List<RecipesClass>();
            var f = from x in allRecipes where x.MasterItemID == masterItemId select x;
            foreach (RecipesClass item in f)
            {
                result.Add(item);
            }
            recipe = result;
            if (f == null || recipe.Count == 0)
            {
                return false;
            }
            return true;
        }
        internal static void DeleteItemRecipe(int MasterItemId)
        {
            // The matches are copied with ToList before removal, so allRecipes is not changed
            // while it is being enumerated.
            List<RecipesClass> result = allRecipes.Where(x => x.MasterItemID == MasterItemId).ToList();
            for (int i = 0; i < result.Count(); i++)
            {
                allRecipes.Remove(result[i]);
            }
        }
        /// <summary>
        /// There is no duplicate check, so to replace a master item's recipe, DeleteItemRecipe has
        /// to run first or both sets of lines remain.
        /// </summary>
        internal static void AddItemRecipe(List<RecipesClass> Recipes)
        {
            foreach (RecipesClass item in Recipes)
            {
                allRecipes.Add(item);
            }
        }
        internal static List<RecipesClass> GetAllRecipes()
        {
            // This is the live cache list, so any change a caller makes to it changes what every
            // other member sees.
            return allRecipes;
        }
        internal static int Count
        {
            get
            {
                return allRecipes.Count;
            }
        }
    }
}
