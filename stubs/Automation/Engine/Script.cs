// Part of the System.Management.Automation stand-in: runs script text as PowerShell reads it in
// argument mode: statements (';' or line ends) of pipelines ('|') of commands, whose arguments are
// -Parameter, -Parameter:value, quoted strings ('...' literal, "..." with $variables), $variables,
// $true/$false/$null, comma lists and bare words.
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management.Automation.Engine
{
    /// <summary>
    /// A word of a command: its text and the quote it was written in ('\0' for a bare word).
    /// </summary>
    internal struct Word
    {
        internal readonly string Text;
        internal readonly char Quote;

        internal Word(string text, char quote)
        {
            Text = text;
            Quote = quote;
        }
    }

    /// <summary>
    /// Parses and runs script text.
    /// </summary>
    internal static class Script
    {
        private static readonly Regex Variable = new Regex(@"\$\{(?<name>[^}]+)\}|\$(?<name>(env:)?\w+)");

        /// <summary>
        /// Runs the statements in order; an error stopping one statement is written to errors and the
        /// next statement runs. The script's output is that of all its statements.
        /// </summary>
        internal static List<object> Run(Runspace runspace, string text, List<ErrorRecord> errors)
        {
            List<object> output = new List<object>();
            foreach (List<List<Word>> statement in Parse(text))
            {
                try
                {
                    List<object> flow = null;
                    foreach (List<Word> command in statement)
                    {
                        flow = Cmdlets.Run(runspace, command[0].Text, command.Skip(1).Select(w => Evaluate(runspace, w)).ToList(), flow, errors);
                    }
                    output.AddRange(flow);
                }
                catch (RuntimeException e)
                {
                    errors.Add(new ErrorRecord(e));
                }
            }
            return output;
        }

        /// <summary>
        /// The statements of the text, each a pipeline of commands, each a list of words.
        /// </summary>
        private static List<List<List<Word>>> Parse(string text)
        {
            List<List<List<Word>>> statements = new List<List<List<Word>>>();
            List<List<Word>> pipeline = new List<List<Word>>();
            List<Word> command = new List<Word>();
            StringBuilder word = null;
            Action flush = () => { if (word != null) { command.Add(new Word(word.ToString(), '\0')); word = null; } };
            Action endCommand = () => { flush(); if (command.Count > 0) { pipeline.Add(command); command = new List<Word>(); } };
            Action endStatement = () => { endCommand(); if (pipeline.Count > 0) { statements.Add(pipeline); pipeline = new List<List<Word>>(); } };
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\'' || c == '"')
                {
                    StringBuilder quoted = new StringBuilder();
                    for (i++; i < text.Length; i++)
                    {
                        if (text[i] == '`' && c == '"' && i + 1 < text.Length)
                        {
                            quoted.Append(text[++i]);
                        }
                        else if (text[i] == c && (i + 1 >= text.Length || text[i + 1] != c))
                        {
                            break;
                        }
                        else
                        {
                            quoted.Append(text[i]);
                            i += text[i] == c ? 1 : 0;
                        }
                    }
                    if (word != null)
                    {
                        word.Append(quoted);
                    }
                    else
                    {
                        command.Add(new Word(quoted.ToString(), c));
                    }
                }
                else if (c == '#' && word == null)
                {
                    while (i + 1 < text.Length && text[i + 1] != '\n')
                    {
                        i++;
                    }
                }
                else if (c == '|')
                {
                    endCommand();
                }
                else if (c == ';' || c == '\n' || c == '\r')
                {
                    endStatement();
                }
                else if (char.IsWhiteSpace(c))
                {
                    flush();
                }
                else
                {
                    (word = word ?? new StringBuilder()).Append(c == '`' && i + 1 < text.Length ? text[++i] : c);
                }
            }
            endStatement();
            return statements;
        }

        /// <summary>
        /// A word as an argument: -Name or -Name:value, or a value.
        /// </summary>
        private static Argument Evaluate(Runspace runspace, Word word)
        {
            string t = word.Text;
            if (word.Quote == '\0' && t.Length > 1 && t[0] == '-' && char.IsLetter(t[1]))
            {
                int colon = t.IndexOf(':');
                return colon < 0 ? new Argument(t.Substring(1), null, false) : new Argument(t.Substring(1, colon - 1), Value(runspace, t.Substring(colon + 1)), true);
            }
            return new Argument(null, word.Quote == '\'' ? t : word.Quote == '"' ? Expand(runspace, t) : Value(runspace, t), true);
        }

        /// <summary>
        /// The value of a bare word: $true, $false, $null, a variable's object, a list, or text with
        /// its variables expanded.
        /// </summary>
        private static object Value(Runspace runspace, string t)
        {
            switch (t.ToLowerInvariant())
            {
                case "$true":
                    return true;
                case "$false":
                    return false;
                case "$null":
                    return null;
            }
            if (t.Contains(","))
            {
                return t.Split(',').Select(part => Value(runspace, part)).ToArray();
            }
            Match m = Variable.Match(t);
            return m.Success && m.Length == t.Length ? Lookup(runspace, m.Groups["name"].Value) : Expand(runspace, t);
        }

        private static string Expand(Runspace runspace, string t)
        {
            return Variable.Replace(t, m => Convert.ToString(Lookup(runspace, m.Groups["name"].Value)));
        }

        private static object Lookup(Runspace runspace, string name)
        {
            object value;
            if (name.StartsWith("env:", StringComparison.OrdinalIgnoreCase))
            {
                return Environment.GetEnvironmentVariable(name.Substring(4));
            }
            return runspace.Variables.TryGetValue(name, out value) ? value : null;
        }
    }
}
