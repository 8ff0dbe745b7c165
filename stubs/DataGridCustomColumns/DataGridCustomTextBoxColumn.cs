// Stand-in for DataGridCustomColumns.DataGridCustomTextBoxColumn, the text column of the custom
// DataGrid column library used on the device. The desktop DataGridTextBoxColumn already has
// HeaderText, MappingName, Width, ReadOnly, NullText, Alignment and Format; this adds the grid that
// owns the column. A read-only column hosts no edit box, as on the device, so a double tap on a
// row reaches the grid.
using System.Drawing;
using System.Windows.Forms;

namespace DataGridCustomColumns
{
    public class DataGridCustomTextBoxColumn : DataGridTextBoxColumn
    {
        private DataGrid _owner;

        public DataGrid Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string displayText,
            bool cellIsVisible)
        {
            if (!ReadOnly)
            {
                base.Edit(source, rowNum, bounds, readOnly, displayText, cellIsVisible);
            }
        }
    }
}
