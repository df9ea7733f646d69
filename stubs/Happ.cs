// Stand-in for the host's data tree (not the host's code): the node interfaces that the converters
// call, one in-memory node class that implements them, and a loader for a flowsheet or model
// library kept as XML (<node name="" value="" unitrow="" unitcol="">, nested).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace AspenTech.AspenPlus.Happ
{
    /// <summary>A node of the tree: a block, a folder, a variable, a port, a row.</summary>
    public interface IHNode
    {
        /// <summary>The node at a relative path of names split on '/', where ".." is the parent; null where a step is missing.</summary>
        IHNode FindNode(string path);
        IHNodeCol Elements { get; }
        object Value { get; set; }
        object get_Value(object force = null);
        void set_Value(object force, object value);
        /// <summary>The node's name.</summary>
        string this[object force] { get; }
        /// <summary>Attribute 2 is the unit row, 3 the unit column.</summary>
        object get_AttributeValue(int attribute, object force = null);
        void SetValueAndUnit(object value, int unitCol, object force = null);
    }

    /// <summary>A node's elements: its children in order, labelled by their names.</summary>
    public interface IHNodeCol
    {
        int Count { get; }
        string get_Label(int dimension, int location, object force = null);
        IHNode this[object location, object location2 = null, object location3 = null, object location4 = null, object location5 = null] { get; }
        void Add(string label, object location2 = null, object location3 = null, object location4 = null, object location5 = null);
        void InsertRow(int dimension, int location);
    }

    public class HNode : IHNode, IHNodeCol
    {
        public const int UnitRow = 2;
        public const int UnitCol = 3;

        public string Name;
        public HNode Parent;
        public readonly List<HNode> Children = new List<HNode>();
        public readonly Dictionary<int, object> Attributes = new Dictionary<int, object>();

        public HNode(string name, object value = null)
        {
            Name = name;
            Value = value;
        }

        public object Value { get; set; }

        public HNode Child(string name)
        {
            return Children.Find(c => c.Name == name);
        }

        public HNode Append(HNode child)
        {
            child.Parent = this;
            Children.Add(child);
            return child;
        }

        public IHNode FindNode(string path)
        {
            HNode node = this;
            foreach (string step in path.Split('/'))
            {
                node = step == ".." ? node.Parent : node.Child(step);
                if (node == null)
                    return null;
            }
            return node;
        }

        public IHNodeCol Elements
        {
            get { return this; }
        }

        public object get_Value(object force = null)
        {
            return Value;
        }

        public void set_Value(object force, object value)
        {
            Value = value;
        }

        public string this[object force]
        {
            get { return Name; }
        }

        public object get_AttributeValue(int attribute, object force = null)
        {
            object value;
            return Attributes.TryGetValue(attribute, out value) ? value : null;
        }

        public void SetValueAndUnit(object value, int unitCol, object force = null)
        {
            Value = value;
            Attributes[UnitCol] = unitCol;
        }

        public int Count
        {
            get { return Children.Count; }
        }

        public string get_Label(int dimension, int location, object force = null)
        {
            return Children[location].Name;
        }

        IHNode IHNodeCol.this[object location, object location2, object location3, object location4, object location5]
        {
            get { return Children[Convert.ToInt32(location)]; }
        }

        public void Add(string label, object location2 = null, object location3 = null, object location4 = null, object location5 = null)
        {
            Append(new HNode(label));
        }

        public void InsertRow(int dimension, int location)
        {
            Children.Insert(location, new HNode("") { Parent = this });
        }

        /// <summary>A deep copy under another name, with no parent.</summary>
        public HNode Copy(string name)
        {
            HNode copy = new HNode(name, Value);
            foreach (var attribute in Attributes)
                copy.Attributes.Add(attribute.Key, attribute.Value);
            foreach (HNode child in Children)
                copy.Append(child.Copy(child.Name));
            return copy;
        }

        /// <summary>Puts a copy of model in this node's place, under this node's name, and gives the copy.</summary>
        public HNode ReplaceBy(HNode model)
        {
            HNode copy = model.Copy(Name);
            copy.Parent = Parent;
            Parent.Children[Parent.Children.IndexOf(this)] = copy;
            return copy;
        }

        public static HNode Load(string file)
        {
            return Read(XElement.Load(file));
        }

        private static HNode Read(XElement element)
        {
            HNode node = new HNode((string)element.Attribute("name"), ReadValue((string)element.Attribute("value")));
            if (element.Attribute("unitrow") != null)
                node.Attributes[UnitRow] = (int)element.Attribute("unitrow");
            if (element.Attribute("unitcol") != null)
                node.Attributes[UnitCol] = (int)element.Attribute("unitcol");
            foreach (XElement child in element.Elements("node"))
                node.Append(Read(child));
            return node;
        }

        /// <summary>A value that parses as a number is held as a double.</summary>
        private static object ReadValue(string text)
        {
            double number;
            if (text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return number;
            return text;
        }
    }
}
