/*
 * Category picker dialog that shows product categories as a tree under an all-categories root. On
 * load it fills the dataset and nests each row under its parent node. On select it hands the
 * chosen node's id and text to the caller through Tag.
 */
using System;
using System.Text;
using System.Windows.Forms;

using SollaVan.Business;

namespace SollaVan.UI
{
	public partial class FormCategory : Form
	{
        public static string cALLCATEGORIES = Translator.GetString("AllCategories");
		public FormCategory()
		{
			InitializeComponent();
		}
        /// <summary>
        /// The load loop sets these to the current row's id, parent id and name before each
        /// SearchNode call, which reads them instead of taking parameters.
        /// </summary>
        int _id;
        int _idParent;
        string _name = String.Empty;
        private void FormCategory_Load(object sender, EventArgs e)
        {
            // The tree is rebuilt only while the shared refresh flag is set, and the flag is
            // cleared afterwards. Otherwise the tree keeps whatever nodes it already has.
            if (NeedRefresh.Category == true)
            {
                productCategoryTableAdapter.Fill(dsProducts.ProductCategory);
                dsProducts.ProductCategoryDataTable _categoryTable = dsProducts.ProductCategory;
                tvCategory.BeginUpdate();
                tvCategory.Nodes.Clear();
                tvCategory.Nodes.Add(cALLCATEGORIES);
                // Tag 0 on the root places rows with IdParent 0 at the top level.
                tvCategory.Nodes[0].Tag = 0;
                foreach (dsProducts.ProductCategoryRow _row in _categoryTable)
                {
                    _id = _row.Id;
                    _idParent = _row.IdParent;
                    _name = _row.Name;
                    SearchNode(tvCategory.Nodes);
                }
                tvCategory.EndUpdate();
                NeedRefresh.Category = false;
            }
            tvCategory.Nodes[0].Expand();
            miSelect.Enabled = tvCategory.Nodes.Count != 0;
        }
        /// <summary>
        /// Depth-first search for a node whose Tag equals _idParent, which gets the new node as a
        /// child. A row whose parent is not yet in the tree is not added, so parents must come
        /// first: Id 7 with IdParent 5 lands only if Id 5 was placed earlier.
        /// </summary>
        bool SearchNode(TreeNodeCollection _nodes)
        {
            foreach (TreeNode _node in _nodes)
            {
                if ((int)_node.Tag == _idParent)
                {
                    TreeNode _newNode = new TreeNode(_name);
                    _newNode.Tag = _id;
                    _node.Nodes.Add(_newNode);
                    return true;
                }
                else if (_node.Nodes.Count > 0)
                {
                    SearchNode(_node.Nodes);
                }
            }
            return false;
        }

        private void miCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void miSelect_Click(object sender, EventArgs e)
        {
            object[] objTag = new object[] { 0, "" };
            if (tvCategory.SelectedNode != null)
            {
                objTag[0] = tvCategory.SelectedNode.Tag;
                objTag[1] = tvCategory.SelectedNode.Text;
                // The caller reads an object array of the category id and the node text from Tag.
                this.Tag = objTag;
                this.DialogResult = DialogResult.OK;
            }
            else
                MessageBox.Show("Категория товара не выбрана", Resources.Strings.Zenritor, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
        }

    }
}
