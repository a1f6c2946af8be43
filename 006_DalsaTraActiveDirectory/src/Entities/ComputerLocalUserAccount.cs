using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

namespace DalsaTra.ActiveDirectory.Entities
{
   public class ComputerLocalUserAccount
    {
       /// <summary>
       /// This Method Is Used To create local users on the specific server/Computer
       /// </summary>
       /// <param name="ComputerName">Server Name Where We Need To Create User Account</param>
       /// <param name="UserName">UserName</param>
       /// <param name="Password">UserPassword</param>
       /// <param name="Desciprtion">UserDesciprtion</param>
       /// <param name="Group">GroupName</param>
       /// <returns>Message That Need To Be Displayed</returns>
       public string CreateLocalComp(string ComputerName, string UserName, string Password, string Desciprtion, string Group)
       {
           // The try block below always replaces this with either the success key or the cleaned
           // exception message, so callers get one of those two.
           string FinalMessage = string.Empty;
           try
           {
               DirectoryEntry RootEntry = new DirectoryEntry("WinNT://" + ComputerName + ",computer");
               // Adds a new user child under the machine; the account is not written until
               // CommitChanges below.
               DirectoryEntry user = RootEntry.Children.Add(UserName, "user");
               user.Invoke("SetPassword", new object[] { Password });
               user.Invoke("Put", new object[] { "Description", Desciprtion });
               // The user is committed before the group step, so that the group can add it by its
               // path as an existing account.
               user.CommitChanges();
               // Children.Find throws when no group of that name exists. In that case the user
               // stays created, but the method returns the exception text instead of the success
               // key.
               DirectoryEntry group = RootEntry.Children.Find(Group, "group");
               if (group != null) { group.Invoke("Add", new object[] { user.Path }); }
               // Success is reported as this fixed key rather than as display text.
               FinalMessage = "NON_AD_USER_CREATED_MSG";
           }
           catch (System.Exception ex) { FinalMessage = ex.Message.Replace("\n", "").Replace("\r", ""); }
           // On failure the text has CR and LF removed so that it fits on one line; for example,
           // "Access is denied.\r\n" becomes "Access is denied.".
           return FinalMessage;
       }

       /// <summary>
       /// Renames a local user on the specific server/Computer
       /// </summary>
       /// <param name="CompName">Computer Name</param>
       /// <param name="UserName">UserName</param>
       /// <param name="NewName">NewName</param>
       /// <returns>Message That Need To Be Displayed</returns>
       public string RenameLocalComp(string CompName, string UserName, string NewName)
       {
           string FinalMessage = string.Empty;
           // The using blocks release the directory entries even when Find or Rename throws.
           using (DirectoryEntry RootEntry = new DirectoryEntry("WinNT://" + CompName + ",computer"))
           {
               try
               {
                   using (DirectoryEntry user = RootEntry.Children.Find(UserName, "user"))
                   {
                       // A user that Find cannot locate makes it throw into the catch. A null
                       // result is skipped, and success is still reported.
                       if (user != null) { user.Rename(NewName); user.Password = ""; }
                   }
                  FinalMessage = "RENAMED_SUCCESSFULLY_MSG";
               }
               catch (System.Exception ex) { FinalMessage = ex.ToString(); }
           }
           // Unlike CreateLocalComp, the failure text here is the full ex.ToString(), with its
           // type name, stack trace and line breaks.
           return FinalMessage;
       }
        /// <summary>
        /// Renames a local user if needed, updates its description and moves it to a new group
        /// </summary>
        /// <param name="CompName">CompName</param>
        /// <param name="Desciprtion">Desciprtion</param>
        /// <param name="UserName">UserName</param>
        /// <param name="GroupName">GroupName</param>
        /// <param name="NewGroupName">NewGroupName</param>
        /// <param name="NewName">NewName</param>
        /// <param name="beforeuser">Previous UserName</param>
        /// <returns>Message That Need To Be Displayed</returns>
       public string ChangeGroup(string CompName, string Desciprtion, string UserName, string GroupName, string NewGroupName, string NewName, string beforeuser)
       {
           // The catch below swallows every exception, so an empty string returned from here is
           // the only failure signal.
           string FinalMessage = string.Empty;
           using (DirectoryEntry RootEntry = new DirectoryEntry("WinNT://" + CompName + ",computer"))
           {
               try
               {
                   // A case-insensitive compare chooses between rename-then-update and
                   // update-only. For example, "jsmith" against "JSMITH" takes the else branch and
                   // no rename happens.
                   if (UserName.ToUpper() != NewName.ToUpper())
                   {
                       using (PrincipalContext cont = new PrincipalContext(ContextType.Machine, CompName))
                       {
                           // Looks the account up by its SAM name. A null result means no account
                           // called UserName exists, so the entry is searched for under beforeuser
                           // instead.
                           UserPrincipal user = UserPrincipal.FindByIdentity(cont, IdentityType.SamAccountName, UserName);
                           if (user == null) { using (DirectoryEntry user1 = RootEntry.Children.Find(beforeuser, "user")) { if (user1 != null) { user1.Rename(NewName); } } }//if after user is created and not refreshed again during modify
                           else { using (DirectoryEntry user1 = RootEntry.Children.Find(UserName, "user")) { if (user1 != null) { user1.Rename(NewName); } } }
                       }

                       string Path = string.Format("WinNT://{0},computer", CompName);
                       using (DirectoryEntry machineEntry = new DirectoryEntry(Path))
                       {
                           // GroupName is a comma-separated list with an optional trailing comma;
                           // "Users,Power Users," splits into "Users" and "Power Users", and each
                           // name is trimmed before lookup.
                           string trimmedGroupNames = GroupName.TrimEnd(',');
                           string[] Groupnames = trimmedGroupNames.Split(',');
                           // Looked up by NewName because the rename above has already taken
                           // effect.
                           DirectoryEntry newUser = machineEntry.Children.Find(NewName, "user");
                           newUser.Invoke("Put", new object[] { "Description", Desciprtion });
                           foreach (string groupname in Groupnames)
                           {
                               // Groups are found through RootEntry, while the user and new group
                               // come from machineEntry; both are bound to the same machine path.
                               DirectoryEntry groupEntry = RootEntry.Children.Find(groupname.Trim(), "group");
                               if (groupEntry != null)
                               {
                                   ActiveDs.IADsGroup group = groupEntry.NativeObject as ActiveDs.IADsGroup;
                                   // The user is removed from every listed group before the add
                                   // below. If NewGroupName also appears in the list, the user
                                   // ends up a member of it again.
                                   group.Remove(newUser.Path);
                               }
                           }
                           DirectoryEntry newg = machineEntry.Children.Find(NewGroupName, "group");
                           if (newg != null) { newg.Invoke("Add", new object[] { newUser.Path }); }
                           // The Description put above is only saved by this commit.
                           newUser.CommitChanges();

                       }
                   }
                   else
                   {
                       string Path = string.Format("WinNT://{0},computer", CompName);
                       using (DirectoryEntry machineEntry = new DirectoryEntry(Path))
                       {
                           string trimmedGroupNames = GroupName.TrimEnd(',');
                           string[] Groupnames = trimmedGroupNames.Split(',');
                           // Same steps as the rename branch, except that the user is found by its
                           // unchanged UserName.
                           DirectoryEntry newUser = machineEntry.Children.Find(UserName, "user");
                           newUser.Invoke("Put", new object[] { "Description", Desciprtion });
                           newUser.Properties["Description"].Value = Desciprtion;
                           foreach (string groupname in Groupnames)
                           {
                               DirectoryEntry groupEntry = RootEntry.Children.Find(groupname.Trim(), "group");
                               if (groupEntry != null)
                               {
                                   ActiveDs.IADsGroup group = groupEntry.NativeObject as ActiveDs.IADsGroup;
                                   group.Remove(newUser.Path);
                               }
                           }
                           DirectoryEntry newg = machineEntry.Children.Find(NewGroupName, "group");
                           if (newg != null) { newg.Invoke("Add", new object[] { newUser.Path }); }
                           newUser.CommitChanges();
                       }
                   }
                   // Reached only when every step above finished without throwing.
                   FinalMessage = "MODIFIED_SUCESFULY_MSG";
               }
               catch (System.Exception) { }
           }
           return FinalMessage;
       }
    }
}
