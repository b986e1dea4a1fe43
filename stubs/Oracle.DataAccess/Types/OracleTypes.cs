// Stand-in for the Oracle client's types for numbers and user-defined types (UDTs), over the SQLite stand-in.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Oracle.DataAccess.Client;

namespace Oracle.DataAccess.Types
{
	public struct OracleDecimal
	{
		public OracleDecimal(decimal value)
		{
			Value = value;
		}

		public decimal Value { get; }
	}

	public interface IOracleCustomType
	{
		void FromCustomObject(OracleConnection con, IntPtr pUdt);

		void ToCustomObject(OracleConnection con, IntPtr pUdt);
	}

	public interface IOracleCustomTypeFactory
	{
		IOracleCustomType CreateObject();
	}

	/// <summary>
	/// Names the Oracle type that the class it marks is created for.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class OracleCustomTypeMappingAttribute : Attribute
	{
		public OracleCustomTypeMappingAttribute(string udtTypeName)
		{
			UdtTypeName = udtTypeName;
		}

		public string UdtTypeName { get; }
	}

	/// <summary>
	/// A UDT instance is handed to a custom type as a handle to its attribute values, by name.
	/// </summary>
	public static class OracleUdt
	{
		private static readonly ConcurrentDictionary<string, Type> MappedTypes = new ConcurrentDictionary<string, Type>();

		public static object GetValue(OracleConnection con, IntPtr pUdt, string attributeName)
		{
			Attributes(pUdt).TryGetValue(attributeName, out object value);
			return value;
		}

		public static void SetValue(OracleConnection con, IntPtr pUdt, string attributeName, object value)
		{
			Attributes(pUdt)[attributeName] = value;
		}

		/// <summary>
		/// The constructor text of a custom object given for a parameter of the UDT type udtTypeName.
		/// </summary>
		internal static string ToText(OracleConnection con, string udtTypeName, IOracleCustomType customObject)
		{
			string typeName = udtTypeName.Substring(udtTypeName.LastIndexOf('.') + 1);
			Dictionary<string, object> attributes = new Dictionary<string, object>();
			WithHandle(attributes, pUdt => customObject.FromCustomObject(con, pUdt));
			return UdtValue.Construct(typeName, UdtValue.ObjectTypes[typeName].Select(name =>
			{
				attributes.TryGetValue(name, out object value);
				switch (value)
				{
					case IOracleCustomType nested:
						return ToText(con, UdtValue.AttributeTypes[name], nested);
					case decimal[] collection:
						return UdtValue.Construct(UdtValue.AttributeTypes[name], collection.Cast<object>());
					default:
						return value;
				}
			}));
		}

		/// <summary>
		/// The object of the class mapped to the stored value's object type by OracleCustomTypeMapping, or the
		/// stored text where no class is mapped to it.
		/// </summary>
		internal static object FromText(OracleConnection con, string text)
		{
			return FromValue(con, (UdtValue)UdtValue.Parse(text)) ?? text;
		}

		private static object FromValue(OracleConnection con, UdtValue value)
		{
			if (!UdtValue.ObjectTypes.ContainsKey(value.TypeName))
			{
				return value.Arguments.Cast<decimal>().ToArray();
			}

			Type mappedType = MappedTypes.GetOrAdd("MDSYS." + value.TypeName, udtTypeName => AppDomain.CurrentDomain.GetAssemblies()
				.Where(assembly => assembly.GetReferencedAssemblies().Any(name => name.Name == typeof(OracleUdt).Assembly.GetName().Name))
				.SelectMany(assembly => assembly.GetTypes())
				.FirstOrDefault(type => type.GetCustomAttribute<OracleCustomTypeMappingAttribute>()?.UdtTypeName == udtTypeName));
			if (mappedType == null)
			{
				return null;
			}

			Dictionary<string, object> attributes = UdtValue.ObjectTypes[value.TypeName].Zip(value.Arguments,
				(name, argument) => new KeyValuePair<string, object>(name, argument is UdtValue nested ? FromValue(con, nested) : argument))
				.ToDictionary(pair => pair.Key, pair => pair.Value);
			IOracleCustomType customObject = ((IOracleCustomTypeFactory)Activator.CreateInstance(mappedType)).CreateObject();
			WithHandle(attributes, pUdt => customObject.ToCustomObject(con, pUdt));
			return customObject;
		}

		private static void WithHandle(Dictionary<string, object> attributes, Action<IntPtr> action)
		{
			GCHandle handle = GCHandle.Alloc(attributes);
			try
			{
				action(GCHandle.ToIntPtr(handle));
			}
			finally
			{
				handle.Free();
			}
		}

		private static Dictionary<string, object> Attributes(IntPtr pUdt)
		{
			return (Dictionary<string, object>)GCHandle.FromIntPtr(pUdt).Target;
		}
	}
}
