using System.Collections.Generic;
using DalsaTra.Entities;
using DataClasses.Entities;

namespace SoldeVik.BFL
{
    /// <summary>
    /// A facade that carries out the operations on a business entity in a domain for a user.
    /// </summary>
    public interface IBusinessEntityFacade<T>
    {
        TortatiaMessage Create(T entity, int domianId, string containerGuid, IUser iUser, Dictionary<string, object> miscParams = null);

        TortatiaMessage Delete(T entity, int domianId, IUser iUser, Dictionary<string, object> miscParams = null);

        TortatiaMessage PerformOperation(T entity, int domianId, IUser iUser, Dictionary<string, object> miscParams = null);

        TortatiaMessage Update(T entity, int domianId, IUser iUser, Dictionary<string, object> miscParams = null);
    }
}
