using System;
using System.Text;
using System.Collections;

namespace DalsaTra.ActiveDirectory.Persistance.PSIntegration.Entities
{
    /// <summary>
    /// Class that describes a command
    /// </summary>
    public class PSCmdlets
    {
        public PSCmdlets() { }

        public PSCmdlets(string command)
        {
            _cmd = command;
        }

        private String _cmd;
        private Hashtable _parms = new Hashtable();

        /// <summary>
        /// Provides the name of the command
        /// </summary>
        public String Command
        {
            get { return _cmd; }
            set { _cmd = value; }
        }

        /// <summary>
        /// Determines if the command has parameters added
        /// </summary>
        public bool HasParameters()
        {
            return _parms.Count > 0;
        }

        /// <summary>
        /// Adds a switch style parameter (i.e. only a name, no value)
        /// </summary>
        public void AddParameter(String parmName)
        {
            if (parmName == null) return;

            // Hashtable.Add throws on a duplicate name, so each parameter can be added only once.
            _parms.Add(parmName, null);
        }

        /// <summary>
        /// Adds a parameter value pair (a named key)
        /// </summary>
        public void AddParameter(String parmName, Object parmValue)
        {
            // A pair with a null value is dropped silently, not turned into a switch.
            if (parmName == null || parmValue == null) return;

            _parms.Add(parmName, parmValue);
        }

        /// <summary>
        /// Gets the value for the specified named key
        /// </summary>
        public Object GetParameter(String parmName)
        {
            if (parmName == null) return null;

            return _parms[parmName];
        }

        /// <summary>
        /// Removes the specified named key
        /// </summary>
        public void RemoveParameter(String parmName)
        {
            if (parmName == null) return;

            _parms.Remove(parmName);
        }

        /// <summary>
        /// Gets an array of the parameter names (keys)
        /// </summary>
        public string[] GetParameterNames()
        {
            int index = 0;
            int count = _parms.Keys.Count;
            string[] parmsNames = new String[count];

            // Hashtable keys come back in no fixed order, so the parameter order in the command
            // line is not guaranteed.
            foreach (String parm in _parms.Keys)
            {
                parmsNames[index++] = parm;
            }

            return parmsNames;
        }

        /// <summary>
        /// Converts the command and paramter list to a valid 
        /// shell command
        /// </summary>
        public override string ToString()
        {
            StringBuilder output = new StringBuilder();

            output.Append(Command);

            if (HasParameters())
            {
                String value;

                foreach (String parameterName in GetParameterNames())
                {
                    output.Append(" -");
                    output.Append(parameterName);

                    // A null value marks a switch, so only " -Name" is written.
                    if (_parms[parameterName] != null)
                    {
                        output.Append(' ');
                        try
                        {
                            value = (String)_parms[parameterName];
                            value = value.Trim();

                            // Values that contain a space are wrapped in double quotes. For
                            // example, a b becomes "a b". Embedded quotes are not escaped.
                            if (value.Contains(" "))
                            {
                                output.Append('"');
                                output.Append(value);
                                output.Append('"');
                            }
                            else
                            {
                                output.Append(value);
                            }
                        }
                        catch (InvalidCastException)
                        {
                            // Values that are not strings are written with their own ToString,
                            // without trimming or quoting.
                            output.Append(_parms[parameterName]);
                        }
                    }
                }
            }
            return output.ToString();
        }
    }
}
