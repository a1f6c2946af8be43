// Stand-in for the constants object of the Group Policy Management COM library GPMGMTLib
// (gpmgmt.dll), which has no counterpart off Windows.
namespace GPMGMTLib
{
    /// <summary>
    /// The flags and enumeration values the code reads from GPM.GetConstants().
    /// </summary>
    public class GPMConstants
    {
        /// <summary>
        /// GetDomain: any domain controller of the domain.
        /// </summary>
        public int UseAnyDC
        {
            get { return 1; }
        }

        /// <summary>
        /// RestoreGPO: do not check the domain controller first (there is nothing to check here).
        /// </summary>
        public int DoNotValidateDC
        {
            get { return 1; }
        }

        public GPMSearchProperty SearchPropertyGPOID
        {
            get { return GPMSearchProperty.gpoID; }
        }

        public GPMSearchOperation SearchOpEquals
        {
            get { return GPMSearchOperation.opEquals; }
        }

        public GPMRSOPMode RSOPModePlanning
        {
            get { return GPMRSOPMode.Planning; }
        }

        public GPMRSOPMode RSOPModeLogging
        {
            get { return GPMRSOPMode.Logging; }
        }

        /// <summary>
        /// Resultant Set of Policy flag: leave out the computer's policy.
        /// </summary>
        public int RsopLoggingNoComputer
        {
            get { return GPMRSOP.NoComputer; }
        }

        /// <summary>
        /// Resultant Set of Policy flag: leave out the user's policy.
        /// </summary>
        public int RsopLoggingNoUser
        {
            get { return GPMRSOP.NoUser; }
        }
    }
}
