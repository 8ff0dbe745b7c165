/*
 * Holds process-wide flags that tell each list or form whether its data must be reloaded; all
 * start true so the first display loads. The static constructor subscribes to change events of
 * Payment, Order and Customer, and the handlers raise the flags for the lists each change affects.
 * That subscription exists only after the first access to any NeedRefresh member. ResetFlags
 * raises every flag at once and also forgets the last chosen customer point.
 */
using System;

namespace SollaVan.Business {
    public static class NeedRefresh {
		private static bool _customers = true;
		private static bool _subjects = true;
		private static bool _reestrDebtor = true;
		private static bool _reestrRoutes = true;
		private static bool _reestrOrder = true;
		private static bool _reestrPayments = true;
		private static bool _reestrArcOrder = true;
		private static bool _reestrArcPayments = true;
		private static bool _menu_FormReestrRecreate = true;

        public static bool Products = true;
        public static bool ReestrWaybill = true;
        public static bool Category = true;

		public static bool Customers {
			get { return _customers; }
			set { _customers = value; }
		}

		public static bool ReestrOrder {
			get { return _reestrOrder; }
			set { _reestrOrder = value; }
		}

		public static bool ReestrPayments {
			get { return _reestrPayments; }
			set { _reestrPayments = value; }
		}

		public static bool ReestrArcOrder {
			get { return _reestrArcOrder; }
			set { _reestrArcOrder = value; }
		}

		public static bool ReestrArcPayments {
			get { return _reestrArcPayments; }
			set { _reestrArcPayments = value; }
		}

		public static bool ReestrDebtor {
			get { return _reestrDebtor; }
			set { _reestrDebtor = value; }
		}

		public static bool ReestrRoutes {
			get { return _reestrRoutes; }
			set { _reestrRoutes = value; }
		}


		/// <summary>
		/// Assigning false does nothing; assigning true also raises SubjectsInPaymentCombo so the
		/// payment combo reloads subdivisions too.
		/// </summary>
		public static bool Subjects {
			get { return _subjects; }
			set {
				if (value) {
					_subjects = true;
					SubjectsInPaymentCombo = true;
				}
			}
		}

        public static bool SubjectsInPaymentCombo = true;

		public static bool Menu_FormReestrRecreate {
			get { return _menu_FormReestrRecreate; }
			set { _menu_FormReestrRecreate = value; }
		}

        /// <summary>
        /// Handlers are static and never removed, so the subscriptions last for the whole process.
        /// </summary>
        static NeedRefresh() {
			#region подписка на изменение списков
			Payment.PaymentListChangedEvent += new EventHandler(Payment_PaymentListChangedEvent);
			Order.OrderListChangedEvent += new EventHandler(Order_OrderListChangedEvent);
			Customer.SaldoChangedEvent += new EventHandler(OnSaldoChanged);
			#endregion
		}

		#region обработка изменения списков
		/// <summary>
		/// An order change alters both the order register and the route view.
		/// </summary>
		static void Order_OrderListChangedEvent(object sender, EventArgs e) {
			_reestrOrder = true;
			_reestrRoutes = true;
		}

		static void Payment_PaymentListChangedEvent(object sender, EventArgs e) {
			_reestrPayments = true;
			_reestrRoutes = true;
		}
		/// <summary>
		/// A balance change touches every register showing customer debt, archived ones included.
		/// </summary>
		private static void OnSaldoChanged(object sender, EventArgs e) {
			_reestrPayments = true;
			_reestrOrder = true;
			_reestrArcOrder = true;
			_reestrArcPayments = true;
			_reestrDebtor = true;
			_customers = true;
		}
		#endregion

		#region обработка обновлений
		/// <summary>
		/// Goes through the Subjects property so SubjectsInPaymentCombo is raised too.
		/// </summary>
		public static void ResetFlags() {
			Customers = true;
			Category = true;
			Products = true;
			_reestrOrder = true;
			_reestrPayments = true;
			_reestrArcOrder = true;
			_reestrArcPayments = true;
			_reestrDebtor = true;
			ReestrRoutes = true;
			ReestrWaybill = true;
			Subjects = true;
			ContextMenu_FormDocuments = true;
			Menu_FormReestrRecreate = true;
			// A new empty CustomerPointId replaces the last point chosen for documents.
			GlobalCache.I.customerPoint = new CustomerPointId();
		}
		#endregion

		public static bool ContextMenu_FormDocuments = true;
    }
}
