/*
 * Object model of the driver description written by XmlSerializer. A Config root holds system
 * captions and flat lists of methods, categories and elements; elements nest recursively and carry
 * properties that have a value type. Fields marked XmlAttribute become XML attributes, and lists
 * marked XmlElement become repeated elements with no wrapping list element. The parameterless
 * constructors are there because XmlSerializer requires a public one.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dalmemex.OPC.Configurator.OPC
{
    /// <summary>
    /// Описание протокольного драйвера для OPC-сервера; сохраняется XmlSerializer.
    /// </summary>
    public class Config
    {
        public ConfigSystem System { get; set; } = new ConfigSystem();

        /// <summary>
        /// Each method is written as its own Method element directly under the root.
        /// </summary>
        [XmlElement("Method")]
        public List<Method> Method { get; set; } = new List<Method>();

        [XmlElement("Category")]
        public List<Category> Category { get; set; } = new List<Category>();

        [XmlElement("Element")]
        public List<Element> Element { get; set; } = new List<Element>();
    }

    public class ConfigSystem
    {
        public string AboutDialog { get; set; }

        public string DriverDisplayName { get; set; }
    }

    /// <summary> Метод драйвера, доступный из сервера. </summary>
    public class Method
    {
        [XmlAttribute] public string name;
        [XmlAttribute] public string displayName;
        [XmlAttribute] public string description;
    }

    /// <summary> Категория элементов дерева и допустимые в ней дочерние категории. </summary>
    public class Category
    {
        [XmlAttribute] public string name;
        [XmlAttribute] public string displayName;

        [XmlElement("ChildCategory")]
        public List<CategoryChildCategory> ChildCategory { get; set; } = new List<CategoryChildCategory>();

        public Category()
        {
        }

        /// <summary>
        /// Convenience constructor for building the description in code; it leaves ChildCategory
        /// empty.
        /// </summary>
        public Category(string name, string displayName)
        {
            this.name = name;
            this.displayName = displayName;
        }
    }

    public class CategoryChildCategory
    {
        [XmlAttribute] public string name;

        public CategoryChildCategory()
        {
        }

        public CategoryChildCategory(string name)
        {
            this.name = name;
        }
    }

    /// <summary> Элемент дерева: группа или переменная. </summary>
    public class Element
    {
        [XmlAttribute] public string category;
        [XmlAttribute] public string kind;
        [XmlAttribute] public string displayName;
        /// <summary>
        /// Bool attributes are written as true or false.
        /// </summary>
        [XmlAttribute] public bool isArchive;

        [XmlElement("Property")]
        public List<Property> Property { get; set; } = new List<Property>();

        /// <summary>
        /// Children are written as nested Element tags, so the property name Element1 never appears
        /// in the XML.
        /// </summary>
        [XmlElement("Element")]
        public List<Element> Element1 { get; set; } = new List<Element>();
    }

    /// <summary> Свойство элемента. </summary>
    public class Property
    {
        [XmlAttribute] public string name;
        [XmlAttribute] public string displayName;
        [XmlAttribute] public string description;
        [XmlAttribute] public string defaultValue;
        [XmlAttribute] public bool isReadOnly;
        [XmlAttribute] public bool isRuntime;
        [XmlAttribute] public bool isVisible;
        /// <summary>
        /// Enum attributes are written by member name, for example IsWriteable.
        /// </summary>
        [XmlAttribute] public PropertyStandartKind standartKind;

        /// <summary>
        /// This Type is the class declared below, not System.Type. With no XmlAttribute, it is
        /// written as a child Type element that carries its valueType attribute.
        /// </summary>
        public Type Type { get; set; }
    }

    public class Type
    {
        [XmlAttribute] public TypeValueType valueType;

        public Type()
        {
        }

        public Type(TypeValueType valueType)
        {
            this.valueType = valueType;
        }
    }

    public enum TypeValueType
    {
        boolean,
        /// <summary>
        /// The @ makes the keyword usable as a member name; the XML value is string.
        /// </summary>
        @string,
        uint16
    }

    public enum PropertyStandartKind
    {
        None,
        Description,
        IsWriteable,
        ValueType
    }
}
