// Stand-in for DataGridCustomColumns.DataGridCustomCheckBoxColumn, the check box column of the
// custom DataGrid column library used on the device. It shows a bit or int column (1, 0 or NULL)
// as a read-only check box, converting the value itself: the desktop DataGridBoolColumn only
// recognises bool values.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DataGridCustomColumns
{
    public class DataGridCustomCheckBoxColumn : DataGridTextBoxColumn
    {
        private DataGrid _owner;
        private bool _reverseNullAndZero;

        public DataGrid Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        /// <summary>
        /// A non-zero value shows checked. NULL normally shows greyed and zero empty; when true,
        /// the two swap: NULL shows empty and zero greyed.
        /// </summary>
        public bool ReverseNullAndZero
        {
            get { return _reverseNullAndZero; }
            set { _reverseNullAndZero = value; }
        }

        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum,
            Brush backBrush, Brush foreBrush, bool alignToRight)
        {
            object value = GetColumnValueAtRow(source, rowNum);
            bool isNull = value == null || Convert.IsDBNull(value);
            ButtonState state;

            if (!isNull && Convert.ToBoolean(value))
            {
                state = ButtonState.Checked;
            }
            else if (isNull != _reverseNullAndZero)
            {
                state = ButtonState.Inactive;
            }
            else
            {
                state = ButtonState.Normal;
            }

            g.FillRectangle(backBrush, bounds);
            int size = Math.Min(13, Math.Min(bounds.Width, bounds.Height) - 2);
            ControlPaint.DrawCheckBox(g, bounds.X + (bounds.Width - size) / 2,
                bounds.Y + (bounds.Height - size) / 2, size, size, state);
        }

        /// <summary>
        /// The column is display only, so no editing text box is shown over the check box.
        /// </summary>
        protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly,
            string displayText, bool cellIsVisible)
        {
        }
    }
}
