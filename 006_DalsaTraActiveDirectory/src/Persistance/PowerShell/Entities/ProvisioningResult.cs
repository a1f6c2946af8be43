/*
 * Return types for provisioning calls. An abstract base carries a success flag, an error code and
 * an error message, and two subclasses add either a User or a string value. These subclasses
 * compare by value across all four fields and format themselves as "value : outcome" text for
 * debugging. ExchDetails is a separate bag of string properties plus an ArrayList describing an
 * on-premises Exchange server.
 */
using System;
using System.Text;
using System.Collections;
using System.Security;
using DalsaTra.ActiveDirectory.Objects;

namespace DalsaTra.ActiveDirectory.Persistance.PowerShell.Entities
{
    public abstract class ProvisioningResult
    {
        /// <summary>
        /// Starts as false, so a result built with a default or value-only constructor reads as
        /// failed, with code 0 and a null message, until it is set.
        /// </summary>
        protected bool _successful = false;
        protected int _errcode;
        protected string _errmsg;

        public bool Successful
        {
            get { return _successful; }
            set { _successful = value; }
        }

        public int ErrorCode
        {
            get { return _errcode; }
            set { _errcode = value; }
        }

        public string ErrorMessage
        {
            get { return _errmsg; }
            set { _errmsg = value; }
        }
    }

    /// <summary>
    /// Pairs a User value with the outcome fields from ProvisioningResult.
    /// </summary>
    public class ProvisioningUserResult : ProvisioningResult
    {
        /**
        * The member variable for the value member.
        */
        private User _val;

        /**
        * The access method for the Value member.
        */
        public User Value
        {
            get { return _val; }
            set { _val = value; }
        }


        /**
        * The default constructor for the method.
        */
        public ProvisioningUserResult() : base()
        {
        }

        /**
        * The constructor for the method. This allow the user to specify the value in
        * the constructor call.
        */
        public ProvisioningUserResult(User value) : base()
        {
            _val = value;
        }

        /**
        * The main constructor for the method.
        */
        public ProvisioningUserResult(User value, bool successful, int error_code, string error_message) : base()
        {
            // Writes the protected base fields directly, which has the same effect as setting the
            // public properties.
            _val = value;
            _successful = successful;
            _errcode = error_code;
            _errmsg = error_message;
        }

        /**
        * Required when overriding 'Equals'.
        */
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /**
        * The required comparison override.
        */
        public override bool Equals(object obj)
        {
            // The exact runtime type must match, so an instance of a derived type never equals a
            // ProvisioningUserResult, and null gives false.
            if ((null == obj) || (!this.GetType().Equals(obj.GetType())))
            {
                return false;
            }
            ProvisioningUserResult entry = (ProvisioningUserResult)obj;
            // The static object.Equals treats two null Values as equal and otherwise defers to the
            // User's own Equals; ErrorMessage is compared as ordinal string equality.
            return ((Successful == entry.Successful) && (ErrorCode == entry.ErrorCode) &&
                    (ErrorMessage == entry.ErrorMessage) && (Equals(Value, entry.Value)));
        }

        /**
        * A friendly string representation of the object (useful for debugging)
        */
        public override string ToString()
        {
            StringBuilder ret = new StringBuilder();
            // Append(object) writes the value's ToString, and a null Value writes nothing, so the
            // text then begins with " : ".
            ret.Append(Value);
            ret.Append(" : ");
            if (Successful)
            {
                ret.Append("Operation was successful");
            }
            else
            {
                ret.Append("Operation failed with error code ");
                ret.Append(ErrorCode);
                // The message is added in parentheses only when it is not null; an empty message
                // still gives "()".
                if (ErrorMessage != null)
                {
                    ret.Append(" (");
                    ret.Append(ErrorMessage);
                    ret.Append(')');
                }
            }
            return ret.ToString();
        }

    }

    /// <summary>
    /// Same shape as ProvisioningUserResult, but the carried value is a string.
    /// </summary>
    public class ProvisioningStringResult : ProvisioningResult
    {
        /**
        * The member variable for the value member.
        */
        private string _val;

        /**
        * The access method for the Value member.
        */
        public string Value
        {
            get { return _val; }
            set { _val = value; }
        }


        /**
        * The default constructor for the method.
        */
        public ProvisioningStringResult()
            : base()
        {
        }

        /**
        * The constructor for the method. This allow the user to specify the value in
        * the constructor call.
        */
        public ProvisioningStringResult(string value)
            : base()
        {
            _val = value;
        }

        /**
        * The main constructor for the method.
        */
        public ProvisioningStringResult(string value, bool successful, int error_code, string error_message)
            : base()
        {
            _val = value;
            _successful = successful;
            _errcode = error_code;
            _errmsg = error_message;
        }

        /**
        * Required when overriding 'Equals'.
        */
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /**
        * The required comparison override.
        */
        public override bool Equals(object obj)
        {
            // Same exact-type rule as the user result: derived types and null never match.
            if ((null == obj) || (!this.GetType().Equals(obj.GetType())))
            {
                return false;
            }
            ProvisioningStringResult entry = (ProvisioningStringResult)obj;
            return ((Successful == entry.Successful) && (ErrorCode == entry.ErrorCode) &&
                    (ErrorMessage == entry.ErrorMessage) && (Equals(Value, entry.Value)));
        }

        /**
        * A friendly string representation of the object (useful for debugging)
        */
        public override string ToString()
        {
            StringBuilder ret = new StringBuilder();
            // For example, Value "ok", Successful false, ErrorCode 3 and ErrorMessage "denied"
            // produce "ok : Operation failed with error code 3 (denied)".
            ret.Append(Value);
            ret.Append(" : ");
            if (Successful)
            {
                ret.Append("Operation was successful");
            }
            else
            {
                ret.Append("Operation failed with error code ");
                ret.Append(ErrorCode);
                if (ErrorMessage != null)
                {
                    ret.Append(" (");
                    ret.Append(ErrorMessage);
                    ret.Append(')');
                }
            }
            return ret.ToString();
        }
    }


    /// <summary>
    /// Entity that will contain onPremise Exchange Server details
    /// </summary>
    public class ExchDetails
    {
        /**
         * The member variable for the value member.
         */
        private ArrayList _val;

        /**
        * The access method for the Value member. 
        */
        public ArrayList Value
        {
            // The list is untyped, so callers must know and cast its element types themselves.
            get { return _val; }
            set { _val = value; }
        }

        /// <summary>
        /// Every descriptive field, including Guid, CreatedOn and ChangedOn, is a plain string, so
        /// nothing here parses or checks the values.
        /// </summary>
        public string ServerName { get; set; }
        public string DomainName { get; set; }
        public string OrganizationalUnit { get; set; }
        public string ExchVersion { get; set; }
        public string Site { get; set; }
        public string Guid { get; set; }
        public string CreatedOn { get; set; }
        public string ChangedOn { get; set; }
        public string OrgServer { get; set; }
        public string FQDN { get; set; }

        /// <summary>
        /// Leaves all properties and the list null until a caller fills them.
        /// </summary>
        public ExchDetails()
        {

        }

    }
}
