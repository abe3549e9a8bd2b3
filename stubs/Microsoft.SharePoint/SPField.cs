// Stand-in for SharePoint's fields (see the README): only the members that this project and its example
// call. A field keeps its settings in one bag; its collection stores a copy of that bag by internal name.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint
{
    public enum SPAddFieldOptions { Default }

    public class SPFieldValidationException : Exception
    {
        public SPFieldValidationException(string message) : base(message) { }
    }

    public class SPField
    {
        internal readonly Dictionary<string, object> Bag;
        private readonly SPFieldCollection fields;

        // Reads what the collection stored under this name.
        public SPField(SPFieldCollection fields, string fieldName)
        {
            this.fields = fields;
            Bag = new Dictionary<string, object>(fields.Stored[fieldName]);
        }
        // A new field, not in the collection until it is added.
        public SPField(SPFieldCollection fields, string typeName, string displayName)
        {
            this.fields = fields;
            Bag = new Dictionary<string, object> { { "Class", GetType() }, { "TypeName", typeName }, { "InternalName", displayName } };
        }
        protected object Get(string key)
        {
            object value;
            Bag.TryGetValue(key, out value);
            return value;
        }
        public string InternalName { get { return (string)Bag["InternalName"]; } }
        public bool Required { get { return Get("Required") as bool? ?? false; } set { Bag["Required"] = value; } }
        public object GetCustomProperty(string propertyName) { return Get("#" + propertyName); }
        public void SetCustomProperty(string propertyName, object propertyValue) { Bag["#" + propertyName] = propertyValue; }
        public virtual void Update() { fields.Stored[InternalName] = new Dictionary<string, object>(Bag); }
        public virtual void OnAdded(SPAddFieldOptions op) { }
        public virtual string GetValidatedString(object value) { return value == null ? null : value.ToString(); }
        public virtual BaseFieldControl FieldRenderingControl { get { return null; } }
    }

    public class SPFieldLookup : SPField
    {
        public SPFieldLookup(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }
        public SPFieldLookup(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }
        public string LookupList { get { return (string)Get("LookupList"); } set { Bag["LookupList"] = value; } }
        public Guid LookupWebId { get { return (Guid)Get("LookupWebId"); } set { Bag["LookupWebId"] = value; } }
        public string LookupField { get { return (string)Get("LookupField"); } set { Bag["LookupField"] = value; } }
    }

    public class SPFieldCollection : IEnumerable
    {
        internal readonly Dictionary<string, Dictionary<string, object>> Stored = new Dictionary<string, Dictionary<string, object>>();

        // Each call builds a new instance of the field's own class from what is stored.
        public SPField this[string strDisplayName]
        {
            get { return (SPField)Activator.CreateInstance((Type)Stored[strDisplayName]["Class"], this, strDisplayName); }
        }
        public string Add(SPField field)
        {
            Stored[field.InternalName] = new Dictionary<string, object>(field.Bag);
            field.OnAdded(SPAddFieldOptions.Default);
            return field.InternalName;
        }
        public IEnumerator GetEnumerator()
        {
            foreach (string name in new List<string>(Stored.Keys))
                yield return this[name];
        }
    }

    // A lookup value is kept as "id;#title"; a bare id has no title.
    public class SPFieldLookupValue
    {
        public SPFieldLookupValue(string fieldValue)
        {
            int separator = fieldValue.IndexOf(";#");
            LookupId = int.Parse(separator < 0 ? fieldValue : fieldValue.Substring(0, separator));
            LookupValue = separator < 0 ? null : fieldValue.Substring(separator + 2);
        }
        public int LookupId { get; private set; }
        public string LookupValue { get; private set; }
        public override string ToString() { return LookupId + ";#" + LookupValue; }
    }
}
