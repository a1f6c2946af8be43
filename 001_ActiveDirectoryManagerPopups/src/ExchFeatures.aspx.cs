/*
 * Applies one set of Exchange mailbox feature settings, taken from pairs of radio buttons on this
 * popup, to every user in the session table "GET_EXCH_USERS". The click handler turns the three
 * mobile options into one number and the three protocol options into §-separated strings. It puts
 * one shared settings object on each user and passes the list to EntityFacade.Update for the
 * domain named in the query string. If the update succeeds, it closes the popup with client script
 * and sets every option back to Enable.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using MailboxFeatures = DalsaTra.ActiveDirectory.Objects;
using DalsaTra.Entities;
using TortatiaUtils = DalsaTra.ActiveDirectory.Utils;
using ActiveDirectoryManager.Common;
using System.Data;
using BEL;

namespace ActiveDirectoryManager.Popups
{
    public partial class ExchFeatures : ADMMgmtSearchPage
    {
        /// <summary>
        /// Convert.ToInt32 gives 0 when "tmp" is missing. It throws FormatException on non-numeric
        /// text, which the click handler's general catch then reports.
        /// </summary>
        public int DomainId
        {
            get
            {
                return Convert.ToInt32(Request.QueryString["tmp"]);
            }
        }

        /// <summary>
        /// Returns true for every role name, so role checks made through this override never turn
        /// this page away.
        /// </summary>
        public override bool IsInRole(string role)
        {
            return true;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void imgbtnExchFeatures_Click1(object sender, EventArgs e)
        {
            MailboxFeatures.UserMailboxFeatures objMailboxFeatures = new MailboxFeatures.UserMailboxFeatures();

            DataClasses.Entities.TortatiaMessage objMessage = TortatiaUtils.MessageBuilder.CreateMessage();

            List<MailboxFeatures.User> usrList = new List<MailboxFeatures.User>();
            try
            {
                // Each unchecked Enable radio adds a fixed weight: Notifi adds 1, OutLookMobAccess
                // adds 2 and InitSync adds 4. All enabled gives 0; none enabled gives 7. For
                // example, OutLookMobAccess enabled with InitSync and Notifi disabled gives 4 + 1
                // = 5. The eight branches cover every combination, so exactly one of them always
                // replaces the initial 0.
                int nMobileService = 0;
                if (rbtnOutLookMobAccessEnable.Checked && rbtnInitSyncEnable.Checked && rbtnNotifiEnable.Checked)
                {
                    nMobileService = 0;
                }
                else if (rbtnOutLookMobAccessEnable.Checked && rbtnInitSyncEnable.Checked && !rbtnNotifiEnable.Checked)
                {
                    nMobileService = 1;
                }
                else if (!rbtnOutLookMobAccessEnable.Checked && rbtnInitSyncEnable.Checked && rbtnNotifiEnable.Checked)
                {
                    nMobileService = 2;
                }
                else if (!rbtnOutLookMobAccessEnable.Checked && rbtnInitSyncEnable.Checked && !rbtnNotifiEnable.Checked)
                {
                    nMobileService = 3;
                }
                else if (rbtnOutLookMobAccessEnable.Checked && !rbtnInitSyncEnable.Checked && rbtnNotifiEnable.Checked)
                {
                    nMobileService = 4;
                }
                else if (rbtnOutLookMobAccessEnable.Checked && !rbtnInitSyncEnable.Checked && !rbtnNotifiEnable.Checked)
                {
                    nMobileService = 5;
                }
                else if (!rbtnOutLookMobAccessEnable.Checked && !rbtnInitSyncEnable.Checked && rbtnNotifiEnable.Checked)
                {
                    nMobileService = 6;
                }
                else if (!rbtnOutLookMobAccessEnable.Checked && !rbtnInitSyncEnable.Checked && !rbtnNotifiEnable.Checked)
                {
                    nMobileService = 7;
                }

                objMailboxFeatures.MobileServices = nMobileService;

                // Index 0 is HTTP, 1 is POP3 and 2 is IMAP4, and the checks below depend on that
                // order. Each replacement string differs from its default only in the second
                // §-separated field, where 1 becomes 0.
                object[] strProtocolSettings = new object[] { "HTTP§1§1§§§§§§", "POP3§1§1§4§ISO-8859-1§0§§§", "IMAP4§1§1§4§ISO-8859-1§0§1§0§0" };
                if (!rbtnOutLookWebEnable.Checked)
                {
                    strProtocolSettings[0] = "HTTP§0§1§§§§§§";
                }

                if (!rbtnPOP3Enable.Checked)
                {
                    strProtocolSettings[1] = "POP3§0§1§4§ISO-8859-1§0§§§";
                }

                if (!rbtnIMAP4Enable.Checked)
                {
                    strProtocolSettings[2] = "IMAP4§0§1§4§ISO-8859-1§0§1§0§0";
                }

                objMailboxFeatures.ProtocolSettings = strProtocolSettings;

                // The session table must already exist with UserGuid and UserName columns. A
                // missing table or a malformed GUID throws, and the general catch handles it.
                DataTable dtExchUsers = (DataTable)Session["GET_EXCH_USERS"];

                MailboxFeatures.User usrObj;
                foreach (DataRow dr in dtExchUsers.Rows)
                {
                    usrObj = new MailboxFeatures.User();
                    usrObj.Guid = new Guid(dr["UserGuid"].ToString());
                    usrObj.UserName = dr["UserName"].ToString();
                    usrList.Add(usrObj);
                }

                // Every user receives a reference to the same settings object, so all the listed
                // users get identical features.
                foreach (MailboxFeatures.User mbfUsers in usrList)
                {
                    mbfUsers.MailboxFeatures = objMailboxFeatures;
                }
                Dictionary<string, object> miscParams = new Dictionary<string, object>();
                miscParams.Add("PAGE_ID", 2604);
                EntityFacade entityFacade = new EntityFacade();
                // The returned message replaces the one from CreateMessage, and the finally block
                // uses it to decide whether to reset the form.
                objMessage = entityFacade.Update<List<MailboxFeatures.User>>("USER_EXCH_MODIFY", usrList, DomainId, IUser, miscParams);
                PersistantDisplayMessage = objMessage;
                ScriptManager.RegisterClientScriptBlock(this, GetType(), "SaveSuccess", "jPopUpParentCallBack('');jPopUpParentClose()", true);
            }
            catch (System.TimeoutException)
            {
                // Passing true ends the response after the redirect, but the finally block still
                // runs.
                this.Response.Redirect("~/Logout.aspx", true);
            }
            catch (Exception ex)
            {
                SoldeVik.Logger.LogError.Publish(ex);
                // The message is displayed on this page and the popup stays open.
                objMessage = TortatiaUtils.ADOperationValidator.ProcessException(ex, "Delivery Features");
                DisplayMessage(objMessage);
            }
            finally
            {
                // The radios go back to Enable only when the message is not an error, so after a
                // failure the user's choices remain on screen.
                if (!objMessage.IsError)
                {
                    rbtnOutLookMobAccessEnable.Checked = true;
                    rbtnOutLookMobAccessDisable.Checked = false;
                    rbtnInitSyncEnable.Checked = true;
                    rbtnInitSyncDisable.Checked = false;
                    rbtnNotifiEnable.Checked = true;
                    rbtnNotifiDisable.Checked = false;
                    rbtnOutLookWebEnable.Checked = true;
                    rbtnOutLookWebDisable.Checked = false;
                    rbtnPOP3Enable.Checked = true;
                    rbtnPOP3Disable.Checked = false;
                    rbtnIMAP4Enable.Checked = true;
                    rbtnIMAP4Disable.Checked = false;
                }
                objMailboxFeatures = null;
            }
        }
    }
}
