/*
 * A tab page that lists chosen camera feature nodes in a two-column list view, with names on the
 * left and an editing control for each node laid over the value column. Rows come from the
 * NodeInfos setter or from the Add button, which opens SelectNodeDialog. CreateNode reads each
 * node's type and current value through IParameters and builds a TextBox, CheckBox or ComboBox for
 * it. Three lists share one index, _nodeInfos, listView.Controls and listView.Items, and each add
 * or remove keeps them aligned. Edits only update the stored NodeValue string and raise
 * NodesChanged; nothing here writes values to the camera.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MvCamCtrl.NET;

namespace MvCameraAcqTool
{
    class ParamsTabPage : TabPage
    {
        /// <summary>
        /// Only the Add button checks these names; it refuses them and points the user to the
        /// settings page. The NodeInfos setter does not consult this list.
        /// </summary>
        static List<string> unsupportNodes = new List<string> { "Width", "Height", "Gain", "PreampGain", "OffsetX", "OffsetY", "ExposureTime", "ExposureAuto", "TriggerSelector", "TriggerMode", "TriggerSource", "TriggerActivation" };

        /// <summary>
        /// Raised with no arguments when a control is added to or removed from the list view, and
        /// when a control's value changes. Subscribers read NodeInfos to get the current state.
        /// </summary>
        public delegate void NodeInfosChangedEvent();
        public event NodeInfosChangedEvent NodesChanged;
        /// <summary>
        /// Setting this rebuilds every row from the live camera values, not from the stored
        /// NodeValue strings. Each control added raises NodesChanged through ControlAdded. Only the
        /// entries that get a row are kept, so indexes still match.
        /// </summary>
        public List<NodeInfo> NodeInfos
        {
            get
            {
                return _nodeInfos;

            }
            set
            {
                listView.Items.Clear();
                // Items and their overlaid controls are cleared together so the three
                // index-matched lists all start empty.
                listView.Controls.Clear();
                _nodeInfos = new List<NodeInfo>();
                foreach (var nodeInfo in value)
                {
                    MyCamera.MV_XML_InterfaceType interfaceType = MyCamera.MV_XML_InterfaceType.IFT_IValue;
                    Control control = null;
                    ListViewItem listViewItem = null;

                    // A node comes back with a null control, and is dropped, when its type cannot
                    // be read, when its value read fails, or when its type has no editor.
                    CreateNode(nodeInfo.NodeName, out interfaceType, out control, out listViewItem);
                    if (control != null)
                    {
                        // The entry is added before the control, because adding the control raises
                        // NodesChanged and subscribers should already see the entry.
                        _nodeInfos.Add(nodeInfo);
                        listView.Controls.Add(control);
                        listView.Items.Add(listViewItem);
                    }
                }
            }
        }

        /// <summary>
        /// Backing list for NodeInfos; entry i belongs to listView.Items[i] and
        /// listView.Controls[i].
        /// </summary>
        List<NodeInfo> _nodeInfos = new List<NodeInfo>();

        ListView listView;
        Button addButton;
        Button deleteButton;
        /// <summary>
        /// Source of node types and values, also handed to SelectNodeDialog. It is set right after
        /// the controls are built and before any node is created.
        /// </summary>
        IParameters Params;
        IContainer components;

        public ParamsTabPage(string text, IParameters parameters)
        : base(text)
        {
            InitializeComponents();
            Params = parameters;
        }

        void InitializeComponents()
        {
            listView = new ListView();
            listView.Font = new Font(listView.Font.FontFamily, 12);
            listView.Dock = DockStyle.Fill;
            listView.View = View.Details;
            listView.Columns.Add("KeyName", 150);
            listView.Columns.Add("KeyValue", 150);
            // Owner drawing lets ListView_DrawSubItem move each control onto its row's value cell
            // whenever that cell is painted.
            listView.OwnerDraw = true;
            listView.DrawSubItem += ListView_DrawSubItem;
            listView.DrawColumnHeader += ListView_DrawColumnHeader;
            listView.ControlAdded += listView_ControlAdded;
            // Removals go to the same handler, so deleting a row also raises NodesChanged.
            listView.ControlRemoved += listView_ControlAdded;

            addButton = new Button();
            addButton.Text = "AddNode";
            addButton.Dock = DockStyle.Top;
            addButton.Click += AddButton_Click;

            deleteButton = new Button();
            deleteButton.Text = "DeleteNode";
            deleteButton.Dock = DockStyle.Top;
            deleteButton.Click += DeleteButton_Click;

            // The fill control is added first so the two top-docked buttons claim their space
            // before the list fills the rest, which leaves the add button topmost.
            Controls.Add(listView);
            Controls.Add(deleteButton);
            Controls.Add(addButton);
        }

        void listView_ControlAdded(object sender, ControlEventArgs e)
        {
            if (NodesChanged != null)
            {
                NodesChanged();
            }
        }

        /// <summary>
        /// listViewItem is always returned, but it gets a second subitem holding the type name only
        /// when the type lookup succeeds. control stays null unless the type is integer, boolean,
        /// command, float, string or enumeration and any value read returns MV_OK. nodeType stays
        /// IFT_IValue when the lookup fails.
        /// </summary>
        void CreateNode(string nodeName, out MyCamera.MV_XML_InterfaceType nodeType, out Control control, out ListViewItem listViewItem)
        {
            Int32 ret = MyCamera.MV_OK;
            control = null;
            listViewItem = new ListViewItem(nodeName);
            nodeType = MyCamera.MV_XML_InterfaceType.IFT_IValue;

            MyCamera.MV_XML_InterfaceType interfaceType = MyCamera.MV_XML_InterfaceType.IFT_IValue;

            ret = Params.GetNodeInterfaceType(nodeName, ref interfaceType);
            if (ret == MyCamera.MV_OK)
            {
                nodeType = interfaceType;
                listViewItem.SubItems.Add(interfaceType.ToString());
                switch (interfaceType)
                {
                    case MyCamera.MV_XML_InterfaceType.IFT_IInteger:
                        TextBox intTb = new TextBox();
                        MyCamera.MVCC_INTVALUE_EX stParam = new MyCamera.MVCC_INTVALUE_EX();
                        ret = Params.GetIntValue(nodeName, ref stParam);
                        if (ret == MyCamera.MV_OK)
                        {
                            // The handler is attached only after the initial value is set, so
                            // loading the camera value does not count as an edit.
                            intTb.TextChanged -= ListViewItem_ValueChanged;
                            intTb.Text = stParam.nCurValue.ToString();
                            intTb.TextChanged += ListViewItem_ValueChanged;
                            control = intTb;
                        }
                        break;
                    case MyCamera.MV_XML_InterfaceType.IFT_IBoolean:
                        CheckBox cb = new CheckBox();
                        bool bValue = false;
                        ret = Params.GetBoolValue(nodeName, ref bValue);
                        if (ret == MyCamera.MV_OK)
                        {
                            cb.CheckedChanged -= ListViewItem_ValueChanged;
                            cb.Checked = bValue;
                            cb.CheckedChanged += ListViewItem_ValueChanged;
                            control = cb;
                        }
                        break;
                    case MyCamera.MV_XML_InterfaceType.IFT_ICommand:
                        // A command has no value to read, so it gets an unchecked box, and its
                        // NodeValue is the string form of Checked.
                        CheckBox commandCb = new CheckBox();
                        commandCb.CheckedChanged -= ListViewItem_ValueChanged;
                        commandCb.Checked = false;
                        commandCb.CheckedChanged += ListViewItem_ValueChanged;
                        control = commandCb;
                        break;
                    case MyCamera.MV_XML_InterfaceType.IFT_IFloat:
                        TextBox floatTb = new TextBox();
                        MyCamera.MVCC_FLOATVALUE stFloatValue = new MyCamera.MVCC_FLOATVALUE();
                        ret = Params.GetFloatValue(nodeName, ref stFloatValue);
                        if (ret == MyCamera.MV_OK)
                        {
                            floatTb.TextChanged -= ListViewItem_ValueChanged;
                            floatTb.Text = stFloatValue.fCurValue.ToString();
                            floatTb.TextChanged += ListViewItem_ValueChanged;
                            control = floatTb;
                        }
                        break;
                    case MyCamera.MV_XML_InterfaceType.IFT_IString:
                        TextBox stringTb = new TextBox();
                        MyCamera.MVCC_STRINGVALUE stVal = new MyCamera.MVCC_STRINGVALUE();
                        ret = Params.GetStringValue(nodeName, ref stVal);
                        if (ret == MyCamera.MV_OK)
                        {
                            stringTb.TextChanged -= ListViewItem_ValueChanged;
                            stringTb.Text = stVal.chCurValue;
                            stringTb.TextChanged += ListViewItem_ValueChanged;
                            control = stringTb;
                        }
                        break;
                    case MyCamera.MV_XML_InterfaceType.IFT_IEnumeration:
                        ComboBox cmbType = new ComboBox();
                        MyCamera.MVCC_ENUMENTRY stEntry = new MyCamera.MVCC_ENUMENTRY();
                        MyCamera.MVCC_ENUMVALUE stValue = new MyCamera.MVCC_ENUMVALUE();
                        ret = Params.GetEnumValue(nodeName, ref stValue);
                        if (ret == MyCamera.MV_OK)
                        {
                            cmbType.Items.Clear();
                            cmbType.SelectionChangeCommitted -= ListViewItem_ValueChanged;
                            cmbType.DropDownStyle = ComboBoxStyle.DropDownList;
                            // Each supported numeric value is mapped to its symbolic name in array
                            // order, so item i matches nSupportValue[i].
                            for (int i = 0; i < stValue.nSupportedNum; i++)
                            {
                                stEntry.nValue = stValue.nSupportValue[i];
                                Params.GetEnumEntrySymbolic(nodeName, ref stEntry);
                                // chSymbolic is a fixed byte buffer; the NULs left after decoding
                                // are trimmed.
                                cmbType.Items.Add(Encoding.UTF8.GetString(stEntry.chSymbolic).TrimEnd('\0'));
                            }

                            // The current value's array position is also its item index. Example:
                            // supported values {0, 1, 3} with current value 3 give index 2, the
                            // third item. A current value not in the array gives -1, which leaves
                            // no item selected.
                            int index = Array.IndexOf(stValue.nSupportValue, stValue.nCurValue);
                            cmbType.SelectedIndex = index;
                            // SelectionChangeCommitted fires on user choices, not on the
                            // SelectedIndex set in code above.
                            cmbType.SelectionChangeCommitted += ListViewItem_ValueChanged;
                            control = cmbType;
                        }
                        break;
                    case MyCamera.MV_XML_InterfaceType.IFT_IValue:
                        break;
                    case MyCamera.MV_XML_InterfaceType.IFT_IBase:
                        break;
                    case MyCamera.MV_XML_InterfaceType.IFT_IEnumEntry:
                        break;
                    case MyCamera.MV_XML_InterfaceType.IFT_IPort:
                        break;
                    default:
                        break;
                }
                if (control != null)
                {
                    control.Name = nodeName;
                    // This is only the initial placement; ListView_DrawSubItem repositions the
                    // control on every paint. SubItems[1] exists here because the type name was
                    // added once the lookup succeeded.
                    control.Size = listViewItem.SubItems[1].Bounds.Size;
                    control.Location = listViewItem.SubItems[1].Bounds.Location;
                }
            }

        }


        void AddButton_Click(object sender, EventArgs e)
        {
            SelectNodeDialog dialog = new SelectNodeDialog(Params);
            dialog.StartPosition = FormStartPosition.CenterParent;
            dialog.ShowDialog();

            string nodeName = dialog.SelectedNodeName;
            dialog.Dispose();
            // The dialog leaves the name empty when it is closed without choosing a leaf, and then
            // nothing changes.
            if (nodeName.Length == 0)
            {
                return;
            }
            if (unsupportNodes.Contains(nodeName))
            {
                MessageBox.Show("Unsupport node, config the node in 'settings' page");
                return;
            }
            Control control = null;
            ListViewItem listViewItem = null;
            MyCamera.MV_XML_InterfaceType nodeInterfaceType = MyCamera.MV_XML_InterfaceType.IFT_IValue;
            CreateNode(nodeName, out nodeInterfaceType, out control, out listViewItem);
            if (control == null || listViewItem == null)
            {
                MessageBox.Show("Unsupport node, NodeName:" + nodeName);
                return;
            }
            NodeInfo nodeInfo = new NodeInfo();
            nodeInfo.NodeName = nodeName;
            nodeInfo.NodeType = nodeInterfaceType;
            // Text holds the value shown in a TextBox or ComboBox. For check boxes it is replaced
            // by "True" or "False" from Checked.
            nodeInfo.NodeValue = control.Text;
            if (control is CheckBox)
            {
                var cb = (CheckBox)control;
                nodeInfo.NodeValue = cb.Checked.ToString();
            }
            _nodeInfos.Add(nodeInfo);
            // The control and the item are appended together so their indexes match the entry
            // added to _nodeInfos above, which NodesChanged, raised by the control, already holds.
            listView.Controls.Add(control);
            listView.Items.Add(listViewItem);
        }

        void DeleteButton_Click(object sender, EventArgs e)
        {
            if (listView.SelectedItems.Count > 0)
            {
                // The first selected index is kept so the selection can move to the row that takes
                // its place. Example: with three rows, deleting row 2 leaves two rows; index 2
                // equals Count, so row 1 is selected.
                int selectIndex = listView.SelectedIndices[0];

                foreach (ListViewItem item in listView.SelectedItems)
                {
                    // The node entry and the control are removed by the item's index before the
                    // item itself is removed, while that index still points at the same row. The
                    // entry goes first, so NodesChanged, raised by the control, no longer sees it.
                    _nodeInfos.RemoveAt(item.Index);
                    listView.Controls.RemoveAt(item.Index);
                    listView.Items.Remove(item);
                }

                if (listView.Items.Count > 0)
                {
                    int index = selectIndex;
                    if (index < listView.Items.Count)
                    {
                        listView.Items[index].Selected = true;
                    }
                    else if (listView.Items.Count == selectIndex)
                    {
                        index = selectIndex - 1;
                        listView.Items[index].Selected = true;
                    }
                    listView.EnsureVisible(index);
                    listView.Select();
                }
            }
        }

        /// <summary>
        /// Column 0 is drawn by default. For column 1 only the background is painted, and the
        /// control with the same index is moved onto the cell bounds so each control follows its
        /// row. Rows with no matching control are skipped.
        /// </summary>
        void ListView_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            if (e.ColumnIndex == 0)
            {
                e.DrawDefault = true;
                return;
            }
            if (e.ColumnIndex == 1)
            {
                e.DrawBackground();
                if (e.ItemIndex < listView.Controls.Count)
                {
                    var control = listView.Controls[e.ItemIndex];
                    control.Location = e.Bounds.Location;
                    control.Size = e.Bounds.Size;
                }
            }

        }

        /// <summary>
        /// The row is found by the control's child index in listView.Controls, which matches its
        /// index in _nodeInfos.
        /// </summary>
        void ListViewItem_ValueChanged(object sender, EventArgs e)
        {
            Control control = sender as Control;
            int index = listView.Controls.GetChildIndex(control);
            if (index < 0)
            {
                return;
            }
            string value = control.Text;
            if (control is CheckBox)
            {
                var cb = (CheckBox)control;
                value = cb.Checked.ToString();
            }
            _nodeInfos[index].NodeValue = value;
            if (NodesChanged != null)
            {
                NodesChanged();
            }
        }

        void ListView_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            // With OwnerDraw on, headers must be drawn here as well; default drawing is requested.
            e.DrawDefault = true;
            return;
        }

        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();
            // 
            // ParamsTabPage
            // 
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// One chosen node: its name, its interface type and its value as text, which is either the
    /// control's Text or "True"/"False" for check boxes. The NodeInfos setter ignores NodeType and
    /// NodeValue and rereads the camera.
    /// </summary>
    [Serializable]
    public class NodeInfo
    {
        public string NodeName;
        public MyCamera.MV_XML_InterfaceType NodeType;
        public string NodeValue;
    }
}
