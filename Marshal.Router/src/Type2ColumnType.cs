/*
 * Maps a CLR type to a ColumnType and a nullability flag in the constructor. Reference types and
 * Nullable<T> count as nullable. Signed and unsigned integers of one size share a column type:
 * uint and int? both give INTEGER, and only int? is nullable. Any type not listed, string
 * included, keeps the LONGNVARCHAR default.
 */
using System;

namespace Marshal.Router
{
	public class Type2ColumnType
	{
		private Type _t;
		private bool _isNullable = true;
		private ColumnType _ct = ColumnType.LONGNVARCHAR;
		public bool IsNullable
		{
			get
			{
				return this._isNullable;
			}
		}
		public int ColumnTypeInt
		{
			get
			{
				return (int)this._ct;
			}
		}
		public string ColumnTypeName
		{
			get
			{
				return this._ct.ToString();
			}
		}
		public Type Type
		{
			get
			{
				return this._t;
			}
		}
		public Type2ColumnType(Type t)
		{
			this._t = t;
			// byte[] and string are reference types, so both are nullable.
			this._isNullable = (!t.IsValueType || Nullable.GetUnderlyingType(t) != null);
			if (t == typeof(int) || t == typeof(int?) || t == typeof(uint) || t == typeof(uint?))
			{
				this._ct = ColumnType.INTEGER;
				return;
			}
			if (t == typeof(short) || t == typeof(short?) || t == typeof(ushort) || t == typeof(ushort?))
			{
				this._ct = ColumnType.SMALLINT;
				return;
			}
			if (t == typeof(long) || t == typeof(long?) || t == typeof(ulong) || t == typeof(ulong?))
			{
				this._ct = ColumnType.BIGINT;
				return;
			}
			if (t == typeof(float) || t == typeof(float?))
			{
				this._ct = ColumnType.FLOAT;
				return;
			}
			if (t == typeof(double) || t == typeof(double?))
			{
				this._ct = ColumnType.DOUBLE;
				return;
			}
			if (t == typeof(decimal) || t == typeof(decimal?))
			{
				this._ct = ColumnType.DECIMAL;
				return;
			}
			if (t == typeof(DateTime) || t == typeof(DateTime?))
			{
				this._ct = ColumnType.TIMESTAMP;
				return;
			}
			if (t == typeof(bool) || t == typeof(bool?))
			{
				this._ct = ColumnType.BOOLEAN;
				return;
			}
			// Among arrays only byte[] is recognized; arrays of other element types fall through
			// to LONGNVARCHAR.
			if (t == typeof(byte[]))
			{
				this._ct = ColumnType.LONGVARBINARY;
			}
		}
	}
}
