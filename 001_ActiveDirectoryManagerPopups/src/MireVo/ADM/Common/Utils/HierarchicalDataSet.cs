/*
 * Exposes the first table of a DataSet to ASP.NET hierarchical controls such as a TreeView through
 * IHierarchicalDataSource. GetHierarchicalView returns a View, and its Select asks the source for
 * the children of the view path, or for the roots when the path is empty. Each matching row is
 * wrapped in a Node. A Node's GetChildren calls the same Children method with the node's own id as
 * the path, so the tree is built level by level, on demand. Nodes are recreated on every call and
 * hold only the row and the source. The table is read live, so row changes appear on the next
 * enumeration.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web.UI;

namespace MireVo.ADM.Common.Utils
{
    /// <summary>
    /// The rows of a DataSet's first table as a tree, for a TreeView: a row's parent is the row
    /// whose idColumn equals its parentColumn; the roots are the rows without a parent value.
    /// Deleted rows are left out. A node's fields are the row's columns (by name, for the
    /// TreeNodeBindings).
    /// </summary>
    public class HierarchicalDataSet : IHierarchicalDataSource
    {
        /// <summary>
        /// The table is taken once, in the constructor; replacing the DataSet's first table later
        /// does not affect this source.
        /// </summary>
        private readonly DataTable table;
        private readonly string idColumn;
        private readonly string parentColumn;

        public HierarchicalDataSet(DataSet dataSet, string idColumn, string parentColumn)
        {
            // Tables[0] throws when the DataSet has no tables, so the source cannot be built from
            // an empty DataSet.
            table = dataSet.Tables[0];
            this.idColumn = idColumn;
            this.parentColumn = parentColumn;
        }

        /// <summary>
        /// Handlers are accepted and dropped, so no change is ever signalled; a bound control sees
        /// table changes only when it rebinds.
        /// </summary>
        public event EventHandler DataSourceChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Each call gets a new View that carries the path unchanged; the View keeps no state
        /// beyond it.
        /// </summary>
        public HierarchicalDataSourceView GetHierarchicalView(string viewPath)
        {
            return new View(this, viewPath);
        }

        /// <summary>
        /// The nodes whose parent value is parentId; the roots when parentId is null.
        /// </summary>
        private IHierarchicalEnumerable Children(string parentId)
        {
            // Rows are filtered by state before their fields are read, because reading a field of
            // a deleted row throws. Parent and id are both compared as strings: a node with id 7
            // has Path "7", and its children are the rows whose parent column converts to "7",
            // whatever the column types. ToList fixes the matches at call time, so the Nodes list
            // is a snapshot.
            return new Nodes(table.Rows.Cast<DataRow>()
                .Where(row => row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
                .Where(row => parentId == null ? row[parentColumn] == DBNull.Value : Convert.ToString(row[parentColumn]) == parentId)
                .Select(row => (object)new Node(this, row)).ToList());
        }

        /// <summary>
        /// The view path is read as a parent id in string form.
        /// </summary>
        private class View : HierarchicalDataSourceView
        {
            private readonly HierarchicalDataSet source;
            private readonly string viewPath;

            public View(HierarchicalDataSet source, string viewPath)
            {
                this.source = source;
                this.viewPath = viewPath;
            }

            public override IHierarchicalEnumerable Select()
            {
                // A null or empty path selects the roots; any other path, such as "12", selects
                // the rows whose parent column converts to "12".
                return source.Children(string.IsNullOrEmpty(viewPath) ? null : viewPath);
            }
        }

        /// <summary>
        /// Holds only Node objects, since Children puts nothing else in it; GetHierarchyData relies
        /// on this and just casts the item.
        /// </summary>
        private class Nodes : ArrayList, IHierarchicalEnumerable
        {
            public Nodes(ICollection nodes) : base(nodes)
            {
            }

            public IHierarchyData GetHierarchyData(object enumeratedItem)
            {
                return (IHierarchyData)enumeratedItem;
            }
        }

        /// <summary>
        /// One row as a tree node. Its type descriptor gives the row's columns as properties of the
        /// node itself, the object a TreeView reads its bindings' fields from.
        /// </summary>
        private class Node : IHierarchyData, ICustomTypeDescriptor
        {
            private readonly HierarchicalDataSet source;

            public Node(HierarchicalDataSet source, DataRow row)
            {
                this.source = source;
                Row = row;
            }

            /// <summary>
            /// The wrapped row; Item returns it, so code that reads a node's data item gets the
            /// DataRow itself.
            /// </summary>
            public DataRow Row { get; private set; }

            public bool HasChildren
            {
                // Runs the full children query for this node and checks for a first result, so
                // each call scans the whole table.
                get { return GetChildren().GetEnumerator().MoveNext(); }
            }

            public object Item
            {
                get { return Row; }
            }

            public string Path
            {
                // The row's id as a string. It is both the node's path and the parent value its
                // children must match, because GetChildren passes it to Children.
                get { return Convert.ToString(Row[source.idColumn]); }
            }

            public string Type
            {
                // Every node has the same table name as its type, so one TreeNodeBinding with that
                // DataMember matches all nodes.
                get { return Row.Table.TableName; }
            }

            public IHierarchicalEnumerable GetChildren()
            {
                return source.Children(Path);
            }

            public IHierarchyData GetParent()
            {
                // A null parent value makes the node a root, so the method returns null. Otherwise
                // it scans for the first non-deleted row whose id string equals this row's parent
                // value string. When ids repeat, the first match in table order wins; when no row
                // matches, the result is also null.
                DataRow parent = Row[source.parentColumn] == DBNull.Value ? null
                    : source.table.Rows.Cast<DataRow>().FirstOrDefault(row => row.RowState != DataRowState.Deleted && Convert.ToString(row[source.idColumn]) == Convert.ToString(Row[source.parentColumn]));
                return parent == null ? null : new Node(source, parent);
            }

            public override string ToString()
            {
                return Path;
            }

            public PropertyDescriptorCollection GetProperties()
            {
                // Builds one read-only ColumnProperty per column, in column order, on every call;
                // this is how column names become fields of the node.
                return new PropertyDescriptorCollection(Row.Table.Columns.Cast<DataColumn>().Select(column => (PropertyDescriptor)new ColumnProperty(column)).ToArray());
            }

            public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
            {
                // The attribute filter is ignored, so every column is always returned.
                return GetProperties();
            }

            public System.ComponentModel.AttributeCollection GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }

            public string GetClassName() { return TypeDescriptor.GetClassName(this, true); }

            public string GetComponentName() { return TypeDescriptor.GetComponentName(this, true); }

            public TypeConverter GetConverter() { return TypeDescriptor.GetConverter(this, true); }

            public EventDescriptor GetDefaultEvent() { return TypeDescriptor.GetDefaultEvent(this, true); }

            /// <summary>
            /// There is no default property, so a consumer must name the column it wants.
            /// </summary>
            public PropertyDescriptor GetDefaultProperty() { return null; }

            public object GetEditor(Type editorBaseType) { return TypeDescriptor.GetEditor(this, editorBaseType, true); }

            public EventDescriptorCollection GetEvents() { return TypeDescriptor.GetEvents(this, true); }

            public EventDescriptorCollection GetEvents(Attribute[] attributes) { return TypeDescriptor.GetEvents(this, attributes, true); }

            /// <summary>
            /// Returns the node itself as the owner, so ColumnProperty.GetValue is handed a Node
            /// and can cast it.
            /// </summary>
            public object GetPropertyOwner(PropertyDescriptor pd) { return this; }
        }

        /// <summary>
        /// A column of a node's row, read-only.
        /// </summary>
        private class ColumnProperty : PropertyDescriptor
        {
            private readonly DataColumn column;

            /// <summary>
            /// The property takes the column's name, so a binding's field name must equal a column
            /// name. No attributes are attached.
            /// </summary>
            public ColumnProperty(DataColumn column) : base(column.ColumnName, null)
            {
                this.column = column;
            }

            public override Type ComponentType
            {
                get { return typeof(Node); }
            }

            public override bool IsReadOnly
            {
                get { return true; }
            }

            public override Type PropertyType
            {
                // Values come back as the row stores them, typed like the column, and DBNull.Value
                // for null cells.
                get { return column.DataType; }
            }

            public override object GetValue(object component)
            {
                // Reads the row's current value; a component that is not a Node makes the cast
                // throw InvalidCastException.
                return ((Node)component).Row[column];
            }

            public override bool CanResetValue(object component) { return false; }

            /// <summary>
            /// Writes and resets always throw, matching IsReadOnly being true and CanResetValue
            /// being false.
            /// </summary>
            public override void ResetValue(object component) { throw new NotSupportedException(); }

            public override void SetValue(object component, object value) { throw new NotSupportedException(); }

            public override bool ShouldSerializeValue(object component) { return false; }
        }
    }
}
