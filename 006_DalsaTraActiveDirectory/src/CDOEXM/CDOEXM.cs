/*
 * Declares two COM-imported mailbox interfaces, bound by GUID and dispatch ID as embedded interop
 * types: IMailboxStore deletes a mailbox or moves it to a store given by URL, and IExchangeMailbox
 * adds a MailboxRights property.
 */
using System;
using System.Runtime.InteropServices;

namespace CDOEXM
{
    [ComImport]
    [Guid("25150F51-5734-11D2-A593-00C04F990D8A")]
    [TypeIdentifier]
    public interface IExchangeMailbox : IMailboxStore
    {
        /// <summary>
        /// The rights value is marshalled as a VARIANT both when read and when written.
        /// </summary>
        object MailboxRights
        {
            [DispId(63)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;

            [DispId(63)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("25150F41-5734-11D2-A593-00C04F990D8A")]
    public interface IMailboxStore
    {
        [DispId(61)]
        void DeleteMailbox();

        [DispId(62)]
        void MoveMailbox([In] [MarshalAs(UnmanagedType.BStr)] string HomeMDBURL);
    }
}
