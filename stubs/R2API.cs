// Stand-in for the R2API modding API (R2API, R2API.Utils), not the API itself: ItemAPI registers
// a custom item in the game stand-in's item catalog, and the reflection helpers read and write any
// field or property by name, static or private, private setters included.
using System;
using System.Reflection;
using RoR2;

namespace R2API
{
    public class CustomItem
    {
        public ItemDef ItemDef;
        public ItemDisplayRule[] ItemDisplayRules;

        public CustomItem(ItemDef itemDef, ItemDisplayRule[] itemDisplayRules)
        {
            ItemDef = itemDef;
            ItemDisplayRules = itemDisplayRules;
        }
    }

    public static class ItemAPI
    {
        /// <summary>Registers the item in the item catalog and returns its new index.</summary>
        public static ItemIndex Add(CustomItem item) => ItemCatalog.Register(item.ItemDef);
    }
}

namespace R2API.Utils
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
    public class R2APISubmoduleDependency : Attribute
    {
        public R2APISubmoduleDependency(params string[] submodules)
        {
            SubModules = submodules;
        }

        public string[] SubModules { get; }
    }

    public static class Reflection
    {
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

        public static T GetFieldValue<T>(this object instance, string fieldName) => (T)Field(instance, fieldName).GetValue(instance);

        public static void SetFieldValue<T>(this object instance, string fieldName, T value) => Field(instance, fieldName).SetValue(instance, value);

        public static T GetPropertyValue<T>(this object instance, string propName) => (T)Property(instance, propName).GetValue(instance);

        public static void SetPropertyValue<T>(this object instance, string propName, T value) => Property(instance, propName).SetValue(instance, value);

        private static FieldInfo Field(object instance, string name) =>
            Find(instance, t => t.GetField(name, Any)) ?? throw new MissingFieldException(instance.GetType().FullName, name);

        private static PropertyInfo Property(object instance, string name) =>
            Find(instance, t => t.GetProperty(name, Any)) ?? throw new MissingMemberException(instance.GetType().FullName, name);

        /// <summary>Looks through the instance's type and then each base type.</summary>
        private static TMember Find<TMember>(object instance, Func<Type, TMember> lookup) where TMember : MemberInfo
        {
            for (Type type = instance.GetType(); type != null; type = type.BaseType)
            {
                TMember member = lookup(type);
                if (member != null)
                {
                    return member;
                }
            }
            return null;
        }
    }
}
