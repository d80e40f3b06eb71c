using JetBrains.Annotations;
using Sirenix.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using UnityEngine;

namespace PriviTia
{
	public static class TypeUtil {
		[Pure]
		public static bool Implements(this Type type, Type implements) {
			// Open generic definitions never pass IsAssignableFrom for closed types, so for these
			// the interfaces are matched by their definition instead.
			if(implements.IsGenericTypeDefinition) 
				foreach(var iFace in type.GetInterfaces()) 
					if(iFace.IsGenericType && iFace.GetGenericTypeDefinition() == implements) 
						return true; 
			return implements.IsAssignableFrom(type);
		}

		[Pure]
		public static string GetFriendlyTypeName<T>() {
			return GetFriendlyTypeName(typeof(T));
		}

		[Pure]
		public static string GetFriendlyTypeName(Type type) {
			string friendlyName = type.Name;
			if(type.IsGenericType) {
				// Generic names carry an arity suffix after a backtick, for example "List`1"; the
				// suffix is cut off before the arguments are appended.
				int iBacktick = friendlyName.IndexOf("`");
				if(iBacktick > 0) {
					friendlyName = friendlyName
						.Remove(iBacktick);
				}
				friendlyName += "<";
				Type[] typeParameters = type.GetGenericArguments();
				for(int i = 0; i < typeParameters.Length; ++i) {
					// Nested generics recurse, so Dictionary<string,List<int>> gives
					// "Dictionary<String, List<Int32>>".
					string typeParamName = GetFriendlyTypeName(typeParameters[i]);
					friendlyName += (i == 0 ? typeParamName : ", " + typeParamName);
				}
				friendlyName += ">";
			}
			return friendlyName;
		}
		
		/// <summary>
		/// Gets the generic base type. Throws an exception if type does not inherit from baseType.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="baseType">The generic base type definition.</param>
		/// <returns>The generic base.</returns>
		/// <exception cref="System.ArgumentNullException">type</exception>
		/// <exception cref="System.ArgumentException">Type is not a generic type - type</exception>
		/// <exception cref="System.ArgumentException">Type does not inherit from  + type.Name - type</exception>
		/// <exception cref="System.ArgumentException">Type is assignable from  + type.Name + but the base type was not found - type</exception>
		public static Type GetGenericBaseType(this Type type, Type baseType) {
			if(type == null) {
				throw new ArgumentNullException("type");
			}

			if(baseType == null) {
				throw new ArgumentNullException("baseType");
			}

			if(!baseType.IsGenericType) {
				throw new ArgumentException("Type " + baseType.Name + " is not a generic type");
			}

			if(!type.InheritsFrom(baseType)) {
				throw new ArgumentException("Type " + type.Name + " does not inherit from " + baseType.Name);
			}

			var genericBaseType = type;

			// This walks only the base-class chain, so a generic interface is never found here
			// even when InheritsFrom accepted it; that case ends in the throw below.
			while(genericBaseType != null) {
				if(genericBaseType.IsGenericType && genericBaseType.GetGenericTypeDefinition() == baseType) {
					break;
				}

				genericBaseType = genericBaseType.BaseType;
			}

			if(genericBaseType == null) {
				throw new ArgumentException(type.Name + " is assignable from " + baseType.Name + " but the base type was not found");
			}

			return genericBaseType;
		}
	}
}
