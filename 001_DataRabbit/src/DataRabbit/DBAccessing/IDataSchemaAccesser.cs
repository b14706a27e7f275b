/*
 * Reads and changes database structure within the ITransactionAccesser context. It covers the
 * schema of one table or view, the whole database schema with or without views, table creation
 * with optional foreign keys, drops and listings.
 */
using System.Collections.Generic;
using DataRabbit.DBAccessing.Mapping;

namespace DataRabbit.DBAccessing
{
    public interface IDataSchemaAccesser : ITransactionAccesser, IDataSchemaGetter
    {
        DataSchema GetDataSchema(string tableOrView);
        DataBaseSchema GetCompleteDataBaseSchema(bool containsView);

        void CreateTable(string table, DataSchema schema, bool createFKeys);
        void DropTable(string table);
        bool IsTableExist(string table);
        List<string> GetTables();
        List<string> GetViews();
        List<string> GetTriggers(string table);
    }
}
