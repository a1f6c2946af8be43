using System.Data;
using System.Security.Principal;

namespace SoldeVik.BFL
{
    /// <summary>
    /// A facade that saves a DataSet's table into the database; each member returns "Success" or
    /// an error text.
    /// </summary>
    public interface IFacade
    {
        string Create(DataSet ds, string tableName, IDbTransaction transation, IPrincipal user);

        string Delete(DataSet ds, string tableName, IDbTransaction transation, string whereCondition, IPrincipal user);

        string Update(DataSet ds, string tableName, IDbTransaction transation, IPrincipal user);
    }
}
