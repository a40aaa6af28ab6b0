/*
 * Imports a MySQL schema and a PostgreSQL schema from live servers and checks the UI schema tree
 * that each adapter builds. Import validates the connection, lists the tables and then the
 * routines of one schema, and hands them together to GetUISchemas. AssertItems checks the table
 * part, which both servers share except for the varchar display text and whether price is flagged
 * incompatible.
 */
using System.Collections.Generic;
using System.Linq;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.UISchemas;
using Xunit;

namespace Program.Tests.EditModelAppliance
{
	/// <summary>
	/// Schema import as the ConfigTool runs it offline (DBTableSelector lists, DatabaseEnumeration.DoEnumSchema reads):
	/// the adapter lists the tables and routines of a schema, then its GetUISchemas reads them into the UI schema
	/// classes. Against the MariaDB and PostgreSQL servers .ci/databases.sh starts on 127.0.0.1 (database
	/// valreno_test: table items, routine add_item).
	/// </summary>
	public class DatabaseSchemaTests
	{
		static IList<UISchema> Import(DbAdapter adapter, string schema)
		{
			Assert.Equal("The connection is valid", adapter.ValidateConnection());
			List<string> schemas = new List<string> { schema };
			// Tables come before routines in the array, which is why the tests read the table
			// schema at index 0 and the routine schema at index 1.
			return adapter.GetUISchemas(adapter.GetTables(schemas).Concat(adapter.GetRoutines(schemas)).ToArray());
		}

		static void AssertItems(UISchema tables, string name, string varchar, bool decimalIncompatible)
		{
			UITableSchema items = Assert.IsType<UITableSchema>(Assert.Single(tables.Children));
			Assert.Equal(name, items.Name);
			UIColumnSchema[] columns = items.Children.Cast<UIColumnSchema>().ToArray();
			Assert.Equal(new[] { "id", "name", "price" }, columns.Select(c => c.Name));
			// id and name are required and price is not; price is flagged as an incompatible type
			// on MariaDB and not on PostgreSQL.
			Assert.Equal(new[] { "Yes", "Yes", "No" }, columns.Select(c => c.Required));
			Assert.Equal(varchar, columns[1].DisplayType);
			Assert.Equal(new[] { false, false, decimalIncompatible }, columns.Select(c => c.IncompatibleType));
		}

		[Fact]
		public void MySqlTablesAndProceduresAreImportedFromMariaDB()
		{
			UIMySqlAdapter adapter = new UIMySqlAdapter(new Project("P"), "Db") { Host = "127.0.0.1", Port = 3306, Username = "valreno", Password = "valreno", ConnectionTimeout = 30 };
			// The server's schema list, fetched with a null argument, must include the test
			// database before the import.
			Assert.Contains("valreno_test", adapter.GetDBSchemas(null));

			IList<UISchema> imported = Import(adapter, "valreno_test");

			AssertItems(imported[0], "valreno_test.items", "varchar(40)", true);
			UIPrototypeSchema addItem = Assert.IsAssignableFrom<UIPrototypeSchema>(Assert.Single(imported[1].Children));
			Assert.Equal("valreno_test.add_item", addItem.Name);
			Assert.Equal(new[] { "p_id", "p_name" }, addItem.Children.Select(c => c.Name));
		}

		[Fact]
		public void PostgreSqlTablesAndFunctionsAreImported()
		{
			// Sets SystemLimits.Instance only when none exists yet, so an instance made earlier is
			// kept.
			if (SystemLimits.Instance == null)
				SystemLimits.Instance = new SystemLimits();
			UIPostgreSqlAdapter adapter = new UIPostgreSqlAdapter(new Project("P"), "Db") { Host = "127.0.0.1", Port = 5432, DBName = "valreno_test", Username = "valreno", Password = "valreno", ConnectionTimeout = 30 };

			IList<UISchema> imported = Import(adapter, "public");

			AssertItems(imported[0], "public.items", "character varying(40)", false);
			UIPrototypeSchema addItem = Assert.IsAssignableFrom<UIPrototypeSchema>(Assert.Single(imported[1].Children));
			// The PostgreSQL function lists a RETURN child after its two parameters, which the
			// MariaDB procedure does not.
			Assert.Equal(new[] { "p_id", "p_name", "RETURN" }, addItem.Children.Select(c => c.Name));
		}
	}
}
