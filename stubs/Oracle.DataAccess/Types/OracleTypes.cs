// Stand-in for the Oracle client's types for numbers and user-defined types (UDTs), over the SQLite stand-in.
using System;
using System.Collections.Generic;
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
		public static object GetValue(OracleConnection con, IntPtr pUdt, string attributeName)
		{
			Attributes(pUdt).TryGetValue(attributeName, out object value);
			return value;
		}

		public static void SetValue(OracleConnection con, IntPtr pUdt, string attributeName, object value)
		{
			Attributes(pUdt)[attributeName] = value;
		}

		private static Dictionary<string, object> Attributes(IntPtr pUdt)
		{
			return (Dictionary<string, object>)GCHandle.FromIntPtr(pUdt).Target;
		}
	}
}
