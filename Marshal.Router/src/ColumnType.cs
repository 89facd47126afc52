/*
 * Names SQL column type codes with fixed integer values, so a code that arrives as a number can be
 * cast to a member and compared.
 */
namespace Marshal.Router
{
  public enum ColumnType
  {        	
    LONGNVARCHAR = -16,
    NCHAR = -15,
    NVARCHAR = -9,
    ROWID = -8,
    BIT = -7,
    TINYINT = -6,
    BIGINT = -5,
    LONGVARBINARY = -4,
    VARBINARY = -3,
    BINARY = -2,
    LONGVARCHAR = -1,
    /// <summary>
    /// NULL is the zero member, so default(ColumnType) is NULL.
    /// </summary>
    NULL = 0,
    CHAR = 1,
    NUMERIC = 2,
    DECIMAL = 3,
    INTEGER = 4,
    SMALLINT = 5,
    FLOAT = 6,
    REAL = 7,
    DOUBLE = 8,
    VARCHAR = 12,
    BOOLEAN = 16,
    DATALINK = 70,
    DATE = 91,
    TIME = 92,
    TIMESTAMP = 93,
    OTHER = 1111,
    JAVA_OBJECT = 2000,
    DISTINCT = 2001,
    STRUCT = 2002,
    ARRAY = 2003,
    BLOB = 2004,
    CLOB = 2005,
    REF = 2006,
    SQLXML = 2009,
    NCLOB = 2011,		
  }//ColumnType
}//ns
