/*
 * Converts an Oracle Spatial SdoGeometry into a WKB byte array, and can fetch one SdoGeometry row
 * by id. GetOracleFeatureWkb reads SDO_GTYPE to get the dimension and shape code, then sends one
 * shared BinaryWriter to a Generate*Wkb method for that shape. Those methods walk the element-info
 * triplets (starting offset, etype, interpretation) to find where each line or ring begins. Its
 * ordinates run to the next triplet's offset minus one, or to the end of the array for the last
 * one. Straight pieces are copied as they are, while arcs, circles and compound pieces are turned
 * into many straight vertices through the curve helpers at the end. Only X and Y of each vertex
 * are written, whatever the dimension.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using Oracle.DataAccess.Client;
using ThinkGeo.MapSuite.Core;

namespace OracleApiWrapper
{
	/// <summary>
	/// Holds no instance state; each WKB conversion builds its own MemoryStream and BinaryWriter
	/// and passes the writer down through the static helpers.
	/// </summary>
	public class OracleFeatureParser
	{
		/// <summary>
		/// Vertices per quarter turn when an arc is densified: GenerateAddCurvePoints samples sweep
		/// * 2 / pi * 96 points, so a half circle (sweep pi) gets 192.
		/// </summary>
		const int defaultQuaterNumber = 96;	
		/// <summary>
		/// 57.29577951308232 is 180/pi, the factor from radians to degrees; the next constant is
		/// its inverse.
		/// </summary>
		const double AngleToDegree = 57.29577951308232;
		const double DegreeToAngle = 0.017453292519943295;

		/// <summary>
		/// Needs Sdo_Gtype to print as exactly four digits, for example 2003 or 3002; any other
		/// length throws before anything is written.
		/// </summary>
		public static byte[] GetOracleFeatureWkb(SdoGeometry geometry)
		{
			var stream = new MemoryStream();
			var writer = new BinaryWriter(stream);
			string gtype = geometry.Sdo_Gtype.ToString();
			int shapeType = -1;
			int dimension = 1;

			if (gtype.Length == 4)
			{
				// The first digit is the number of ordinates per vertex, and the last two digits
				// pick the shape. For 3002 that gives dimension 3 and shape 2, so each vertex
				// takes three ordinates and the line branch runs.
				dimension = int.Parse(gtype.Substring(0, 1));
				int.Parse(gtype.Substring(1, 1));
				shapeType = int.Parse(gtype.Substring(2, 2));
			}
			else
			{
				throw new Exception(ExceptionDescription.NotValidGtype);
			}

			// With no element info and no ordinates, the geometry can only be a point held in
			// SDO_POINT, so it is written from Point.X and Point.Y.
			if (geometry.ElemArray == null && geometry.OrdinatesArray == null)
			{
				GenerateSimplePointWkb(writer, geometry);
			}
			else
			{
				switch (shapeType)
				{
					case 1:
						GeneratePointWkb(writer, geometry);
						break;
					case 2:
						GenerateLineWkb(writer, geometry, dimension);
						break;
					case 3:
						GeneratePolygonWkb(writer, geometry, dimension);
						break;
					// Shape code 4, a heterogeneous collection, is not converted and throws.
					case 4:
						throw new Exception(ExceptionDescription.NotSupportShape);
					case 5:
						GenerateMultiPointWkb(writer, geometry, dimension);
						break;
					case 6:
						GenerateMultiLineWkb(writer, geometry, dimension);
						break;
					case 7:
						GenerateMultiPolygonWkb(writer, geometry, dimension);
						break;
					default:
						throw new Exception(ExceptionDescription.NotValidGtype);
				}
			}

			byte[] buffer = stream.ToArray();
			// Closing the writer also closes the MemoryStream; the bytes have already been copied
			// out by ToArray.
			if (writer != null) writer.Close();
			return buffer;
		}

		/// <summary>
		/// Only the id value is bound as a parameter. The owner, table, alias, id column and
		/// geometry column are pasted into the SQL text, so each must already be a valid Oracle
		/// identifier, giving for example SELECT shape FROM owner.roads r WHERE id = :id.
		/// </summary>
		static SdoGeometry GetGeometry(OracleCommand command, string id, string userId, string tableName, string tableAliasName, string idCloumn, string geometryFieldName)
		{
			SdoGeometry result = null;
			try
			{
				var sb = new System.Text.StringBuilder();
				sb.Append("SELECT ");
				sb.Append(geometryFieldName);
				sb.Append(" FROM ");
				sb.Append(userId);
				sb.Append(".");
				sb.Append(tableName);
				sb.Append(" ");
				sb.Append(tableAliasName);
				sb.Append(" WHERE ");
				sb.Append(idCloumn);
				sb.Append(" = ");
				sb.Append(":id");

				command.CommandText = sb.ToString();
				// The command can be reused, so earlier parameters are cleared first; otherwise a
				// second :id binding would be added.
				command.Parameters.Clear();
				command.Parameters.Add(new OracleParameter("id", id));
				command.Prepare();
				// With CloseConnection, closing the reader also closes the command's connection,
				// so the caller must open it again before using the command once more.
				OracleDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
				// Only the first row is read. No row, a NULL geometry, or any exception raised in
				// the block makes the result null.
				if (reader.Read() && !reader.IsDBNull(0))
				{
					result = (SdoGeometry)reader.GetValue(0);
				}

				reader.Close();
			}
			catch (System.Exception) { }

			return result;
		}

		/// <summary>
		/// Uses only Point.X and Point.Y; a Z value in SDO_POINT is not written. A null X or Y
		/// makes .Value throw.
		/// </summary>
		static void GenerateSimplePointWkb(BinaryWriter writer, SdoGeometry geometry)
		{
			writer.Write(new byte[] { 0x01, 0x01, 0x00, 0x00, 0x00 });
			writer.Write(BitConverter.GetBytes((double)geometry.Point.X.Value));
			writer.Write(BitConverter.GetBytes((double)geometry.Point.Y.Value));
		}

		/// <summary>
		/// Takes the first two ordinates as X and Y and ignores any more.
		/// </summary>
		static void GeneratePointWkb(BinaryWriter writer, SdoGeometry geometry)
		{
			writer.Write(new byte[] { 0x01, 0x01, 0x00, 0x00, 0x00 });
			writer.Write(BitConverter.GetBytes((double)geometry.OrdinatesArray[0]));
			writer.Write(BitConverter.GetBytes((double)geometry.OrdinatesArray[1]));
		}

		/// <summary>
		/// Reads only the first triplet, at positions 0 to 2, so it expects a single element. Etype
		/// 2 is a plain line whose ordinates run from offset 1 to the end of the array. Etype 4 is
		/// a compound line made of several subelements, and its triplet index 0 is handed to
		/// GenerateCompoundLine.
		/// </summary>
		static void GenerateLineWkb(BinaryWriter writer, SdoGeometry geometry, int dimension)
		{
			int elementType = Convert.ToInt32(geometry.ElemArray[1]);
			int interpretation = Convert.ToInt32(geometry.ElemArray[2]);
			writer.Write(new byte[] { 0x01, 0x02, 0x00, 0x00, 0x00 });
			if (elementType == 2)
			{
				int startIndex = 1;
				int endIndex = geometry.OrdinatesArray.Length;
				if (interpretation == 1)
				{
					WriteLine(writer, geometry, dimension, startIndex, endIndex);
				}
				else if (interpretation == 2)
				{
					WriteCurve(writer, geometry, dimension, startIndex, endIndex);
				}
				else
				{
					throw new Exception(ExceptionDescription.NotValidInterpretation);
				}
			}
			else if (elementType == 4)
			{
				GenerateCompoundLine(writer, geometry, dimension, 0);
			}
			else
			{
				throw new Exception(ExceptionDescription.NotValidEtype);
			}
		}

		/// <summary>
		/// Every vertex is written as its own complete point record with its own header, after the
		/// count of points.
		/// </summary>
		static void GenerateMultiPointWkb(BinaryWriter writer, SdoGeometry geometry, int dimension)
		{
			// Integer division by the dimension gives the vertex count: 9 ordinates at dimension 3
			// give 3 points, read from indexes (0,1), (3,4) and (6,7).
			int numPoints = geometry.OrdinatesArray.Length / dimension;
			writer.Write(new byte[] { 0x01, 0x04, 0x00, 0x00, 0x00 });
			writer.Write(numPoints); 

			for (int i = 0; i < numPoints; i++)
			{
				writer.Write(new byte[] { 0x01, 0x01, 0x00, 0x00, 0x00 });
				writer.Write(BitConverter.GetBytes((double)geometry.OrdinatesArray[i * dimension]));
				writer.Write(BitConverter.GetBytes((double)geometry.OrdinatesArray[i * dimension + 1]));
			}
		}

		/// <summary>
		/// A first pass collects the triplet index of each top-level line. A second pass writes a
		/// line record for each one.
		/// </summary>
		static void GenerateMultiLineWkb(BinaryWriter writer, SdoGeometry geometry, int dimension)
		{
			Collection<int> startElemIndexs = new Collection<int>();
			int restPieces = 0;
			for (int i = 0; i < geometry.ElemArray.Length; i = i + 3)
			{
				int etype = (int)geometry.ElemArray[i + 1];
				// After a compound header (etype 4), its interpretation field holds the number of
				// subelement triplets that follow. Those triplets are skipped here so that only
				// the header is recorded, and GenerateCompoundLine reads them later.
				if (restPieces > 0)
				{
					restPieces--;
					continue;
				}

				if (etype == 2)
				{
					startElemIndexs.Add(i);
					continue;
				}

				if (etype == 4)
				{
					restPieces = (int)geometry.ElemArray[i + 2];
					startElemIndexs.Add(i);
					continue;
				}

				// Any etype other than 2 or 4 at top level throws while scanning, before the
				// header is written.
				throw new Exception(ExceptionDescription.NotValidEtype);
			}

			int count = startElemIndexs.Count;
			writer.Write(new byte[] { 0x01, 0x05, 0x00, 0x00, 0x00 });
			writer.Write(count);
			// Every line except the last ends where the next triplet's offset starts, so the last
			// line is handled apart below. At least one element is needed, or the lookups of the
			// last entry fail.
			for (int i = 0; i < count - 1; i++)
			{
				int etype = (int)geometry.ElemArray[startElemIndexs[i] + 1];
				int interpretation = (int)geometry.ElemArray[startElemIndexs[i] + 2];

				writer.Write(new byte[] { 0x01, 0x02, 0x00, 0x00, 0x00 });
				if (etype == 2)
				{
					int startIndex = (int)geometry.ElemArray[startElemIndexs[i]];
					// Element triplet +3 is the next triplet. For a plain line that is the next
					// line's header, so its offset minus 1 is this line's last ordinate: offsets 1
					// and 7 give ordinates 1 to 6.
					int endIndex = (int)geometry.ElemArray[startElemIndexs[i] + 3] - 1;
					if (interpretation == 1)
					{
						WriteLine(writer, geometry, dimension, startIndex, endIndex);
					}
					else if (interpretation == 2)
					{
						WriteCurve(writer, geometry, dimension, startIndex, endIndex);
					}
					else
					{
						throw new Exception(ExceptionDescription.NotValidInterpretation);
					}
				}
				else if (etype == 4)
				{
					// A compound line works out the bounds of its own subelements, so no start or
					// end index is passed.
					GenerateCompoundLine(writer, geometry, dimension, startElemIndexs[i]);
				}
				else
				{
					throw new Exception(ExceptionDescription.NotValidEtype);
				}
			}

			writer.Write(new byte[] { 0x01, 0x02, 0x00, 0x00, 0x00 });
			int etype2 = (int)geometry.ElemArray[startElemIndexs[startElemIndexs.Count - 1] + 1];
			int interpretation2 = (int)geometry.ElemArray[startElemIndexs[startElemIndexs.Count - 1] + 2];
			if (etype2 == 2)
			{
				int startIndex = (int)geometry.ElemArray[startElemIndexs[startElemIndexs.Count - 1]];
				// The last line runs to the end of the ordinate array.
				int endIndex = geometry.OrdinatesArray.Length;

				if (interpretation2 == 1)
				{
					WriteLine(writer, geometry, dimension, startIndex, endIndex);
				}
				else if (interpretation2 == 2)
				{
					WriteCurve(writer, geometry, dimension, startIndex, endIndex);
				}
				else
				{
					throw new Exception(ExceptionDescription.NotValidInterpretation);
				}
			}
			else if (etype2 == 4)
			{
				GenerateCompoundLine(writer, geometry, dimension, startElemIndexs[startElemIndexs.Count - 1]);
			}
			else
			{
				throw new Exception(ExceptionDescription.NotValidEtype);
			}
		}

		/// <summary>
		/// Writes one polygon whose ring count is the number of top-level rings found. Etypes 1003
		/// and 2003 are simple exterior and interior rings. Etypes 1005 and 2005 are compound rings
		/// whose subelement triplets are skipped during the scan. Rings are written in stored order
		/// with no reordering or orientation check.
		/// </summary>
		static void GeneratePolygonWkb(BinaryWriter writer, SdoGeometry geometry, int dimension)
		{
			Collection<int> startElemIndexs = new Collection<int>();
			int restPieces = 0;
			for (int i = 0; i < geometry.ElemArray.Length; i = i + 3)
			{
				int etype = (int)geometry.ElemArray[i + 1];
				if (restPieces > 0)
				{
					restPieces--;
					continue;
				}

				if (etype == 1003 || etype == 2003)
				{
					startElemIndexs.Add(i);
					continue;
				}

				if (etype == 1005 || etype == 2005)
				{
					restPieces = (int)geometry.ElemArray[i + 2];
					startElemIndexs.Add(i);
					continue;
				}

				throw new Exception(ExceptionDescription.NotValidEtype);
			}

			int count = startElemIndexs.Count;
			writer.Write(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00 });
			writer.Write(count);
			// Interpretation 1 is a ring of straight sides, 2 is a ring of arcs, 3 is a rectangle
			// given by two corners, and 4 is a circle given by three points on it.
			for (int i = 0; i < count - 1; i++)
			{
				int etype = (int)geometry.ElemArray[startElemIndexs[i] + 1];
				int interpretation = (int)geometry.ElemArray[startElemIndexs[i] + 2];

				if (etype == 1003 || etype == 2003)
				{
					int startIndex = (int)geometry.ElemArray[startElemIndexs[i]];
					int endIndex = (int)geometry.ElemArray[startElemIndexs[i] + 3] - 1;

					if (interpretation == 1)
					{
						WriteLine(writer, geometry, dimension, startIndex, endIndex);
					}
					else if (interpretation == 2)
					{
						WriteCurve(writer, geometry, dimension, startIndex, endIndex);
					}
					else if (interpretation == 3)
					{
						// A rectangle needs only its start offset. The etype is passed so the
						// corners can be written in the winding that fits an exterior or an
						// interior ring.
						WriteRectangle(writer, geometry, dimension, startIndex, etype);
					}
					else if (interpretation == 4)
					{
						WriteCircle(writer, geometry, dimension, startIndex, endIndex);
					}
					else
					{
						throw new Exception(ExceptionDescription.NotSupportShape);
					}
				}
				else if (etype == 1005 || etype == 2005)
				{
					GenerateCompoundLine(writer, geometry, dimension, startElemIndexs[i]);
				}
				else
				{
					throw new Exception(ExceptionDescription.NotValidEtype);
				}
			}

			// The last ring is handled apart because its ordinates end at the array's end instead
			// of at a next offset.
			var lastElementType = (int)geometry.ElemArray[startElemIndexs[startElemIndexs.Count - 1] + 1];
			var lastInterpretation = (int)geometry.ElemArray[startElemIndexs[startElemIndexs.Count - 1] + 2];
			if (lastElementType == 1003 || lastElementType == 2003)
			{
				int startIndex = (int)geometry.ElemArray[startElemIndexs[startElemIndexs.Count - 1]];
				int endIndex = geometry.OrdinatesArray.Length;

				if (lastInterpretation == 1)
				{
					WriteLine(writer, geometry, dimension, startIndex, endIndex);
				}
				else if (lastInterpretation == 2)
				{
					WriteCurve(writer, geometry, dimension, startIndex, endIndex);

				}
				else if (lastInterpretation == 3)
				{
					WriteRectangle(writer, geometry, dimension, startIndex, lastElementType);
				}
				else if (lastInterpretation == 4)
				{
					WriteCircle(writer, geometry, dimension, startIndex, endIndex);
				}
				else
				{
					throw new Exception(ExceptionDescription.NotValidInterpretation);
				}
			}
			else if (lastElementType == 1005 || lastElementType == 2005)
			{
				GenerateCompoundLine(writer, geometry, dimension, startElemIndexs[startElemIndexs.Count - 1]);
			}
			else
			{
				throw new Exception(ExceptionDescription.NotValidEtype);
			}
		}

		/// <summary>
		/// Groups rings into polygons: an exterior ring (1003 or 1005) opens a new group, and an
		/// interior ring (2003 or 2005) joins the group opened last. An interior ring before any
		/// exterior ring therefore has no group and the index lookup throws.
		/// </summary>
		static void GenerateMultiPolygonWkb(BinaryWriter writer, SdoGeometry geometry, int dimension)
		{
			Collection<Collection<int>> startElemIndexs = new Collection<Collection<int>>();
			int restPieces = 0;
			for (int i = 0; i < geometry.ElemArray.Length; i = i + 3)
			{
				int etype = (int)geometry.ElemArray[i + 1];
				if (restPieces > 0)
				{
					restPieces--;
					continue;
				}

				if (etype == 1003)
				{
					startElemIndexs.Add(new Collection<int>());
					startElemIndexs[startElemIndexs.Count - 1].Add(i);
					continue;
				}

				if (etype == 2003)
				{
					startElemIndexs[startElemIndexs.Count - 1].Add(i);
					continue;
				}

				if (etype == 1005)
				{
					restPieces = (int)geometry.ElemArray[i + 2];
					startElemIndexs.Add(new Collection<int>());
					startElemIndexs[startElemIndexs.Count - 1].Add(i);
					continue;
				}

				// A compound interior ring also sets restPieces, so its subelement triplets are
				// not taken as rings.
				if (etype == 2005)
				{
					restPieces = (int)geometry.ElemArray[i + 2];
					startElemIndexs[startElemIndexs.Count - 1].Add(i);
					continue;
				}

				throw new Exception(ExceptionDescription.NotValidEtype);
			}
			
			int count = startElemIndexs.Count;
			writer.Write(new byte[] { 0x01, 0x06, 0x00, 0x00, 0x00 });
			writer.Write(count);
			// Each polygon gets its own polygon header and ring count. Within the non-last
			// polygons, every ring, including a polygon's last one, ends just before the next
			// triplet's offset, which is the next polygon's first ring.
			for (int i = 0; i < count - 1; i++)
			{
				writer.Write(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00 });
				writer.Write(BitConverter.GetBytes(startElemIndexs[i].Count));
				for (int j = 0; j < startElemIndexs[i].Count; j++)
				{
					int etype = (int)geometry.ElemArray[startElemIndexs[i][j] + 1];
					int interpretation = (int)geometry.ElemArray[startElemIndexs[i][j] + 2];

					if (etype == 1003 || etype == 2003)
					{
						int startIndex = (int)geometry.ElemArray[startElemIndexs[i][j]];
						int endIndex = (int)geometry.ElemArray[startElemIndexs[i][j] + 3] - 1;

						if (interpretation == 1)
						{
							WriteLine(writer, geometry, dimension, startIndex, endIndex);
						}
						else if (interpretation == 2)
						{
							WriteCurve(writer, geometry, dimension, startIndex, endIndex);
						}
						else if (interpretation == 3)
						{
							WriteRectangle(writer, geometry, dimension, startIndex, etype);
						}
						else if (interpretation == 4)
						{
							WriteCircle(writer, geometry, dimension, startIndex, endIndex);
						}
						else
						{
							throw new Exception(ExceptionDescription.NotValidInterpretation);
						}
					}
					else if (etype == 1005 || etype == 2005)
					{
						GenerateCompoundLine(writer, geometry, dimension, startElemIndexs[i][j]);
					}
					else
					{
						throw new Exception(ExceptionDescription.NotValidEtype);
					}
				}
			}

			writer.Write(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00 });
			writer.Write(BitConverter.GetBytes(startElemIndexs[startElemIndexs.Count - 1].Count));
			// In the final polygon, every ring except the last ends at the next offset. The very
			// last ring of the whole geometry runs to the end of the ordinates, which is why it is
			// handled after this loop.
			for (int i = 0; i < startElemIndexs[startElemIndexs.Count - 1].Count - 1; i++)
			{
				int etype = (int)geometry.ElemArray[startElemIndexs[startElemIndexs.Count - 1][i] + 1];
				int interpretation = (int)geometry.ElemArray[startElemIndexs[startElemIndexs.Count - 1][i] + 2];
				if (etype == 1003 || etype == 2003)
				{
					int startIndex = (int)geometry.ElemArray[startElemIndexs[startElemIndexs.Count - 1][i]];
					int endIndex = (int)geometry.ElemArray[startElemIndexs[startElemIndexs.Count - 1][i] + 3] - 1;

					if (interpretation == 1)
					{
						WriteLine(writer, geometry, dimension, startIndex, endIndex);
					}
					else if (interpretation == 2)
					{
						WriteCurve(writer, geometry, dimension, startIndex, endIndex);
					}
					else if (interpretation == 3)
					{
						WriteRectangle(writer, geometry, dimension, startIndex, etype);
					}
					else if (interpretation == 4)
					{
						WriteCircle(writer, geometry, dimension, startIndex, endIndex);
					}
					else
					{
						throw new Exception(ExceptionDescription.NotValidInterpretation);
					}
				}
				else if (etype == 1005 || etype == 2005)
				{
					GenerateCompoundLine(writer, geometry, dimension, startElemIndexs[startElemIndexs.Count - 1][i]);
				}
				else
				{
					throw new Exception(ExceptionDescription.NotValidEtype);
				}
			}

			var lastElementType = (int)geometry.ElemArray[startElemIndexs[startElemIndexs.Count - 1][startElemIndexs[startElemIndexs.Count - 1].Count - 1] + 1];
			var lastInterpretation = (int)geometry.ElemArray[startElemIndexs[startElemIndexs.Count - 1][startElemIndexs[startElemIndexs.Count - 1].Count - 1] + 2];
			if (lastElementType == 1003 || lastElementType == 2003)
			{
				int startIndex = (int)geometry.ElemArray[startElemIndexs[startElemIndexs.Count - 1][startElemIndexs[startElemIndexs.Count - 1].Count - 1]];
				int endIndex = geometry.OrdinatesArray.Length;

				if (lastInterpretation == 1)
				{
					WriteLine(writer, geometry, dimension, startIndex, endIndex);
				}
				else if (lastInterpretation == 2)
				{
					WriteCurve(writer, geometry, dimension, startIndex, endIndex);

				}
				else if (lastInterpretation == 3)
				{
					WriteRectangle(writer, geometry, dimension, startIndex, lastElementType);
				}
				else if (lastInterpretation == 4)
				{
					WriteCircle(writer, geometry, dimension, startIndex, endIndex);
				}
				else
				{
					throw new Exception(ExceptionDescription.NotValidInterpretation);
				}
			}
			else if (lastElementType == 1005 || lastElementType == 2005)
			{
				GenerateCompoundLine(writer, geometry, dimension, startElemIndexs[startElemIndexs.Count - 1][startElemIndexs[startElemIndexs.Count - 1].Count - 1]);
			}
			else
			{
				throw new Exception(ExceptionDescription.NotValidEtype);
			}
		}

		/// <summary>
		/// elementTypeIndex points at the compound header triplet, and its interpretation holds the
		/// number of subelements n. Subelement i sits at triplet elementTypeIndex + 3i, for i from
		/// 1 to n. Pieces 1 to n-1 are buffered first, then piece n, and only then is the total
		/// vertex count written, ahead of the buffered X,Y pairs.
		/// </summary>
		static void GenerateCompoundLine(BinaryWriter writer, SdoGeometry geometry, int dimension, int elementTypeIndex)
		{
			int compoundPieces = Convert.ToInt32(geometry.ElemArray[elementTypeIndex + 2]);
			Collection<double> points = new Collection<double>();
			int count = 0;
			for (int i = 1; i < compoundPieces; i++)
			{
				var interpretation = (int)geometry.ElemArray[elementTypeIndex + i * 3 + 2];
				var startIndex = (int)geometry.ElemArray[elementTypeIndex + i * 3];
				// Adding one vertex's width reaches the vertex where the next piece starts, which
				// adjacent pieces share. For example, at dimension 2 with the next offset 3, the
				// end is 2 + 2 = 4, covering vertices 1 and 2. The add methods then drop that
				// shared vertex again so it is written only once, by the next piece.
				var endIndex = (int)geometry.ElemArray[elementTypeIndex + (i + 1) * 3] - 1 + dimension;
				if (interpretation == 1)
				{
					count += AddLinePoints(points, geometry, dimension, startIndex, endIndex, false);
				}
				else if (interpretation == 2)
				{
					count += AddCurvePoints(points, geometry, dimension, startIndex, endIndex, false);
				}
				else
				{
					throw new Exception(ExceptionDescription.NotValidInterpretation);
				}
			}

			// In spite of its name, lastElementType holds the last subelement's interpretation, 1
			// for straight or 2 for arc, as the tests below show.
			var lastElementType = (int)geometry.ElemArray[elementTypeIndex + compoundPieces * 3 + 2];
			var lastStartIndex = (int)geometry.ElemArray[elementTypeIndex + compoundPieces * 3];
			int lastEndIndex;
			// If no triplet follows the compound, its last piece runs to the end of the ordinates;
			// otherwise it stops just before the next element's offset.
			if (elementTypeIndex + (compoundPieces + 1) * 3 >= geometry.ElemArray.Length)
			{
				lastEndIndex = geometry.OrdinatesArray.Length;
			}
			else
			{
				lastEndIndex = (int)geometry.ElemArray[elementTypeIndex + (compoundPieces + 1) * 3] - 1;
			}

			if (lastElementType == 1)
			{
				count += AddLinePoints(points, geometry, dimension, lastStartIndex, lastEndIndex, true);
			}
			else if (lastElementType == 2)
			{
				count += AddCurvePoints(points, geometry, dimension, lastStartIndex, lastEndIndex, true);
			}
			else
			{
				throw new Exception(ExceptionDescription.NotValidInterpretation);
			}

			// The count goes first so that a reader knows how many X,Y pairs follow.
			writer.Write(BitConverter.GetBytes(count));
			foreach (var item in points)
			{
				writer.Write(BitConverter.GetBytes(item));
			}
		}

		/// <summary>
		/// Offsets are 1-based, so the vertex at offset i has X at index i-1 and Y at i; any
		/// further ordinates are skipped by stepping by the dimension.
		/// </summary>
		static int AddLinePoints(Collection<double> points, SdoGeometry geometry, int dimension, int startIndex, int endIndex, bool isLastLine)
		{
			int result;
			if (isLastLine)
			{
				result = (endIndex - startIndex + 1) / dimension;
			}
			else
			{
				// For a non-last piece the range includes the shared end vertex. Dropping one
				// vertex from both the count and the range leaves it for the next piece: a range
				// of 1 to 4 at dimension 2 counts 1 point and adds only (ord[0], ord[1]).
				result = (endIndex - startIndex + 1) / dimension - 1;
				endIndex = endIndex - dimension;
			}

			for (int i = startIndex; i <= endIndex; i = i + dimension)
			{
				points.Add((double)geometry.OrdinatesArray[i - 1]);
				points.Add((double)geometry.OrdinatesArray[i]);
			}

			return result;
		}

		/// <summary>
		/// The arc is densified in full, end point included. When the arc is not the last piece,
		/// its final X,Y pair is removed and the count lowered by one, because the next piece
		/// starts at that same vertex.
		/// </summary>
		static int AddCurvePoints(Collection<double> points, SdoGeometry geometry, int dimension, int startIndex, int endIndex, bool isLastCurve)
		{
			Collection<Collection<double>> curvePoints = new Collection<Collection<double>>();
			int result = GenerateCurvePoints(curvePoints, geometry, dimension, startIndex, endIndex);
			foreach (var item in curvePoints)
			{
				foreach (var point in item)
				{
					points.Add(point);
				}
			}

			if (!isLastCurve)
			{
				result--;
				points.RemoveAt(points.Count - 1);
				points.RemoveAt(points.Count - 1);
			}

			return result;
		}

		static void WriteLine(BinaryWriter writer, SdoGeometry geometry, int dimension, int startIndex, int endIndex)
		{
			// Number of vertices in the 1-based range: offsets 1 to 9 at dimension 3 give 3
			// points, read from indexes (0,1), (3,4) and (6,7).
			int pointCount = (endIndex - startIndex + 1) / dimension;
			writer.Write(BitConverter.GetBytes(pointCount));
			for (int i = startIndex; i <= endIndex; i = i + dimension)
			{
				writer.Write(BitConverter.GetBytes((double)geometry.OrdinatesArray[i - 1]));
				writer.Write(BitConverter.GetBytes((double)geometry.OrdinatesArray[i]));
			}
		}

		/// <summary>
		/// Writes the densified arc string as one count followed by each arc's block of X,Y pairs,
		/// in order; the count matches the pairs as described on GenerateCurvePoints.
		/// </summary>
		static void WriteCurve(BinaryWriter writer, SdoGeometry geometry, int dimension, int startIndex, int endIndex)
		{
			Collection<Collection<double>> targetPoints = new Collection<Collection<double>>();
			int count = GenerateCurvePoints(targetPoints, geometry, dimension, startIndex, endIndex);
			writer.Write(BitConverter.GetBytes(count));
			foreach (var item in targetPoints)
			{
				foreach (var point in item)
				{
					writer.Write(BitConverter.GetBytes(point));
				}
			}
		}

		/// <summary>
		/// The two stored corners are taken as the lower-left and upper-right. The ring is closed
		/// with five points, so the first corner is repeated.
		/// </summary>
		static void WriteRectangle(BinaryWriter writer, SdoGeometry geometry, int dimension, int startIndex, int elementType)
		{
			int leftBottomIndex = startIndex - 1;
			int rightTopIndex = startIndex - 1 + dimension;

			PointShape leftBottomPoint = new PointShape((double)geometry.OrdinatesArray[leftBottomIndex], (double)geometry.OrdinatesArray[leftBottomIndex + 1]);
			PointShape rightTopPoint = new PointShape((double)geometry.OrdinatesArray[rightTopIndex], (double)geometry.OrdinatesArray[rightTopIndex + 1]);

			writer.Write(BitConverter.GetBytes(5));
			// Interior rings go lower-left, upper-left, upper-right, lower-right, back to start,
			// which is clockwise. Exterior rings go lower-left, lower-right, upper-right,
			// upper-left, which is counterclockwise. For corners (0,0) and (4,3) the exterior ring
			// is (0,0),(4,0),(4,3),(0,3),(0,0).
			if (elementType == 2003)
			{
				writer.Write(BitConverter.GetBytes(leftBottomPoint.X));
				writer.Write(BitConverter.GetBytes(leftBottomPoint.Y));
				writer.Write(BitConverter.GetBytes(leftBottomPoint.X));
				writer.Write(BitConverter.GetBytes(rightTopPoint.Y));
				writer.Write(BitConverter.GetBytes(rightTopPoint.X));
				writer.Write(BitConverter.GetBytes(rightTopPoint.Y));
				writer.Write(BitConverter.GetBytes(rightTopPoint.X));
				writer.Write(BitConverter.GetBytes(leftBottomPoint.Y));
				writer.Write(BitConverter.GetBytes(leftBottomPoint.X));
				writer.Write(BitConverter.GetBytes(leftBottomPoint.Y));
			}
			else
			{
				writer.Write(BitConverter.GetBytes(leftBottomPoint.X));
				writer.Write(BitConverter.GetBytes(leftBottomPoint.Y));
				writer.Write(BitConverter.GetBytes(rightTopPoint.X));
				writer.Write(BitConverter.GetBytes(leftBottomPoint.Y));
				writer.Write(BitConverter.GetBytes(rightTopPoint.X));
				writer.Write(BitConverter.GetBytes(rightTopPoint.Y));
				writer.Write(BitConverter.GetBytes(leftBottomPoint.X));
				writer.Write(BitConverter.GetBytes(rightTopPoint.Y));
				writer.Write(BitConverter.GetBytes(leftBottomPoint.X));
				writer.Write(BitConverter.GetBytes(leftBottomPoint.Y));
			}
		}

		/// <summary>
		/// Only the first three stored points are used. The circle is swept from the first point
		/// back to itself, so start and end angles are equal and GenerateAddCurvePoints covers a
		/// full turn.
		/// </summary>
		static void WriteCircle(BinaryWriter writer, SdoGeometry geometry, int dimension, int startIndex, int endIndex)
		{
			Collection<Collection<double>> threeTupleOrdinates = GetThreeTupleOrdinates(geometry, dimension, startIndex, endIndex);
			var begionPointX = threeTupleOrdinates[0][0];
			var begionPointY = threeTupleOrdinates[0][1];
			Collection<double> circlePoints = new Collection<double>();
			var count = GenerateAddCurvePoints(circlePoints, threeTupleOrdinates[0], begionPointX, begionPointY, begionPointX, begionPointY);
			circlePoints.Insert(0, begionPointY);
			circlePoints.Insert(0, begionPointX);
			circlePoints.Add(begionPointX);
			circlePoints.Add(begionPointY);

			// The interior points plus the start added in front and again at the end: a full turn
			// gives 2pi*2/pi*96 = 384 samples, 382 interior points, and a count of 384.
			count = count + 2;
			writer.Write(BitConverter.GetBytes(count));
			foreach (var item in circlePoints)
			{
				writer.Write(BitConverter.GetBytes(item));
			}
		}

		/// <summary>
		/// Each arc contributes its start point plus its interior points, and only the last arc
		/// also adds its end point. The last arc's start is inserted here, so the total is always
		/// interior points plus arcs plus 1.
		/// </summary>
		static int GenerateCurvePoints(Collection<Collection<double>> targetPoints, SdoGeometry geometry, int dimension, int startIndex, int endIndex)
		{
			// Every tuple is one arc written as start, middle and end. Consecutive arcs share
			// their end and start vertices, which is why every arc but the last adds only its
			// start.
			Collection<Collection<double>> threeTupleOrdinates = GetThreeTupleOrdinates(geometry, dimension, startIndex, endIndex);
			int result = 0;
			for (int i = 0; i < threeTupleOrdinates.Count - 1; i++)
			{
				var startPointX = threeTupleOrdinates[i][0];
				var startPointY = threeTupleOrdinates[i][1];
				var endPointX = threeTupleOrdinates[i][4];
				var endPointY = threeTupleOrdinates[i][5];

				Collection<double> tempPoints = new Collection<double>();
				var tempResult = GenerateAddCurvePoints(tempPoints, threeTupleOrdinates[i], startPointX, startPointY, endPointX, endPointY);
				tempPoints.Insert(0, startPointY);
				tempPoints.Insert(0, startPointX);
				targetPoints.Add(tempPoints);

				result += tempResult + 1;
			}

			var lastStartPointX = threeTupleOrdinates[threeTupleOrdinates.Count - 1][0];
			var lastStartPointY = threeTupleOrdinates[threeTupleOrdinates.Count - 1][1];
			var lastEndPointX = threeTupleOrdinates[threeTupleOrdinates.Count - 1][4];
			var lastEndPointY = threeTupleOrdinates[threeTupleOrdinates.Count - 1][5];
			Collection<double> lastPoints = new Collection<double>();
			var lastResult = GenerateAddCurvePoints(lastPoints, threeTupleOrdinates[threeTupleOrdinates.Count - 1], lastStartPointX, lastStartPointY, lastEndPointX, lastEndPointY);
			lastPoints.Add(lastEndPointX);
			lastPoints.Add(lastEndPointY);
			// The earlier arcs wrote their own start points, but not the point this last arc
			// starts from.
			lastPoints.Insert(0, lastStartPointY);
			lastPoints.Insert(0, lastStartPointX);
			lastResult = lastResult + 1;

			targetPoints.Add(lastPoints);
			result += lastResult + 1;
			return result;
		}

		/// <summary>
		/// Splits the 1-based range into arcs of three vertices, moving two vertices each time so
		/// each arc starts at the previous arc's end. Each tuple keeps only X and Y, six doubles in
		/// all. At dimension 2, offsets 1 to 10 (five vertices) give arcs made of vertices 1 to 3
		/// and 3 to 5.
		/// </summary>
		static Collection<Collection<double>> GetThreeTupleOrdinates(SdoGeometry geometry, int dimension, int startIndex, int endIndex)
		{
			Collection<Collection<double>> threeTupleOrdinates = new Collection<Collection<double>>();
			// The loop runs while a start offset still has a vertex after it. A range that does
			// not hold an odd number of vertices, three or more, makes the inner loop read past
			// the ordinates.
			for (int i = startIndex; i <= endIndex - dimension; i = i + dimension * 2)
			{
				threeTupleOrdinates.Add(new Collection<double>());
				for (int j = i; j <= i + dimension * 3 - 1; j = j + dimension)
				{
					threeTupleOrdinates[threeTupleOrdinates.Count - 1].Add((double)geometry.OrdinatesArray[j - 1]);
					threeTupleOrdinates[threeTupleOrdinates.Count - 1].Add((double)geometry.OrdinatesArray[j]);
				}
			}

			return threeTupleOrdinates;
		}

		/// <summary>
		/// Finds the circle through the three points as the crossing of the perpendicular bisectors
		/// of chords start-middle and middle-end. Each bisector has slope -(dx/dy) and passes
		/// through the chord's midpoint. A chord with equal X has a horizontal bisector, and one
		/// with equal Y has a vertical bisector, which are taken as separate cases to avoid
		/// dividing by zero.
		/// </summary>
		static Collection<double> GetCurveCenter(Collection<double> threeTupleOrdinates)
		{
			double centerX = 0;
			double centerY = 0;
			Collection<double> result = new Collection<double>();
			var startPointX = threeTupleOrdinates[0];
			var startPointY = threeTupleOrdinates[1];
			var middlePointX = threeTupleOrdinates[2];
			var middlePointY = threeTupleOrdinates[3];
			var endPointX = threeTupleOrdinates[4];
			var endPointY = threeTupleOrdinates[5];

			// Chord start-middle is vertical, so its bisector is the horizontal line through the
			// mean of the two Y values.
			if (Math.Abs(startPointX - middlePointX) == 0)
			{
				centerY = (startPointY + middlePointY) / 2;
				if (Math.Abs(middlePointY - endPointY) == 0)
				{
					centerX = (middlePointX + endPointX) / 2;
				}
				else
				{
					double tempk = -((middlePointX - endPointX) / (middlePointY - endPointY));
					double tempb = (middlePointY + endPointY) / 2 - tempk * (middlePointX + endPointX) / 2;
					centerX = (centerY - tempb) / tempk;
				}
			}
			else if (Math.Abs(startPointY - middlePointY) == 0)
			{
				centerX = (startPointX + middlePointX) / 2;
				if (Math.Abs(middlePointX - endPointX) == 0)
				{
					centerY = (middlePointY + endPointY) / 2;
				}
				else
				{
					double tempk = -((middlePointX - endPointX) / (middlePointY - endPointY));
					double tempb = (middlePointY + endPointY) / 2 - tempk * (middlePointX + endPointX) / 2;
					centerY = tempk * centerX + tempb;
				}
			}
			else
			{
				// In the general case both bisectors are sloped lines. For (0,1), (1,0), (0,-1),
				// k1 = 1 and b1 = 0, k2 = -1, and the crossing is centerX = 0 and centerY = 0.
				var k1 = -((startPointX - middlePointX) / (startPointY - middlePointY));
				var b1 = (startPointY + middlePointY) / 2 - k1 * (startPointX + middlePointX) / 2;
				if (Math.Abs(middlePointX - endPointX) == 0)
				{
					centerY = (middlePointY + endPointY) / 2;
					centerX = (centerY - b1) / k1;
				}
				else if (Math.Abs(middlePointY - endPointY) == 0)
				{
					centerX = (middlePointX + endPointX) / 2;
					centerY = k1 * centerX + b1;
				}
				else
				{
					var k2 = -((middlePointX - endPointX) / (middlePointY - endPointY));
					// Setting k1*x + b1 equal to k2*x + b2 gives x = (b2 - b1)/(k1 - k2), where b2
					// is written out in full as the first two terms of the numerator.
					centerX = ((middlePointY + endPointY) / 2 - (k2 * (middlePointX + endPointX) / 2) - b1) / (k1 - k2);
					centerY = centerX * k1 + b1;
				}
			}

			result.Add(centerX);
			result.Add(centerY);
			return result;
		}

		/// <summary>
		/// Decides the turning direction from which side of the chord start-end the middle point
		/// lies on, and which way the chord runs. For (0,1), (1,0), (0,-1) the chord is vertical,
		/// the middle lies to its right and the chord runs downward, so the result is Clockwise.
		/// </summary>
		static CurveDirection GetCurveDirection(Collection<double> threeTupleOrdinates)
		{
			CurveDirection direction;
			double startPointX = threeTupleOrdinates[0];
			double startPointY = threeTupleOrdinates[1];
			double middlePointX = threeTupleOrdinates[2];
			double middlePointY = threeTupleOrdinates[3];
			double endPointX = threeTupleOrdinates[4];
			double endPointY = threeTupleOrdinates[5];
			if (Math.Abs(startPointX - endPointX) == 0)
			{
				if (middlePointX <= startPointX)
				{
					direction = startPointY >= endPointY ? CurveDirection.Anticlockwise : CurveDirection.Clockwise;
				}
				else
				{
					direction = startPointY >= endPointY ? CurveDirection.Clockwise : CurveDirection.Anticlockwise;
				}
			}
			else if (Math.Abs(startPointY - endPointY) == 0)
			{
				if (middlePointY <= startPointY)
				{
					direction = startPointX >= endPointX ? CurveDirection.Clockwise : CurveDirection.Anticlockwise;
				}
				else
				{
					direction = startPointX >= endPointX ? CurveDirection.Anticlockwise : CurveDirection.Clockwise;
				}
			}
			else
			{
				// The chord's line is y = kx + b. Comparing the middle point's Y with the line's
				// value at the same X tells whether it lies below or above the chord.
				double k = (startPointY - endPointY) / (startPointX - endPointX);
				double b = startPointY - k * startPointX;
				double yValue = middlePointX * k + b;
				if (middlePointY <= yValue)
				{
					direction = startPointX >= endPointX ? CurveDirection.Clockwise : CurveDirection.Anticlockwise;
				}
				else
				{
					direction = startPointX >= endPointX ? CurveDirection.Anticlockwise : CurveDirection.Clockwise;
				}
			}

			return direction;
		}

		/// <summary>
		/// Returns the polar angle of the edge point about the center in the range [0, 2pi). It
		/// works on the sine and the sign of dx, using r as the distance from the center.
		/// </summary>
		static double GetCircleAngle(double r, double centerX, double CenterY, double edgeX, double edgeY)
		{
			double xSub = edgeX - centerX;
			// Asin gives only [-pi/2, pi/2], so the sign of dx picks the quadrant. (-1,0) about
			// the origin gives pi, (0,-1) gives 2pi - pi/2 = 3pi/2, and (-0.707,-0.707) gives pi +
			// pi/4 = 5pi/4.
			double angle = Math.Asin((edgeY - CenterY) / r);
			if (angle >= 0)
			{
				if (xSub < 0)
				{
					angle = Math.PI - angle;
				}
			}
			else
			{
				if (xSub >= 0)
				{
					angle = 2 * Math.PI + angle;
				}
				else
				{
					angle = Math.PI - angle;
				}
				
			}

			return angle;
		}

		/// <summary>
		/// Adds to target only the interior points of the arc, leaving out its start and end, and
		/// returns how many it added. Callers add the endpoints themselves. The radius is measured
		/// from the center to the start point.
		/// </summary>
		static int GenerateAddCurvePoints(Collection<double> target, Collection<double> ordinates, double startX, double startY, double endX, double endY)
		{
			Collection<double> center = GetCurveCenter(ordinates);
			CurveDirection direction = GetCurveDirection(ordinates);
			double cenX = center[0];
			double cenY = center[1];
			double r = Math.Sqrt(Math.Pow(cenX - startX, 2) + Math.Pow(cenY - startY, 2));
			double startAngle = GetCircleAngle(r, cenX, cenY, startX, startY);
			double endAngle = GetCircleAngle(r, cenX, cenY, endX, endY);
			// Both angles lie in [0, 2pi). Shifting one of them by a full turn makes the sweep
			// from start to end run in the arc's own direction, even when it crosses angle zero.
			// Equal angles, as a circle gives, sweep a full turn.
			if (endAngle >= startAngle && direction == CurveDirection.Clockwise)
			{
				endAngle -= 2 * Math.PI;
			}
			if (startAngle >= endAngle && direction == CurveDirection.Anticlockwise)
			{
				startAngle -= 2 * Math.PI;
			}
			
			// Samples per arc at 96 per quarter turn, cut to a whole number: a clockwise arc from
			// pi/2 to 3pi/2 becomes a sweep from pi/2 to -pi/2 of size pi, and so gets 192
			// samples.
			int curvePoints = (int)(Math.Abs(endAngle - startAngle) * 2 / Math.PI * defaultQuaterNumber);
			// Two samples or fewer means a sweep under about a 48th of a quarter turn. Then
			// nothing is added and the arc is left as its straight chord between the endpoints.
			if (curvePoints > 2)
			{
				// Dividing by samples minus one spaces all samples evenly with both endpoints
				// included, so only samples 2 to n-1 are produced here. A quarter arc gives 96
				// samples, a step of (pi/2)/95, and 94 interior points.
				double step = Math.Abs(endAngle - startAngle) / (curvePoints - 1);
				if (direction == CurveDirection.Clockwise)
				{
					step = -step;
				}
				double tempAngle = startAngle + step;
				for (int i = 2; i <= curvePoints - 1; i++)
				{
					target.Add(Math.Cos(tempAngle) * r + cenX);
					target.Add(Math.Sin(tempAngle) * r + cenY);
					tempAngle += step;
				}

				return curvePoints - 2;
			}

			return 0;
		}
	}
}
