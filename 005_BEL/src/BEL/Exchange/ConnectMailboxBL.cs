using System.Collections.Generic;
using DalsaTra.Persistance.BusinessEntity;
using DalsaTra.ActiveDirectory.Objects.Exchange;
using DalsaTra.Entities;
using DataClasses.Entities;
using DAL.Exchange;
using ActiveDirectoryManager.BFL.ExchangeManager;
using DalsaTra.Exceptions;
using SoldeVik.ReportsConstants;
using ActiveDirectoryManager.BFL.Common;
using ActiveDirectoryManager.BFL.UserManagementManager;
using DalsaTra.Persistance;
using SoldeVik.BFL;
using MireVo.ADM.Common.Utils;
using MireVo.ADM.Common.ConvertData;
using DalsaTra.ActiveDirectory.Utils;
using ActiveDirectoryManager.Common;
using ActiveDirectoryManager.BFL.CommonManager;

namespace BEL.Exchange
{
    public partial class ConnectMailboxBL:IFacade, IBusinessEntityFacade<List<ConnectMailbox>>
    {

        #region IBusinessEntityFacade<List<ConnectMailboxes>> Members

        /// <summary>
        /// Passes the update straight to ConnectMailboxDL, whatever the caller's role. There is no
        /// workflow branch here, unlike the group facades.
        /// </summary>
        public TortatiaMessage Update(List<ConnectMailbox> Tenity, int domianId, IUser iUser, Dictionary<string, object> miscParams = null)
        {
            ConnectMailboxDL connectMailboxDL = new ConnectMailboxDL();
            return connectMailboxDL.Update(Tenity, domianId, iUser, miscParams);
        }

        #endregion
    }
}
