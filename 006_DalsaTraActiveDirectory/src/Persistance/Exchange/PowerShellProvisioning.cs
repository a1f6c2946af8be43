/*
 * Abstract base for provisioning classes that hold a PSInteractionManager and close its runspace
 * through it. It also keeps small string helpers for removing dashes and word-wrapping text into
 * an indented field, and a static helper that takes the part after '@' of a user name. None of
 * these helpers share state, and only the runspace close depends on PSManager having been set
 * first.
 */
using System;
using System.Text;
using System.DirectoryServices.AccountManagement;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Management.Automation;
using DalsaTra.ActiveDirectory.Persistance.PowerShell.Entities;
using DalsaTra.ActiveDirectory.Persistance.PowerShell.DataAccess;


namespace DalsaTra.ActiveDirectory.Persistance.Exchange
{
    public abstract class PowerShellProvisioning
    {
        private PSInteractionManager psManager;

        public virtual PSInteractionManager PSManager
        {
            get { return psManager; }
            set { psManager = value; }
        }

        /// <summary>
        /// PSManager must be assigned before this is called, otherwise the call throws a
        /// NullReferenceException.
        /// </summary>
        public void closeBposManager()
        {
            this.PSManager.CloseRunspace();
        }

        /// <summary>
        /// Copies every character except '-', so "a-b-c" becomes "abc"; a null argument throws when
        /// the loop enumerates it.
        /// </summary>
        private string stripOutDashes(string str)
        {
            StringBuilder result = new StringBuilder();
            foreach(char c in str) {
                if (c != '-')
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }


        /// <summary>
        /// Splits on single spaces and writes each word with a leading space, counting word length
        /// plus one toward fieldSize. When the next word would push the count past fieldSize, it
        /// starts a new line indented by startPosition spaces and resets the count. For example,
        /// "aa bbb" with fieldSize 5 gives " aa" (count 3), then 3+4=7 exceeds 5, so it wraps and
        /// writes " bbb". A first word longer than fieldSize-1 wraps at once, which puts an empty
        /// line first.
        /// </summary>
        private string stringWrapper(string stringToWrap, int startPosition, int fieldSize)
        {
            StringBuilder retVal = new StringBuilder();
            string[] pieces = stringToWrap.Split(' ');
            int counter = 0;
           
            foreach (string piece in pieces)
            {
                if ((counter + piece.Length + 1) > fieldSize)
                {
                    retVal.AppendLine();
                    for (int i = 0; i < startPosition; i++)
                    {
                        retVal.Append(' ');
                    }
                    counter = 0;
                }
                retVal.Append(' ');
                retVal.Append(piece);
                counter += (piece.Length + 1);
            }
            return retVal.ToString();
        }


        /**
        * A helper method that performs the manipulation needed to extract the entry path from the user name provided in the format of 'alias@domain'. This is
        * necessary when using ADSI to query the AD server.
        */
        public static string GetEntryPath(string userName)
        {
            // A null name or one that starts with '@' gives null. With no '@', IndexOf returns -1,
            // so i becomes 0 and the whole string comes back. "alias@domain" gives i=6 and returns
            // "domain".
            if ((userName == null) || (userName.IndexOf('@') == 0))
            {
                return null;
            }
            int i = userName.IndexOf('@') + 1;
            return userName.Substring(i, userName.Length - i);
        }
    }
}
