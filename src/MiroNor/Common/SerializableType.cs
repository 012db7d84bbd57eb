using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace MiroNor.Common {
    /// <summary>
    /// Represents a type that can be serialized while being shared between an application and a remote process. Contains
    /// a type value wrapper that stores the serialized type's name.
    /// </summary>
    [DataContract(Namespace = "")]
    public sealed class SerializableType : IValueWrapper<Type>, IEquatable<SerializableType> {
        
        /// <summary>
        /// Only the name is serialized. Data contract deserialization runs no constructor, so _type
        /// is null afterwards and is resolved on first use of Value.
        /// </summary>
        [DataMember]
        private readonly string _typeName;

        /// <summary>
        /// This caches the resolved Type. Equality compares Type objects only when both instances
        /// have this cache filled.
        /// </summary>
        private Type _type;

        /// <summary>
        /// Constructs a SerializableType wrapper around the given raw type instance.
        /// </summary>
        public SerializableType(Type type) {
            // The name is computed from the type, so TypeName and Value agree from the start.
            _typeName = ToString(type ?? throw new ArgumentNullException(nameof(type)));
            _type = type;
        }

        /// <summary>
        /// Constructs a SerializableType wrapper around the given raw type's name.
        /// </summary>
        public SerializableType(string typeName) {
            // The name is not checked here. An unknown name throws only when Value is first read.
            _typeName = typeName ?? throw new ArgumentNullException(nameof(typeName));
        }

        /// <summary>
        /// Gets the type instance stored in the wrapper.
        /// </summary>
        public Type Value => _type ?? (_type = GetType(_typeName));

        /// <summary>
        /// Gets the name of the type stored in the wrapper.
        /// </summary>
        public string TypeName => _typeName;


        /// <summary>
        /// Returns the type with the given name (like Type.GetType), or retries with a
        /// case-insensitive lookup that throws if it's not found.
        /// </summary>
        public static Type GetType(string typeName) {
            // The first lookup returns null instead of throwing. The second ignores case and
            // throws TypeLoadException if the type is still not found.
            return Type.GetType(typeName, false, false) ??
                   Type.GetType(typeName, true, true);
        }

        /// <summary>
        /// Gets the name of the given type so that it can be found using for GetType.
        /// </summary>
        public static string ToString(Type type) {
            // Only the simple assembly name is kept, and version, culture and public key token are
            // dropped. For example, type A.B in assembly A.Lib gives "A.B, A.Lib", which resolves
            // against whichever version is loaded.
            var assemblyName = new AssemblyName(type.Assembly.FullName);
            return type.FullName + ", " + assemblyName.Name;
        }

        /// <summary>
        /// Gets the Type's name
        /// </summary>
        public override string ToString() => TypeName;



        /// <summary>
        /// Determines whether the given SerializableType instance represents
        /// the value type as this instance.
        /// </summary>
        public bool Equals(SerializableType other) {
            if (ReferenceEquals(this, other)) {
                return true;
            }

            if (other == null) {
                return false;
            }

            // Until both sides are resolved, names are compared ordinally and case-sensitively.
            return _type != null && other._type != null 
                ? _type.Equals(other._type)     // Compare type instance when both are known and loaded
                : _typeName.Equals(other._typeName);    // Compare type names when one or both of the objects is not loaded into the current domain
        }

        /// <summary>
        /// Determines whether the given object instance is equal to this one instance.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as SerializableType);
        
        /// <summary>
        /// Gets the hash code of the type name.
        /// </summary>
        public override int GetHashCode() => _typeName.GetHashCode();



        /// <summary>
        /// Upgrades the given null-able type to a SerializableType wrapper, if the null-able type instance is initialized.
        /// </summary>
        [CLSCompliant(false)]
        public static implicit operator SerializableType(Type type) => type == null ? null : new SerializableType(type);

        /// <summary>
        /// Upgrades the given SerializableType instance to its raw type instance.
        /// </summary>
        [CLSCompliant(false)]
        public static implicit operator Type(SerializableType type) => type?.Value;


        /// <summary>
        /// The untyped view triggers the same lazy lookup and can throw the same way.
        /// </summary>
        object IValueWrapper.Value => Value;
    }
}
