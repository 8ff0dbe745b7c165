// Stand-in for DataGridCustomColumns.DataGridCustomTextBoxColumn, the text column of the custom
// DataGrid column library used on the device. The desktop DataGridTextBoxColumn already has
// HeaderText, MappingName, Width, ReadOnly, NullText, Alignment and Format; this adds the grid that
// owns the column.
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
    }
}
