/*
 * A modal picker that shows the device's feature tree and returns the name of one leaf node. The
 * constructor stores the parameter source, then builds the tree from the root's children,
 * recursing through category nodes. It lists only leaves whose access mode is read-write,
 * read-only or write-only, and shows read-only names in red. Top-level categories named
 * EventControl, or left with no children, are not shown. Double-clicking a leaf or empty space
 * closes the dialog with SelectedNodeName set to that leaf's text or to an empty string.
 */
using MvCamCtrl.NET;
using System.Drawing;
using System.Windows.Forms;

namespace MvCameraAcqTool
{
    class SelectNodeDialog : Form
    {
        TreeView treeViewParamCatalog;
        IParameters DeviceParameters;

        /// <summary>
        /// Stays empty unless a leaf is double-clicked; callers read it after ShowDialog returns.
        /// </summary>
        public string SelectedNodeName = "";

        public SelectNodeDialog(IParameters parameters)
        {
            DeviceParameters = parameters;
            InitializeComponent();
            DisplayParamCatalog();
        }

        void InitializeComponent()
        {
            this.treeViewParamCatalog = new System.Windows.Forms.TreeView();
            this.SuspendLayout();
            // 
            // treeViewParamCatalog
            // 
            this.treeViewParamCatalog.Location = new System.Drawing.Point(13, 13);
            this.treeViewParamCatalog.Name = "treeViewParamCatalog";
            this.treeViewParamCatalog.Size = new System.Drawing.Size(381, 307);
            this.treeViewParamCatalog.TabIndex = 0;
            this.treeViewParamCatalog.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.treeViewParamCatalog_MouseDoubleClick);
            //
            // SelectNodeDialog
            // 
            this.ClientSize = new System.Drawing.Size(406, 332);
            this.Controls.Add(this.treeViewParamCatalog);
            this.Name = "SelectNodeDialog";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Builds a tree node for one category with its whole subtree. interfaceType starts as
        /// IFT_IValue, so a child whose lookup leaves it unchanged is treated as a leaf rather than
        /// recursed into.
        /// </summary>
        TreeNode CreateChildrenNodes(MyCamera.MV_XML_NODE_FEATURE nodeFeature)
        {
            TreeNode node = new TreeNode(nodeFeature.strName);

            MyCamera.MV_XML_NODES_LIST stNodeList = new MyCamera.MV_XML_NODES_LIST();
            DeviceParameters.GetChildren(ref nodeFeature, ref stNodeList);
            for (int i = 0; i < stNodeList.nNodeNum; i++)
            {
                MyCamera.MV_XML_NODE_FEATURE stChildNodeFeature = stNodeList.stNodes[i];

                MyCamera.MV_XML_InterfaceType interfaceType = MyCamera.MV_XML_InterfaceType.IFT_IValue;
                DeviceParameters.GetNodeInterfaceType(stChildNodeFeature.strName, ref interfaceType);

                if (interfaceType == MyCamera.MV_XML_InterfaceType.IFT_ICategory)
                {
                    node.Nodes.Add(CreateChildrenNodes(stChildNodeFeature));
                }
                else
                {

                    MyCamera.MV_XML_AccessMode accessMode = MyCamera.MV_XML_AccessMode.AM_NA;
                    DeviceParameters.GetNodeAccessMode(stChildNodeFeature.strName, ref accessMode);
                    // Any other mode, including the AM_NA starting value, leaves the node out of
                    // the tree.
                    if (accessMode == MyCamera.MV_XML_AccessMode.AM_RW
                        || accessMode == MyCamera.MV_XML_AccessMode.AM_RO
                        || accessMode == MyCamera.MV_XML_AccessMode.AM_WO)
                    {
                        TreeNode sonNode = node.Nodes.Add(stChildNodeFeature.strName);
                        if (accessMode == MyCamera.MV_XML_AccessMode.AM_RO)
                        {
                            sonNode.ForeColor = Color.Red;
                        }
                    }
                }
            }

            return node;
        }

        void DisplayParamCatalog()
        {
            treeViewParamCatalog.Nodes.Clear();

            MyCamera.MV_XML_NODE_FEATURE stNodeFeature = new MyCamera.MV_XML_NODE_FEATURE();
            DeviceParameters.GetRootNode(ref stNodeFeature);

            MyCamera.MV_XML_NODES_LIST stNodeList = new MyCamera.MV_XML_NODES_LIST();
            DeviceParameters.GetChildren(ref stNodeFeature, ref stNodeList);
            for (int i = 0; i < stNodeList.nNodeNum; i++)
            {
                if (stNodeList.stNodes[i].strName == "EventControl")
                {
                    continue;
                }
                TreeNode node = CreateChildrenNodes(stNodeList.stNodes[i]);
                if (node.Nodes.Count > 0)
                {
                    treeViewParamCatalog.Nodes.Add(node);
                }
            }

        }

        private void treeViewParamCatalog_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            TreeView treeView = (TreeView)sender;
            Point point = treeView.PointToClient(Control.MousePosition);
            TreeNode node = treeView.GetNodeAt(point);
            // A category has child tree nodes, so double-clicking it does not close the dialog.
            if (node == null || node.Nodes.Count == 0)
            {
                if (node != null)
                {
                    SelectedNodeName = node.Text;
                }
                else
                {
                    SelectedNodeName = "";
                }
                this.Close();
            }
        }
    }
}
