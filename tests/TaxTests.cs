/*
 * Checks a transaction's sub total, tax and total for each tax type and each fraction rule, with
 * amounts chosen where the rounding direction matters.
 */
using Xunit;

namespace tsAccounting
{
    public class TaxTests
    {
        // a transaction of two items that add up to subTotal
        static void check(TAX_TYPE taxType, float taxRate, FRACTION_TYPE fractionType, long subTotal, double tax)
        {
            CommonData.TRANSACTION transaction = new CommonData.TRANSACTION { tax = new TAX { taxType = taxType, taxRate = taxRate, fractionType = fractionType } };
            // The two items split subTotal into subTotal − 1 and 1, so the sum is tested across
            // items; their enable flags are left unset and the sub total is still expected to
            // count them.
            transaction.item.Add(new CommonData.ITEM { totalPrice = subTotal - 1 });
            transaction.item.Add(new CommonData.ITEM { totalPrice = 1 });
            Assert.Equal(subTotal, transaction.getSubTotal());
            Assert.Equal(tax, transaction.getTax());
            Assert.Equal(subTotal + tax, transaction.getTotal());
        }

        [Fact]
        public void subTotalTaxAndTotal()
        {
            check(TAX_TYPE.EXT, 8, FRACTION_TYPE.DOWN, 1000, 80);
            check(TAX_TYPE.EXT, 8, FRACTION_TYPE.DOWN, 25, 2);
            check(TAX_TYPE.EXT, 10, FRACTION_TYPE.DOWN, 1009, 100);
            check(TAX_TYPE.EXT, 10, FRACTION_TYPE.UP, 1000, 100);
            check(TAX_TYPE.EXT, 10, FRACTION_TYPE.UP, 100, 10);
            // 70 at 10% is exactly 7 and must not round up to 8, while 1001 gives 100.1, which UP
            // takes to 101.
            check(TAX_TYPE.EXT, 10, FRACTION_TYPE.UP, 70, 7);
            check(TAX_TYPE.EXT, 10, FRACTION_TYPE.UP, 1001, 101);
            check(TAX_TYPE.EXT, 10, FRACTION_TYPE.ROUND, 1005, 101);
            check(TAX_TYPE.EXT, 10, FRACTION_TYPE.ROUND, 1004, 100);
            check(TAX_TYPE.EXT, 10, FRACTION_TYPE.DOWN, 200000010, 20000001);
            check(TAX_TYPE.INC, 10, FRACTION_TYPE.UP, 1001, 0);
            check(TAX_TYPE.EXE, 10, FRACTION_TYPE.UP, 1001, 0);
        }
    }
}
