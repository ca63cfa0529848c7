using System;

namespace CloudRecorderClient
{
    /// <summary>
    /// 列挙値の表示用の名前
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class AliasNameAttribute : Attribute
    {
        public string AliasName { get; private set; }

        public AliasNameAttribute(string aliasName)
        {
            AliasName = aliasName;
        }
    }

    public static class AliasNameExtensions
    {
        /// <summary>
        /// The value's AliasName, or its plain name when it has none (a value outside the enum).
        /// </summary>
        public static string ToAliasName(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var alias = field == null ? null : (AliasNameAttribute)Attribute.GetCustomAttribute(field, typeof(AliasNameAttribute));
            return alias == null ? value.ToString() : alias.AliasName;
        }
    }
}
