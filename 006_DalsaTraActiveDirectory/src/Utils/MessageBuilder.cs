/*
 * Builds TortatiaMessage objects and their detail records, then turns them into a JavaScript call
 * string for the page. All CreateMessage overloads funnel into the five-argument form, defaulting
 * to Success type and an empty description. FormatMessage fills Description fields from the
 * TortatiaResources global resources by each Code. GetDisplayMessage or DisplayDetails then choose
 * an alert or info style and emit encoded DisplayMessage('type','text'). The usual order is
 * create, optionally add error details, format, then display, because display reads Description.
 */
using DalsaTra.Entities;
using DalsaTra.Utils;
using DataClasses.Entities;
using System.Collections.Generic;
using System.Web;

namespace DalsaTra.ActiveDirectory.Utils
{
   public class MessageBuilder
    {
       /// <summary>
       /// {0} takes a DisplayMessageType name and {1} the encoded text, for example
       /// DisplayMessage('INFO_MESSAGE','Saved');. This public static field is writable, so
       /// changing it affects every later call.
       /// </summary>
       public static string DisplayMessageFunction = "DisplayMessage('{0}','{1}');";

        public MessageBuilder()
        {

        }

        /// <summary>
        /// Only the four upper-case members are used here; their ToString() names are written into
        /// the script, so renaming a member changes the output.
        /// </summary>
        public enum DisplayMessageType
        {
            INFO_MESSAGE,
            ALERT_MESSAGE,
            INFO_MESSAGE_WITH_DETAILS,
            ALERT_MESSAGE_WITH_DETAILS,
            Error,
            Info
        }

        /// <summary>
        /// This method defines an empty success message
        /// </summary>
        /// <returns>TortatiaMessage</returns>
        public static TortatiaMessage CreateMessage()
        {
            // Passes null code, parameters and details with the Success type; since that type is
            // not INFO, MessageDetails stays null.
            return CreateMessage(null, null, null);
        }

        /// <summary>
        /// This method defines a success message based on input parameters given
        /// </summary>
        /// <param name="code">Message Code</param>
        /// <param name="messageParameters">Message parameters</param>
        /// <param name="messageDetails">Message details</param>
        /// <returns>TortatiaMessage</returns>
        public static TortatiaMessage CreateMessage(string code, List<string> messageParameters, List<TortatiaMessageDetails> messageDetails)
        {
            // Defaults the type to Success.
            return CreateMessage(code, messageParameters, messageDetails, AppConstants.TortatiaMessageType.Success);
        }

        /// <summary>
        /// This method defines message based on input parameters given
        /// </summary>
        /// <param name="code">Message Code</param>
        /// <param name="messageParameters">Message parameters</param>
        /// <param name="tortatiaMessageType">Message type</param>
        /// <returns>TortatiaMessage</returns>
        public static TortatiaMessage CreateMessage(string code, List<string> messageParameters, AppConstants.TortatiaMessageType tortatiaMessageType)
        {
            return CreateMessage(code, messageParameters, null, tortatiaMessageType);
        }

        /// <summary>
        /// This method defines message based on input parameters given
        /// </summary>
        /// <param name="code">Message Code</param>
        /// <param name="messageParameters">Message parameters</param>
        /// <param name="messageDetails">Message details</param>
        /// <param name="tortatiaMessageType">Message type</param>
        /// <returns>TortatiaMessage</returns>
        public static TortatiaMessage CreateMessage(string code, List<string> messageParameters, List<TortatiaMessageDetails> messageDetails, AppConstants.TortatiaMessageType tortatiaMessageType)
        {
            // Defaults the description to an empty string rather than null.
            return CreateMessage(code, string.Empty, messageParameters, messageDetails, tortatiaMessageType);
        }

        /// <summary>
        /// This method defines message based on input parameters given
        /// </summary>
        /// <param name="code">Message Code</param>
        /// <param name="description">Message Description</param>
        /// <param name="messageParameters">Message parameters</param>
        /// <param name="messageDetails">Message details</param>
        /// <param name="tortatiaMessageType">Message type</param>
        /// <returns>TortatiaMessage</returns>
        public static TortatiaMessage CreateMessage(string code, string description, List<string> messageParameters, List<TortatiaMessageDetails> messageDetails, AppConstants.TortatiaMessageType tortatiaMessageType)
        {
            TortatiaMessage tempMessage = new TortatiaMessage();
            tempMessage.Code = code;
            tempMessage.Description = description;
            tempMessage.Parameters = messageParameters;

            //This clause is to set value of message details, incase
            //of an message has no associated message details.
            if (messageDetails == null && tortatiaMessageType == AppConstants.TortatiaMessageType.INFO)
            {
                // Only the INFO type gets an empty list in place of null. For any other type a
                // null details argument stays null, which later makes GetDisplayMessage choose a
                // style without details.
                messageDetails = new List<TortatiaMessageDetails>();
            }
            tempMessage.MessageDetails = messageDetails;

            return tempMessage;
        }

        /// <summary>
        /// This method defines message based on input parameters given
        /// </summary>
        /// <param name="code">Message Code</param>
        /// <param name="tortatiaMessage">Message Details</param>
        /// <param name="messageParameters">Message parameters</param>
        /// <returns>TortatiaMessage</returns>
        public static TortatiaMessage AddMessage(string code, TortatiaMessage tortatiaMessage, List<string> messageParameters)
        {
            //Details of the message
            tortatiaMessage.Code = code;
            // Changes code and parameters on the given object in place and returns the same
            // instance; Description is left as it was until FormatMessage runs again.
            tortatiaMessage.Parameters = messageParameters;

            return tortatiaMessage;
        }

        /// <summary>
        /// Building message details
        /// </summary>
        /// <param name="Code">Details Code</param>
        /// <param name="Type">TortatiaMessageType</param>
        /// <param name="Parameters">Message parameters</param>
        /// <returns>TortatiaMessageDetails</returns>
        public static TortatiaMessageDetails BuildMessagDetails(string Code, AppConstants.MessageType Type, List<string> Parameters)
        {
            // Passes a null description, so the detail's Description stays unset until
            // FormatMessage fills it.
            return BuildMessagDetails(Code, null, Type, Parameters);
        }

        /// <summary>
        /// Building message details
        /// </summary>
        /// <param name="Code">Details Code</param>
        /// <param name="description">Message Description</param>
        /// <param name="Type">TortatiaMessageType</param>
        /// <param name="Parameters">Message parameters</param>
        /// <returns>TortatiaMessageDetails</returns>
        public static TortatiaMessageDetails BuildMessagDetails(string Code, string description, AppConstants.MessageType Type, List<string> Parameters)
        {
            TortatiaMessageDetails msgDetails = new TortatiaMessageDetails();

            msgDetails.Code = Code;
            // Blank descriptions are skipped, leaving the new object's Description untouched.
            if (!string.IsNullOrWhiteSpace(description))
            {
                msgDetails.Description = description;
            }

            // The enum name becomes the text type; for example, MessageType.ERROR gives "ERROR".
            msgDetails.Type = Type.ToString();
            msgDetails.Parameters = Parameters;

            return msgDetails;
        }
        /// <summary>
        /// Building message details
        /// </summary>
        /// <param name="Code">Details Code</param>
        /// <param name="Type">TortatiaMessageType</param>
        /// <param name="Parameters">Message parameters</param>
        /// <returns>TortatiaMessageDetails</returns>
        public static TortatiaMessageDetails BuildMessagDetails(string Code, string Type, List<string> Parameters)
        {
            // Takes the type as ready-made text and sets no description; ErrorMessageBuilder uses
            // this form.
            TortatiaMessageDetails msgDetails = new TortatiaMessageDetails();

            msgDetails.Code = Code;
            msgDetails.Type = Type;
            msgDetails.Parameters = Parameters;

            return msgDetails;
        }


        /// <summary>
        /// A helper method that displays message for different context
        /// </summary>
        /// <param name="SuccessMessage">Success message</param>
        /// <param name="ErrorMsg">Error message</param>
        /// <param name="cmessage">TortatiaMessage</param>
        /// <param name="DescMessage">Description message</param>
        public static string DisplayDetails(string SuccessMessage, string ErrorMsg, TortatiaMessage cmessage, string DescMessage)
        {
            string DisplayMessage = string.Empty;
            // Only the exact code "ERROR_MSG", as set by ErrorMessageBuilder, selects the alert
            // style, and then ErrorMsg is shown instead of the message's Description.
            if (cmessage.Code == "ERROR_MSG")
            {
                DisplayMessage = string.Format(DisplayMessageFunction, DisplayMessageType.ALERT_MESSAGE_WITH_DETAILS.ToString(), HttpUtility.JavaScriptStringEncode(ErrorMsg));
            }
            else
            {
                // In the non-error case, DescMessage also overwrites Description on the caller's
                // message object.
                cmessage.Description = DescMessage;
                DisplayMessage = string.Format(DisplayMessageFunction, DisplayMessageType.INFO_MESSAGE_WITH_DETAILS.ToString(), HttpUtility.JavaScriptStringEncode(cmessage.Description));
            }
            return DisplayMessage;
        }

        /// <summary>
        /// A helper method to return display message. This method chooses the type of message
        /// </summary>
        /// <param name="cmessage">TortatiaMessage</param>
        /// <returns>Display message script</returns>
        public static string GetDisplayMessage(TortatiaMessage cmessage)
        {
            string DisplayMessage = string.Empty;
            // Line breaks are removed before encoding so the text stays on one line; Description
            // must not be null here, because Replace is called on it.
            string newDescription = HttpUtility.JavaScriptStringEncode(cmessage.Description.Replace("\n", "").Replace("\r", ""));
            // IndexOf > 0 matches "ERR_MSG" only after the first character: "LOGIN_ERR_MSG" gives
            // 6 and counts as an error, while a code starting with "ERR_MSG" gives 0 and does not.
            // "ERROR_MSG" does not contain it at all, and IsError forces error mode either way.
            if ((cmessage.Code != null && cmessage.Code.IndexOf("ERR_MSG") > 0) || cmessage.IsError)
            {
                //ErrorMode
                if (cmessage.MessageDetails != null)
                {
                    // Any non-null details list, even an empty one, selects the with-details
                    // style.
                    DisplayMessage = string.Format(DisplayMessageFunction, DisplayMessageType.ALERT_MESSAGE_WITH_DETAILS.ToString(), newDescription);
                }
                else
                {
                    DisplayMessage = string.Format(DisplayMessageFunction, DisplayMessageType.ALERT_MESSAGE.ToString(), newDescription);
                }
            }
            else
            {
                if (cmessage.MessageDetails != null)
                {
                    DisplayMessage = string.Format(DisplayMessageFunction, DisplayMessageType.INFO_MESSAGE_WITH_DETAILS.ToString(), newDescription);
                }
                else
                {
                    DisplayMessage = string.Format(DisplayMessageFunction, DisplayMessageType.INFO_MESSAGE.ToString(), newDescription);
                }
            }

            return DisplayMessage;
        }

        /// <summary>
        /// This method builds error messages that are raised in the system
        /// </summary>
        /// <param name="cMessage">TortatiaMessage Object</param>
        /// <param name="ErrorDetails">Error Details</param>
        /// <returns>TortatiaMessage</returns>
        public static TortatiaMessage ErrorMessageBuilder(TortatiaMessage cMessage, List<string> ErrorDetails)
        {
            // This code makes DisplayDetails show the message in alert style.
            cMessage.Code = "ERROR_MSG";
            // MessageDetails must already be a list, or this Add throws. ErrorDetails become the
            // format parameters for the ERROR_EXCEP_MSG resource.
            cMessage.MessageDetails.Add(BuildMessagDetails("ERROR_EXCEP_MSG", DalsaTra.Utils.AppConstants.MessageType.ERROR.ToString(), ErrorDetails));
            return cMessage;
        }

        /// <summary>
        /// This method formats TortatiaMessage by reading messages from resources
        /// </summary>
        /// <param name="tortatiaMessage">TortatiaMessage</param>
        /// <returns>TortatiaMessage</returns>
        public static TortatiaMessage FormatMessage(TortatiaMessage tortatiaMessage)
        {
            //SetMessage Description
            if (!string.IsNullOrEmpty(tortatiaMessage.Code))
            {
                // The resource text for the Code is used as a format string; a resource "User {0}
                // created" with Parameters ["jdoe"] gives "User jdoe created". A missing resource
                // key returns null, and ToString then throws.
                if (tortatiaMessage.Parameters != null)
                {
                    tortatiaMessage.Description = string.Format(System.Web.HttpContext.GetGlobalResourceObject("TortatiaResources", tortatiaMessage.Code).ToString(), tortatiaMessage.Parameters.ToArray());
                }
                else
                {
                    tortatiaMessage.Description = System.Web.HttpContext.GetGlobalResourceObject("TortatiaResources", tortatiaMessage.Code).ToString();
                }

            }

            //Also set Description for message details
            if (tortatiaMessage.MessageDetails != null)
            {
                // Each detail is resolved the same way from its own Code, overwriting any
                // Description set by BuildMessagDetails.
                for (int i = 0; i < tortatiaMessage.MessageDetails.Count; i++)
                {
                    if (tortatiaMessage.MessageDetails[i].Parameters != null)
                    {
                        tortatiaMessage.MessageDetails[i].Description = string.Format(System.Web.HttpContext.GetGlobalResourceObject("TortatiaResources", tortatiaMessage.MessageDetails[i].Code).ToString(), tortatiaMessage.MessageDetails[i].Parameters.ToArray());
                    }
                    else
                    {
                        tortatiaMessage.MessageDetails[i].Description = System.Web.HttpContext.GetGlobalResourceObject("TortatiaResources", tortatiaMessage.MessageDetails[i].Code).ToString();
                    }
                }
            }
            // The same instance is changed in place and returned.
            return tortatiaMessage;
        }



    }
}
