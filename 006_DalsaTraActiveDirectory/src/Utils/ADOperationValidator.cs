using System;
using System.Collections.Generic;
using System.Linq;
using DalsaTra.Utils;
using DataClasses.Entities;
using SoldeVik.Logger;

namespace DalsaTra.ActiveDirectory.Utils
{
    /// <summary>
    /// Builds the messages of directory operations: success per operation, bulk summaries and
    /// errors. The codes are keys of the site's message resources; the object name is the first
    /// parameter.
    /// </summary>
    public static class ADOperationValidator
    {
        /// <summary>
        /// The success message of an operation on the named object.
        /// </summary>
        public static TortatiaMessage ParseTortatiaMessage(string objectName, ActiveDirectoryConstants.ADOperation operation)
        {
            return MessageBuilder.CreateMessage(SuccessCode(operation), new List<string> { objectName }, AppConstants.TortatiaMessageType.Success);
        }

        /// <summary>
        /// The success message of an operation on the entity, named objectName.
        /// </summary>
        public static TortatiaMessage ParseTortatiaMessage<T>(T entity, string objectName, ActiveDirectoryConstants.ADOperation operation)
        {
            return ParseTortatiaMessage(objectName, operation);
        }

        /// <summary>
        /// One message for the results of an operation on several objects, each result a detail;
        /// an error when any of them failed.
        /// </summary>
        public static TortatiaMessage ParseTortatiaMessageForBulkOperation(string objectLabel, List<TortatiaMessage> messages, ActiveDirectoryConstants.ADOperation operation)
        {
            List<TortatiaMessageDetails> details = messages.Select(m => MessageBuilder.BuildMessagDetails(m.Code, (m.IsError ? AppConstants.TortatiaMessageType.Error : AppConstants.TortatiaMessageType.Success).ToString(), m.Parameters)).ToList();
            int failed = messages.Count(m => m.IsError);
            TortatiaMessage message = failed == 0
                ? MessageBuilder.CreateMessage(SuccessCode(operation), new List<string> { messages.Count + " " + objectLabel }, details, AppConstants.TortatiaMessageType.Success)
                : MessageBuilder.CreateMessage("BULK_OPERATION_ERR_MSG", new List<string> { objectLabel, (messages.Count - failed).ToString(), failed.ToString() }, details, AppConstants.TortatiaMessageType.Error);
            message.IsError = failed > 0;
            return message;
        }

        /// <summary>
        /// The error message of a failed operation on the named object; the exception is logged and
        /// its text is the description.
        /// </summary>
        public static TortatiaMessage ProcessException(Exception exception, string objectName)
        {
            LogError.Publish(exception);
            TortatiaMessage message = MessageBuilder.CreateMessage("OBJECT_OPERATION_REQ_ERR_MSG", exception.Message, new List<string> { objectName, exception.Message }, null, AppConstants.TortatiaMessageType.Error);
            message.IsError = true;
            return message;
        }

        private static string SuccessCode(ActiveDirectoryConstants.ADOperation operation)
        {
            switch (operation.ToString().Replace("Bulk", ""))
            {
                case "Create":
                    return "SUCCESS_CREATED_MSG";
                case "Update":
                    return "MODIFY_SUCCESS_MSG";
                default:
                    return operation.ToString().Replace("Bulk", "").ToUpper() + "_SUCCESS_MSG";
            }
        }
    }
}
