using System.Collections;
using System.Text;

namespace DalsaTra.ActiveDirectory.Persistance.PowerShell.Entities
{
    /// <summary>
    /// ArrayList provisioning result class
    /// </summary>
    public class ProvisioningArrayListResult : ProvisioningResult
    {
        /// <summary>
        /// The result value of this method call. This is the ArrayList
        /// </summary>
        private ArrayList _val;

        /// <summary>
        /// The result value from the method invocation
        /// </summary>
        public ArrayList Value
        {
            get { return _val; }
            set { _val = value; }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ProvisioningArrayListResult()
        {

        }

        /// <summary>
        /// Constructor that initializes Value
        /// </summary>
        public ProvisioningArrayListResult(ArrayList value)
        {
            _val = value;
        }

        /// <summary>
        /// Constructor that initializes all values
        /// </summary>
        public ProvisioningArrayListResult(ArrayList value, bool successful, int error_code,
            string error_message)
        {
            _val = value;
            _successful = successful;
            _errcode = error_code;
            _errmsg = error_message;
        }

        /// <summary>
        /// Returns the base hash code
        /// </summary>
        public override int GetHashCode()
        {
            // This is the base hash code, not one derived from the fields that Equals compares.
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns whether or not this array list equals another
        /// </summary>
        /// <param name="anotherArrayList">The ArrayList to compare to</param>
        private bool isCollectionEqual(ArrayList anotherArrayList)
        {
            // Two null lists are equal; a null list and a non-null list are not.
            if (Value == null)
            {
                return (anotherArrayList == null);
            }
            if (anotherArrayList == null)
            {
                return false;
            }

            if (Value.Count != anotherArrayList.Count)
            {
                return false;
            }

            bool allFound = true;

            // This compares membership, not order. For example, [1,1,2] and [1,2,2] count as equal
            // because the counts match and each element of this list is found in the other.
            foreach (object value in Value)
            {
                if (!anotherArrayList.Contains(value))
                {
                    allFound = false;
                    break;
                }
            }

            return allFound;
        }

        /// <summary>
        /// Determines whether the specified Object is equal 
        /// to the current ProvisioningObjectResult.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Subclass instances never equal a base instance, because the exact runtime types must
            // match.
            if (obj == null || !(GetType().Equals(obj.GetType())))
            {
                return false;
            }

            ProvisioningArrayListResult objCompare = (ProvisioningArrayListResult)obj;

            return (Successful == objCompare.Successful &&
                ErrorCode == objCompare.ErrorCode &&
                ErrorMessage == objCompare.ErrorMessage &&
                isCollectionEqual(objCompare.Value));
        }

        /// <summary>
        /// Returns a string that represents the current ProvisioningObjectResult.
        /// </summary>
        public override string ToString()
        {
            StringBuilder output = new StringBuilder();

            output.Append("ArrayList with ");
            output.Append(((Value != null) ? Value.Count : 0));
            output.Append(" element");
            // A null list prints "0 element" with no s, while an empty list prints "0 elements".
            if (Value != null && Value.Count != 1)
            {
                output.Append('s');
            }
            output.Append(" : ");

            if (Successful)
            {
                output.Append("Operation was successful");
            }
            else
            {
                output.Append("Operation failed with error code ");
                output.Append(ErrorCode);

                if (ErrorMessage != null)
                {
                    output.Append(" (");
                    output.Append(ErrorMessage);
                    output.Append(')');
                }
            }

            return output.ToString();
        }
    }
}
