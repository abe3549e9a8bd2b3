/*
 * Adds two unsigned settings to a lookup column: Prefix, the minimum number of typed characters
 * before a search, and ItemLimit, the maximum number of suggestions. Both are stored as custom
 * field properties. The constructors load them, the editor may stage new values in static
 * per-context dictionaries, and the getters prefer a staged value over the instance one. Update
 * saves whichever value wins, saves the field and drops the staged entries. OnAdded calls Update,
 * so a newly added field stores them at once, and the field renders with the AJAX field control.
 */
using System.Collections.Concurrent;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace CustomLookupFieldWithAJAX
{
    public class CustomLookup : SPFieldLookup
    {
        private uint _ItemLimit = 0;
        private uint _Prefix = 0;     
        /// <summary>
        /// Shared by all instances and threads and keyed by ContextId, so a value staged through
        /// one object is read by any instance that computes the same key.
        /// </summary>
        private static ConcurrentDictionary<int, uint> ItemLimitProp = new ConcurrentDictionary<int, uint>();
        private static ConcurrentDictionary<int, uint> PrefixProp = new ConcurrentDictionary<int, uint>();
        /*
         * Constructors
         */
        public CustomLookup(SPFieldCollection fields, string fieldName) : base(fields, fieldName) 
        {
            Init();
        }
        public CustomLookup(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) 
        {
            Init();
        }
        /*
         * Properties
         */
        public uint Prefix
        {
            get
            {
                // A staged value for the current context overrides the instance value. With
                // _Prefix 1 and a staged 3, Prefix reads 3 until Update removes the entry. The
                // setter writes only the instance value, so it cannot replace a staged one.
                return (PrefixProp.ContainsKey(ContextId)) ? PrefixProp[ContextId] : _Prefix;
            }
            set
            {
                _Prefix = value;
            }
        }
        public uint ItemLimit
        {
            get
            {
                return (ItemLimitProp.ContainsKey(ContextId)) ? ItemLimitProp[ContextId] : _ItemLimit;
            }
            set
            {
                _ItemLimit = value;
            }
        }
        /*
         * Persist Field Properties
         */ 
        public override void Update()
        {
            // These reads go through the getters, so staged values are the ones saved. The entries
            // are removed only after base.Update returns and stay in place if it throws.
            SetCustomProperty("Prefix", Prefix);
            SetCustomProperty("ItemLimit", ItemLimit);
            base.Update();
            ItemLimitProp.TryRemove(ContextId, out _);
            PrefixProp.TryRemove(ContextId, out _);
        }
        /*
         * Init Properties
         */ 
        private void Init()
        {
            // A missing property falls back to 10 suggestions and a one-character prefix; a stored
            // property is unboxed straight to uint.
            if (GetCustomProperty("ItemLimit") != null)
            {
                ItemLimit = (uint)GetCustomProperty("ItemLimit");
            }
            else
            {
                ItemLimit = 10;
            }
            if (GetCustomProperty("Prefix") != null)
            {
                Prefix = (uint)GetCustomProperty("Prefix");
            }
            else
            {
                Prefix = 1;
            }
        }
        public override void OnAdded(SPAddFieldOptions op)
        {
            base.OnAdded(op);
            // Persists the two properties right after the field joins the collection, which is
            // when staged editor values get written.
            Update();
        }
        /*
         * Values entered by the user are cached locally to persist them at the end
         */ 
        public void UpdatePrefixProp(uint value)
        {            
            PrefixProp[ContextId] = value;
        }
        public void UpdateItemLimitProp(uint value)
        {            
            ItemLimitProp[ContextId] = value;
        }
        public int ContextId
        {
            get
            {
                // Every call made under the same SPContext object gets the same key; without a
                // context the key is this instance's own hash.
                return (SPContext.Current != null) ? SPContext.Current.GetHashCode() : GetHashCode();
            }
        }
        /*
         * BaseFieldControl = special field control
         */ 
        public override string GetValidatedString(object value)
        {
            if (this.Required)
            {
                // A required value that is null or whose string form is empty is rejected. An
                // optional null passes through as null, and anything else as its string form.
                if (value == null || value.ToString() == "") 
                    throw new SPFieldValidationException("Please fill in this mandatory field");
                return value.ToString();
            }
            else
            {
                if (value == null) return null;
                return value.ToString();
            }
        }
        public override BaseFieldControl FieldRenderingControl
        {
            get
            {
                // Each read returns a new control, bound to this field by internal name.
                BaseFieldControl control = new CustomLookupFieldControl();
                control.FieldName = this.InternalName;
                return control;
            }
        }        
    }
}
