/*
 * Works orders through Order, Services and the order, picker and customer forms, against reference
 * rows that Reference inserts and Clean deletes. Every test calls Reference first and Clean in
 * finally, so the rows go even when an assertion fails. NewOrder adds lines the way the picker
 * does: the product's stock is stored, the line is added and the reduced stock is written.
 * Product.Quantity therefore drops as soon as a line is added, and comes back when an order is
 * deleted, a line is dropped or stock is restored. The assertions follow stock, sums and customer
 * saldo through create, read, copy, edit and delete.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Windows.Forms;
using SollaVan.Business;
using SollaVan.UI;
using Xunit;

namespace SollaVan.Tests
{
    /// <summary>
    /// Orders with their lines (J1, J2) and the customer and product references (J8, J9). Reference
    /// data uses ids 8100-8199 and names starting with "Ж8".
    /// </summary>
    public class OrderTests
    {
        private static void Reference()
        {
            App.Start();
            NeedRefresh.ResetFlags();
            // Customer 8101 starts with saldo 100 and two delivery addresses, and the product
            // stocks are 100, 50 and 200. List 8101 prices all three products at 50, 400 and 90,
            // while list 8102 has no price for 8102. Product 8102 sits in category 8102, a child
            // of 8101, and 8103 is in no category.
            foreach (string sql in new[]
            {
                "INSERT INTO Customer (Id, Code, Name, Address, Phone, CurrentSaldo, IdPrice) VALUES (8101, 'К1', 'Ж8 Ромашка', 'ул. Ленина 1', '12-34', 100, 0)",
                "INSERT INTO Customer (Id, Code, Name, Address, Phone, CurrentSaldo, IdPrice) VALUES (8102, 'К2', 'Ж8 Берёзка', 'пр. Мира 5', ',', 500, 0)",
                "INSERT INTO DeliveryAddress (Id, IdCustomer, Name) VALUES (8101, 8101, 'Склад')",
                "INSERT INTO DeliveryAddress (Id, IdCustomer, Name) VALUES (8102, 8101, 'Магазин')",
                "INSERT INTO TypePayment (Id, Name) VALUES (8101, 'Наличные')",
                "INSERT INTO PriceName (Id, Name) VALUES (8101, 'Опт')",
                "INSERT INTO PriceName (Id, Name) VALUES (8102, 'Розница')",
                "INSERT INTO ProductCategory (Id, IdParent, Name) VALUES (8101, 0, 'Молочное')",
                "INSERT INTO ProductCategory (Id, IdParent, Name) VALUES (8102, 8101, 'Сыры')",
                "INSERT INTO Product (Id, Code, Name, FullName, IdCategory, Ed, EdLarge, Standard, QuantityRatio, Quantity, Ordered) VALUES (8101, 'П1', 'Ж8 Молоко', 'Молоко 1л', 8101, 'шт', 'кор', 12, 0, 100, 0)",
                "INSERT INTO Product (Id, Code, Name, FullName, IdCategory, Ed, EdLarge, Standard, QuantityRatio, Quantity, Ordered) VALUES (8102, 'П2', 'Ж8 Сыр', 'Сыр весовой', 8102, 'кг', '', 0, 0, 50, 0)",
                "INSERT INTO Product (Id, Code, Name, FullName, IdCategory, Ed, EdLarge, Standard, QuantityRatio, Quantity, Ordered) VALUES (8103, 'П3', 'Ж8 Мука', 'Мука 2кг', 0, 'шт', 'меш', 10, 5, 200, 0)",
                "INSERT INTO Price (IdPrice, IdProduct, Price) VALUES (8101, 8101, 50)",
                "INSERT INTO Price (IdPrice, IdProduct, Price) VALUES (8101, 8102, 400)",
                "INSERT INTO Price (IdPrice, IdProduct, Price) VALUES (8101, 8103, 90)",
                "INSERT INTO Price (IdPrice, IdProduct, Price) VALUES (8102, 8101, 60)",
                "INSERT INTO Price (IdPrice, IdProduct, Price) VALUES (8102, 8103, 99)",
            })
            {
                App.Execute(sql);
            }
        }

        private static void Clean()
        {
            // OrderItem rows go first because they are found through their orders. Orders are
            // removed by customer, so the extra orders the demo check adds for 8102 are deleted
            // too.
            App.Execute("DELETE FROM OrderItem WHERE IdOrder IN (SELECT Id FROM [Order] WHERE IdCustomer BETWEEN 8100 AND 8199)");
            App.Execute("DELETE FROM [Order] WHERE IdCustomer BETWEEN 8100 AND 8199");
            App.Execute("DELETE FROM TempKart WHERE IdProduct BETWEEN 8100 AND 8199");
            App.Execute("DELETE FROM Price WHERE IdPrice BETWEEN 8100 AND 8199");
            // Each reference table is cleared by its own id, and the range covers every id
            // Reference inserts.
            foreach (string table in new[] { "Customer", "DeliveryAddress", "TypePayment", "PriceName", "ProductCategory", "Product" })
            {
                App.Execute("DELETE FROM " + table + " WHERE Id BETWEEN 8100 AND 8199");
            }
        }

        private static decimal Stock(int idProduct)
        {
            // Reads Product.Quantity, the stock that order lines reduce as they are added.
            return Convert.ToDecimal(App.Scalar("SELECT Quantity FROM Product WHERE Id = " + idProduct));
        }

        /// <summary>A new order of customer 8101 with the given lines (product, quantity), priced from list 8101, as FormProducts adds them.</summary>
        private static Order NewOrder(params int[] lines)
        {
            Order order = new Order(0, DocActions.New);
            order.Customer = new Customer(8101);
            order.IdDeliveryAddress = 8101;
            order.IdTypePayment = 8101;
            order.IdPrice = 8101;
            // lines holds pairs of product id and quantity, so its length must be even; an odd
            // length throws at lines[i + 1]. od.Stock is the stock before the line takes its
            // quantity.
            for (int i = 0; i < lines.Length; i += 2)
            {
                OrderDetails od = new OrderDetails();
                od.Product.idProduct = lines[i];
                od.Stock = Stock(lines[i]);
                od.RowPrice = Convert.ToDecimal(App.Scalar("SELECT Price FROM Price WHERE IdPrice = 8101 AND IdProduct = " + lines[i]));
                od.Quantity = lines[i + 1];
                order.FillOrderDetails(od);
                // SafeStock stores the stock before the change, and TempKart is where the picker
                // test finds it. SetNewStock writes order.CurrentStock, the stock less the line:
                // 24 of product 8101 takes it from 100 to 76.
                Services.SafeStock(lines[i], od.Stock, null);
                order.AddOrderDetails(od);
                Services.SetNewStock(order.CurrentStock, null);
            }
            return order;
        }

        private static int LastOrder()
        {
            // The highest id is taken as the order created last.
            return Convert.ToInt32(App.Scalar("SELECT MAX(Id) FROM [Order] WHERE IdCustomer = 8101"));
        }

        [Fact]
        public void OrderIsSavedReadCopiedAndDeletedWithItsStockAndBalance()
        {
            Reference();
            try
            {
                // 24 × 50 plus 10 × 90 gives a sum of 2100, and the stock of 8101 falls from 100
                // to 76.
                Order order = NewOrder(8101, 24, 8103, 10);
                Assert.Equal(76m, Stock(8101));
                Assert.True(order.Valid());
                Assert.True(order.Create());
                int id = LastOrder();
                // NDoc is the row id plus GlobalCache.I.OffsetOrder.
                Assert.Equal(id + GlobalCache.I.OffsetOrder, Convert.ToInt32(App.Scalar("SELECT NDoc FROM [Order] WHERE Id = " + id)));
                // Creating adds the sum to the customer's saldo, 100 + 2100 = 2200, and clears the
                // TempKart rows that were kept for restoring stock.
                Assert.Equal(2200m, Convert.ToDecimal(App.Scalar("SELECT CurrentSaldo FROM Customer WHERE Id = 8101")));
                Assert.Equal(0, Convert.ToInt32(App.Scalar("SELECT COUNT(*) FROM TempKart WHERE IdProduct BETWEEN 8100 AND 8199")));

                Order read = new Order(id, DocActions.Read);
                Assert.Equal(2100m, read.Summa);
                Assert.Equal(2, read.DetailsCount);
                Assert.Equal("Склад", read.DeliveryAddress);
                Assert.Equal("Наличные", read.NameTypePayment);

                // The original is dated three days back, so the copy can be seen to take today's
                // date and tomorrow's delivery date instead.
                App.Execute("UPDATE [Order] SET DateDoc = '" + DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd") + "' WHERE Id = " + id);
                Order copy = new Order(id, DocActions.Copy);
                // RecomputeStock takes the copy's quantities from stock again: 76 − 24 = 52 for
                // 8101.
                Assert.True(Services.RecomputeStock(copy));
                Assert.Equal(52m, Stock(8101));
                Assert.True(copy.Create());
                // The copy adds its 2100 again: 2200 + 2100 = 4300.
                Assert.Equal(4300m, Convert.ToDecimal(App.Scalar("SELECT CurrentSaldo FROM Customer WHERE Id = 8101")));
                Assert.Equal(DateTime.Today.AddDays(1), Convert.ToDateTime(App.Scalar("SELECT DateDelivery FROM [Order] WHERE Id = " + LastOrder())));
                Assert.Equal(DateTime.Today, Convert.ToDateTime(App.Scalar("SELECT DateDoc FROM [Order] WHERE Id = " + LastOrder())).Date);

                // Deleting both orders returns their quantities and sums: the stocks go back to
                // 100 and 200, and the saldo to 100.
                Assert.True(new Order(LastOrder(), DocActions.Read).Delete());
                Assert.True(new Order(id, DocActions.Read).Delete());
                Assert.Equal(100m, Stock(8101));
                Assert.Equal(200m, Stock(8103));
                Assert.Equal(100m, Convert.ToDecimal(App.Scalar("SELECT CurrentSaldo FROM Customer WHERE Id = 8101")));
                Assert.Equal(0, Convert.ToInt32(App.Scalar("SELECT COUNT(*) FROM [Order] WHERE IdCustomer = 8101")));
            }
            finally
            {
                Clean();
            }
        }

        [Fact]
        public void RegisterMakesAnOrderAndRefusesDeletingItOnceExportedAndInDemo()
        {
            Reference();
            int noBase = GlobalCache.I.NoBase;
            FormReestr reestr = null;
            try
            {
                // While NoBase is 0 the register first asks for the base number, so it is set to 1
                // here and restored in finally.
                GlobalCache.I.NoBase = 1;
                Ui.Run(() =>
                {
                    reestr = new FormReestr();
                    reestr.Show();
                });
                // LastOrder and the counts below look only at customer 8101, the customer set
                // here.
                GlobalCache.I.customerPoint.IdCustomer = 8101;
                int tapped = -1;
                string refused = null;
                // the picker finds two products by their names, takes 10 of each and closes
                Action<Form> pick = p => p.BeginInvoke((Action)(() =>
                {
                    // The searches are typed in lower case and still find the flour and the milk.
                    // Each double-click opens a quantity dialog, which ten answers.
                    foreach (string name in new[] { "ж8 му", "ж8 мо" })
                    {
                        Ui.Field<TextBox>(p, "tbQuickSearch").Text = name;
                        Ui.Click(p, "gridProducts_DoubleClick");
                    }
                    Ui.Field<MenuItem>(p, "miClose").PerformClick();
                }));
                // Sets ten pieces and confirms; it is passed twice, once for each product picked.
                Action<Form> ten = q =>
                {
                    Ui.Field<NumericUpDown>(q, "numKol").Value = 10;
                    Ui.Field<MenuItem>(q, "miOK").PerformClick();
                };
                // Ui.Answer runs the click and hands each dialog that opens, in turn, to the next
                // handler: the order form, the picker, two quantity dialogs, then OK for a message
                // box. It returns the texts of the message boxes shown.
                List<string> messages = Ui.Answer(() => Ui.Field<MenuItem>(reestr, "miNew").PerformClick(), f => f.BeginInvoke((Action)(() =>
                {
                    Ui.Field<TabControl>(f, "tabControlOrder").SelectedIndex = 1;
                    Ui.Click(f, "btnAddProduct_Click");
                    // Row 1 is the second line added, the milk, so deleting it leaves only the
                    // flour: 10 × 90 = 900.
                    Ui.Tap(Ui.Field<DataGrid>(f, "gridOrderDetails"), 1);
                    tapped = Ui.Field<BindingSource>(f, "orderItemBindingSource").Position;
                    Ui.Click(f, "btnDeleteProduct_Click");
                    // while another writer holds the database the save fails, and the order stays on the form
                    SqlCeTransaction writer = GlobalCache.I.Connection.BeginTransaction();
                    using (SqlCeCommand command = new SqlCeCommand("DELETE FROM TempKart WHERE IdProduct = 0"))
                    {
                        command.Transaction = writer;
                        // Running a statement inside the open transaction makes the database busy
                        // until Rollback. The first save therefore fails with an error box,
                        // leaving DialogResult at None and no order row.
                        Data.Database.InsertUpdateDelete(command);
                    }
                    Ui.Field<MenuItem>(f, "miSave").PerformClick();
                    refused = f.DialogResult + " " + Convert.ToInt32(App.Scalar("SELECT COUNT(*) FROM [Order] WHERE IdCustomer = 8101"));
                    writer.Rollback();
                    // After Rollback, the same form saves the same order.
                    Ui.Field<MenuItem>(f, "miSave").PerformClick();
                })), pick, ten, ten, Ui.Reply(DialogResult.OK));
                Assert.Equal("None 0", refused);
                Assert.Contains("Ошибка при сохранении заказа", messages);
                int id = LastOrder();
                Assert.Equal(1, tapped);
                Assert.Equal(900m, Convert.ToDecimal(App.Scalar("SELECT Summa FROM [Order] WHERE Id = " + id)));
                Assert.Equal(8103, Convert.ToInt32(App.Scalar("SELECT IdProduct FROM OrderItem WHERE IdOrder = " + id)));
                Assert.Equal(8101, Convert.ToInt32(App.Scalar("SELECT IdDeliveryAddress FROM [Order] WHERE Id = " + id)));

                // Status 1 marks the order as exported, and with it the register refuses to delete
                // it.
                App.Execute("UPDATE [Order] SET Status = 1 WHERE Id = " + id);
                NeedRefresh.ResetFlags();
                Ui.Run(() =>
                {
                    // The item is clicked twice, and the order is then made current with Find, so
                    // miDelete acts on that order.
                    Ui.Field<MenuItem>(reestr, "miReestrOrder").PerformClick();
                    Ui.Field<MenuItem>(reestr, "miReestrOrder").PerformClick();
                    BindingSource orders = Ui.Field<BindingSource>(reestr, "dsOrdersBindingSource");
                    orders.Position = orders.Find("Id", id);
                });
                Assert.Equal(new[] { "Документ экспортирован, его удаление запрещено" },
                    Ui.Answer(() => Ui.Field<MenuItem>(reestr, "miDelete").PerformClick()));

                // Orders for customer 8102 are added until GetCountOrder exceeds 5. New then shows
                // the demo-limit box instead of an order form.
                while (Services.GetCountOrder() <= 5)
                {
                    App.Execute("INSERT INTO [Order] (NDoc, IdCustomer, Summa, Status) VALUES (0, 8102, 0, 0)");
                }
                Assert.Equal(new[] { "В демонстрационной версии число заказов ограничено.\nОбратитесь к разработчику" },
                    Ui.Answer(() => Ui.Field<MenuItem>(reestr, "miNew").PerformClick()));
            }
            finally
            {
                GlobalCache.I.NoBase = noBase;
                if (reestr != null)
                {
                    Ui.Run(() => reestr.Dispose());
                }
                Clean();
            }
        }

        [Fact]
        public void ValidGivesCheckOrdersMessages()
        {
            Reference();
            try
            {
                // An order with no lines fails Valid with CheckStatus.Error.
                Assert.False(new Order(0, DocActions.New).Valid());
                Assert.Equal("В заказе нет ни одной строки товара", CheckOrder.ErrorMessage);
                Assert.Equal(CheckStatus.Error, CheckOrder.Status);

                Order order = NewOrder(8101, 1);
                // With its only price set to 0 and Recompute run, the sum is 0, which Valid also
                // refuses.
                order.OrderDetailsCollection[0].Price = 0;
                order.Recompute();
                Assert.False(order.Valid());
                Assert.Equal("Сумма в документе равна нулю", CheckOrder.ErrorMessage);

                // One priced line of 8103 (5 × 90 = 450) beside a priceless line gives a Warning.
                // Valid is false, yet Create saves and writes only the priced line.
                order = NewOrder(8101, 1, 8103, 5);
                order.OrderDetailsCollection[0].Price = 0;
                order.Recompute();
                Assert.False(order.Valid());
                Assert.Equal(CheckStatus.Warning, CheckOrder.Status);
                Assert.Equal("В заказе есть строки без цены, они не будут сохранены", CheckOrder.ErrorMessage);
                Assert.True(order.Create());
                Assert.Equal(1, Convert.ToInt32(App.Scalar("SELECT COUNT(*) FROM OrderItem WHERE IdOrder = " + LastOrder())));
            }
            finally
            {
                Clean();
            }
        }

        [Fact]
        public void PriceListChangeDropsLinesWithoutPriceInAnEditedOrder()
        {
            Reference();
            try
            {
                // Creating 2 of 8101, 1 of 8102 and 5 of 8103 leaves stocks of 98, 49 and 195.
                Assert.True(NewOrder(8101, 2, 8102, 1, 8103, 5).Create());
                int id = LastOrder();
                // The stock of 8101 is changed behind the order, so the delete below returns the
                // line's 2 to the current 97.5 rather than to a stored value: 97.5 + 2 = 99.5.
                App.Execute("UPDATE Product SET Quantity = 97.5 WHERE Id = 8101");
                Order order = new Order(id, DocActions.Edit);
                dsOrderDetails.OrderItemRow milk = order.OrderDetailsCollection[0];
                Services.SafeStock(milk.IdProduct, milk.Stock, null);
                order.DeleteOrderDetails(milk);
                Services.SetNewStock(order.CurrentStock, null);
                Assert.Equal(99.5m, Stock(8101));
                // List 8102 has no price for 8102, so RecomputePrice reports one line without a
                // price and DeleteNullRow drops it. The flour is repriced to 99, and 5 × 99 = 495.
                order.IdPrice = 8102;
                Assert.Equal(1, Services.RecomputePrice(order));
                Assert.True(Services.DeleteNullRow(order));
                Assert.Equal(1, order.DetailsCount);
                Assert.Equal(495m, order.Summa);
                Assert.True(order.Save());
                Assert.Equal(495m, Convert.ToDecimal(App.Scalar("SELECT Summa FROM [Order] WHERE Id = " + id)));
                Assert.Equal(99m, Convert.ToDecimal(App.Scalar("SELECT Price FROM OrderItem WHERE IdProduct = 8103 AND IdOrder = " + id)));
                Assert.Equal(1, Convert.ToInt32(App.Scalar("SELECT COUNT(*) FROM OrderItem WHERE IdOrder = " + id)));
                // Saving the edit gives the dropped line's quantity back: 49 + 1 = 50.
                Assert.Equal(50m, Stock(8102));
            }
            finally
            {
                Clean();
            }
        }

        [Fact]
        public void PickerSearchesInCyrillicFiltersByCategoryAndReservesStock()
        {
            Reference();
            try
            {
                // With no pairs, NewOrder gives an empty order for the picker to fill.
                Order order = NewOrder();
                FormProducts form = null;
                int found = 0;
                string nothing = null;
                bool replacedClosed = false;
                Ui.Run(() =>
                {
                    form = new FormProducts();
                    form.Products_Load(order);
                    // The search for щ finds no product, so the list is empty and the info label
                    // is blank.
                    Ui.Field<TextBox>(form, "tbQuickSearch").Text = "щ";
                    nothing = Ui.Field<BindingSource>(form, "productsBindingSource").Count + " [" + Ui.Field<Label>(form, "labelProductInfo").Text + "]";
                    // The result set is taken before the next search so that its IsClosed can be
                    // read afterwards.
                    SqlCeResultSet searched = Ui.Field<SqlCeResultSet>(form, "rsProducts");
                    Ui.Field<TextBox>(form, "tbQuickSearch").Text = "ж8 му";
                    // the next search lets the result set of the one before go
                    replacedClosed = searched.IsClosed;
                    found = Ui.Field<BindingSource>(form, "productsBindingSource").Count;
                    Ui.Tap(Ui.Field<DataGrid>(form, "gridProducts"), 0);
                });
                Assert.Equal("0 []", nothing);
                Assert.True(replacedClosed);
                Assert.Equal(1, found);
                decimal rounded = 0;
                Ui.Answer(() => Ui.Click(form, "gridProducts_DoubleClick"), f =>
                {
                    Ui.Field<NumericUpDown>(f, "numKol").Value = 7;
                    Ui.Field<MenuItem>(f, "miOK").PerformClick();
                    // The first OK turns 7 into whole packages: with a Standard of 10 the dialog
                    // then holds 1 package and 0 pieces, so 1 × 100 + 0 = 100. The second OK
                    // accepts the 10 pieces.
                    rounded = Ui.Field<NumericUpDown>(f, "numUpak").Value * 100 + Ui.Field<NumericUpDown>(f, "numKol").Value;
                    Ui.Field<MenuItem>(f, "miOK").PerformClick();
                });
                Assert.Equal(100m, rounded);
                Assert.Equal(10m, order.OrderDetailsCollection[0].Quantity);
                Assert.Equal(900m, order.Summa);
                // 10 × 90 = 900, and the stock goes from 200 to 190 while TempKart keeps 200, the
                // stock before the line.
                Assert.Equal(190m, Stock(8103));
                Assert.Equal(200m, Convert.ToDecimal(App.Scalar("SELECT Quantity FROM TempKart WHERE IdProduct = 8103")));

                NeedRefresh.Category = true;
                Ui.Answer(() => Ui.Click(form, "btnCategory_Click"), f =>
                {
                    TreeView tree = Ui.Field<TreeView>(f, "tvCategory");
                    // Category 8102 is reached below 8101 under the tree's first node. It holds
                    // only product 8102, and the category button takes the category's name.
                    tree.SelectedNode = Node(Node(tree.Nodes[0].Nodes, "Молочное").Nodes, "Сыры");
                    Ui.Field<MenuItem>(f, "miSelect").PerformClick();
                });
                Ui.Run(() =>
                {
                    found = Ui.Field<BindingSource>(form, "productsBindingSource").Count;
                    Assert.Equal("Сыры", Ui.Field<Button>(form, "btnCategory").Text);
                    form.Dispose();
                });
                Assert.Equal(1, found);

                // RestoreInFail writes back the stock kept in TempKart (200) and empties it,
                // undoing the line that was never saved.
                Services.RestoreInFail();
                Assert.Equal(200m, Stock(8103));
                Assert.Equal(0, Convert.ToInt32(App.Scalar("SELECT COUNT(*) FROM TempKart WHERE IdProduct BETWEEN 8100 AND 8199")));
            }
            finally
            {
                Clean();
            }
        }

        [Fact]
        public void ProductsBrowseHidesPricesAndFiltersByCategory()
        {
            Reference();
            try
            {
                FormProducts form = null;
                int found = 0;
                Ui.Run(() =>
                {
                    form = new FormProducts();
                    // Without an order, the price and ordered columns get width 0.
                    form.Products_Load(null);
                    Assert.Equal(0, Ui.Field<DataGridTextBoxColumn>(form, "dgcsPrice").Width);
                    Assert.Equal(0, Ui.Field<DataGridTextBoxColumn>(form, "dgcsOrdered").Width);
                    Ui.Field<TextBox>(form, "tbQuickSearch").Text = "ж8";
                    found = Ui.Field<BindingSource>(form, "productsBindingSource").Count;
                });
                // ж8 finds all three reference products.
                Assert.Equal(3, found);
                NeedRefresh.Category = true;
                Ui.Answer(() => Ui.Click(form, "btnCategory_Click"), f =>
                {
                    TreeView tree = Ui.Field<TreeView>(f, "tvCategory");
                    tree.SelectedNode = Node(tree.Nodes[0].Nodes, "Молочное");
                    Ui.Field<MenuItem>(f, "miSelect").PerformClick();
                });
                Ui.Run(() =>
                {
                    found = Ui.Field<BindingSource>(form, "productsBindingSource").Count;
                    form.Dispose();
                });
                // Category 8101 gives one product: 8102, which is in its child category, is not
                // counted.
                Assert.Equal(1, found);
            }
            finally
            {
                Clean();
            }
        }

        [Fact]
        public void CustomersAreSearchedSortedAndPicked()
        {
            Reference();
            try
            {
                Customer picked = null, before = null, again = null;
                string first = null, second = null, none = null;
                // one form for every pick, as the register keeps it: its list is filled again once shown
                FormCustomers form = null;
                Ui.Answer(() =>
                {
                    form = new FormCustomers();
                    form.Customers_Load(false);
                    form.ShowDialog();
                    // The picked customer comes back in form.Tag once ShowDialog returns.
                    before = (Customer)form.Tag;
                }, f =>
                {
                    Ui.Tap(Ui.Field<DataGrid>(f, "gridCust"), 1);
                    Ui.Field<MenuItem>(f, "miSelect").PerformClick();
                });
                // the pick's payment or order changes a saldo, which has the list read again
                NeedRefresh.Customers = true;
                Ui.Answer(() =>
                {
                    form.Customers_Load(false);
                    form.ShowDialog();
                    picked = (Customer)form.Tag;
                }, f =>
                {
                    BindingSource customers = Ui.Field<BindingSource>(f, "customerBindingSource");
                    Ui.Field<TextBox>(f, "tbQuickSearch").Text = "щ";
                    // Searching щ empties the list and blanks the details label.
                    none = customers.Count + " [" + Ui.Field<Label>(f, "labelCustDetails").Text + "]";
                    Ui.Field<TextBox>(f, "tbQuickSearch").Text = "ж8";
                    // Sorted by saldo, customer 8102 (500) comes ahead of 8101 (100), and with a
                    // phone of ',' the label shows only its address. Sorted by name, row 1 is
                    // 8101, shown as address / phone.
                    Ui.Click(f, "miSortSaldo_Click");
                    first = customers.Count + " " + Ui.Field<Label>(f, "labelCustDetails").Text;
                    Ui.Click(f, "miSortName_Click");
                    Ui.Tap(Ui.Field<DataGrid>(f, "gridCust"), 1);
                    second = Ui.Field<Label>(f, "labelCustDetails").Text;
                    Ui.Field<MenuItem>(f, "miSelect").PerformClick();
                });
                // the list unchanged since, the row shown is picked as it is
                Ui.Answer(() =>
                {
                    form.Customers_Load(false);
                    form.ShowDialog();
                    again = (Customer)form.Tag;
                    form.Dispose();
                }, f => Ui.Field<MenuItem>(f, "miSelect").PerformClick());
                Assert.Equal(8101, before.Id);
                Assert.Equal("0 []", none);
                Assert.Equal("2 пр. Мира 5", first);
                Assert.Equal("ул. Ленина 1 / 12-34", second);
                Assert.Equal(8101, picked.Id);
                Assert.Equal("Ж8 Ромашка", picked.Name);
                Assert.Equal("8101 Ж8 Ромашка", again.Id + " " + again.Name);
            }
            finally
            {
                Clean();
            }
        }

        /// <summary>
        /// Returns the first node in nodes whose text equals text exactly, or null if there is
        /// none; a null inside a chained call makes the following .Nodes throw
        /// NullReferenceException.
        /// </summary>
        private static TreeNode Node(TreeNodeCollection nodes, string text)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Text == text)
                {
                    return node;
                }
            }
            return null;
        }
    }
}
