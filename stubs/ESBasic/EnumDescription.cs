// Stand-in for ESBasic (served by no registry): the enum description attribute and the callback type that DataRabbit and the client call.
using System;
using System.Reflection;

namespace ESBasic
{
    /// <summary>
    /// A text attached to an enum or to one of its fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field, AllowMultiple = false)]
    public partial class EnumDescription : Attribute
    {
        private string description;

        public EnumDescription(string description)
        {
            this.description = description;
        }

        public string Description
        {
            get { return this.description; }
        }

        /// <summary>
        /// The text of the field that holds the given enum value; the field's name when it has none.
        /// </summary>
        public static string GetFieldText(object enumValue)
        {
            Type type = enumValue.GetType();
            string name = Enum.GetName(type, enumValue);
            if (name == null)
            {
                return enumValue.ToString();
            }
            FieldInfo field = type.GetField(name);
            EnumDescription attr = (EnumDescription)Attribute.GetCustomAttribute(field, typeof(EnumDescription));
            return attr == null ? name : attr.Description;
        }
    }

    public delegate void CbSimple();
}
