/*
 * Declares how a model object maps to its fields: column and field property lists, child-table
 * rows by table name, Synchronize, and UpdateFromColumn, which returns a bool for a named column.
 */
using Shared.Models.CoreModel;
using Shared.Models.Model;
using System.Collections.Generic;

namespace Shared.Data.Repository.Service.Resolvers.Interfaces
{
    public interface IPropertyResolver
    {
        List<ModelField> GetColumnProperties(AbstractModelObject amo);

        List<ModelField> GetFieldProperties(AbstractModelObject amo);

        List<IRecordInChildTable> GetChildTable(string childTableName, AbstractModelObject amo);

        void Synchronize(AbstractModelObject amo);

        bool UpdateFromColumn(AbstractModelObject amo, string columnName);
    }
}
