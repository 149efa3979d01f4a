/*
 * A modal Windows Forms dialog edits a collection: each item is wrapped in an ObjectHolder and
 * stored under a generated name, listed in a sorted ListBox, and edited in a PropertyGrid, with
 * Add and Remove buttons for new and deleted items. Collections of string, int or double are
 * wrapped as StringEx objects for editing and converted back to the original type in FinalResult.
 * When a UniqueKeyAttribute names a property, a table of that property's values keeps them
 * distinct. Any failure in that bookkeeping switches uniqueness off for the rest of the dialog.
 * The caller builds the dialog, shows it, and reads FinalResult after an OK result.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;

namespace Fendevan.Common.Editors
{
    /// <summary>
    /// The dialog keeps its items in two matching places: m_ValuesNew, which is the data returned,
    /// and lstControls, which shows them. Add, remove and edit must update both.
    /// </summary>
    public class EditorCollectionService : Form
    {
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Panel pnlObjects;
        private System.Windows.Forms.Button btnAddControl;
        private System.Windows.Forms.Button btnRemoveControl;
		private System.Windows.Forms.ListBox lstControls;
        private System.Windows.Forms.PropertyGrid propgrdModify;
        private Object m_Parent;
        private Hashtable m_ValuesOld;
        /// <summary>
        /// Holders keyed by their generated name. Insertion order is the order of FinalResult, not
        /// the sorted order of the list.
        /// </summary>
        private OrderedDictionary m_ValuesNew;
        /// <summary>
        /// Maps the text of each item's unique-key value to the item, so that duplicates can be
        /// found.
        /// </summary>
        private Hashtable m_NewKeys;
        private Type m_ObjectType;
        /// <summary>
        /// The element type of a primitive collection, or null when items are edited directly.
        /// </summary>
        private Type m_BaseObjectType;
        /// <summary>
        /// The same attribute object is stored in every ObjectHolder, so turning ValUnique off here
        /// also changes what every holder shows.
        /// </summary>
        private UniqueKeyAttribute m_UniqueProp;
        private SetParentAttribute m_SetParent;
        private System.ComponentModel.Container components = null;

        public EditorCollectionService(Object pValue, TypeCollectionAttribute pTypeInfo, UniqueKeyAttribute pUniqProp, SetParentAttribute pSetPar)
        {
            // A null attribute means no uniqueness, with the default prefix set by that
            // constructor.
            if (pUniqProp == null) m_UniqueProp = new UniqueKeyAttribute(false);
            else m_UniqueProp = pUniqProp;
            m_SetParent = pSetPar;
            m_ObjectType = pTypeInfo.TypeInstance;
            m_ValuesOld = new Hashtable();
            m_ValuesNew = new OrderedDictionary();
            m_NewKeys = new Hashtable();
            m_Parent = pTypeInfo.ParentObject;
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // The name generator is reset with the prefix before this dialog asks it for any
            // names.
            GeneratorOfNames.Reset(m_UniqueProp.PrefixUsed);
            // Primitive items cannot be edited as objects in the PropertyGrid, so each one becomes
            // a StringEx holding its text, and the key property becomes StringEx's "Value".
            if ((m_ObjectType == typeof(string)) || (m_ObjectType == typeof(int)) || (m_ObjectType == typeof(double)))
            {
                m_BaseObjectType = m_ObjectType;
                m_ObjectType = typeof(StringEx);
                if (m_UniqueProp.ValUnique) m_UniqueProp = new UniqueKeyAttribute("Value", m_UniqueProp.PrefixUsed);
                if (pValue != null)
                {
                    ICollection vCol = (ICollection)pValue;
                    StringEx[] vData = new StringEx[vCol.Count];
                    int vIndex = 0;
                    foreach (Object vItem in vCol)
                        vData[vIndex++] = new StringEx(vItem == null ? null : vItem.ToString());
                    pValue = vData;
                }
            }
            // From here on pValue is either the caller's collection or the StringEx array built
            // above.
            if (pValue != null)
            {
                foreach (Object vItem in (ICollection)pValue)
                {
                    // Null items get no holder, so they are missing from FinalResult. For example,
                    // {a, null, b} comes back with two elements.
                    if (vItem == null) continue;
                    String vKeyName = "";
                    // Names are requested until one is not yet a key in m_ValuesNew. The
                    // OrderedDictionary indexer returns null for a missing key.
                    do
                    {
                        vKeyName = GeneratorOfNames.GetNewName(m_UniqueProp.PrefixUsed);
                    } while (m_ValuesNew[vKeyName] != null);
                    ObjectHolder vHolder = new ObjectHolder(vItem, vKeyName, ref m_UniqueProp);
                    m_ValuesOld.Add(vHolder.Name, vHolder);
                    m_ValuesNew.Add(vHolder.Name, vHolder);
                    PropertyDescriptorCollection vPropDescriptors = TypeDescriptor.GetProperties(vItem);
                    // The dialog's parent object is written into the item's parent property.
                    // Failures are ignored and the item is kept.
                    if ((m_SetParent != null) && (m_SetParent.SetParent))
                    {
                        try
                        {
                            PropertyDescriptor vPropPar = vPropDescriptors[m_SetParent.PropNameParent];
                            if (vPropPar != null) vPropPar.SetValue(vItem, m_Parent);
                        }
                        catch { }
                    }
                    if (m_UniqueProp.ValUnique)
                    {
                        PropertyDescriptor vPropUni = vPropDescriptors[m_UniqueProp.PropNameUnique];
                        if (vPropUni != null)
                        {
                            Object vValue = null;
                            try
                            {
                                vValue = vPropUni.GetValue(vItem);
                                // An item with no key value receives its generated name, converted
                                // to the key property's type.
                                if (vValue == null)
                                {
                                    vValue = Convert.ChangeType(vKeyName, vPropUni.PropertyType);
                                    vPropUni.SetValue(vItem, vValue);
                                }
                                if (m_NewKeys[vValue.ToString()] != null)
                                {
                                    // At most 40 new names are tried. If all of them collide, the
                                    // last one is still set, and the Add below throws on the
                                    // duplicate key, which sends control into the catch.
                                    int vCont = 40;
                                    do
                                    {
                                        vValue = Convert.ChangeType(GeneratorOfNames.GetNewName(m_UniqueProp.PrefixUsed), vPropUni.PropertyType);
                                        vCont--;
                                    } while (((m_NewKeys[vValue.ToString()] != null) && (vCont != 0)));
                                    vPropUni.SetValue(vItem, vValue);
                                }
                                // This records the key so that later items, additions and edits
                                // are checked against it.
                                m_NewKeys.Add(vValue.ToString(), vHolder.Value);
                            }
                            catch
                            {
                                // Any failure here (conversion, get/set, or a duplicate key) turns
                                // uniqueness off for the whole dialog and empties the key table.
                                m_UniqueProp.ForceValUnique = false;
                                m_NewKeys.Clear();
                            }
                        }
                        else
                        {
                            // If the named key property does not exist on the item, uniqueness is
                            // switched off the same way.
                            m_UniqueProp.ForceValUnique = false;
                            m_NewKeys.Clear();
                        }
                    }
                }
            }
            // The list shows each holder through ObjectHolder.ToString.
            if (m_ValuesNew.Count != 0)
            {
				Object[] vDataToAdd = new Object[m_ValuesNew.Count];
                m_ValuesNew.Values.CopyTo(vDataToAdd, 0);
				lstControls.Items.AddRange(vDataToAdd);
                lstControls.SelectedIndex = 0;
            }
			// Sorting is switched on after filling, so later Items.Add calls return the item's
			// sorted position.
			lstControls.Sorted = true;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.pnlObjects = new System.Windows.Forms.Panel();
			this.btnAddControl = new System.Windows.Forms.Button();
			this.btnRemoveControl = new System.Windows.Forms.Button();
			this.lstControls = new System.Windows.Forms.ListBox();
			this.propgrdModify = new System.Windows.Forms.PropertyGrid();
			this.pnlObjects.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(216, 384);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(88, 32);
			this.btnCancel.TabIndex = 18;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(88, 384);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(88, 32);
			this.btnOK.TabIndex = 17;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// pnlObjects
			// 
			this.pnlObjects.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.pnlObjects.Controls.Add(this.btnAddControl);
			this.pnlObjects.Controls.Add(this.btnRemoveControl);
			this.pnlObjects.Controls.Add(this.lstControls);
			this.pnlObjects.Controls.Add(this.propgrdModify);
			this.pnlObjects.Location = new System.Drawing.Point(0, 0);
			this.pnlObjects.Name = "pnlObjects";
			this.pnlObjects.Size = new System.Drawing.Size(392, 376);
			this.pnlObjects.TabIndex = 16;
			// 
			// btnAddControl
			// 
			this.btnAddControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnAddControl.Location = new System.Drawing.Point(8, 336);
			this.btnAddControl.Name = "btnAddControl";
			this.btnAddControl.Size = new System.Drawing.Size(88, 32);
			this.btnAddControl.TabIndex = 10;
			this.btnAddControl.Text = "Add";
			this.btnAddControl.Click += new System.EventHandler(this.btnAddControl_Click);
			// 
			// btnRemoveControl
			// 
			this.btnRemoveControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnRemoveControl.Location = new System.Drawing.Point(104, 336);
			this.btnRemoveControl.Name = "btnRemoveControl";
			this.btnRemoveControl.Size = new System.Drawing.Size(88, 32);
			this.btnRemoveControl.TabIndex = 9;
			this.btnRemoveControl.Text = "Remove";
			this.btnRemoveControl.Click += new System.EventHandler(this.btnRemoveControl_Click);
			// 
			// lstControls
			// 
			this.lstControls.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.lstControls.Location = new System.Drawing.Point(0, 0);
			this.lstControls.Name = "lstControls";
			this.lstControls.Size = new System.Drawing.Size(192, 329);
			this.lstControls.TabIndex = 8;
			this.lstControls.SelectedIndexChanged += new System.EventHandler(this.lstControls_SelectedIndexChanged);
			// 
			// propgrdModify
			// 
			this.propgrdModify.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.propgrdModify.CommandsVisibleIfAvailable = true;
			this.propgrdModify.LargeButtons = false;
			this.propgrdModify.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.propgrdModify.Location = new System.Drawing.Point(200, 0);
			this.propgrdModify.Name = "propgrdModify";
			this.propgrdModify.Size = new System.Drawing.Size(192, 363);
			this.propgrdModify.TabIndex = 7;
			this.propgrdModify.Text = "PropertyGrid";
			this.propgrdModify.ViewBackColor = System.Drawing.SystemColors.Window;
			this.propgrdModify.ViewForeColor = System.Drawing.SystemColors.WindowText;
			this.propgrdModify.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propgrdModify_PropertyValueChanged);
			// 
			// EditorCollectionService
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(392, 423);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.pnlObjects);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(400, 450);
			this.Name = "EditorCollectionService";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "CustomCollections";
			this.pnlObjects.ResumeLayout(false);
			this.ResumeLayout(false);

		}

        /// <summary>
        /// Final result of edit.
        /// </summary>
        public Array FinalResult
        {
            // FinalResult builds a new array of the requested element type from m_ValuesNew in
            // insertion order. An empty collection gives a zero-length array.
            get
            {
                if (m_ObjectType == typeof(StringEx))
                {
                    // Convert the data to its original type.
                    Array retValue = Array.CreateInstance(m_BaseObjectType, m_ValuesNew.Values.Count);
                    if (m_ValuesNew.Count != 0)
                    {
                        int vIndex = 0;
                        // Each StringEx text is converted back with Convert.ChangeType. For an int
                        // collection, {3, 5} was edited as "3" and "5" and returns as int {3, 5}.
                        foreach (ObjectHolder vNewObj in m_ValuesNew.Values)
                            retValue.SetValue(Convert.ChangeType(((StringEx)vNewObj.Value).Value, m_BaseObjectType), vIndex++);
                    }
                    return retValue;
                }
                else
                {
                    Array retValue = Array.CreateInstance(m_ObjectType, m_ValuesNew.Values.Count);
                    if (m_ValuesNew.Count != 0)
                    {
                        int vIndex = 0;
                        foreach (ObjectHolder vNewObj in m_ValuesNew.Values)
                            retValue.SetValue(vNewObj.Value, vIndex++);
                    }
                    return retValue;
                }
            }
        }

		/// <summary>
		/// The grid edits the wrapped item itself, so changes made there go straight into the
		/// objects that FinalResult returns.
		/// </summary>
		private void lstControls_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (lstControls.SelectedIndex != -1)
			{
                ObjectHolder vHolder = (ObjectHolder)lstControls.Items[lstControls.SelectedIndex];
                propgrdModify.SelectedObject = vHolder.Value;
			}
            else propgrdModify.SelectedObject = null;
		}

        /// <summary>
        /// Enter and Escape close the dialog with OK or Cancel. Returning true marks the key as
        /// handled.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Return) 
            {
                this.DialogResult = DialogResult.OK;
                Close();
                return true; 
            }
            else if (keyData == Keys.Escape) 
            {
                this.DialogResult = DialogResult.Cancel;
                Close();
                return true; 
            }
            else return base.ProcessDialogKey(keyData);
        }

		/// <summary>
		/// A new item is created by its full type name through the type's assembly, so the type
		/// needs a public parameterless constructor. Any exception shows a message and the list is
		/// left unchanged.
		/// </summary>
		private void btnAddControl_Click(object sender, System.EventArgs e)
		{
            ObjectHolder vHolder = null;
			try
			{
				Assembly vAssembly = Assembly.GetAssembly(m_ObjectType);
                Object vCreatedObj = vAssembly.CreateInstance(m_ObjectType.ToString());
                String vNewName = "";
                do
                {
                    vNewName = GeneratorOfNames.GetNewName(m_UniqueProp.PrefixUsed);
                } while (m_ValuesNew[vNewName] != null);
                vHolder = new ObjectHolder(vCreatedObj, vNewName, ref m_UniqueProp);
                m_ValuesNew.Add(vHolder.Name, vHolder);
                if (m_UniqueProp.ValUnique)
                {
                    PropertyDescriptorCollection vProps = TypeDescriptor.GetProperties(vCreatedObj);
                    PropertyDescriptor vPropUni = vProps[m_UniqueProp.PropNameUnique];
                    if (vPropUni != null)
                    {
                        try
                        {
                            // With uniqueness on, the new item's key starts as its generated name
                            // and goes through the same 40-try collision loop as in the
                            // constructor.
                            object vValue = Convert.ChangeType(vNewName, vPropUni.PropertyType);
                            vPropUni.SetValue(vCreatedObj, vValue);
                            if (m_NewKeys[vValue.ToString()] != null)
                            {
                                int vCont = 40;
                                do
                                {
                                    vValue = Convert.ChangeType(GeneratorOfNames.GetNewName(m_UniqueProp.PrefixUsed), vPropUni.PropertyType);
                                    vCont--;
                                } while (((m_NewKeys[vValue.ToString()] != null) && (vCont != 0)));
                                vPropUni.SetValue(vCreatedObj, vValue);
                            }
                            m_NewKeys.Add(vValue.ToString(), vHolder.Value);
                        }
                        catch
                        {
                            m_UniqueProp.ForceValUnique = false;
                            m_NewKeys.Clear();
                        }
                    }
                    else
                    {
                        m_UniqueProp.ForceValUnique = false;
                        m_NewKeys.Clear();
                    }
                }
                else if (m_ObjectType == typeof(StringEx)) ((StringEx)vCreatedObj).Value = (m_BaseObjectType == typeof(string)) ? vNewName : "0";
                if (m_SetParent != null)
                {
                    if (m_SetParent.SetParent)
                    {
                        try
                        {
                            PropertyDescriptorCollection vPropDescriptors = TypeDescriptor.GetProperties(vCreatedObj);
                            PropertyDescriptor vPropPar = vPropDescriptors[m_SetParent.PropNameParent];
                            if (vPropPar != null) vPropPar.SetValue(vCreatedObj, m_Parent);
                        }
                        catch { }
                    }
                }
			}
			catch (Exception ex)
			{
                MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
			}
            // Items.Add returns the sorted position. Selecting it shows the new item in the grid.
            if (vHolder != null) lstControls.SelectedIndex = lstControls.Items.Add(vHolder);
		}

        /// <summary>
        /// After confirmation, the item is removed from the list, from m_ValuesNew and from the key
        /// table, so that its key value can be used again.
        /// </summary>
        private void btnRemoveControl_Click(object sender, System.EventArgs e)
        {
            int vIndx = lstControls.SelectedIndex;
            if (vIndx != -1)
            {
                if (MessageBox.Show(this, "Do you really want to delete the selected object?",
                    "Manager Report", MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
                    DialogResult.Yes)
                {
                    ObjectHolder vHolder = (ObjectHolder)lstControls.Items[vIndx];
                    lstControls.Items.RemoveAt(vIndx);
                    m_ValuesNew.Remove(vHolder.Name);
                    if (m_UniqueProp.ValUnique)
                    {
                        PropertyDescriptor vPropUni = TypeDescriptor.GetProperties(vHolder.Value)[m_UniqueProp.PropNameUnique];
                        if ((vPropUni != null) && (vPropUni.GetValue(vHolder.Value) != null))
                            m_NewKeys.Remove(vPropUni.GetValue(vHolder.Value).ToString());
                    }
                    if (lstControls.Items.Count != 0)
                    {
                        // The selection moves to the previous item. For example, removing index 2
                        // of 4 selects index 1, and removing index 0 selects the new first item.
                        if (vIndx != 0) lstControls.SelectedIndex = vIndx - 1;
                        else lstControls.SelectedIndex = 0;
                    }
                }
            }
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Reacts to every grid edit: it repairs number text, keeps unique keys distinct, and
        /// re-sorts the edited item.
        /// </summary>
        private void propgrdModify_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            String vOldKeyValue = "";
            String vNewKeyValue = "";
            // A null value counts as the empty key text.
            if (e.ChangedItem.Value != null) vNewKeyValue = e.ChangedItem.Value.ToString();
            if (e.OldValue != null) vOldKeyValue = e.OldValue.ToString();
            Object vObj = propgrdModify.SelectedObject;
            // the items of an int or double collection are edited as text: a text that is not a number becomes 0, as in an added item
            if ((m_BaseObjectType != null) && (m_BaseObjectType != typeof(string)))
            {
                try
                {
                    Convert.ChangeType(vNewKeyValue, m_BaseObjectType);
                }
                catch
                {
                    vNewKeyValue = "0";
                    ((StringEx)vObj).Value = vNewKeyValue;
                }
            }
            // Only an edit to the key property touches the key table.
            if (m_UniqueProp.ValUnique && (m_UniqueProp.PropNameUnique == e.ChangedItem.PropertyDescriptor.Name))
            {
                // The item's own old key is dropped first, so that setting the same value again is
                // not seen as a clash. Hashtable.Remove does nothing for a missing key.
                m_NewKeys.Remove(vOldKeyValue);
                // A value already owned by another item is rejected by restoring the old one. For
                // example, renaming B to A's key puts B's old key back.
                if (m_NewKeys[vNewKeyValue] != null)
                    vNewKeyValue = vOldKeyValue;
                PropertyDescriptorCollection vPropDescriptors = TypeDescriptor.GetProperties(vObj);
                PropertyDescriptor vPropUni = vPropDescriptors[m_UniqueProp.PropNameUnique];
                if (vPropUni != null)
                {
                    object vValue = Convert.ChangeType(vNewKeyValue, vPropUni.PropertyType);
                    vPropUni.SetValue(vObj, vValue);
                    m_NewKeys.Add(vValue.ToString(), vObj);
                }
            }
            // The item is removed and added again, so that the sorted list re-sorts it by its new
            // text and keeps it selected.
            int vIndx = lstControls.SelectedIndex;
            if (vIndx != -1)
            {
                object vSelObj = lstControls.Items[vIndx];
                lstControls.Items.RemoveAt(vIndx);
                lstControls.SelectedIndex = lstControls.Items.Add(vSelObj);
            }
		}
    }

    /// <summary>
    /// Pairs an item with the generated name it is stored under. Its ToString supplies the text
    /// shown in the list.
    /// </summary>
    internal class ObjectHolder
    {
        private Object m_Value;
        private String m_Name;
        private UniqueKeyAttribute m_Key;

        /// <summary>
        /// Only the reference is kept, so later ForceValUnique changes on that attribute object
        /// change this holder's text.
        /// </summary>
        public ObjectHolder(Object pValue, string pName, ref UniqueKeyAttribute pKey)
        {
            m_Value = pValue;
            m_Name = pName;
            m_Key = pKey;
        }

        public Object Value
        {
            get
            {
                return m_Value;
            }
            set 
            {
                m_Value = value;
            }
        }

        public String Name
        {
            get
            {
                return m_Name;
            }
            set 
            {
                m_Name = value;
            }
        }

        /// <summary>
        /// With uniqueness on, the text is the key property's value, "Empty" for null, or the
        /// item's own ToString when the property name is empty or the read fails. Without
        /// uniqueness, a name N and value V show as "N[V]".
        /// </summary>
        public override string ToString()
        {
            if (m_Key.ValUnique)
            {
                if (m_Value == null) return "Empty";
                if (m_Key.PropNameUnique.Length == 0) return m_Value.ToString();
                PropertyDescriptorCollection vProps = TypeDescriptor.GetProperties(m_Value);
                Object value = null;
                try
                {
                    // A missing property makes the indexer return null. The resulting exception is
                    // caught, and the code falls back to the item's ToString.
                    value = vProps[m_Key.PropNameUnique].GetValue(m_Value);
                    if (value == null) return "Empty";
                    return value.ToString();
                }
                catch
                {
                }
                return m_Value.ToString();
            }
            if (m_Value == null) return  m_Name + "[Empty]";
            return m_Name + "[" + m_Value.ToString() + "]";
        }
    }

    /// <summary>
    /// Every time a Type is used for a data collection (String[], int[] or double[])
    /// this decorator should put in the code.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class TypeCollectionAttribute : Attribute
    {
        /// <summary>
        /// The dialog reads TypeInstance as the element type to create and edit, and ParentObject
        /// as the value written into each item's parent property.
        /// </summary>
        private Type m_TypeInstance;
        private Object m_ParentObject;

        /// <summary>
        /// Constructor of type info.
        /// </summary>
        public TypeCollectionAttribute(Type pType)
        {
            m_TypeInstance = pType;
            // The parent starts as null and can only be set from inside this assembly.
            m_ParentObject = null;
        }

        /// <summary>
        /// Parent forms owner
        /// </summary>
        internal Object ParentObject
        {
            get
            {
                return m_ParentObject;
            }
            set
            {
                m_ParentObject = value;
            }
        }

        /// <summary>
        /// The type requested used for the generation of objects in the collection.
        /// </summary>
        public Type TypeInstance
        {
            get
            {
                return m_TypeInstance;
            }
        }
    }

    /// <summary>
    /// Configures key uniqueness: the property whose values must differ, the prefix given to the
    /// name generator, and whether uniqueness applies. The string constructors enable it only for a
    /// non-empty name, while the bool constructors leave the name empty.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class UniqueKeyAttribute : Attribute
    {
        private String m_PropNameUnique;
        private String m_PrefixUsed;
        private bool m_ValUnique;

        public UniqueKeyAttribute(bool pValUnique)
        {
            m_PropNameUnique = "";
            m_PrefixUsed = "Item";
            m_ValUnique = pValUnique;
        }

        public UniqueKeyAttribute(bool pValUnique, String pPrefixUsed)
        {
            m_PropNameUnique = "";
            m_PrefixUsed = pPrefixUsed;
            m_ValUnique = pValUnique;
        }

        public UniqueKeyAttribute(String pPropNameUnique)
        {
            if (pPropNameUnique == null) pPropNameUnique = "";
            m_PropNameUnique = pPropNameUnique;
            m_PrefixUsed = "Item";
            m_ValUnique = m_PropNameUnique.Length != 0;
        }

        public UniqueKeyAttribute(String pPropNameUnique, String pPrefixUsed)
        {
            if (pPropNameUnique == null) pPropNameUnique = "";
            m_PropNameUnique = pPropNameUnique;
            m_PrefixUsed = pPrefixUsed;
            m_ValUnique = m_PropNameUnique.Length != 0;
        }

        public String PropNameUnique
        {
            get
            {
                return m_PropNameUnique;
            }
        }

        public String PrefixUsed
        {
            get
            {
                return m_PrefixUsed;
            }
        }

        public bool ValUnique
        {
            get
            {
                return m_ValUnique;
            }
        }

        /// <summary>
        /// Write-only, so that the editor can switch uniqueness off at run time on this same
        /// object.
        /// </summary>
        internal bool ForceValUnique
        {
            set
            {
                m_ValUnique = value;
            }
        }
    }

    /// <summary>
    /// Names the property that receives the dialog's parent object. By default this is "Parent" and
    /// the setting is enabled.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class SetParentAttribute : Attribute
    {
        private String m_PropNameParent;
        private bool m_SetParent;

        public SetParentAttribute()
        {
            m_PropNameParent = "Parent";
            m_SetParent = true;
        }

        public SetParentAttribute(bool pSetParent)
        {
            m_PropNameParent = "Parent";
            m_SetParent = pSetParent;
        }

        public SetParentAttribute(String pPropNameParent, bool pSetParent)
        {
            m_PropNameParent = pPropNameParent;
            // A null or empty name always disables setting the parent, whatever flag is passed.
            if ((m_PropNameParent == null) || (m_PropNameParent.Length == 0)) m_SetParent = false;
            else m_SetParent = pSetParent;
        }

        public String PropNameParent
        {
            get
            {
                return m_PropNameParent;
            }
        }

        public bool SetParent
        {
            get
            {
                return m_SetParent;
            }
        }
    }

	/// <summary>
	/// Carries a resource DLL file name and a location string. Nothing in this file reads them.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class LocationAttribute : Attribute
	{		
		private readonly string m_Location;
        private readonly string m_DLLResource;

        /// <summary>
        /// Specifies the resource location for images.
        /// </summary>
        public LocationAttribute()
        {
            m_Location = "FendevanResources.Resource_Utils";
            m_DLLResource = "FendevanResources.dll";
        }

        /// <summary>
        /// Specifies the resource location for images.
        /// </summary>
        /// <param name="pDLLResFile">DLL File resource localtion</param>
        /// <param name="pLocation">Subdirectory location</param>
		public LocationAttribute(string pDLLResFile, string pLocation)
		{
			m_Location = pLocation;
			m_DLLResource = pDLLResFile;
		}

		/// <summary>
		/// Subdirectory of images
		/// </summary>
		public string Location 
		{
			get 
			{
				return m_Location;
			}
		}	

        /// <summary>
        /// DLL resource name
        /// </summary>
        public string DLLResource
        {
            get
            {
                return m_DLLResource;
            }
        }	
	}
}
