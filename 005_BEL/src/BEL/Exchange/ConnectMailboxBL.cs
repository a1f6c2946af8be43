/*
 * Passes a list of connect-mailbox entities to the data layer: Update makes a new ConnectMailboxDL
 * and returns its TortatiaMessage unchanged. The domain id, user and optional parameters go
 * through as given.
 */
using System.Collections.Generic;
using DalsaTra.ActiveDirectory.Objects.Exchange;
using DalsaTra.Entities;
using DataClasses.Entities;
using DAL.Exchange;
using DalsaTra.Persistance;
using SoldeVik.BFL;
using MireVo.ADM.Common.Utils;
using MireVo.ADM.Common.ConvertData;
using DalsaTra.ActiveDirectory.Utils;
using ActiveDirectoryManager.Common;

namespace BEL.Exchange
{
    public partial class ConnectMailboxBL:IFacade, IBusinessEntityFacade<List<ConnectMailbox>>
    {

        #region IBusinessEntityFacade<List<ConnectMailboxes>> Members

        public TortatiaMessage Update(List<ConnectMailbox> entity, int domianId, IUser iUser, Dictionary<string, object> miscParams = null)
        {
            // A fresh data-layer object is made on each call, so the facade keeps no state between
            // calls.
            ConnectMailboxDL connectMailboxDL = new ConnectMailboxDL();
            return connectMailboxDL.Update(entity, domianId, iUser, miscParams);
        }

        #endregion
    }
}
