/*
 * Checks how Type2ColumnType maps .NET types to column types: the int code and the name must both
 * match the ColumnType enum member.
 */
using System;
using Xunit;

namespace Marshal.Router.Tests
{
	public class Type2ColumnTypeTests
	{
		/// <summary>
		/// Nullable value types, strings and arrays are expected to report nullable. uint? maps
		/// like int, and int[] falls back to LONGNVARCHAR.
		/// </summary>
		[Theory]
		[InlineData(typeof(int), ColumnType.INTEGER, false)]
		[InlineData(typeof(uint?), ColumnType.INTEGER, true)]
		[InlineData(typeof(short), ColumnType.SMALLINT, false)]
		[InlineData(typeof(long), ColumnType.BIGINT, false)]
		[InlineData(typeof(float), ColumnType.FLOAT, false)]
		[InlineData(typeof(double), ColumnType.DOUBLE, false)]
		[InlineData(typeof(decimal), ColumnType.DECIMAL, false)]
		[InlineData(typeof(DateTime?), ColumnType.TIMESTAMP, true)]
		[InlineData(typeof(bool), ColumnType.BOOLEAN, false)]
		[InlineData(typeof(byte[]), ColumnType.LONGVARBINARY, true)]
		[InlineData(typeof(string), ColumnType.LONGNVARCHAR, true)]
		[InlineData(typeof(int[]), ColumnType.LONGNVARCHAR, true)]
		public void MapsEachTypeToItsColumnType(Type type, ColumnType expected, bool nullable)
		{
			Type2ColumnType mapped = new Type2ColumnType(type);
			Assert.Equal((int)expected, mapped.ColumnTypeInt);
			Assert.Equal(expected.ToString(), mapped.ColumnTypeName);
			Assert.Equal(nullable, mapped.IsNullable);
		}
	}
}
