// Stand-in for the attributes of the Realm .NET SDK (Realms namespace) that the app's models carry.
// Written from the app's models: PrimaryKey and Ignored steer the stand-in store; Preserve only
// told the linker to keep members; Woven/WovenProperty mark code that Realm's weaver produced
// (some models are hand-written copies of that code).
using System;

namespace Realms
{
    /// <summary>Keeps members from being removed by the linker. Has no effect here.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;

        public bool Conditional;

        public PreserveAttribute()
        {
        }

        public PreserveAttribute(bool allMembers, bool conditional)
        {
            AllMembers = allMembers;
            Conditional = conditional;
        }
    }

    /// <summary>The property holds the object's primary key: unique per type.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PrimaryKeyAttribute : Attribute
    {
    }

    /// <summary>The property is not stored.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IgnoredAttribute : Attribute
    {
    }

    /// <summary>Names the helper (an IRealmObjectHelper) of a woven class.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class WovenAttribute : Attribute
    {
        public WovenAttribute(Type type)
        {
            HelperType = type;
        }

        public Type HelperType { get; }
    }

    /// <summary>Marks a property whose accessors read and write the stored value through the
    /// RealmObject accessors (Get/Set...Value) while the object is managed.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class WovenPropertyAttribute : Attribute
    {
    }
}
