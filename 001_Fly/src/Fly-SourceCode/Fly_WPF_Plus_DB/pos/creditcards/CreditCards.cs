/*
 * Keeps an in-memory list of credit cards built from a DataTable and serves lookups by ID from it.
 * Init must run before lookups, or they find nothing.
 */
using System.Collections.Generic;
using System.Linq;

namespace Fly
{
    class CreditCardClass
    {
        internal int ID;
        internal string Name;
        internal int AccountID;
        internal string AccountName;
        internal double TransactionFees;
        internal double TransactionInterest;
    }
    static class CreditCards
    {
        /// <summary>
        /// Shared by all callers; Init replaces its contents.
        /// </summary>
        static List<CreditCardClass> allCards = new List<CreditCardClass>();

        /// <summary>
        /// Clears the list first, so calling it again reloads rather than appends; any field that
        /// fails to parse throws partway through the load.
        /// </summary>
        internal static void Init(System.Data.DataTable dt)
        {
            allCards.Clear();
            foreach(System.Data.DataRow dr in dt.Rows)
            {
                CreditCardClass cardClass = new CreditCardClass();
                cardClass.ID = int.Parse(dr["ID"].ToString());
                cardClass.Name = dr["Name"].ToString();
                cardClass.AccountID = int.Parse(dr["AccountID"].ToString());
                cardClass.AccountName = dr["AccountName"].ToString();
                cardClass.TransactionFees = double.Parse(dr["TransactionFees"].ToString());
                cardClass.TransactionInterest = double.Parse(dr["TransactionInterest"].ToString());
                allCards.Add(cardClass);
            }
        }

        /// <summary>
        /// Returns the first card with a matching ID, or false with a null card.
        /// </summary>
        internal static bool getCard(int id, out CreditCardClass creditCard)
        {
            CreditCardClass card = allCards.Where(x => x.ID == id).FirstOrDefault();
            creditCard = card;
            if (card == null) return false;
            return true;
        }

        /// <summary>
        /// Returns the list itself, so callers see later changes made by Init.
        /// </summary>
        internal static List<CreditCardClass> getAllCards()
        {
            return allCards;
        }

        internal static int count { get => allCards.Count; }
    }
}
