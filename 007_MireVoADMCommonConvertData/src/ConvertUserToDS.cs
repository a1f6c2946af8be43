using System.Data;
using DalsaTra.ActiveDirectory.Objects;

namespace MireVo.ADM.Common.ConvertData
{
    /// <summary>
    /// Turns a user's single-valued information into rows of the tables of
    /// CommonQueries.dsCreateUserObjects.
    /// </summary>
    public class ConvertUserToDS
    {
        /// <summary>
        /// The user's profile picture as a new USER_PROFILE row.
        /// </summary>
        public DataSet ConvertSingleUserInfo(DataSet ds, User user, DalsaTra.Entities.IUser iUser)
        {
            DataRow profile = ds.Tables["USER_PROFILE"].NewRow();
            profile["USER_GUID"] = user.Guid.ToString();
            profile["PROFILE_PICTURE"] = user.ProfileImage;
            ds.Tables["USER_PROFILE"].Rows.Add(profile);
            return ds;
        }
    }
}
