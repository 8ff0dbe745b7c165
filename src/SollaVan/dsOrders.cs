namespace SollaVan
{
    using System;
    using System.Data;

    /// <summary>
    /// Typed DataSet of the order, payment and route lists. Its tables are filled by the adapters
    /// in SollaVan.dsOrdersTableAdapters and bound by name (DataMember, TableStyle MappingName),
    /// so every TableName must stay as it is.
    /// </summary>
    public class dsOrders : DataSet
    {
        private dtPriceNameDataTable _dtPriceName;

        private dtTypePaymentDataTable _dtTypePayment;

        private dtDeliveryAddressDataTable _dtDeliveryAddress;

        private dtSubjectDataTable _dtSubject;

        private dtOrdersDataTable _dtOrders;

        private dtCashDataTable _dtCash;

        private dtRouteDataTable _dtRoute;

        public dsOrders()
        {
            this.DataSetName = "dsOrders";
            // The tables must exist before the forms' EndInit, because their BindingSources look
            // the DataMember up by table name then.
            this._dtPriceName = new dtPriceNameDataTable();
            this.Tables.Add(this._dtPriceName);
            this._dtTypePayment = new dtTypePaymentDataTable();
            this.Tables.Add(this._dtTypePayment);
            this._dtDeliveryAddress = new dtDeliveryAddressDataTable();
            this.Tables.Add(this._dtDeliveryAddress);
            this._dtSubject = new dtSubjectDataTable();
            this.Tables.Add(this._dtSubject);
            this._dtOrders = new dtOrdersDataTable();
            this.Tables.Add(this._dtOrders);
            this._dtCash = new dtCashDataTable();
            this.Tables.Add(this._dtCash);
            this._dtRoute = new dtRouteDataTable();
            this.Tables.Add(this._dtRoute);
        }

        public dtPriceNameDataTable dtPriceName
        {
            get { return this._dtPriceName; }
        }

        public dtTypePaymentDataTable dtTypePayment
        {
            get { return this._dtTypePayment; }
        }

        public dtDeliveryAddressDataTable dtDeliveryAddress
        {
            get { return this._dtDeliveryAddress; }
        }

        public dtSubjectDataTable dtSubject
        {
            get { return this._dtSubject; }
        }

        public dtOrdersDataTable dtOrders
        {
            get { return this._dtOrders; }
        }

        public dtCashDataTable dtCash
        {
            get { return this._dtCash; }
        }

        public dtRouteDataTable dtRoute
        {
            get { return this._dtRoute; }
        }

        /// <summary>
        /// Price lists for the order's price combo (ValueMember Id, DisplayMember Name).
        /// </summary>
        public class dtPriceNameDataTable : DataTable
        {
            public dtPriceNameDataTable()
            {
                this.TableName = "dtPriceName";
                this.Columns.Add("Id", typeof(int));
                this.Columns.Add("Name", typeof(string));
            }
        }

        /// <summary>
        /// Payment types for the order's payment combo (ValueMember Id, DisplayMember Name).
        /// </summary>
        public class dtTypePaymentDataTable : DataTable
        {
            public dtTypePaymentDataTable()
            {
                this.TableName = "dtTypePayment";
                this.Columns.Add("Id", typeof(int));
                this.Columns.Add("Name", typeof(string));
            }
        }

        /// <summary>
        /// Delivery addresses of one customer. The key column is the lower-case "id", which is
        /// the combos' ValueMember.
        /// </summary>
        public class dtDeliveryAddressDataTable : DataTable
        {
            public dtDeliveryAddressDataTable()
            {
                this.TableName = "dtDeliveryAddress";
                this.Columns.Add("id", typeof(int));
                this.Columns.Add("Name", typeof(string));
            }

            protected override Type GetRowType()
            {
                return typeof(dtDeliveryAddressRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new dtDeliveryAddressRow(builder);
            }
        }

        /// <summary>
        /// Subjects (branches) for the payment's subject combo (ValueMember Id, DisplayMember
        /// Name).
        /// </summary>
        public class dtSubjectDataTable : DataTable
        {
            public dtSubjectDataTable()
            {
                this.TableName = "dtSubject";
                this.Columns.Add("Id", typeof(int));
                this.Columns.Add("Name", typeof(string));
            }
        }

        /// <summary>
        /// Orders of the register, today's or the archive. NDoc is numeric so that the Sort
        /// "NDoc" orders the numbers, and IdSubject must exist for the filter "IdSubject=N".
        /// </summary>
        public class dtOrdersDataTable : DataTable
        {
            public dtOrdersDataTable()
            {
                this.TableName = "dtOrders";
                this.Columns.Add("Id", typeof(int));
                this.Columns.Add("NDoc", typeof(int));
                this.Columns.Add("DateDoc", typeof(DateTime));
                this.Columns.Add("Name", typeof(string));
                this.Columns.Add("Summa", typeof(decimal));
                this.Columns.Add("DateDelivery", typeof(DateTime));
                this.Columns.Add("DeliveryAddress", typeof(string));
                this.Columns.Add("NameSubject", typeof(string));
                this.Columns.Add("IdSubject", typeof(int));
                this.Columns.Add("Status", typeof(int));
            }

            protected override Type GetRowType()
            {
                return typeof(dtOrdersRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new dtOrdersRow(builder);
            }
        }

        /// <summary>
        /// Payments of the register, today's or the archive. Doc_Id is 0 for a payment that is
        /// not made against a waybill; the filters "Doc_Id>0" and "Doc_Id=0" use it.
        /// </summary>
        public class dtCashDataTable : DataTable
        {
            public dtCashDataTable()
            {
                this.TableName = "dtCash";
                this.Columns.Add("Id", typeof(int));
                this.Columns.Add("NDoc", typeof(int));
                this.Columns.Add("DateDoc", typeof(DateTime));
                this.Columns.Add("Name", typeof(string));
                this.Columns.Add("Summa", typeof(decimal));
                this.Columns.Add("CurrentSaldo", typeof(decimal));
                this.Columns.Add("NameSubject", typeof(string));
                this.Columns.Add("IdSubject", typeof(int));
                this.Columns.Add("Doc_Id", typeof(int));
                this.Columns.Add("Status", typeof(int));
            }

            protected override Type GetRowType()
            {
                return typeof(dtCashRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new dtCashRow(builder);
            }
        }

        /// <summary>
        /// Route points of the day. Closed is NULL when the point has no action today.
        /// </summary>
        public class dtRouteDataTable : DataTable
        {
            public dtRouteDataTable()
            {
                this.TableName = "dtRoute";
                this.Columns.Add("Id", typeof(int));
                this.Columns.Add("Name", typeof(string));
                this.Columns.Add("CurrentSaldo", typeof(decimal));
                this.Columns.Add("Address", typeof(string));
                this.Columns.Add("Nomer", typeof(int));
                this.Columns.Add("Closed", typeof(bool));
                this.Columns.Add("SrokOpl", typeof(DateTime));
            }

            protected override Type GetRowType()
            {
                return typeof(dtRouteRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new dtRouteRow(builder);
            }
        }

        public class dtDeliveryAddressRow : DataRow
        {
            internal dtDeliveryAddressRow(DataRowBuilder rb)
                : base(rb)
            {
            }

            public int id
            {
                get { return (int)this["id"]; }
            }
        }

        public class dtOrdersRow : DataRow
        {
            internal dtOrdersRow(DataRowBuilder rb)
                : base(rb)
            {
            }

            public int Id
            {
                get { return (int)this["Id"]; }
            }

            public DateTime DateDelivery
            {
                get { return (DateTime)this["DateDelivery"]; }
            }

            /// <summary>
            /// An order without an address (or with an address that is gone) gives "".
            /// </summary>
            public string DeliveryAddress
            {
                get { return this.IsNull("DeliveryAddress") ? string.Empty : (string)this["DeliveryAddress"]; }
            }

            public string NameSubject
            {
                get { return this.IsNull("NameSubject") ? string.Empty : (string)this["NameSubject"]; }
            }

            public int Status
            {
                get { return (int)this["Status"]; }
            }
        }

        public class dtCashRow : DataRow
        {
            internal dtCashRow(DataRowBuilder rb)
                : base(rb)
            {
            }

            public int Id
            {
                get { return (int)this["Id"]; }
            }

            /// <summary>
            /// A customer without a balance (or a missing customer) gives 0.
            /// </summary>
            public decimal CurrentSaldo
            {
                get { return this.IsNull("CurrentSaldo") ? 0 : (decimal)this["CurrentSaldo"]; }
            }

            /// <summary>
            /// A payment without a subject gives "".
            /// </summary>
            public string NameSubject
            {
                get { return this.IsNull("NameSubject") ? string.Empty : (string)this["NameSubject"]; }
            }

            public int Status
            {
                get { return (int)this["Status"]; }
            }
        }

        public class dtRouteRow : DataRow
        {
            internal dtRouteRow(DataRowBuilder rb)
                : base(rb)
            {
            }

            public int Id
            {
                get { return (int)this["Id"]; }
            }
        }
    }
}
