/*
 * Holds one product's ids, names, units, standard, stock and QuantityRatio. The values come from
 * an order-item row through the constructor, and Clear resets them to the defaults of the
 * parameterless constructor.
 */
using System;

namespace SollaVan.Business {
	public class Product {
		public int idProduct = 0;
		public string Name = String.Empty;
		public string FullName = String.Empty;
		public string Ed = String.Empty;
		public string EdLarge = String.Empty;
		/// <summary>
		/// True when Ed contains "кг" in any case under the current culture, so Ed "Кг" counts as
		/// weighed.
		/// </summary>
		public bool Weighting
		{
			get
			{
				if (Ed.IndexOf("кг", StringComparison.CurrentCultureIgnoreCase) != -1)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		public decimal Standard = 0;
		public decimal Stock = 0;

		decimal _quantityRatio = 0;

		public decimal QuantityRatio
		{
			get { return _quantityRatio; }
			set { _quantityRatio = value; }
		}

		public Product()
		{

		}

		/// <summary>
		/// Copies each matching column of the order-item row, writing the ratio to its backing
		/// field.
		/// </summary>
		public Product(dsOrderDetails.OrderItemRow _row)
		{
			this.idProduct = _row.IdProduct;
			this.Standard = _row.Standard;
			this.Stock = _row.Stock;
			this.Ed = _row.Ed;
			this.EdLarge = _row.EdLarge;
			this.Name = _row.Name;
			this.FullName = _row.FullName;
			this._quantityRatio = _row.QuantityRatio;
		}

		/// <summary>
		/// Restores the same zero and empty values the field initializers give.
		/// </summary>
		internal void Clear()
		{
			this.idProduct = 0;
			this.Standard = 0;
			this.Stock = 0;
			this.Ed = String.Empty;
			this.EdLarge = String.Empty;
			this.Name = String.Empty;
			this.FullName = String.Empty;
			this._quantityRatio = 0;
		}
	}
}
