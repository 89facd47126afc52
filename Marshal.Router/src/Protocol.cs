/*
 * Holds the string keys and values shared by requests, responses, result metadata, schema listings
 * and errors, grouped by prefix: REQ_ for what a request may carry, RES_ for response fields, MDT_
 * for column metadata, SCM_ for schema results and ERR_ for errors. Several constants in different
 * groups share one value, so a key's meaning depends on the structure it sits in, not on the
 * string alone.
 */
namespace Marshal.Router
{
	/// <summary>
	/// Every member is a public const, so its value is copied into each assembly that uses it at
	/// compile time; a changed value takes effect elsewhere only after those assemblies are
	/// rebuilt.
	/// </summary>
	public class Protocol
	{
		/// <summary>
		/// Connection settings: the connection string, the timeout, and a user and password kept
		/// apart from the connection string.
		/// </summary>
		public const string REQ_CONNECTIONSTRING = "connectionstring";
		public const string REQ_CONNECTIONTIMEOUT = "timeout";
		public const string REQ_CONNECTIONUSER = "user";
		public const string REQ_CONNECTIONPASSWORD = "password";
		public const string REQ_FORNAME = "forname";
		public const string REQ_STATEMENTS = "statements";
		public const string REQ_STATEMENT = "statement";
		public const string REQ_PARAMETERS = "parameters";
		public const string REQ_TYPE = "type";
		public const string REQ_VALUE = "value";
		public const string REQ_RESULT = "result";
		/// <summary>
		/// The mode key takes one of the two values below, ordinal or name; RES_MODE_ORDINAL
		/// repeats ordinal for the response side.
		/// </summary>
		public const string REQ_MODE = "mode";
		public const string REQ_MODE_ORDINAL = "ordinal";
		public const string REQ_MODE_NAME = "name";
		public const string REQ_METADATA = "metadata";
		public const string REQ_ECHO = "echo";
		public const string REQ_SCHEMA = "schema";
		/// <summary>
		/// These filter keys reuse the strings of the SCM_TABLE_* and SCM_COLUMN_NAME result keys;
		/// for example, REQ_TABLE_CAT and SCM_TABLE_CAT are both table_cat.
		/// </summary>
		public const string REQ_TABLE_CAT = "table_cat";
		public const string REQ_TABLE_SCHEM = "table_schem";
		public const string REQ_TABLE_NAME = "table_name";
		public const string REQ_TABLE_TYPE = "table_type";
		public const string REQ_COLUMN_NAME = "column_name";
		public const string REQ_OMIT_TABLES = "omit_tables";
		public const string REQ_OMIT_COLUMNS = "omit_columns";
		public const string REQ_EMIT_MISC = "emit_misc";
		public const string REQ_SCHEMA_COLUMNS = "schema_columns";
		/// <summary>
		/// Each of schema_fk, schema_pk and schema_idx has an SCM_ constant with the same value
		/// (SCM_FK, SCM_PK, SCM_IDX), and the schema_idx_table_* request keys equal
		/// SCM_IDX_TABLE_*.
		/// </summary>
		public const string REQ_SCHEMA_FK = "schema_fk";
		/// <summary>
		/// Foreign-key filters come in two sets of catalog, schema and name: one with pk_ in the
		/// key and one with fk_.
		/// </summary>
		public const string REQ_SCHEMA_FK_PK_TABLE_CAT = "schema_fk_pk_table_cat";
		public const string REQ_SCHEMA_FK_PK_TABLE_SCHEM = "schema_fk_pk_table_schem";
		public const string REQ_SCHEMA_FK_PK_TABLE_NAME = "schema_fk_pk_table_name";
		public const string REQ_SCHEMA_FK_FK_TABLE_CAT = "schema_fk_fk_table_cat";
		public const string REQ_SCHEMA_FK_FK_TABLE_SCHEM = "schema_fk_fk_table_schem";
		public const string REQ_SCHEMA_FK_FK_TABLE_NAME = "schema_fk_fk_table_name";
		public const string REQ_SCHEMA_PK = "schema_pk";
		public const string REQ_SCHEMA_PK_TABLE_CAT = "schema_pk_table_cat";
		public const string REQ_SCHEMA_PK_TABLE_SCHEM = "schema_pk_table_schem";
		public const string REQ_SCHEMA_PK_TABLE_NAME = "schema_pk_table_name";
		public const string REQ_SCHEMA_IDX = "schema_idx";
		public const string REQ_SCHEMA_IDX_TABLE_CAT = "schema_idx_table_cat";
		public const string REQ_SCHEMA_IDX_TABLE_SCHEM = "schema_idx_table_schem";
		public const string REQ_SCHEMA_IDX_TABLE_NAME = "schema_idx_table_name";
		public const string REQ_SCHEMA_IDX_UNIQUE = "schema_idx_unique";
		public const string REQ_SCHEMA_IDX_APPROXIMATE = "schema_idx_approximate";
		/// <summary>
		/// RES_RESULT has the same value as REQ_RESULT, and RES_INDEX the same as MDT_INDEX.
		/// </summary>
		public const string RES_INFO = "info";
		public const string RES_RESULT = "result";
		public const string RES_INDEX = "index";
		public const string RES_MODE = "mode";
		public const string RES_MODE_ORDINAL = "ordinal";
		/// <summary>
		/// MDT_COLUMNS and SCM_COLUMNS are both columns, and MDT_ORDINAL equals REQ_MODE_ORDINAL
		/// and RES_MODE_ORDINAL.
		/// </summary>
		public const string MDT_INDEX = "index";
		public const string MDT_COLUMNS = "columns";
		public const string MDT_COLUMNTYPE = "columntype";
		public const string MDT_PRECISION = "precision";
		public const string MDT_SCALE = "scale";
		public const string MDT_ISAUTOINCREMENT = "isautoincrement";
		public const string MDT_ISCASESENSITIVE = "iscasesensitive";
		public const string MDT_ISNULLABLE = "isnullable";
		public const string MDT_ISSIGNED = "issigned";
		public const string MDT_CATALOGNAME = "catalogname";
		public const string MDT_COLUMNCLASSNAME = "columnclassname";
		public const string MDT_COLUMNLABEL = "columnlabel";
		public const string MDT_COLUMNNAME = "columnname";
		public const string MDT_COLUMNTYPENAME = "columntypename";
		public const string MDT_SCHEMANAME = "schemaname";
		public const string MDT_TABLENAME = "tablename";
		public const string MDT_ORDINAL = "ordinal";
		public const string SCM_TABLES = "tables";
		public const string SCM_COLUMNS = "columns";
		public const string SCM_TABLE_CAT = "table_cat";
		public const string SCM_TABLE_SCHEM = "table_schem";
		public const string SCM_TABLE_NAME = "table_name";
		public const string SCM_TABLE_TYPE = "table_type";
		public const string SCM_REMARKS = "remarks";
		public const string SCM_TYPE_CAT = "type_cat";
		public const string SCM_TYPE_SCHEM = "type_schem";
		public const string SCM_TYPE_NAME = "type_name";
		public const string SCM_SELF_REFERENCING_COL_NAME = "self_referencing_col_name";
		public const string SCM_REF_GENERATION = "ref_generation";
		public const string SCM_COLUMN_NAME = "column_name";
		public const string SCM_DATA_TYPE = "data_type";
		public const string SCM_COLUMN_SIZE = "column_size";
		public const string SCM_BUFFER_LENGTH = "buffer_length";
		public const string SCM_DECIMAL_DIGITS = "decimal_digits";
		public const string SCM_NUM_PREC_RADIX = "num_prec_radix";
		public const string SCM_NULLABLE = "nullable";
		public const string SCM_COLUMN_DEF = "column_def";
		public const string SCM_SQL_DATA_TYPE = "sql_data_type";
		public const string SCM_SQL_DATETIME_SUB = "sql_datetime_sub";
		public const string SCM_CHAR_OCTET_LENGTH = "char_octet_length";
		public const string SCM_ORDINAL_POSITION = "ordinal_position";
		public const string SCM_IS_NULLABLE = "is_nullable";
		public const string SCM_SCOPE_CATLOG = "scope_catalog";
		public const string SCM_SCOPE_SCHEMA = "scope_schema";
		public const string SCM_SCOPE_TABLE = "scope_table";
		public const string SCM_SOURCE_DATA_TYPE = "source_data_type";
		public const string SCM_IS_AUTOINCREMENT = "is_autoincrement";
		/// <summary>
		/// The misc group carries database and driver details as separate major, minor, name and
		/// version keys.
		/// </summary>
		public const string SCM_MISC = "misc";
		public const string SCM_DATABASE_MAJOR_VERSION = "database_major_version";
		public const string SCM_DATABASE_MINOR_VERSION = "database_minor_version";
		public const string SCM_DATABASE_PRODUCT_NAME = "database_product_name";
		public const string SCM_DATABASE_PRODUCT_VERSION = "database_product_version";
		public const string SCM_DRIVER_MAJOR_VERSION = "driver_major_version";
		public const string SCM_DRIVER_MINOR_VERSION = "driver_minor_version";
		public const string SCM_DRIVER_NAME = "driver_name";
		public const string SCM_DRIVER_VERSION = "driver_version";
		public const string SCM_IDENTIFIER_QUOTE_STRING = "identifier_quote_string";
		/// <summary>
		/// Unlike the other keys, the foreign- and primary-key result fields use camel case with sz
		/// and i prefixes. The PK set reuses the FK set's strings; for example, SCM_PK_TABLE_NAME
		/// and SCM_FK_PK_TABLE_NAME are both szPkTableName.
		/// </summary>
		public const string SCM_FK = "schema_fk";
		public const string SCM_FK_PK_TABLE_CAT = "szPkTableCat";
		public const string SCM_FK_PK_TABLE_SCHEM = "szPkTableSchem";
		public const string SCM_FK_PK_TABLE_NAME = "szPkTableName";
		public const string SCM_FK_PK_COLUMN_NAME = "szPkColName";
		public const string SCM_FK_FK_TABLE_CAT = "szFkTableCat";
		public const string SCM_FK_FK_TABLE_SCHEM = "szFkTableSchem";
		public const string SCM_FK_FK_TABLE_NAME = "szFkTableName";
		public const string SCM_FK_FK_COLUMN_NAME = "szFkColName";
		/// <summary>
		/// SCM_FK_PK_NAME and SCM_PK_NAME share szPkName, and both sequence keys are iKeySeq.
		/// </summary>
		public const string SCM_FK_FK_NAME = "szFkName";
		public const string SCM_FK_PK_NAME = "szPkName";
		public const string SCM_FK_IDX = "iKeySeq";
		public const string SCM_PK = "schema_pk";
		public const string SCM_PK_TABLE_CAT = "szPkTableCat";
		public const string SCM_PK_TABLE_SCHEM = "szPkTableSchem";
		public const string SCM_PK_TABLE_NAME = "szPkTableName";
		public const string SCM_PK_COLUMN_NAME = "szPkColName";
		public const string SCM_PK_NAME = "szPkName";
		public const string SCM_PK_IDX = "iKeySeq";
		/// <summary>
		/// Index result keys keep the schema_idx_ prefix on every field, unlike the FK and PK
		/// result keys.
		/// </summary>
		public const string SCM_IDX = "schema_idx";
		public const string SCM_IDX_TABLE_CAT = "schema_idx_table_cat";
		public const string SCM_IDX_TABLE_SCHEM = "schema_idx_table_schem";
		public const string SCM_IDX_TABLE_NAME = "schema_idx_table_name";
		public const string SCM_IDX_NON_UNIQUE = "schema_idx_non_unique";
		public const string SCM_IDX_INDEX_QUALIFIER = "schema_idx_index_qualifier";
		public const string SCM_IDX_INDEX_NAME = "schema_idx_index_name";
		public const string SCM_IDX_TYPE = "schema_idx_type";
		public const string SCM_IDX_ORDINAL_POSITION = "schema_idx_ordinal_position";
		public const string SCM_IDX_COLUMN_NAME = "schema_idx_column_name";
		public const string SCM_IDX_ASC_OR_DESC = "schema_idx_asc_or_desc";
		public const string SCM_IDX_CARDINALITY = "schema_idx_cardinality";
		public const string SCM_IDX_PAGES = "schema_idx_pages";
		public const string SCM_IDX_FILTER_CONDITION = "schema_idx_filter_condition";
		/// <summary>
		/// No other constant here uses the values err or request, so they cannot collide with a
		/// data field of this class.
		/// </summary>
		public const string ERR_ERROR = "err";
		public const string ERR_REQUEST = "request";
	}
}
