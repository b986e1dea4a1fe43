// Part of the Oracle stand-in: a value of an Oracle object or collection type, which the SQLite file keeps as its
// constructor text, such as SDO_POINT_TYPE(1,2,NULL).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Oracle.DataAccess.Types
{
	internal class UdtValue
	{
		/// <summary>
		/// The attributes of the object types that the stand-in knows, in constructor order.
		/// </summary>
		internal static readonly Dictionary<string, string[]> ObjectTypes = new Dictionary<string, string[]>
		{
			{ "SDO_GEOMETRY", new[] { "SDO_GTYPE", "SDO_SRID", "SDO_POINT", "SDO_ELEM_INFO", "SDO_ORDINATES" } },
			{ "SDO_POINT_TYPE", new[] { "X", "Y", "Z" } },
			{ "SDO_DIM_ELEMENT", new[] { "SDO_DIMNAME", "SDO_LB", "SDO_UB", "SDO_TOLERANCE" } }
		};

		/// <summary>
		/// The types of the attributes that are themselves objects or collections.
		/// </summary>
		internal static readonly Dictionary<string, string> AttributeTypes = new Dictionary<string, string>
		{
			{ "SDO_POINT", "SDO_POINT_TYPE" },
			{ "SDO_ELEM_INFO", "SDO_ELEM_INFO_ARRAY" },
			{ "SDO_ORDINATES", "SDO_ORDINATE_ARRAY" }
		};

		/// <summary>
		/// The constructors, registered as SQL functions: the object types and the collection types.
		/// </summary>
		internal static readonly string[] Constructors = ObjectTypes.Keys.Concat(new[] { "SDO_ELEM_INFO_ARRAY", "SDO_ORDINATE_ARRAY", "SDO_DIM_ARRAY" }).ToArray();

		private UdtValue(string typeName, List<object> arguments)
		{
			TypeName = typeName;
			Arguments = arguments;
		}

		internal string TypeName { get; }

		internal List<object> Arguments { get; }

		internal object this[string attributeName]
		{
			get { return Arguments[Array.IndexOf(ObjectTypes[TypeName], attributeName)]; }
		}

		/// <summary>
		/// The constructor text of a value: NULL, a number, a quoted string, or a constructor's own text as it stands.
		/// </summary>
		internal static string Construct(string typeName, IEnumerable<object> arguments)
		{
			return typeName + "(" + string.Join(",", arguments.Select(Format)) + ")";
		}

		/// <summary>
		/// Reads constructor text into UdtValues, with numbers as decimal, strings and nulls.
		/// </summary>
		internal static object Parse(string text)
		{
			return Read(new Queue<string>(Regex.Matches(text, @"'(?:[^']|'')*'|[\w.+-]+|[(),]").Select(m => m.Value)));
		}

		private static object Read(Queue<string> tokens)
		{
			string token = tokens.Dequeue();
			if (token[0] == '\'')
			{
				return token.Substring(1, token.Length - 2).Replace("''", "'");
			}

			if (tokens.Count == 0 || tokens.Peek() != "(")
			{
				return token.Equals("NULL", StringComparison.OrdinalIgnoreCase) ? null : (object)decimal.Parse(token, NumberStyles.Float, CultureInfo.InvariantCulture);
			}

			tokens.Dequeue();
			List<object> arguments = new List<object>();
			while (tokens.Peek() != ")")
			{
				arguments.Add(Read(tokens));
				if (tokens.Peek() == ",")
				{
					tokens.Dequeue();
				}
			}

			tokens.Dequeue();
			return new UdtValue(token.ToUpperInvariant(), arguments);
		}

		private static string Format(object value)
		{
			switch (value)
			{
				case null:
				case DBNull _:
					return "NULL";
				case string text when Constructors.Any(c => text.StartsWith(c + "(", StringComparison.Ordinal)):
					return text;
				case string text:
					return "'" + text.Replace("'", "''") + "'";
				default:
					return Convert.ToString(value, CultureInfo.InvariantCulture);
			}
		}
	}
}
