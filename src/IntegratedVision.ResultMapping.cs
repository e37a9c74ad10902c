/*
 * Defines an XML model that maps vision results to components. A ResultMapping holds item types,
 * each item type holds components, and each component holds typed values. XmlSerializer turns the
 * tree to and from a string using the RAPID ISO Latin-1 encoding. Tag collection walks the same
 * tree from top to bottom and merges the results. Static helpers on Component read per-name
 * display text, default patterns and data types from arrays indexed by the ordinal of the Names
 * enum.
 */
using ABB.Robotics.RobotStudio.Environment;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System;

namespace IntegratedVision {
    
    
    public partial class Component {
        
        /// <summary>
        /// The member order is load-bearing. NameToString, GetDefaultResultPattern and GetDataType
        /// index their arrays by (int)name, so adding or reordering members requires the same
        /// change in all three arrays. In XML the members appear as the CT_ names.
        /// </summary>
        public enum Names {
            
            [System.Xml.Serialization.XmlEnumAttribute("CT_X")]
            X,
            
            [System.Xml.Serialization.XmlEnumAttribute("CT_Y")]
            Y,
            
            [System.Xml.Serialization.XmlEnumAttribute("CT_Az")]
            Az,
            
            [System.Xml.Serialization.XmlEnumAttribute("CT_N1")]
            N1,
            
            [System.Xml.Serialization.XmlEnumAttribute("CT_N2")]
            N2,
            
            [System.Xml.Serialization.XmlEnumAttribute("CT_N3")]
            N3,
            
            [System.Xml.Serialization.XmlEnumAttribute("CT_N4")]
            N4,
            
            [System.Xml.Serialization.XmlEnumAttribute("CT_N5")]
            N5,
            
            [System.Xml.Serialization.XmlEnumAttribute("CT_S1")]
            S1,
            
            [System.Xml.Serialization.XmlEnumAttribute("CT_S2")]
            S2,
        }
        
        /// <summary>
        /// The ordinal indexes the defaults array in GetDefaultValue, so Num must stay 0 and String
        /// must stay 1.
        /// </summary>
        public enum DataTypes {
            
            Num,
            
            String,
        }
    }
    
    [System.Xml.Serialization.XmlRootAttribute()]
    public partial class ResultMapping {
        
        /// <summary>
        /// Both constructors set this to VERSION. XmlSerializer uses the parameterless constructor,
        /// so a document without the attribute also reads back as 1.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("version")]
        public int Version { get; set; }
        
        /// <summary>
        /// Serialize recomputes this from ItemTypes. Deserialize takes it as written and does not
        /// check it against the list.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("itemTypeCount")]
        public int ItemTypeCount { get; set; }
        
        [System.Xml.Serialization.XmlArrayAttribute()]
        public List<ItemType> ItemTypes { get; set; }
    }
    
    public partial class ItemType {
        
        [System.Xml.Serialization.XmlAttributeAttribute("name")]
        public string Name { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("resultsPerComponent")]
        public int ResultsPerComponent { get; set; }
        
        /// <summary>
        /// Only the three-argument constructor sets this. Unlike ItemTypeCount, Serialize does not
        /// recompute it.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("componentCount")]
        public int ComponentCount { get; set; }
        
        [System.Xml.Serialization.XmlArrayAttribute()]
        public List<Component> Components { get; set; }
    }
    
    public partial class Value {
        
        /// <summary>
        /// Only Tag values contribute to GetTags. Constant and ConstantTag values are ignored
        /// there.
        /// </summary>
        public enum Types {
            
            [System.Xml.Serialization.XmlEnumAttribute("constant")]
            Constant,
            
            [System.Xml.Serialization.XmlEnumAttribute("constantTag")]
            ConstantTag,
            
            [System.Xml.Serialization.XmlEnumAttribute("tag")]
            Tag,
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("type")]
        public Types Type { get; set; }
        
        /// <summary>
        /// Stored as the element's text content rather than as an attribute.
        /// </summary>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Text { get; set; }
    }
    
    public partial class Component {
        
        [System.Xml.Serialization.XmlAttributeAttribute("name")]
        public Names Name { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("repeatValue")]
        public bool RepeatValue { get; set; }
        
        [System.Xml.Serialization.XmlArrayAttribute()]
        public List<Value> Values { get; set; }
    }
    
    public partial class ResultMapping {
        
        public const int VERSION = 1;
        public ResultMapping() {
            Version = VERSION;
        }
        
        /// <summary>
        /// itemTypes must not be null, and the count is taken once at construction.
        /// </summary>
        public ResultMapping(List<ItemType> itemTypes) {
            Version = VERSION;
            ItemTypes = itemTypes;
            ItemTypeCount = itemTypes.Count;
        }
        
        /// <summary>
        /// The count is refreshed first so the written attribute matches the list. GetBuffer
        /// returns the whole internal buffer, which can be longer than the data, so decoding is
        /// limited to stream.Length. Deserialize uses the same encoding to turn the string back
        /// into bytes.
        /// </summary>
        public string Serialize() {
            ItemTypeCount = ItemTypes.Count;
            XmlSerializer serializer = new XmlSerializer(this.GetType());
            MemoryStream stream = new MemoryStream();
            serializer.Serialize(stream, this);
            return RobotStudio.Services.Rapid.Language.RapidLanguageUtils.IsoLatin1Encoding.GetString(stream.GetBuffer(), 0, (int)stream.Length);
        }
        
        public static ResultMapping Deserialize(string xml) {
            XmlSerializer serializer = new XmlSerializer(typeof(ResultMapping));
            MemoryStream stream = new MemoryStream(RobotStudio.Services.Rapid.Language.RapidLanguageUtils.IsoLatin1Encoding.GetBytes(xml));
            return (ResultMapping)serializer.Deserialize(stream);
        }
        
        /// <summary>
        /// Union yields distinct items in first-seen order, so each Tag text appears once, ordered
        /// by first appearance. For example, tags [a, b] then [b, c] give [a, b, c]. A null
        /// ItemTypes list throws.
        /// </summary>
        public List<string> GetTags() {
            IEnumerable<string> tags = new List<string>();
            foreach (ItemType item_type in ItemTypes) {
                tags = tags.Union(item_type.GetTags());
            }
            return tags.Distinct().ToList();
        }
    }
    
    public partial class ItemType {
        
        /// <summary>
        /// Parameterless constructors here and on Component and Value are required by
        /// XmlSerializer.
        /// </summary>
        public ItemType() {
        }
        
        public ItemType(string name, int resultsPerComponent, List<Component> components) {
            Name = name;
            ResultsPerComponent = resultsPerComponent;
            Components = components;
            ComponentCount = components.Count;
        }
        
        public List<string> GetTags() {
            IEnumerable<string> tags = new List<string>();
            foreach (Component component in Components) {
                tags = tags.Union(component.GetTags());
            }
            return tags.Distinct().ToList();
        }
    }
    
    public partial class Component {
        
        public Component() {
        }
        
        public Component(Names name, bool repeatValue, List<Value> values) {
            Name = name;
            RepeatValue = repeatValue;
            Values = values;
        }
        
        /// <summary>
        /// Returns values[(int)name] only when name is a defined Names member. A cast such as
        /// (Names)42 gets null_value instead. Each array must have one entry per member in enum
        /// order, otherwise indexing throws.
        /// </summary>
        private static T LookupName<T>(Names name, T[] values, T null_value) {
            T value = null_value;
            if (Enum.GetValues(typeof(Names)).Cast<Names>().Contains(name)) {
                value = values[(int)(name)];
            }
            return value;
        }
        
        /// <summary>
        /// For example, Names.Az has index 2 and gives "Rotation z".
        /// </summary>
        public static string NameToString(Names name) {
            string[] names = {
                    "Position x",
                    "Position y",
                    "Rotation z",
                    "Value 1",
                    "Value 2",
                    "Value 3",
                    "Value 4",
                    "Value 5",
                    "String 1",
                    "String 2"};
            return LookupName(name, names, null);
        }
        
        /// <summary>
        /// Only X, Y, Az and N1 have default patterns. The other members get null, which is the
        /// same result as an undefined name.
        /// </summary>
        public static string GetDefaultResultPattern(Names name) {
            string[] result_patterns = {
                    ".X",
                    ".Y",
                    ".Angle",
                    ".Score",
                    null,
                    null,
                    null,
                    null,
                    null,
                    null};
            return LookupName(name, result_patterns, null);
        }
        
        /// <summary>
        /// The -1 cast marks an undefined name. GetDefaultValue returns null for it because its
        /// range check fails.
        /// </summary>
        public static DataTypes GetDataType(Names name) {
            DataTypes[] data_types = {
                    DataTypes.Num,
                    DataTypes.Num,
                    DataTypes.Num,
                    DataTypes.Num,
                    DataTypes.Num,
                    DataTypes.Num,
                    DataTypes.Num,
                    DataTypes.Num,
                    DataTypes.String,
                    DataTypes.String};
            return LookupName(name, data_types, (DataTypes)(-1));
        }
        
        /// <summary>
        /// Gives "num" or "string".
        /// </summary>
        public static string DataTypeToString(DataTypes dataType) {
            return dataType.ToString().ToLower();
        }
        
        /// <summary>
        /// Num gives a boxed 0.0 and String gives "". Any other ordinal, including the -1 from
        /// GetDataType, gives null.
        /// </summary>
        public static object GetDefaultValue(DataTypes dataType) {
            object[] default_values = {
                    0.0,
                    ""};
            object default_value = null;
            int dataTypeIndex = (int)dataType;
            if (dataTypeIndex >= 0 && dataTypeIndex < default_values.Length) {
                default_value = default_values[dataTypeIndex];
            }
            return default_value;
        }
        
        /// <summary>
        /// A null Values list throws. A Tag value with null Text is kept as a null entry.
        /// </summary>
        public List<string> GetTags() {
            return this.Values.Where((Value x) => x.Type == Value.Types.Tag).Select((Value x) => x.Text).Distinct().ToList();
        }
    }
    
    public partial class Value {
        
        public Value(Types type, string text) {
            Type = type;
            Text = text;
        }
        
        public Value() {
        }
    }
}
