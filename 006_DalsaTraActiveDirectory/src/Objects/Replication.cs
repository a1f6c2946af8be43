/*
 * Carries one replication record as plain strings. It names the partition and object GUID
 * involved, the domain controller holding the replica and its target, the consistency value, and
 * the first, next and last delay values. All values are text, so any parsing of times or GUIDs
 * happens outside this class.
 */
using System;

namespace DalsaTra.ActiveDirectory.Objects
{
    public class Replication : EntryObject
    {
        #region Properties
        /// <summary>
        /// Partition and ObjectGuid identify what is replicated; both are free text with no format
        /// check.
        /// </summary>
        public String Partition { get; set; }
        public String ObjectGuid { get; set; }


        /// <summary>
        /// First recplication time interval
        /// </summary>
        public String FirstDelay { get; set; }

        /// <summary>
        /// Next replication time interval
        /// </summary>
        public String NextDelay { get; set; }

        /// <summary>
        /// Domain Controller of the replica
        /// </summary>
        public String DomainController { get; set; }

        /// <summary>
        /// Object consistancy
        /// </summary>
        public String Consistency { get; set; }
        /// <summary>
        /// Object Replication happens to
        /// </summary>
        public String ReplicateTo { get; set; }

        /// <summary>
        /// Last replication time delay
        /// </summary>
        public String DelayTime { get; set; }
        #endregion

    }
}
