/*
 * Exercises saving and loading the data file in plain and encrypted form, how reads handle wrong
 * passwords and foreign files, and the deep copy and comparison methods. Each call to sample
 * builds new data, so a second call serves as an untouched reference for equals, and failed reads
 * are judged by the box caption that dismissed returns.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace tsAccounting
{
    public class CommonDataTests
    {
        // closes the message box that the call opens and returns its caption
        static string dismissed(Action call)
        {
            string caption = null;
            // The Windows Forms timer ticks only while a message loop runs, such as the one a
            // modal box pumps; if call opens nothing, no tick fires and null comes back. Disposing
            // the timer stops it once call returns.
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    if (Application.OpenForms.Count > 0)
                    {
                        caption = Application.OpenForms[0].Text;
                        Application.OpenForms[0].Close();
                    }
                };
                timer.Start();
                call();
            }
            return caption;
        }

        static CommonData sample()
        {
            CommonData data = new CommonData();
            data.about.companyName = "株式会社サンプル";
            data.about.postalCode = "100-0001";
            data.about.tel = "03-0000-0000";
            data.suppliers.Add(new CommonData.SUPPLIERS { companyName = "第一商事", registDate = new DateTime(2026, 1, 5) });
            // The second supplier carries the only transaction and the first has none, so both an
            // empty and a filled transaction list go through each round trip.
            CommonData.SUPPLIERS supplier = new CommonData.SUPPLIERS { companyName = "第二工業", registDate = new DateTime(2026, 3, 1), person = "山田", memo = "月末締め" };
            CommonData.TRANSACTION transaction = new CommonData.TRANSACTION
            {
                registDate = new DateTime(2026, 4, 1),
                serialNo = "A-001",
                subject = "保守作業",
                memo = "備考",
                validityPeriod = "30日",
                estimateDate = new DateTime(2026, 4, 1),
                billDate = new DateTime(2026, 4, 30),
                status = 2,
                tax = new TAX { taxType = TAX_TYPE.EXT, taxRate = 10, fractionType = FRACTION_TYPE.DOWN }
            };
            // The first item has all three prices enabled (3 × 2000 = 6000); the second has only
            // its total, so saving must keep disabled fields disabled.
            transaction.item.Add(new CommonData.ITEM { item = "作業費", quantityEnable = true, quantity = 3, unitPriceEnable = true, unitPrice = 2000, totalPriceEnable = true, totalPrice = 6000 });
            transaction.item.Add(new CommonData.ITEM { item = "交通費", totalPriceEnable = true, totalPrice = 1500 });
            supplier.transaction.Add(transaction);
            data.suppliers.Add(supplier);
            return data;
        }

        [Fact]
        public void plainDataFile()
        {
            string file = Path.GetTempFileName();
            Assert.True(sample().writeFile(file, false, null));
            string[] lines = File.ReadAllLines(file);
            Assert.Equal("[tsAccountingData]", lines[0]);
            Assert.Contains("株式会社サンプル", lines[1]);

            CommonData read = new CommonData();
            Assert.True(read.readFile(file, null));
            Assert.Equal("株式会社サンプル", read.about.companyName);
            Assert.Equal("100-0001", read.about.postalCode);
            Assert.Equal(2, read.suppliers.Count);
            Assert.Equal(new DateTime(2026, 1, 5), read.suppliers[0].registDate);
            CommonData.TRANSACTION transaction = read.suppliers[1].transaction[0];
            Assert.Equal("保守作業", transaction.subject);
            Assert.Equal("備考", transaction.memo);
            Assert.Equal("30日", transaction.validityPeriod);
            Assert.Equal(2, transaction.status);
            Assert.Equal(new DateTime(2026, 4, 30), transaction.billDate);
            Assert.Equal(TAX_TYPE.EXT, transaction.tax.taxType);
            Assert.Equal(10f, transaction.tax.taxRate);
            Assert.Equal(FRACTION_TYPE.DOWN, transaction.tax.fractionType);
            Assert.Equal(3, transaction.item[0].quantity);
            Assert.Equal(2000, transaction.item[0].unitPrice);
            Assert.True(transaction.item[0].quantityEnable);
            Assert.False(transaction.item[1].unitPriceEnable);
            Assert.Equal(1500, transaction.item[1].totalPrice);
            Assert.True(read.equals(sample()));
        }

        [Fact]
        public void encryptedDataFile()
        {
            string file = Path.GetTempFileName();
            Assert.True(sample().writeFile(file, true, "pw"));
            string text = File.ReadAllText(file);
            Assert.StartsWith("[tsAccountingEncData]", text);
            // Neither a value nor a field name may appear in the encrypted text, so the whole
            // body, not only the values, is hidden.
            Assert.DoesNotContain("株式会社サンプル", text);
            Assert.DoesNotContain("companyName", text);

            CommonData read = new CommonData();
            Assert.True(read.readFile(file, "pw"));
            Assert.True(read.equals(sample()));

            CommonData other = new CommonData();
            CommonData.ABOUT about = other.about;
            bool result = true;
            // A wrong password must fail with an Error box and leave the target untouched: the
            // same about object and still no suppliers.
            Assert.Equal("Error", dismissed(() => result = other.readFile(file, "wrong")));
            Assert.False(result);
            Assert.Same(about, other.about);
            Assert.Empty(other.suppliers);

            // Overwriting with a non-ASCII password must open no box, and reloading into the
            // already filled object must equal the sample, so a read replaces suppliers rather
            // than adding to them.
            Assert.Null(dismissed(() => result = sample().writeFile(file, true, "合言葉")));
            Assert.True(result);
            Assert.True(read.readFile(file, "合言葉"));
            Assert.True(read.equals(sample()));
        }

        [Fact]
        public void notADataFile()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "[other]\n{}\n[]\n");
            CommonData data = sample();
            CommonData.ABOUT about = data.about;
            bool result = false;
            // An unknown header is met with a Warning and false, and the loaded data, including
            // its about object and both suppliers, stays as it was.
            Assert.Equal("Warning", dismissed(() => result = data.readFile(file, null)));
            Assert.False(result);
            Assert.Same(about, data.about);
            Assert.Equal(2, data.suppliers.Count);

            Assert.Equal("Error", dismissed(() => result = data.readFile(file + ".missing", null)));
            Assert.False(result);
        }

        [Fact]
        public void copiesAndUnsavedChanges()
        {
            CommonData data = sample();
            CommonData copy = data.clone();
            Assert.True(copy.equals(data));
            // Changing the clone's supplier name must make equals fail while the original keeps
            // its name, so clone copies suppliers rather than sharing them.
            copy.suppliers[1].companyName = "変更";
            Assert.False(copy.equals(data));
            Assert.Equal("第二工業", data.suppliers[1].companyName);

            copy = data.clone();
            CommonData.ITEM item = copy.suppliers[1].transaction[0].item[0];
            item.quantity = 4;
            // The changed item is stored back into the copy's list; the original still showing 3
            // proves items were copied too.
            copy.suppliers[1].transaction[0].item[0] = item;
            Assert.False(copy.equals(data));
            Assert.Equal(3, data.suppliers[1].transaction[0].item[0].quantity);

            // Cloning a single supplier or a single transaction must copy its nested lists as
            // well, checked by changing the clone's transaction subject and removing an item.
            CommonData.SUPPLIERS supplier = data.suppliers[1].clone();
            supplier.transaction[0].subject = "変更";
            Assert.Equal("保守作業", data.suppliers[1].transaction[0].subject);

            CommonData.TRANSACTION transaction = data.suppliers[1].transaction[0].clone();
            transaction.item.RemoveAt(0);
            Assert.Equal(2, data.suppliers[1].transaction[0].item.Count);
            // None of the changes above may have reached the original, which must still equal a
            // new sample.
            Assert.True(data.equals(sample()));
        }
    }
}
