/*
 * Loads a data file, prints the company, each supplier and each transaction's sub total, tax and
 * total, then writes the data to a second file and reads that back to check the round trip. Exit
 * code 1 means bad arguments, a failed read or write, or a reread that differs.
 */
using System;

namespace tsAccounting
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Example.exe IN OUT [PASSWORD]");
                return 1;
            }
            string password = args.Length > 2 ? args[2] : null;
            CommonData data = new CommonData();
            if (!data.readFile(args[0], password))
            {
                return 1;
            }
            Console.WriteLine(data.about.companyName);
            foreach (CommonData.SUPPLIERS supplier in data.suppliers)
            {
                Console.WriteLine("  " + supplier.companyName);
                foreach (CommonData.TRANSACTION transaction in supplier.transaction)
                {
                    Console.WriteLine("    {0}: 小計 {1:#,0} 税 {2:#,0} 合計 {3:#,0}", transaction.subject, transaction.getSubTotal(), transaction.getTax(), transaction.getTotal());
                }
            }
            // A third argument both turns on encryption and supplies its password; without it the
            // file is written plain.
            if (!data.writeFile(args[1], password != null, password))
            {
                return 1;
            }
            CommonData saved = new CommonData();
            bool same = saved.readFile(args[1], password) && saved.equals(data);
            Console.WriteLine(args[1] + (same ? ": same data" : ": not the same data"));
            return same ? 0 : 1;
        }
    }
}
