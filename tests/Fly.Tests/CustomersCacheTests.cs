/*
 * Exercises the static Customers cache, which each test empties with Clear and fills with cards
 * from Customer. The cache and Settings.BranchCurrent are shared statics, so every test sets the
 * branch and clears first. One test checks what Update keeps from the cached card and how a
 * customer moves between the credit list and the retail lists. The other checks telephone and name
 * search, the branch list and Delete.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Fly.Tests
{
    /// <summary>The Customers cache the customer windows and the POS read.</summary>
    public class CustomersCacheTests
    {
        /// <summary>
        /// Telephone RowIDs are id*10 + index, so customer 21's second number gets 211. There are
        /// no addresses, one calculation row holds the credit limit, and Credit holds the balance.
        /// </summary>
        static Customers.CustomerClass Customer(int id, string name, bool credit, int branch, double balance, double limit, params string[] tels) => new Customers.CustomerClass
        {
            Id = id, Name = name, IsActive = true, IsCreditCustomer = credit, BranchId = branch, Credit = balance,
            Telephones = tels.Select((t, i) => new Customers.TelephoneClass { Tel = t, RowID = id * 10 + i }).ToList(),
            Addresses = new List<Customers.AddressClass>(),
            Calculations = new List<Customers.CalculationClass> { new Customers.CalculationClass { CreditLimit = limit, CreditPercentToPayBeforeDiscount = 20 } }
        };

        [Fact]
        public void SavingACreditCustomersCardKeepsTheBalanceTheCacheHolds()
        {
            Settings.BranchCurrent = new BranchesClass { ID = 2 };
            Customers.Clear();
            Customers.Add(Customer(10, "Nile Insurance", true, 2, 350, 5000, "0101234567"));

            // CustomersCreditData's save: the card it builds has Credit 0 and the new limits.
            var edited = Customer(10, "Nile Insurance Co.", true, 2, 0, 8000, "0101234567");
            // Same branch as the save: a known ID goes through Update, a new one through Add.
            if (Customers.Exists(edited.Id)) Customers.Update(edited, false);
            else Customers.Add(edited);

            Assert.True(Customers.TryGetCustomer(10, out var cached));
            // Update carries over the cached balance 350 instead of the card's 0, while the limit
            // 8000 comes from the edited card.
            Assert.Equal(350, cached.Credit);
            Assert.Equal(8000, cached.Calculations[0].CreditLimit);
            // The POS's credit-customer selector shows it once, with the new card; it is not a retail customer.
            Assert.Same(edited, Assert.Single(Customers.CreditCustomersList));
            // A credit customer is kept out of CustomersList, so each list holds the card at most
            // once.
            Assert.Empty(Customers.CustomersList);

            // Its credit taken away: it leaves the credit customers and is a retail customer of this branch, once.
            var retail = Customer(10, "Nile Insurance Co.", false, 2, 0, 0, "0101234567");
            // With IsCreditCustomer false and BranchId 2 matching the current branch, the card
            // moves to CustomersList and CustomersThisBranchList with no duplicate.
            Customers.Update(retail, false);
            Assert.Empty(Customers.CreditCustomersList);
            Assert.Same(retail, Assert.Single(Customers.CustomersList));
            Assert.Same(retail, Assert.Single(Customers.CustomersThisBranchList));
        }

        [Fact]
        public void FindsActiveCustomersByTelephoneOrNameStartAndForgetsDeletedOnes()
        {
            Settings.BranchCurrent = new BranchesClass { ID = 2 };
            Customers.Clear();
            Customers.Add(Customer(20, "Ahmed Samir", false, 2, 0, 0, "01223334444"));
            // This customer is in another branch, has a lowercase name and two numbers, so search
            // must look at every number's start and ignore case.
            Customers.Add(Customer(21, "ahmed Ali", false, 3, 0, 0, "01009998888", "034445555"));
            var left = Customer(22, "Ahmad Old", false, 2, 0, 0, "01227776666");
            // An inactive customer is left out of searches but still counted in the branch list.
            left.IsActive = false;
            Customers.Add(left);

            // CustomerFindByTel and the caller-ID pop-up search by the start of a number.
            Assert.True(Customers.TryGetCustomer(Customers.SearchType.ByTelephone, "0122", out var found));
            // 0122 starts both 01223334444 and 01227776666, but only 20 comes back because 22 is
            // inactive.
            Assert.Equal(new[] { 20 }, found.Select(c => c.Id));
            // The match is on customer 21's second number, so every telephone of a customer is
            // searched.
            Assert.True(Customers.TryGetCustomer(Customers.SearchType.ByTelephone, "0344", out found));
            Assert.Equal(new[] { 21 }, found.Select(c => c.Id));
            // 4444 ends a number but starts none; a miss returns false and an empty list, not
            // null.
            Assert.False(Customers.TryGetCustomer(Customers.SearchType.ByTelephone, "4444", out found));
            Assert.Empty(found);
            // AHMED matches Ahmed Samir and ahmed Ali across branches; the result's order isn't
            // fixed, hence the sort.
            Assert.True(Customers.TryGetCustomer(Customers.SearchType.ByName, "AHMED", out found));
            Assert.Equal(new[] { 20, 21 }, found.Select(c => c.Id).OrderBy(i => i));

            // Only BranchId 2 customers appear here, inactive 22 included; 21 belongs to branch 3.
            Assert.Equal(new[] { 20, 22 }, Customers.CustomersThisBranchList.Select(c => c.Id));
            // Delete returns true for a known ID and removes the customer from the ID lookup, the
            // telephone search and both lists.
            Assert.True(Customers.Delete(20));
            Assert.False(Customers.TryGetCustomer(20, out _));
            Assert.False(Customers.TryGetCustomer(Customers.SearchType.ByTelephone, "0122", out _));
            Assert.DoesNotContain(Customers.CustomersList.Concat(Customers.CustomersThisBranchList), c => c.Id == 20);
        }
    }
}
